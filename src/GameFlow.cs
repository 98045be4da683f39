using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The UI manager: opens the windows that OnOpenFormNeededEvent names, keeps the open ones for
/// IsSomeWindow and Escape, and shows the UI set that OnUISwitchNeededEvent names.
/// </summary>
public class GameFlow : MonoBehaviour
{
    /// <summary>The scene the loading scene loads.</summary>
    public static string SceneToTransit = UIConsts.SCENE_ID.GAME_SCENE_WEBGL.ToString();
    public const string LOADING_SCENE = "Loading";

    /// <summary>While true, HideClicksCatcher leaves the catcher shown.</summary>
    public static bool DenyHideClickCatcher = false;

    /// <summary>Forms[i] is the form that Windows[i] shows.</summary>
    public UIConsts.FORM_ID[] Forms;
    public BaseUIController[] Windows;

    // The UI sets; an object may belong to several.
    public GameObject[] MainMenuUI;
    public GameObject[] LeveledGameUI;
    public GameObject[] EndlessGameUI;

    /// <summary>Blocks clicks behind the windows while any is open.</summary>
    public GameObject ClicksCatcher;
    public Camera UICamera;

    // In opening order; a window counts as open until it deactivates itself at the end of Hide.
    private List<BaseUIController> _openWindows = new List<BaseUIController>();

    void Awake()
    {
        EventManager.OnOpenFormNeededEvent += OnOpenFormNeeded;
        EventManager.OnUISwitchNeededEvent += OnUISwitchNeeded;
    }

    void OnDestroy()
    {
        EventManager.OnOpenFormNeededEvent -= OnOpenFormNeeded;
        EventManager.OnUISwitchNeededEvent -= OnUISwitchNeeded;
    }

    void Start()
    {
        Singleton<GameManager>.Instance.CurrentMenu = UISetType.MainMenu;
        EventData eventData = new EventData("OnUISwitchNeededEvent");
        eventData.Data["setid"] = UISetType.MainMenu;
        Singleton<GameManager>.Instance.EventManager.CallOnUISwitchNeededEvent(eventData);
    }

    void Update()
    {
        if (_openWindows.RemoveAll(w => !w.gameObject.activeSelf) > 0)
            PlaceClicksCatcher();

        if (!Input.GetKeyDown(KeyCode.Escape))
            return;

        if (_openWindows.Count > 0 && _openWindows[_openWindows.Count - 1].EscapeOnClick())
            return;

        // With no window, Escape leaves a running game for the level map (GoHome saves an endless board).
        UISetType menu = Singleton<GameManager>.Instance.CurrentMenu;
        GameBoard game = Singleton<GameManager>.Instance.Game;
        if ((menu == UISetType.LeveledGame || menu == UISetType.EndlessGame) && !game.IsLoose())
            game.GoHome();
    }

    private void OnOpenFormNeeded(EventData e)
    {
        BaseUIController window = Windows[Array.IndexOf(Forms, (UIConsts.FORM_ID)e.Data["form"])];
        window.gameObject.SetActive(true);
        if (!window.OpenForm(e))
        {
            window.gameObject.SetActive(false);
            return;
        }

        _openWindows.Remove(window);
        _openWindows.Add(window);
        PlaceClicksCatcher();
        window.Show();

        EventData showEvent = new EventData("OnShowWindowEvent");
        showEvent.Data["form"] = e.Data["form"];
        Singleton<GameManager>.Instance.EventManager.CallOnShowWindowEvent(showEvent);
    }

    private void OnUISwitchNeeded(EventData e)
    {
        UISetType set = (UISetType)e.Data["setid"];
        Singleton<GameManager>.Instance.CurrentMenu = set;

        GameObject[] shown = new GameObject[0];
        if (set == UISetType.MainMenu)
            shown = MainMenuUI;
        else if (set == UISetType.LeveledGame)
            shown = LeveledGameUI;
        else if (set == UISetType.EndlessGame)
            shown = EndlessGameUI;

        foreach (GameObject go in MainMenuUI.Concat(LeveledGameUI).Concat(EndlessGameUI))
            go.SetActive(shown.Contains(go));
    }

    /// <summary>Puts the catcher right under the top window, or hides it when none is open.</summary>
    private void PlaceClicksCatcher()
    {
        if (_openWindows.Count == 0)
        {
            HideClicksCatcher();
            return;
        }
        ClicksCatcher.SetActive(true);
        ClicksCatcher.transform.SetAsLastSibling();
        _openWindows[_openWindows.Count - 1].transform.SetAsLastSibling();
    }

    public bool IsSomeWindow()
    {
        return _openWindows.Exists(w => w.gameObject.activeSelf);
    }

    public bool IsTopWindow(BaseUIController window)
    {
        return _openWindows.Count > 0 && _openWindows[_openWindows.Count - 1] == window;
    }

    public Camera GetUICamera()
    {
        return UICamera;
    }

    public void HideClicksCatcher()
    {
        if (!DenyHideClickCatcher)
            ClicksCatcher.SetActive(false);
    }

    /// <summary>Loads the scene, through the loading scene when showLoading is set.</summary>
    public void TransitToScene(UIConsts.SCENE_ID scene, bool showLoading)
    {
        SceneToTransit = scene.ToString();
        SceneManager.LoadSceneAsync(showLoading ? LOADING_SCENE : SceneToTransit);
    }
}
