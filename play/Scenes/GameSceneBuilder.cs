using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Play
{
    /// <summary>
    /// The game scene: GameManager, the main camera, the event system, the UI canvas with the UI
    /// sets, windows and tutorial popup, the board and the level map, and GameFlow holding them.
    /// Objects are created in the order their Awake runs.
    /// </summary>
    public static class GameSceneBuilder
    {
        /// <summary>Orthographic sizes: the level map, and the menu and board (the board's 7 columns fill the width).</summary>
        public const float MAP_CAMERA_SIZE = 9.6f, BOARD_CAMERA_SIZE = 10f;

        public static GameObject MainMenu, Map;
        public static GameObject[] UiSets = new GameObject[0];
        public static BaseUIController[] Windows = new BaseUIController[0];

        /// <summary>Forgets the objects of an earlier start.</summary>
        public static void Reset()
        {
            MainMenu = Map = null;
            UiSets = new GameObject[0];
            Windows = new BaseUIController[0];
        }

        public static void Build()
        {
            Ui.Root("GameManager").Add<GameManager>();

            GameObject cameraGo = Ui.Root("Main Camera");
            cameraGo.tag = "MainCamera";
            cameraGo.transform.position = new Vector3(0f, 0f, -10f);
            Camera camera = cameraGo.Add<Camera>();
            camera.orthographicSize = BOARD_CAMERA_SIZE;
            cameraGo.Add<BoardCameraScaler>(s => { s._defaultCameraScale = MAP_CAMERA_SIZE; s._needCameraScale = BOARD_CAMERA_SIZE; });

            Ui.Root("EventSystem").Add<EventSystem>();

            // A screen-space canvas: one unit a pixel, centred on the screen.
            GameObject canvas = Ui.Root("UICanvas", true);
            canvas.transform.position = new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
            canvas.Add<Canvas>();
            Transform ct = canvas.transform;

            GameMenuUIController menu = MenuBuilder.Build(ct);
            MainMenu = menu.gameObject;
            GameBoard board = BoardBuilder.Build(ct, menu, MainMenu.transform.Find("WeeklyReward").gameObject);
            Map = MapBuilder.Build(camera);

            var flow = Ui.Root("GameFlow").Add<GameFlow>();
            WindowsBuilder.Build(flow, ct, Map, MainMenu);
            flow.ClicksCatcher = Ui.Image("ClicksCatcher", ct, "fader", 0f, 0f, 1080f, 1920f).gameObject.Inactive();
            flow.MainMenuUI = new[] { MainMenu, MenuBuilder.Clouds };
            flow.LeveledGameUI = new[] { BoardBuilder.GameHud, BoardBuilder.LeveledHud };
            flow.EndlessGameUI = new[] { BoardBuilder.GameHud, BoardBuilder.EndlessHud };
            // The canvas is screen space: GetUICamera gives no camera.
            flow.UICamera = null;

            UiSets = new[] { MainMenu, BoardBuilder.GameHud, BoardBuilder.LeveledHud, BoardBuilder.EndlessHud };
            Windows = flow.Windows;
        }
    }
}
