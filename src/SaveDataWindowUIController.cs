/*
 * Asks the player whether to keep the local save data or take the buffered user record before
 * saving. OpenWindowSavingData requests this form through the event manager, and each button's
 * handler saves through Settings.FastSave.
 */
using UnityEngine;
using UnityEngine.UI;

public class SaveDataWindowUIController : BaseUIController {
    public GameObject ButtonFacebook;
    public GameObject ButtonLocal;

    protected override void Awake() {
        ReInit();
        gameObject.SetActive(false);
    }

    public override bool OpenForm(EventData e) {
        TryRescale();
        return true;
    }

    public void OpenWindowSavingData() {
        EventData data = new EventData("OnOpenFormNeededEvent");
        data.Data["form"] = UIConsts.FORM_ID.SAVE_DATA_WINDOW;
        data.Data["scene"] = "main_menu";
        // This flag gets the same "main_menu" value as the scene entry.
        data.Data["dont_hide_fader"] = "main_menu";
        Singleton<GameManager>.Instance.EventManager.CallOnOpenFormNeededEvent(data);
    }

    public void ButtonRemoteSaveOnClick() {
        // The buffered user replaces the current one before FastSave, so the save writes the
        // buffered record. The app then moves to the WebGL game scene.
        Singleton<GameManager>.Instance.Settings.User = Singleton<GameManager>.Instance.Settings.buffData.User;
        Singleton<GameManager>.Instance.Settings.FastSave();
        Debug.Log("Successfully updated remote of saving data!Restart app!");
        Singleton<GameManager>.Instance.GameFlow.TransitToScene(UIConsts.SCENE_ID.GAME_SCENE_WEBGL, true);
    }

    public void ButtonLocalSaveOnClick() {
        // The window starts hiding before the save runs, and it does not change scene.
        Hide();
        Singleton<GameManager>.Instance.Settings.FastSave();
        Debug.Log("Successfully updated local of saving data!Restart app!");
    }
}
