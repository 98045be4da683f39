/*
 * Shows one booster reward with a glow made of two ray layers and stars that grow in and spin
 * endlessly. The glow can be dropped at once or faded out after a delay. The icon comes from
 * PowerupsImages by the booster's enum value.
 */
using UnityEngine;
using UnityEngine.UI;
using MELDENEX;

public class PrizeReward : MonoBehaviour {

    public Image RewardIcon;
    public GameObject Rays;
    public GameObject Rays2;
    public GameObject Stars;
    public Sprite[] PowerupsImages;

    public EBoosterType Booster;
    // Use this for initialization
    void Start() {
        // RemoveRaysEffects may have destroyed the effects before this first frame.
        if (this.Rays == null) {
            return;
        }
        this.Rays.transform.localScale = Vector3.zero;
        this.Rays2.transform.localScale = Vector3.zero;
        this.Stars.transform.localScale = Vector3.zero;
        
        // Each layer spins a half turn at its own pace, taking 4, 10 and 7 seconds, repeating
        // forever.
        LeanTween.scale(this.Rays, Vector3.one * 0.7f, 1.0f);
        LeanTween.rotateZ(this.Rays, 180f, 4.0f).setRepeat(-1);
        LeanTween.scale(this.Rays2, Vector3.one * 0.6f, 1.0f);
        LeanTween.rotateZ(this.Rays2, 180f, 10.0f).setRepeat(-1);
        LeanTween.scale(this.Stars, Vector3.one * 0.6f, 1.0f);
        LeanTween.rotateZ(this.Stars, 180f, 7.0f).setRepeat(-1);
    }

    public void RemoveRaysWithFadeOut() {
        // RemoveRaysEffects can cancel this 3 s delay.
        Invoke("RemoveRaysWithFadeOutDelayed", 3f);
    }

    void RemoveRaysWithFadeOutDelayed() {
        Image RaysImage = this.Rays.GetComponent<Image>();
        Image Rays2Image = this.Rays2.GetComponent<Image>();
        Image StarsImage = this.Stars.GetComponent<Image>();
        float duration = 0.6f;
        // The fade runs 0.66 s, a little longer than the 0.6 s shrink, and the objects are
        // destroyed only after it ends.
        LeanTween.value(this.gameObject, 1f, 0f, duration * 1.1f).setOnUpdate((float a) =>
        {
            SetAlphaToImage(RaysImage, a);
            SetAlphaToImage(Rays2Image, a);
            SetAlphaToImage(StarsImage, a);
        }).setOnComplete(() =>
        {
            RemoveRaysEffects();
        });

        LeanTween.scale(Rays, Vector3.zero, duration);
        LeanTween.scale(Rays2, Vector3.zero, duration);
        LeanTween.scale(Stars, Vector3.zero, duration);
    }

    private void SetAlphaToImage(Image image, float a)
    {
        Color oldColor = image.color;
        oldColor.a = a;
        image.color = oldColor;
    }

    public void InitReward(EBoosterType booster) {
        this.Booster = booster;
        // The sprite array order must follow the EBoosterType values; resetting the local position
        // centres the reward on its parent.
        this.RewardIcon.sprite = this.PowerupsImages[(int)booster];
        this.RewardIcon.SetNativeSize();
        this.transform.localPosition = Vector3.zero;
    }

    public void RemoveRaysEffects() {
        Destroy(this.Rays);
        Destroy(this.Rays2);
        Destroy(this.Stars);
        // Cancelling stops a pending fade from reaching the destroyed objects.
        CancelInvoke("RemoveRaysWithFadeOutDelayed");
    }

}
