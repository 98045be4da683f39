using UnityEngine;

/// <summary>
/// The main menu. Its buttons open the game-mode window and the weekly-reward window.
/// </summary>
public class GameMenuUIController : MonoBehaviour
{
    public void ButtonPlayOnClick()
    {
        OpenForm(UIConsts.FORM_ID.GAME_MODE_WINDOW);
    }

    public void ButtonWeeklyRewardOnClick()
    {
        OpenForm(UIConsts.FORM_ID.WEEKLY_REWARD_WINDOW);
    }

    private void OpenForm(UIConsts.FORM_ID form)
    {
        EventData eventData = new EventData("OnOpenFormNeededEvent");
        eventData.Data["form"] = form;
        eventData.Data["scene"] = "main_menu";
        Singleton<GameManager>.Instance.EventManager.CallOnOpenFormNeededEvent(eventData);
    }
}
