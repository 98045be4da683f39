/*
 * A popup for choosing a game mode. On opening it rescales and shows either the endless-mode
 * button or its locked copy, depending on a saved level state. Choosing levelled play hides it and
 * raises an event asking for the level selection form. Choosing endless play switches the UI and
 * starts a new game. The close button, Escape and clicks outside all hide it.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameModeWindowUIController : BaseUIController
{

    public GameObject ButtonLeveledGame;
    public GameObject ButtonEndlessGame;
    public GameObject ButtonEndlessGameLocked;

    protected override void Awake()
    {
        ReInit();
        // The window starts hidden after ReInit and is shown later through OpenForm.
        gameObject.SetActive(false);
    }

    public override bool OpenForm(EventData e)
    {
        TryRescale();
        Refill();
        return true;
    }

    private void Refill()
    {
        // Endless play counts as unlocked once the level state at index UNLOCK_ENDLES_AFTER+1 is
        // not locked. Exactly one of the two endless buttons is then active.
        bool endlessUnloced =
            !Singleton<GameManager>.Instance.Player.LevelsStates[Consts.UNLOCK_ENDLES_AFTER+1].Locked;
        ButtonEndlessGame.SetActive(endlessUnloced);
        ButtonEndlessGameLocked.SetActive(!endlessUnloced);
    }

    #region Input

    void Update()
    {
        TryClickedOutside();
    }

    public override bool EscapeOnClick()
    {
        // Escape pressed while the window is already hiding does nothing more.
        if (_isHiding) return true;
        Hide();
        return true;
    }

    #endregion

    #region Buttons

    public void ButtonCloseOnClick()
    {
        Hide();
    }

    public void ButtonLeveledGameOnClick()
    {
        Hide();
        
        EventData eventData = new EventData("OnOpenFormNeededEvent");
        eventData.Data["form"] = UIConsts.FORM_ID.LEVEL_SELECTION_WINDOW_NEW;
        eventData.Data["scene"] = UISetType.MainMenu;

        Singleton<GameManager>.Instance.EventManager.CallOnOpenFormNeededEvent(eventData);
    }

    public void ButtonEndlessGameOnClick()
    {
        Hide();
        
        // CurrentMenu is set before the UI switch event is raised. The board is force-cleared
        // before PlayGame so the endless game starts empty.
        Singleton<GameManager>.Instance.CurrentMenu = UISetType.EndlessGame;

        EventData evtData = new EventData("OnUISwitchNeededEvent");
        evtData.Data["setid"] = UISetType.EndlessGame;
        Singleton<GameManager>.Instance.EventManager.CallOnUISwitchNeededEvent(evtData);

        Singleton<GameManager>.Instance.Game.ClearBoardForce();
        Singleton<GameManager>.Instance.Game.PlayGame();
    }
    
    public void ButtonEndlessGameLockedOnClick()
    {
    }

    #endregion

    protected override void OnClickedOutside()
    {
        ButtonCloseOnClick();
    }
}
