using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using MELDENEX;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Play
{
    /// <summary>
    /// Unity's part: loads the scenes, runs frames, feeds typed input to the game and prints the
    /// screen. All state is static and Start resets it, so tests can drive the game the same way.
    /// </summary>
    public static class Host
    {
        const float SETTLE_TIME = 0.5f;
        const float START_TIMEOUT = 30f;

        static bool _running;

        /// <summary>Resets the engine, loads the loading scene and runs until the main menu shows.</summary>
        public static string Start()
        {
            Quit();
            _running = true;
            EngineLoop.Reset();
            Ui.Reset();
            GameSceneBuilder.Reset();
            ResetGameStatics();
            Screen.SetResolution(1080, 1920, false);
            SceneManager.Register(GameFlow.LOADING_SCENE, LoadingSceneBuilder.Build);
            SceneManager.Register(GameFlow.SceneToTransit, GameSceneBuilder.Build);
            SceneManager.LoadScene(GameFlow.LOADING_SCENE);

            var sb = new StringBuilder();
            string shown = null;
            for (float t = 0f; t < START_TIMEOUT && !MainMenuShown(); t += EngineLoop.FixedDelta) {
                EngineLoop.Frame();
                // Read even after the scene change destroyed it, so the last percent shows too.
                Text progress = LoadingSceneBuilder.ProgressText;
                if ((object)progress != null && progress.text != shown) {
                    shown = progress.text;
                    sb.AppendLine("Loading " + shown);
                }
            }
            EngineLoop.Run(SETTLE_TIME);
            sb.Append(ScreenPrinter.Show());
            return sb.ToString();
        }

        /// <summary>Runs one typed command and returns what it prints.</summary>
        public static string Execute(string command)
        {
            string[] a = command.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (a.Length == 0) return "";
            try {
                switch (a[0]) {
                    case "show":
                        return ScreenPrinter.Show();
                    case "wait":
                        EngineLoop.Run(F(a, 1));
                        return "";
                    case "press":
                        Mouse(SlotScreen(I(a, 1), I(a, 2)), true);
                        break;
                    case "release":
                        Mouse(SlotScreen(I(a, 1), I(a, 2)), false);
                        break;
                    case "tap":
                        Tap(SlotScreen(I(a, 1), I(a, 2)));
                        break;
                    case "drag":
                        Drag(SlotScreen(I(a, 1), I(a, 2)), SlotScreen(I(a, 3), I(a, 4)));
                        break;
                    case "click":
                        int shared = Services.ShareService.Sent.Count;
                        string err = Click(string.Join(" ", a.Skip(1)));
                        if (err != null) return err + "\n";
                        EngineLoop.Run(SETTLE_TIME);
                        // The share sheet shows what the game handed it.
                        return string.Concat(Services.ShareService.Sent.Skip(shared).Select(t => "shared: " + t + "\n"));
                    case "esc":
                        Input.PressKey(KeyCode.Escape);
                        EngineLoop.Frame();
                        break;
                    default:
                        return "commands: show | wait <s> | press/release/tap <x> <y> | drag <x1> <y1> <x2> <y2> | click <name> | esc\n";
                }
                EngineLoop.Run(SETTLE_TIME);
                return "";
            }
            catch (Exception e) {
                return "error: " + e.GetType().Name + ": " + e.Message + "\n";
            }
        }

        /// <summary>Unity's application quit: OnApplicationQuit on every behaviour (the game saves there); once a start.</summary>
        public static void Quit()
        {
            if (!_running) return;
            _running = false;
            foreach (MonoBehaviour mb in EngineLoop.AllObjects.SelectMany(g => g.GetComponents<MonoBehaviour>()).ToList())
                mb.GetType().GetMethod("OnApplicationQuit", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(mb, null);
        }

        static void ResetGameStatics()
        {
            // A new run starts with no subscribers, as a fresh process would.
            foreach (FieldInfo f in typeof(EventManager).GetFields(BindingFlags.Static | BindingFlags.NonPublic))
                if (f.FieldType == typeof(EventController.MethodContainer)) f.SetValue(null, null);
            TutorPopup.NEEDED_A = new BoardPos(-1, -1);
            TutorPopup.NEEDED_B = new BoardPos(-1, -1);
            TutorPopup.IS_BLOCKED_BY_BLOCKER = false;
            TutorPopup.BOOSTER_TO_CLICK = EBoosterType.None;
            QueuePanel.QueueHighlighted = false;
            LivesPanel.CurrentAmount = 0;
            LivesPanel.NeedTimerUpdate = false;
            LivesPanel.LastSeconds = 0;
            GameBoard.GameType = EGameType.None;
            GameFlow.SceneToTransit = UIConsts.SCENE_ID.GAME_SCENE_WEBGL.ToString();
            GameFlow.DenyHideClickCatcher = false;
        }

        static bool MainMenuShown()
        {
            GameManager gm = GameManager.Instance;
            return gm != null && gm.Player != null && gm.CurrentMenu == UISetType.MainMenu
                && GameSceneBuilder.MainMenu != null && GameSceneBuilder.MainMenu.activeInHierarchy;
        }

        static string DrawOrder(GameObject go)
        {
            string key = "";
            for (Transform t = go.transform; t.parent != null; t = t.parent) key = t.GetSiblingIndex().ToString("D4") + "." + key;
            return key;
        }

        static int I(string[] a, int i) => int.Parse(a[i], CultureInfo.InvariantCulture);
        static float F(string[] a, int i) => float.Parse(a[i], CultureInfo.InvariantCulture);

        /// <summary>The screen point at the centre of board slot (x, y).</summary>
        static Vector3 SlotScreen(int x, int y)
        {
            Vector3 world = Vector3.zero;
            GameBoard.SlotPos(ref world, x, y);
            return Camera.main.WorldToScreenPoint(world);
        }

        static void Mouse(Vector3 screen, bool pressed)
        {
            EventSystem.PointerOverUI = false;
            Input.SetMouse(screen, pressed);
            EngineLoop.Frame();
        }

        static void Tap(Vector3 screen)
        {
            Mouse(screen, true);
            Mouse(screen, false);
        }

        /// <summary>Presses at one point, moves frame by frame to the other and releases there.</summary>
        static void Drag(Vector3 from, Vector3 to)
        {
            const int STEPS = 10;
            Mouse(from, true);
            for (int i = 1; i <= STEPS; i++) Mouse(Vector3.Lerp(from, to, i / (float)STEPS), true);
            Mouse(to, false);
        }

        /// <summary>
        /// Clicks the active object of that name: a Button's onClick as a player's click would, or
        /// a mouse tap at its screen position (map level buttons are read by a raycast).
        /// </summary>
        static string Click(string name)
        {
            // Of several with that name, the one drawn on top (last in hierarchy order).
            GameObject go = EngineLoop.AllObjects.Where(o => o.name == name && o.activeInHierarchy)
                .OrderBy(o => o.GetComponent<Button>() != null).ThenBy(DrawOrder, StringComparer.Ordinal).LastOrDefault();
            if (go == null) return "no active object named '" + name + "'";
            for (Transform t = go.transform; t != null; t = t.parent) {
                CanvasGroup group = t.GetComponent<CanvasGroup>();
                if (group != null && !group.blocksRaycasts) return "'" + name + "' takes no clicks";
            }
            Button button = go.GetComponent<Button>();
            if (button != null) {
                if (!button.IsInteractable()) return "'" + name + "' is not interactable";
                EventSystem.PointerOverUI = true;
                button.OnPointerClick(new PointerEventData(EventSystem.current));
                EngineLoop.Frame();
                return null;
            }
            Tap(Camera.main.WorldToScreenPoint(go.transform.position));
            return null;
        }
    }
}
