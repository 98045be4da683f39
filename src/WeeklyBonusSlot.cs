/*
 * Shows one day of the weekly reward track and animates its claim. InitWithDayIndex sets the slot
 * from the player's current day index. Earlier days appear claimed, with their booster placed over
 * the gift icon. The current day and later days appear locked, with a gift box. PlayUnlock runs
 * the claim animation: it shakes the box, switches to the claimed look, fires the burst effect and
 * spawns the reward with its ray fade-out. Both paths read _dayIndex, so InitWithDayIndex must run
 * before PlayUnlock.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class WeeklyBonusSlot : MonoBehaviour
{
    public GameObject PrizeRewardPrefab;

    public Image TopRed;
    public Image TopGreen;
    
    public Text Caption;
    public ParticleSystem ExplodeEffect;

    public Image GiftImage;
    public Image GiftIcon;
    public Image GreenCheckMark;

    private PrizeReward _reward;
    private int _dayIndex;

    public void InitWithDayIndex(int dayIndex, bool rewardAvailable)
    {
        _dayIndex = dayIndex;

        // The caption shows a one-based day, so day index 0 reads as day 1.
        Caption.text = string.Format(Localer.GetText("WEEKLY_REWARD_DAYSLOT_CAPTION"), dayIndex + 1);
        GiftIcon.gameObject.SetActive(false);

        // A day counts as claimed only when its index is below the player's day index. With index
        // 2, slots 0 and 1 show their reward and slot 2 stays locked.
        if(dayIndex < GameManager.Instance.Player.WeeklyRewardsDayIndex)
        {
            SetVisualSlotLocked(false);
            CreateReward(false);
        }
        else if(dayIndex >= GameManager.Instance.Player.WeeklyRewardsDayIndex)
        {
            SetVisualSlotLocked(true);

            if(_reward)
            {
                Destroy(_reward.gameObject);
            }
        }
    }

    /// <summary>
    /// Exactly one of each pair is active: locked shows the red top and the gift box, claimed shows
    /// the green top and the check mark.
    /// </summary>
    void SetVisualSlotLocked(bool locked)
    {
        TopRed.gameObject.SetActive(locked);
        TopGreen.gameObject.SetActive(!locked);

        GreenCheckMark.gameObject.SetActive(!locked);
        GiftImage.gameObject.SetActive(locked);
    }


    void CreateReward(bool withRays)
    {
        if(_reward)
        {
            Destroy(_reward.gameObject);
        }

        // Reads the booster for this slot's day, so the player's list must hold an entry at
        // _dayIndex.
        MELDENEX.EBoosterType rewardType = GameManager.Instance.Player.WeeklyRewards[_dayIndex];

        GameObject rewardObj = Instantiate(PrizeRewardPrefab, Vector3.zero, Quaternion.identity, transform);
        _reward = rewardObj.GetComponent<PrizeReward>();
        _reward.InitReward(rewardType);

        if(!withRays)
        {
            _reward.RemoveRaysEffects();
        }
        else
        {
            _reward.RemoveRaysWithFadeOut();
        }
        
        // The reward takes the hidden gift icon's position and scale so it fills the icon's spot.
        _reward.transform.position = GiftIcon.transform.position;
        _reward.transform.localScale = GiftIcon.transform.localScale;
    }

    public void PlayUnlock()
    {
        StartCoroutine(PlayUnlockCo());
    }

    IEnumerator PlayUnlockCo()
    {
        float delay = 0.01f;
        float timer = 0f;
        float shakeStrength = 0.01f;

        Vector3 boxPos = GiftImage.gameObject.transform.localPosition;
        Vector3 boxScale = GiftImage.gameObject.transform.localScale;

        LeanTween.scale(GiftImage.gameObject, boxScale * 1.1f, 1f);

        // Each pass nudges the box by plus or minus the strength on both axes, and the strength
        // grows by 0.1 a pass: 0.01, then 0.11, then 0.21. Each wait lasts at least a frame, so
        // the final strength depends on frame rate.
        while(timer < 1f)
        {
            timer += Time.deltaTime;

            float sign1 = UnityEngine.Random.Range(0, 2) == 1 ? 1 : -1;
            float sign2 = UnityEngine.Random.Range(0, 2) == 1 ? 1 : -1;

            GiftImage.gameObject.transform.localPosition = boxPos + new Vector3(sign1 * shakeStrength, sign2 * shakeStrength, 0f);
            shakeStrength += 0.1f;

            yield return new WaitForSeconds(delay);
        }

        SetVisualSlotLocked(false);

        Vector3 checkScale = GreenCheckMark.transform.localScale;
        GreenCheckMark.transform.localScale = Vector3.zero;
        // The check mark grows from zero only after a three-second delay, with an overshooting
        // ease.
        LeanTween.scale(GreenCheckMark.gameObject, checkScale, 0.5f).setDelay(3).setEase(LeanTweenType.easeOutBack);

        // Puts the box back to the position and scale it had before the shake and grow.
        GiftImage.gameObject.transform.localPosition = boxPos;
        GiftImage.gameObject.transform.localScale = boxScale;
        
        ExplodeEffect.gameObject.SetActive(true);
        ExplodeEffect.Play();

        CreateReward(true);

        yield return new WaitForSeconds(0.1f);

        GiftImage.gameObject.gameObject.SetActive(false);
    }

}
