/*
 * Handles the window shown when a level is lost. Opening it takes a life, and the player can
 * continue through rewarded videos or shop boosters, restart, or go home. The opening event
 * carries two loss reasons. Running out of moves lets videos add moves (MOVES_REWARD_FIRSTVIDEO,
 * then optionally MOVES_REWARD_SECONDVIDEO) before the game resumes. Having no possible pairs
 * makes a video return the life and restart the level instead. A continue gives the life back and
 * calls AddLiveCredit, paired with the RepayCredit call on each opening. Show and Hide add and
 * remove the rewarded-video handler and fade the CanvasGroup, with _isHiding set during both
 * fades.
 */
using UnityEngine;
using UnityEngine.UI;

public class LooseWindowUIController : BaseUIController
{
	public GameObject OnlyNowBadge;

	public UIButton ShowMoreAdsButton;

	public UIButton ShowAdsButton;

	public UIButton ShopButton;

	public Text LivesCounter;

	public Text CaptionLabel;

	public GameObject MoreAdsPopup;

	private CanvasGroup _canvasGroup;

	private bool _reasonOutOfMoves;

	private bool _reasonOutOfPossibleMoves;

	private float _checkInternetTimer;

	/// <summary>
	/// Moves collected from videos during this showing; ResumeGame receives them on continue.
	/// </summary>
	private int _movesEarned;

	protected override void Awake()
	{
		gameObject.SetActive(value: false);
		_canvasGroup = gameObject.GetComponent<CanvasGroup>();
		_canvasGroup.alpha = 0f;
	}

	public override bool OpenForm(EventData e)
	{
		// Every opening costs one life first; each continue path adds one back.
		Singleton<GameManager>.Instance.Player.RemoveLives(1);
		Singleton<GameManager>.Instance.Player.RepayCredit();
		// Both keys must hold boxed bools. If both are true, out-of-moves wins, and it decides the
		// caption and what a video rewards.
		_reasonOutOfMoves = (bool)e.Data["outofmoves"];
		_reasonOutOfPossibleMoves = (bool)e.Data["outofpossiblemoves"];
		if (_reasonOutOfMoves)
		{
			_reasonOutOfPossibleMoves = false;
		}
		if (_reasonOutOfMoves)
		{
			CaptionLabel.text = Localer.GetText("Loose.Caption");
		}
		else
		{
			CaptionLabel.text = Localer.GetText("Loose.CaptionNoPairs");
		}
        EventData eventData = new EventData("OnCockyRabbitsNeededEvent");
        eventData.Data["state_needed"] = "show";
        Singleton<GameManager>.Instance.EventManager.CallOnCockyRabbitsNeededEvent(eventData);

        // Per-loss state is reset here so moves and ad UI from an earlier loss do not carry over.
        _movesEarned = 0;
        _checkInternetTimer = 0f;
		// Each defeat offers the first video again.
		ShowAdsButton.gameObject.SetActive(value: true);
		MoreAdsPopup.SetActive(value: false);
		ShowMoreAdsButton.GetComponent<Button>().interactable = true;
		OnlyNowBadge.SetActive(value: true);
		return true;
	}

	public override bool EscapeOnClick()
	{
		// Escape is ignored during fades; otherwise it acts like home, which also leaves the level
		// through GoHome.
		if (_isHiding)
		{
			return true;
		}
		ButtonHomeOnClick();
		return true;
	}

	public void ButtonShowAdsOnClick()
	{
		Singleton<GameManager>.Instance.Ads.ShowRewarded();
	}

	public void OnRewardedClosed(EventData e)
	{
		Debug.Log("Closed rewarded ads");
		// No-pairs losses take this branch: the video returns the life taken at opening and
		// restarts the level instead of adding moves.
		if (_reasonOutOfPossibleMoves)
		{
			Singleton<GameManager>.Instance.Player.AddLives(1);
			ButtonRestartOnClick();
		}
		else if (!MoreAdsPopup.activeSelf)
		{
			// After the first video _movesEarned equals MOVES_REWARD_FIRSTVIDEO; after a second
			// video it is the sum of both rewards.
			_movesEarned += Consts.MOVES_REWARD_FIRSTVIDEO;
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
			_movesEarned += Consts.MOVES_REWARD_SECONDVIDEO;
			MoreAdsOkButtonOnClick();
		}
	}

	public void MoreAdsOkButtonOnClick()
	{
		Hide();
		// The life removed in OpenForm comes back with a credit, and the game resumes with every
		// move earned in this showing.
		Singleton<GameManager>.Instance.Player.AddLives(1);
		Singleton<GameManager>.Instance.Player.AddLiveCredit();
		Singleton<GameManager>.Instance.Game.ResumeGame(_movesEarned);
		Singleton<GameManager>.Instance.CurrentMenu = UISetType.LeveledGame;
		EventData eventData = new EventData("OnUISwitchNeededEvent");
        eventData.Data["setid"] = UISetType.LeveledGame;
        Singleton<GameManager>.Instance.EventManager.CallOnUISwitchNeededEvent(eventData);
	}

	public void ButtonShowMoreAdsOnClick()
	{
		ShowMoreAdsButton.GetComponent<Button>().interactable = false;
		Singleton<GameManager>.Instance.Ads.ShowRewarded();
	}

	public void ButtonHomeOnClick()
	{
		Hide();
		Singleton<GameManager>.Instance.Game.GoHome();
	}

	public void ButtonShopOnClick()
	{
		EventData eventData = new EventData("OnOpenFormNeededEvent");
		eventData.Data["form"] = UIConsts.FORM_ID.SHOP_WINDOW;
		eventData.Data["scene"] = "main_menu";
		eventData.Data["dont_hide_fader"] = "main_menu";
		// The shop calls OnShopWindowClosed when it hides, so this window can react to what was
		// bought.
		eventData.Data["hide_callback"] = new System.Action(OnShopWindowClosed);
        Singleton<GameManager>.Instance.EventManager.CallOnOpenFormNeededEvent(eventData);

        EventData rabbitsEventData = new EventData("OnCockyRabbitsNeededEvent");
        rabbitsEventData.Data["state_needed"] = "hide";
        Singleton<GameManager>.Instance.EventManager.CallOnCockyRabbitsNeededEvent(rabbitsEventData);
    }

	public void OnShopWindowClosed()
	{
		// Owning boosters at index 1 or 2 allows a continue: the life comes back with a credit,
		// and the game resumes with no extra moves.
		if ((Singleton<GameManager>.Instance.Player.BoostersAmount[2] > 0 || Singleton<GameManager>.Instance.Player.BoostersAmount[1] > 0))
		{
			Singleton<GameManager>.Instance.Player.AddLives(1);
			Singleton<GameManager>.Instance.Player.AddLiveCredit();

            Hide();
            Singleton<GameManager>.Instance.Game.ResumeGame();
            Singleton<GameManager>.Instance.CurrentMenu = UISetType.LeveledGame;
            EventData eventData = new EventData("OnUISwitchNeededEvent");
            eventData.Data["setid"] = UISetType.LeveledGame;
            Singleton<GameManager>.Instance.EventManager.CallOnUISwitchNeededEvent(eventData);
            return;
        }

        // Otherwise the rabbits hidden for the shop come back only if this window is still active.
        if (this.gameObject.activeSelf)
        {
            EventData rabbitsEventData = new EventData("OnCockyRabbitsNeededEvent");
            rabbitsEventData.Data["state_needed"] = "show";
            Singleton<GameManager>.Instance.EventManager.CallOnCockyRabbitsNeededEvent(rabbitsEventData);
        }
    }

	public void ButtonRestartOnClick()
	{
		_reasonOutOfPossibleMoves = true;
		Hide();
		Singleton<GameManager>.Instance.Game.RestartGame();
		Singleton<GameManager>.Instance.CurrentMenu = UISetType.LeveledGame;
		EventData eventData = new EventData("OnUISwitchNeededEvent");
        eventData.Data["setid"] = UISetType.LeveledGame;
        Singleton<GameManager>.Instance.EventManager.CallOnUISwitchNeededEvent(eventData);
	}

	private void Start()
	{
		ReInit();
	}

	public override void Show()
	{
		// The handler is added on each Show and removed in Hide, so video rewards apply only while
		// this window is showing.
		EventManager.OnRewardedVideoClosedEvent += OnRewardedClosed;
		myRect.anchoredPosition3D = UIConsts.STOP_POSITION;
		_canvasGroup.interactable = false;
        // Alpha is forced to 0 so each loss fades in from fully transparent.
        _canvasGroup.alpha = 0;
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
		// The handler is removed before the fade starts, so a video that closes later has no
		// effect here.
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
			// The object is deactivated only once the fade-out completes.
			gameObject.SetActive(value: false);
			Active = false;
			_isHiding = false;
		});
	}

	private void Update()
	{
	}
}
