/*
 * Watches whether the weekly reward can be claimed and animates the button while it can, with a
 * looping tilt and scale pulse. When availability changes, it swaps between the caption and a
 * timer text. Availability is polled once two seconds have accumulated during frames when the
 * button has no running tween and the reward is not locked.
 */
using UnityEngine;
using UnityEngine.UI;

public class DailyBonusButtonAnimator : MonoBehaviour
{
    private bool _prevAvailable = false;
    private float _checkTimer = 0f;

    public Text ButtonCaptionText;
    public Text ButtonTimerText;

	// Use this for initialization
	void Start () {
        // Seeding with the opposite of the current state, plus a timer already past 2, makes the
        // first Update see a change and set the texts.
        _prevAvailable = !WeeklyRewardWindowUIController.IsRewardAvailable();
        if (WeeklyRewardWindowUIController.IsRewardAvailable())
        {
            StartRotateAnimation();
        }
        _checkTimer = 10f;
	}

    private void StartRotateAnimation()
    {
        if (WeeklyRewardWindowUIController.IsRewardAvailable())
        {
            // Tilts to 10° over 1 s, then to -10° over 2 s, then calls itself again while the
            // reward stays available; the scale pulse runs alongside.
            LeanTween.rotateZ(this.gameObject, 10f, 1f).setEase(LeanTweenType.easeInOutSine).setOnComplete(() => {
                LeanTween.rotateZ(this.gameObject, -10f, 2f).setEase(LeanTweenType.easeInOutSine).setOnComplete(() => {
                    StartRotateAnimation();
                });
            });
            LeanTween.scale(this.gameObject, Vector3.one * 1.3f, 1f).setEase(LeanTweenType.easeInOutSine).setOnComplete(() => {
                LeanTween.scale(this.gameObject, Vector3.one, 2f).setEase(LeanTweenType.easeInOutSine);
            });
        } else
        {
            // Otherwise the button eases back to upright and normal size.
            LeanTween.rotateZ(this.gameObject, 0f, 1f).setEase(LeanTweenType.easeInOutSine);
            LeanTween.scale(this.gameObject, Vector3.one, 1f).setEase(LeanTweenType.easeInOutSine);
        }
    }

	// Update is called once per frame
	void Update () {
        if (!LeanTween.isTweening(this.gameObject)
            && !WeeklyRewardWindowUIController.IsRewardLocked())
        {
            _checkTimer += Time.deltaTime;
        }
		if (_checkTimer >= 2f)
        {
            bool current = WeeklyRewardWindowUIController.IsRewardAvailable();
            // Text choice uses the previous state: a reward that was available and no longer is
            // shows the timer, otherwise the caption, and a locked reward always shows the
            // caption.
            if (_prevAvailable != current)
            {
                if (WeeklyRewardWindowUIController.IsRewardLocked())
                {
                    _prevAvailable = false;
                }
                ButtonTimerText.gameObject.SetActive(_prevAvailable);
                ButtonCaptionText.gameObject.SetActive(!_prevAvailable);
                if (_prevAvailable)
                {
                    ButtonTimerText.text = "14:01:48";
                }
                _prevAvailable = current;
            }
            _checkTimer = 0f;

            if (current)
            {
                StartRotateAnimation();
            }
        }
	}
}
