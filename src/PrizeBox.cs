/*
 * Runs one prize box of the daily rewards window. Presses go to the parent controller, and the box
 * can shake and burst open, briefly reveal a reward behind it, reset, or shrink away. InitBox
 * returns the box to its closed, visible state before another round.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using MELDENEX;

public class PrizeBox : MonoBehaviour 
{
    public ParticleSystem BlowParticle;
    public GameObject Box;
    public GameObject PrizeRewardPrefab;
    public EBoosterType RewardType;
    private PrizeReward _reward;
    
    void Update() {

    }
    void Start() {
        this.BlowParticle.gameObject.SetActive(false);
    }
    
    public void OnBoxPressed() {
        // A box outside that window's hierarchy ignores presses.
        DailyRewardsWindowUIController controller = GetComponentInParent<DailyRewardsWindowUIController>();
        if (controller) {
            controller.OnBoxPressed(this);
        }
    }

    public void InitReward(EBoosterType reward) {
        RewardType = reward;
        StartCoroutine(ShowRewardCo());
    }

    IEnumerator ShowRewardCo() {
        // The reward is made the first child so it draws behind the box, and its ray effects are
        // stripped at once.
        GameObject objReward = Instantiate(PrizeRewardPrefab, Vector3.zero, Quaternion.identity, this.transform);
        _reward = objReward.GetComponent<PrizeReward>();
        _reward.InitReward(RewardType);
        _reward.RemoveRaysEffects();
        objReward.transform.SetAsFirstSibling();
        Image boxSprite = Box.GetComponent<Image>();

        // The box fades out over 0.5 s, stays hidden until 1.5 s, then fades back in over 0.5 s;
        // the reward is removed 2.5 s after the start.
        LeanTween.value(Box, 1.0f, 0.0f, 0.5f)
            .setOnUpdate((float alpha) =>
            {
                Color newColor = boxSprite.color;
                newColor.a = alpha;
                boxSprite.color = newColor;
            });

        yield return new WaitForSeconds(1.5f);
        LeanTween.value(Box, 0.0f, 1.0f, 0.5f)
        .setOnUpdate((float alpha) =>
        {
            Color newColor = boxSprite.color;
            newColor.a = alpha;
            boxSprite.color = newColor;
        });

        yield return new WaitForSeconds(1f);

        Destroy(objReward);
        _reward = null;

    }

    public void InitBox() {
        // Removes a reward that is still showing if InitBox runs mid-reveal.
        if (_reward != null) {
            Destroy(_reward.gameObject);
        }
        this.BlowParticle.gameObject.SetActive(false);
        this.Box.gameObject.SetActive(true);
        this.Box.gameObject.transform.localScale = Vector3.one;
    }

    public void PlayOpenAnimation() {
        StartCoroutine(PlayOpenAnimationCo());
    }

    IEnumerator PlayOpenAnimationCo() {
        float delay = 0.01f;
        float timer = 0f;
        float shakeStrength = 0.01f;
        LeanTween.scale(Box, Vector3.one * 1.1f, 1.0f);
        // Each step nudges the box diagonally in a random direction by a growing amount (0.01,
        // 0.11, 0.21 and so on) until about a second has passed.
        while(timer < 1.0f) {
            timer += Time.deltaTime;
            float sign1 = Random.Range(0, 2) == 1 ? 1f : -1f;
            float sign2 = Random.Range(0, 2) == 1 ? 1f : -1f;
            Box.transform.localPosition = new Vector3(sign1 * shakeStrength, sign2 * shakeStrength);
            shakeStrength += 0.1f;
            yield return new WaitForSeconds(delay);
        }
        // The box ends centred and slightly shrunk, the particles fire, and the box is hidden 0.1
        // s later.
        Box.transform.localPosition = Vector3.zero;
        Box.transform.localScale = Vector3.one * 0.9f;
        this.BlowParticle.gameObject.SetActive(true);
        this.BlowParticle.Play();
        yield return new WaitForSeconds(0.1f);
        Box.gameObject.SetActive(false);
    }

    public void HideBox() {
        // Waits 1 s, then shrinks the box to nothing over 0.5 s, with a slight overshoot first.
        LeanTween.scale(Box, Vector3.zero, 0.5f).setEase(LeanTweenType.easeInBack).setDelay (1.0f);
    }
}
