/*
 * Offers lives in exchange for rewarded videos. The first video grants LIVES_REWARD_FIRSTVIDEO
 * lives. If another video is ready, a popup then offers a second video worth
 * LIVES_REWARD_SECONDVIDEO, and the window closes after it. Show subscribes OnRewardedClosed to
 * the rewarded-video-closed event and resets the badge, buttons and popup; Hide unsubscribes it,
 * so rewards are granted only while the window is open. Game audio is muted before each video and
 * restored from the player's saved volumes afterwards. While open, Update closes the window on an
 * outside click and rechecks the ads button's internet state about once per second.
 */
using UnityEngine;
using UnityEngine.UI;

public class LivesForAdsWindowUIController : BaseUIController
{
	public GameObject OnlyNowBadge;

	public UIButton ShowMoreAdsButton;

	public UIButton ShowAdsButton;

	public GameObject MoreAdsPopup;

	/// <summary>
	/// Seconds accumulated since the last internet check in Update.
	/// </summary>
	private float _checkInternetTimer;

	private string _parameter = string.Empty;

	private CanvasGroup _canvasGroup;

    public UIButton additionalLivesButton;
    public Text LivesCounter;

    protected override void Awake()
	{
		gameObject.SetActive(value: false);
		_canvasGroup = gameObject.GetComponent<CanvasGroup>();
		_canvasGroup.alpha = 0f;
	}

	public override bool OpenForm(EventData e)
	{
		ShowAdsButton.gameObject.SetActive(value: true);
		// Connectivity is checked immediately instead of waiting for the first timed check in
		// Update.
		ShowAdsButton.GetComponent<InternetReqButtonControl>().CheckInternetState();
		_parameter = (string)e.Data["parameter"];
        // The rabbits shown here are hidden again in Hide.
        EventData eventData = new EventData("OnCockyRabbitsNeededEvent");
        eventData.Data["state_needed"] = "show";
        Singleton<GameManager>.Instance.EventManager.CallOnCockyRabbitsNeededEvent(eventData);
		return true;
	}

	public override bool EscapeOnClick()
	{
		if (_isHiding)
		{
			return true;
		}
		ButtonHomeOnClick();
		return true;
	}

	public void ButtonShowAdsOnClick()
	{
		// Music and sound are zeroed before the video starts; OnRewardedClosed restores them from
		// the player's settings.
		MusicManager.setMusicVolume(0f);
		MusicManager.setSoundVolume(0f);

        Singleton<GameManager>.Instance.Ads.ShowRewarded();
	}

	public void OnRewardedClosed(EventData e)
	{
        MusicManager.setMusicVolume(Singleton<GameManager>.Instance.Player.MusicVolume);
        MusicManager.setSoundVolume(Singleton<GameManager>.Instance.Player.SoundVolume);
        Debug.Log("Closed rewarded ads");
		// The popup's visibility tells which video just closed: hidden means the first, shown
		// means the second.
		if (!MoreAdsPopup.activeSelf)
		{
			Singleton<GameManager>.Instance.Player.AddLives(Consts.LIVES_REWARD_FIRSTVIDEO);

            // If no second video is ready, the window closes right after the first reward.
            if (Singleton<GameManager>.Instance.Ads.IsRewardedVideoReady())
            {
                ShowAdsButton.gameObject.SetActive(value: false);
				MoreAdsPopup.SetActive(value: true);
            }
            else
            {
                MoreAdsOkButtonOnClick();
            }
		}
		else
		{
			OnlyNowBadge.SetActive(value: false);

			Singleton<GameManager>.Instance.Player.AddLives(Consts.LIVES_REWARD_SECONDVIDEO);

            MoreAdsOkButtonOnClick();
		}
	}

	public void MoreAdsOkButtonOnClick()
	{
		Hide();
	}

	public void ButtonShowMoreAdsOnClick()
	{
		// The second-video button is disabled after one press per showing; Show re-enables it.
		ShowMoreAdsButton.GetComponent<Button>().interactable = false;
        MusicManager.setMusicVolume(0f);
        MusicManager.setSoundVolume(0f);

        Singleton<GameManager>.Instance.Ads.ShowRewarded();
	}

	public void ButtonHomeOnClick()
	{
		Hide();
	}

	public void ButtonLivesShopOnClick()
	{
		EventData eventData = new EventData("OnOpenFormNeededEvent");
		eventData.Data["form"] = UIConsts.FORM_ID.LIVES_SHOP_WINDOW;
		eventData.Data["scene"] = "main_menu";
		Singleton<GameManager>.Instance.EventManager.CallOnOpenFormNeededEvent(eventData);
	}

	private void Start()
	{
		ReInit();
	}

	public override void Show()
	{
        OnlyNowBadge.SetActive(value: true);
        ShowMoreAdsButton.GetComponent<Button>().interactable = true;
        MoreAdsPopup.SetActive(value: false);
        // This pairs with the unsubscribe in Hide. A second Show without a Hide in between adds
        // the handler again, so it would run twice per closed video.
        EventManager.OnRewardedVideoClosedEvent += OnRewardedClosed;
        MoreAdsPopup.SetActive(value: false);

        additionalLivesButton.gameObject.SetActive(false);
        LivesCounter.gameObject.SetActive(false);
        
        myRect.anchoredPosition3D = UIConsts.STOP_POSITION;
		_canvasGroup.interactable = false;
        // Alpha is forced to 0 so every showing fades in from fully transparent.
        _canvasGroup.alpha=0;
		_isHiding = true;
		Active = false;
		LeanTween.value(gameObject, _canvasGroup.alpha, 1f, UIConsts.SHOW_TWEEN_TIME).setOnUpdate(delegate (float val)
		{
			_canvasGroup.alpha = val;
		}).setOnComplete((System.Action)delegate
		{
			_isHiding = false;
			Active = true;
			_canvasGroup.interactable = true;
			OnShowed();
		});
    }

    public override void Hide()
	{
		// The handler is unsubscribed first, so a video that closes during the fade-out grants
		// nothing.
		EventManager.OnRewardedVideoClosedEvent -= OnRewardedClosed;
        EventData eventData = new EventData("OnCockyRabbitsNeededEvent");
        eventData.Data["state_needed"] = "hide";
        Singleton<GameManager>.Instance.EventManager.CallOnCockyRabbitsNeededEvent(eventData);
        MusicManager.setMusicVolume(Singleton<GameManager>.Instance.Player.MusicVolume,1);
        Singleton<GameManager>.Instance.EventManager.CallOnHideWindowEvent();
		_isHiding = true;
		_canvasGroup.interactable = false;
		LeanTween.value(gameObject, _canvasGroup.alpha, 0f, UIConsts.HIDE_TWEEN_TIME).setOnUpdate(delegate (float val)
		{
			_canvasGroup.alpha = val;
		}).setOnComplete((System.Action)delegate
		{
			gameObject.SetActive(value: false);
			Active = false;
			_isHiding = false;
		});
	}

	private void Update()
	{
		TryClickedOutside();
		_checkInternetTimer += Time.deltaTime;
		// At 60 fps the timer passes 1 after about 61 frames, then resets to 0 for the next check.
		if (_checkInternetTimer > 1f)
		{
			_checkInternetTimer = 0f;
			InternetReqButtonControl component = ShowAdsButton.GetComponent<InternetReqButtonControl>();
			// Unity's bool conversion also treats a destroyed component as absent.
			if ((bool)component)
			{
				component.CheckInternetState();
			}
		}
	}

	protected override void OnClickedOutside()
	{
		// A click outside the window closes it the same way as the home button.
		ButtonHomeOnClick();
	}
}
