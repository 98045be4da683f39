using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Play
{
    /// <summary>The main menu UI set and the lives panel it shares with the map.</summary>
    public static class MenuBuilder
    {
        /// <summary>World-space clouds drifting behind the menu; part of the main menu UI set.</summary>
        public static GameObject Clouds;

        public static GameMenuUIController Build(Transform canvas)
        {
            Clouds = Ui.Root("MenuClouds");
            Clouds.Add<MainMenuClouds>(c => {
                c.YPositions = new List<float> { 2f, 4f, 6f, 8f };
                c.CloudsPrefabs = Enumerable.Range(0, 3).Select(i => Cloud("menu_cloud_" + i, false)).ToList();
            });

            GameObject menu = Ui.Rect("MainMenu", canvas, 0f, 0f, 1080f, 1920f);
            var controller = menu.Add<GameMenuUIController>();
            Ui.Text("Title", menu.transform, "Rabbits and carrots", 0f, 600f);
            Ui.Button("Play", menu.transform, controller.ButtonPlayOnClick, "Play", 0f, -200f);
            Ui.Button("DailyBoxes", menu.transform, controller.ButtonDailyRewardsOnClick, "Prize boxes", 350f, -600f);

            Button weekly = Ui.Button("WeeklyReward", menu.transform, controller.ButtonWeeklyRewardOnClick, null, -350f, -600f);
            Text caption = Ui.Text("Caption", weekly.transform, "Daily bonus");
            Text timer = Ui.Text("Timer", weekly.transform);
            timer.gameObject.Add<DailyBonusButtonTimer>();
            timer.gameObject.SetActive(false);
            // Its own canvas lets a tutorial raise it over the clicks catcher.
            weekly.gameObject.Add<Canvas>();
            weekly.gameObject.Add<GraphicRaycaster>();
            weekly.gameObject.Add<DailyBonusButtonAnimator>(a => { a.ButtonCaptionText = caption; a.ButtonTimerText = timer; });

            LivesPanel(menu.transform, 0f, 850f, null);
            Ui.Text("FPS", menu.transform, "", 450f, 900f).gameObject.Add<fps>();
            GameObject counter = Ui.Rect("FPSCounter", menu.transform, 450f, 850f);
            counter.Add<FPSCounter>().fpsText = Ui.Text("Text", counter.transform);
            return controller;
        }

        /// <summary>A drifting cloud prefab, a sprite in the world or an image on the canvas.</summary>
        public static GameObject Cloud(string name, bool ui)
        {
            GameObject go = Ui.Prefab(name, ui);
            if (ui) go.Add<Image>().sprite = Ui.Sprite(name);
            else go.Add<SpriteRenderer>().sprite = Ui.Sprite(name);
            return go;
        }

        /// <summary>
        /// The lives panel: count, refill countdown and a plus button that opens the lives-for-ads window.
        /// The map's copy is a button itself that calls the map window's LivesPanelOnClick.
        /// </summary>
        public static LivesPanel LivesPanel(Transform parent, float x, float y, UnityEngine.Events.UnityAction onClick)
        {
            GameObject go = onClick != null
                ? Ui.Button("Lives", parent, onClick, null, x, y, 300f, 100f).gameObject
                : Ui.Rect("Lives", parent, x, y, 300f, 100f);
            CanvasGroup group = go.Group();
            Ui.Text("Label", go.transform, "lives:", -160f, 0f);
            GameObject count = go.RectChild("Count", -100f, 0f, 80f, 80f);
            Text amount = Ui.Text("Amount", count.transform);
            Text timerText = Ui.Text("Timer", go.transform, "", 40f, 0f);
            var panel = go.Add<LivesPanel>(p => { p.AmountText = amount; p.TimerText = timerText; p.CountGameObject = count; p.Group = group; });
            if (onClick == null) Ui.Button("LivesPlus", go.transform, panel.PlusButtonOnClick, "+", 150f, 0f, 60f, 60f);
            return panel;
        }
    }
}
