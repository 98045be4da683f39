/*
 * Each main-menu button raises OnOpenFormNeededEvent with the form to open, and GameFlow's handler
 * opens and shows that window.
 */
using UnityEngine;

/// <summary>
/// The main menu. Its buttons open the game-mode, weekly-reward and daily prize-box windows.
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

    public void ButtonDailyRewardsOnClick()
    {
        OpenForm(UIConsts.FORM_ID.DAILY_REWARDS_WINDOW);
    }

    private void OpenForm(UIConsts.FORM_ID form)
    {
        EventData eventData = new EventData("OnOpenFormNeededEvent");
        eventData.Data["form"] = form;
        // Every request from here tags its origin as "main_menu" under "scene", next to the form
        // id under "form".
        eventData.Data["scene"] = "main_menu";
        Singleton<GameManager>.Instance.EventManager.CallOnOpenFormNeededEvent(eventData);
    }
}
