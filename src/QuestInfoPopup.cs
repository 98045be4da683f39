/*
 * Shows a popup with a quest name and a localized reward line, faded in and out through a
 * CanvasGroup. Init fills the texts. Show and Hide tween the alpha from its current value, and
 * Hide deactivates the object once the fade ends.
 */
using UnityEngine;
using UnityEngine.UI;

public class QuestInfoPopup : MonoBehaviour {
    public Text DescriptionText;
    public Text NameText;
    public CanvasGroup AGroup;

    protected void Awake() {
        AGroup.alpha = 0.0f;
        gameObject.SetActive(false);
    }

    public void Init(int rewardAmount, string aname) {
        NameText.text = aname;
        string s = Localer.GetText("complete_quest_text");
        // The reward replaces the literal "{0}" token, so a reward of 50 turns "{0}" in the
        // localized text into "50".
        s = s.Replace("{0}", rewardAmount.ToString());
        DescriptionText.text = s;
    }

    public void ButtonOkOnClick() {
        Hide();
    }

    public void Show() {
        LeanTween.cancel(gameObject);
        gameObject.SetActive(true);
        MusicManager.playSound("popup_show_hide");
        // The duration scales with the distance left to fade. If alpha is already 0.4, the fade-in
        // takes 60% of SHOW_TWEEN_TIME.
        LeanTween.value(gameObject, AGroup.alpha, 1.0f, UIConsts.SHOW_TWEEN_TIME * (1.0f - AGroup.alpha))
            .setEase(LeanTweenType.easeInOutSine)
            .setOnUpdate((float val) => {
                AGroup.alpha = val; }
            );
    }

    public void Hide() {
        // Cancelling first stops a running Show tween from fighting this fade-out over the alpha.
        LeanTween.cancel(gameObject);
        MusicManager.playSound("popup_show_hide");
        LeanTween.value(gameObject, AGroup.alpha, 0.0f, UIConsts.SHOW_TWEEN_TIME * AGroup.alpha)
            .setEase(LeanTweenType.easeInOutSine)
            .setOnUpdate((float val) => {
                AGroup.alpha = val; }
            )
            .setOnComplete(() => {
                gameObject.SetActive(false); }
            );
    }
}
