/*
 * Drives the level-selection map window. Opening it hands the screen to the map with no other UI
 * set, and picking a level on the map closes the window and starts that level. OpenForm prepares
 * the map and its camera, then Show fades the window's CanvasGroup in; Hide disables the map and
 * fades the group out. The shared _isHiding flag is true during both fades, and EscapeOnClick
 * ignores the key while it is set. Level presses arrive through the static OnMapLevelClickedEvent,
 * which Awake subscribes and OnDestroy removes.
 */
using UnityEngine;
using UnityEngine.UI;

public class LevelSelectionWindowNewUIController : BaseUIController
{
	public Image Fader;

	public GameObject LevelSelectionMap;

	private MapScroller _mapScroller;

	private CanvasGroup _canvasGroup;

	public override bool OpenForm(EventData e)
	{
        // The menu is set to NoUi and the switch is broadcast so other UI sets give way to the map
        // before it is activated.
        Singleton<GameManager>.Instance.CurrentMenu = UISetType.NoUi;
        EventData eventData = new EventData("OnUISwitchNeededEvent");
        eventData.Data["setid"] = UISetType.NoUi;
        Singleton<GameManager>.Instance.EventManager.CallOnUISwitchNeededEvent(eventData);
        TryRescale();
		LevelSelectionMap.SetActive(true);
		// Button states are refreshed before scrolling because the scroll target is the last
		// opened level's button; only its y is used, so the camera moves vertically.
		_mapScroller.MapLevelsController.UpdateButtonsState();
		_mapScroller.ScrollCameraToPosition(_mapScroller.MapLevelsController.GetLastOpenedLevelButton().transform.position.y);
		return true;
	}

	protected override void Awake()
	{
		// The scroller is cached here because OpenForm, Hide and OnShowed all use it.
		_mapScroller = LevelSelectionMap.GetComponent<MapScroller>();
		// The window starts inactive and fully transparent so the first Show fades in from alpha
		// 0.
		gameObject.SetActive(value: false);
		_canvasGroup = gameObject.GetComponent<CanvasGroup>();
		_canvasGroup.alpha = 0f;
		EventManager.OnMapLevelClickedEvent += LevelButtonOnClick;
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		EventManager.OnMapLevelClickedEvent -= LevelButtonOnClick;
	}

	private void ButtonHomeOnClick()
	{
		// Hide runs first, so the map is disabled and the camera restored before the main menu
		// switch is broadcast.
		Hide();
		Singleton<GameManager>.Instance.CurrentMenu = UISetType.MainMenu;
		EventData eventData = new EventData("OnUISwitchNeededEvent");
		eventData.Data["setid"] = UISetType.MainMenu;
		Singleton<GameManager>.Instance.EventManager.CallOnUISwitchNeededEvent(eventData);
	}

	public void LivesPanelOnClick()
	{
		// The lives-for-ads offer opens only when the player has zero or fewer lives; with one or
		// more lives this does nothing.
		if (Singleton<GameManager>.Instance.Player.Lives <= 0)
		{
            EventData eventData = new EventData("OnOpenFormNeededEvent");
            eventData.Data["form"] = UIConsts.FORM_ID.LIVES_FOR_ADS_WINDOW;
            eventData.Data["parameter"] = string.Empty;
            eventData.Data["scene"] = "main_menu";
            eventData.Data["dont_hide_fader"] = "main_menu";
            Singleton<GameManager>.Instance.EventManager.CallOnOpenFormNeededEvent(eventData);
        }
    }

	public void LevelButtonOnClick(EventData e)
	{
		// Hide runs before the "level" entry is read, so an entry that is not a boxed int throws
		// after the window has already started hiding.
		Hide();

		int level = (int)e.Data["level"];
		Singleton<GameManager>.Instance.Player.CurrentLevel = level;
		Singleton<GameManager>.Instance.CurrentMenu = UISetType.LeveledGame;
		EventData eventData = new EventData("OnUISwitchNeededEvent");
        eventData.Data["setid"] = UISetType.LeveledGame;
        Singleton<GameManager>.Instance.EventManager.CallOnUISwitchNeededEvent(eventData);
		// The board is force-cleared before the chosen level starts.
		Singleton<GameManager>.Instance.Game.ClearBoardForce();
		Singleton<GameManager>.Instance.Game.PlayLeveledGame(true);
	}

	protected override void OnShowed()
	{
		// Map dragging turns on only after the fade-in completes, and Hide turns it off again.
		_mapScroller.SetDragEnabled(enabled: true);
	}

	public override void Show()
	{
		// A fade-out still running would hide the window again when it completes.
		LeanTween.cancel(gameObject);
        myRect.anchoredPosition3D = UIConsts.STOP_POSITION;
        _canvasGroup.interactable = false;
		// The window counts as hiding while it fades in, so escape presses are ignored until it
		// becomes interactable.
		_isHiding = true;
		Active = false;
		// The fade starts from the current alpha, so a Show that interrupts a fade-out continues
		// from partial opacity, for example 0.4 up to 1 over SHOW_TWEEN_TIME.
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
		// The map and camera are reset at once, before the fade-out begins.
		LevelSelectionMap.SetActive(value: false);

		_mapScroller.RestoreCameraPosition();
		_mapScroller.SetDragEnabled(enabled: false);
		_isHiding = true;
		_canvasGroup.interactable = false;
		Singleton<GameManager>.Instance.EventManager.CallOnHideWindowEvent();
		LeanTween.value(gameObject, _canvasGroup.alpha, 0f, UIConsts.HIDE_TWEEN_TIME).setOnUpdate(delegate (float val)
		{
			_canvasGroup.alpha = val;
		}).setOnComplete((System.Action)delegate
		{
			// The object is deactivated only when the fade finishes, so a Show that cancels this
			// tween leaves it active.
			gameObject.SetActive(value: false);
			Active = false;
			_isHiding = false;
		});
    }

	public void QuestsButtonOnClick()
	{
		EventData eventData = new EventData("OnOpenFormNeededEvent");
		eventData.Data["form"] = UIConsts.FORM_ID.TROPHIES_WINDOW;
		eventData.Data["scene"] = "main_menu";
		Singleton<GameManager>.Instance.EventManager.CallOnOpenFormNeededEvent(eventData);
	}

	public override bool EscapeOnClick()
	{
		Debug.Log("EscapeOnClick =" + _isHiding);
		// Escape always reports true. During a fade it is swallowed; otherwise it acts like the
		// home button.
		if (_isHiding)
		{
			return true;
		}
		ButtonHomeOnClick();
		return true;
	}
}
