/*
 * Runs the endless-mode results window. OpenForm reads the total points, counts the display up
 * from zero, stores a new best score and announces it with a "newbest" resources event. It then
 * activates the object and starts a decorative fade. Show and Hide fade a CanvasGroup, and Update
 * spins the beams and stars while the window is active. The Home, Restart and Share buttons lead
 * home, restart the game or open the lives-for-ads form, or share a screenshot.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class StatisticWindowUIController : BaseUIController {
    public Text PointsText;
    public Text BestPointsText;
    CanvasGroup _canvasGroup;

	// Decorative
	public CanvasGroup BeamsGroup;
	public CanvasGroup StarsGroup;

    private int _currentPoints;

    protected override void Awake() {
        _canvasGroup = gameObject.GetComponent<CanvasGroup>();
        _canvasGroup.alpha = 0.0f;
        gameObject.SetActive(false);
    }

    protected override void OnDestroy() {
        base.OnDestroy();
    }

    public override bool OpenForm(EventData e) {
        long totalPoints = Singleton<GameManager>.Instance.Game.GetTotalPoints();
        // Resetting to zero lets SetPoints update the text from the first frame of the count-up.
        _currentPoints = 0;
        PointsText.text = "0";

        // The count runs from 0 to the total over one second, after a half-second delay.
        LeanTween.value(PointsText.gameObject, 0.0f, (float)totalPoints, 1.0f)
            .setDelay(0.5f)
            .setOnUpdate((float val) => {
                SetPoints(val);
            }
        );

        // The best score changes only on a strict improvement, so a tie raises no "newbest" event.
        if (Singleton<GameManager>.Instance.Player.BestScore < totalPoints) {
            Singleton<GameManager>.Instance.Player.BestScore = totalPoints;

            EventData resrcEvent = new EventData("OnResourcesChangedEvent");
            resrcEvent.Data["newbest"] = true;
            Singleton<GameManager>.Instance.EventManager.CallOnResourcesChangedEvent(resrcEvent);
        }

		BestPointsText.text = Localer.GetText("BEST") + " " +  Singleton<GameManager>.Instance.Player.BestScore.ToString();

        gameObject.SetActive(true);

		// Unity cannot start a coroutine on an inactive object, so SetActive(true) must come
		// first.
		StartCoroutine("PlayAnimation");

		return true;
    }

    private void SetPoints(float fpoints) {
        // Float values are truncated, so 12.7 shows as 12. The text is rewritten only when the
        // whole number changes.
        int curpoints = (int)fpoints;
        if (_currentPoints != curpoints) {
            _currentPoints = curpoints;
            PointsText.text = _currentPoints.ToString();
        }
    }

	/// <summary>
	/// Resets both decorative groups to transparent, waits one second in total, then fades both in
	/// over one second.
	/// </summary>
	IEnumerator PlayAnimation() {
		LeanTween.cancel(BeamsGroup.gameObject);
		LeanTween.cancel(StarsGroup.gameObject);

		BeamsGroup.alpha = 0.0f;
		StarsGroup.alpha = 0.0f;

		yield return new WaitForSeconds(0.5f);

		yield return new WaitForSeconds(0.5f);

		LeanTween.value(BeamsGroup.gameObject, 0.0f, 1.0f, 1.0f)
			.setOnUpdate((float val) => {
				BeamsGroup.alpha = val; }
			);

		LeanTween.value(StarsGroup.gameObject, 0.0f, 1.0f, 1.0f)
			.setOnUpdate((float val) => {
				StarsGroup.alpha = val; }
			);
	}

    public override bool EscapeOnClick() {
        if (_isHiding) {
            return true;
        }

        Hide();
        Singleton<GameManager>.Instance.Game.GoHome();
        return true;
    }

    public void StatisticWindowButtonHomeOnClick() {
        Hide();
        Singleton<GameManager>.Instance.Game.GoHome();
    }

    public void StatisticWindowButtonRestartOnClick() {
        // With no lives left, Restart opens the lives-for-ads window instead of restarting.
        if (Singleton<GameManager>.Instance.Player.Lives > 0) {
            Hide();

            // CurrentMenu is set before the switch event is raised, so handlers see the new menu.
            Singleton<GameManager>.Instance.CurrentMenu = UISetType.EndlessGame;

            EventData eventData = new EventData("OnUISwitchNeededEvent");
            eventData.Data["setid"] = UISetType.EndlessGame;
            Singleton<GameManager>.Instance.EventManager.CallOnUISwitchNeededEvent(eventData);

            Singleton<GameManager>.Instance.Game.RestartGame();
        }
        else {
            EventData eventData = new EventData("OnOpenFormNeededEvent");
            eventData.Data["form"] = UIConsts.FORM_ID.LIVES_FOR_ADS_WINDOW;
            eventData.Data["parameter"] = string.Empty;
            eventData.Data["scene"] = "main_menu";
            eventData.Data["dont_hide_fader"] = "main_menu";
            Singleton<GameManager>.Instance.EventManager.CallOnOpenFormNeededEvent(eventData);
        }
    }

    public void StatisticWindowButtonShareOnClick() {
        string text = Localer.GetText("SHARE_HIGHSCORE_ENDLESS");
        // Uses the count-up value, so sharing before the count finishes reports a lower number
        // than the total.
        text = string.Format(text, _currentPoints);

        Singleton<GameManager>.Instance.Share.ShareScreenshotWithText(text);
    }

    private void Start() {
        // ReInit runs in Start, because Awake is overridden here without calling it.
        ReInit();
    }

    public override void Show() {
        // The window stays at the stop position and appears only by fading.
        myRect.anchoredPosition3D = UIConsts.STOP_POSITION;
        _canvasGroup.interactable = false;

        _isHiding = true;
        Active = false;
        _canvasGroup.alpha = 0.0f;

		LeanTween.value(gameObject, _canvasGroup.alpha, 1.0f, UIConsts.SHOW_TWEEN_TIME)
			.setOnUpdate((float val) => {
				_canvasGroup.alpha = val; }
			)
			.setOnComplete(() => {
				_isHiding = false;
				Active = true;
				_canvasGroup.interactable = true;
				OnShowed();
			});
    }

    public override void Hide() {
        // Restores the music volume to the player's setting when the window closes.
        MusicManager.setMusicVolume(Singleton<GameManager>.Instance.Player.MusicVolume, 1.0f);

        _isHiding = true;
        _canvasGroup.interactable = false;

		LeanTween.value(gameObject, _canvasGroup.alpha, 0.0f, UIConsts.HIDE_TWEEN_TIME)
			 .setOnUpdate((float val) => {
				_canvasGroup.alpha = val; }
			 )
			.setOnComplete(() => {
				// The hide event fires only after the fade ends.
				Singleton<GameManager>.Instance.EventManager.CallOnHideWindowEvent(null);
				
				gameObject.SetActive(false);
				Active = false;
				_isHiding = false;
			});
    }

	void Update() {
		if (gameObject.activeSelf) {
			Vector3 cur = BeamsGroup.transform.eulerAngles;
			// Beams turn by 5 degrees per second scaled by frame time, about 0.083 degrees per
			// frame at 60 fps.
			cur.z += Time.deltaTime * 5.0f;
			if (cur.z >= 360.0f) {
				cur.z -= 360.0f;
			}
			BeamsGroup.transform.eulerAngles = cur;


			cur = StarsGroup.transform.eulerAngles;
			// Stars turn the other way at 7.5 degrees per second.
			cur.z -= Time.deltaTime * 7.5f;
			if (cur.z <= -360.0f) {
				cur.z += 360.0f;
			}
			StarsGroup.transform.eulerAngles = cur;
		}
	}
}
