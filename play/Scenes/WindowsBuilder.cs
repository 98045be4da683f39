/*
 * Builds every game window under the canvas, one method per window, in a fixed order. Each window
 * goes through Window<T>, which appends its form id and its controller to two parallel static
 * lists, so entry i of one belongs to entry i of the other; Build then copies both lists into the
 * flow's Forms and Windows arrays. The static fields are only meaningful during a Build call,
 * because every helper reads _canvas and appends to the lists. Each window object is a later
 * sibling than the ones built before it, so later windows draw above earlier ones. Loose and
 * LivesForAds return their root objects so that LivesShop can hold references to them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MELDENEX;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Play
{
    /// <summary>
    /// The windows under the UI canvas, each with its texts, its buttons wired to its public methods
    /// and the objects it reads; GameFlow gets them paired with their forms.
    /// </summary>
    public static class WindowsBuilder
    {
        /// <summary>
        /// Parent of every window; Build must set it before any window helper runs.
        /// </summary>
        static Transform _canvas;
        /// <summary>
        /// Kept in step with _windows: Window&lt;T&gt; adds to both lists in the same call, so the
        /// form at index i is the form of the window at index i.
        /// </summary>
        static List<UIConsts.FORM_ID> _forms;
        static List<BaseUIController> _windows;

        /// <summary>
        /// Build recreates both lists, so calling it again starts from empty lists instead of
        /// appending to the previous run's windows.
        /// </summary>
        public static void Build(GameFlow flow, Transform canvas, GameObject map, GameObject mainMenu)
        {
            _canvas = canvas;
            _forms = new List<UIConsts.FORM_ID>();
            _windows = new List<BaseUIController>();

            GameMode();
            LevelSelection(map);
            GameObject loose = Loose();
            LeveledStatistic();
            GameObject livesForAds = LivesForAds();
            // LivesShop must come after Loose and LivesForAds, since it stores their root objects;
            // moving it earlier would leave it with nothing to pass.
            LivesShop(loose, livesForAds, mainMenu);
            Shop();
            Statistic();
            Trophies();
            WeeklyReward();
            DailyRewards();
            SaveData();

            // ToArray hands the flow its own arrays, so the pairing is fixed at this point.
            flow.Forms = _forms.ToArray();
            flow.Windows = _windows.ToArray();
        }

        /// <summary>
        /// Creates a centred rect of w by h on the canvas with a CanvasGroup and an optional title,
        /// adds the controller, and registers the pair. The controller is added after the title
        /// text exists.
        /// </summary>
        static T Window<T>(string name, UIConsts.FORM_ID form, string title, float w = 900f, float h = 1300f) where T : BaseUIController
        {
            GameObject go = Ui.Rect(name, _canvas, 0f, 0f, w, h);
            go.Group();
            // The title sits 80 units below the top edge; with the default height of 1300 that is
            // y = 650 - 80 = 570.
            if (title != null) Ui.Text("Title", go.transform, title, 0f, h / 2f - 80f);
            var window = go.Add<T>();
            _forms.Add(form);
            _windows.Add(window);
            return window;
        }

        /// <summary>
        /// Every button in this file goes through here, so each one takes Ui.Button's default 300
        /// by 120 size unless it is resized afterwards.
        /// </summary>
        static Button B(string name, Transform parent, UnityAction action, string caption, float x = 0f, float y = 0f) =>
            Ui.Button(name, parent, action, caption, x, y);

        /// <summary>A button with the UIButton behaviour that windows switch off.</summary>
        static UIButton UB(string name, Transform parent, UnityAction action, string caption, float x = 0f, float y = 0f) =>
            B(name, parent, action, caption, x, y).gameObject.Add<UIButton>();

        /// <summary>
        /// Returns the added component rather than the button, so a caller that needs the Button
        /// must keep it before calling this, as LivesShop and Shop do.
        /// </summary>
        static T With<T>(this Button b) where T : Component => b.gameObject.Add<T>();

        static void GameMode()
        {
            var w = Window<GameModeWindowUIController>("GameModeWindow", UIConsts.FORM_ID.GAME_MODE_WINDOW, "Game mode");
            Transform t = w.transform;
            B("Close", t, w.ButtonCloseOnClick, "X", 380f, 580f);
            w.ButtonLeveledGame = B("Levels", t, w.ButtonLeveledGameOnClick, "Levels", 0f, 200f).gameObject;
            // Endless and EndlessLocked are placed at the same spot, 0, -100, so they overlap on
            // screen.
            w.ButtonEndlessGame = B("Endless", t, w.ButtonEndlessGameOnClick, "Endless", 0f, -100f).gameObject;
            // The caption shows the constant plus one; a constant of 9 would read "opens after
            // level 10".
            w.ButtonEndlessGameLocked = B("EndlessLocked", t, w.ButtonEndlessGameLockedOnClick,
                "Endless (opens after level " + (Consts.UNLOCK_ENDLES_AFTER + 1) + ")", 0f, -100f).gameObject;
        }

        static void LevelSelection(GameObject map)
        {
            // The map window fills the whole 1080 by 1920 screen and is built without a title.
            var w = Window<LevelSelectionWindowNewUIController>("LevelSelectionWindow", UIConsts.FORM_ID.LEVEL_SELECTION_WINDOW_NEW, null, 1080f, 1920f);
            Transform t = w.transform;
            w.LevelSelectionMap = map;
            // The fader covers the full screen and starts switched off.
            w.Fader = Ui.Image("Fader", t, null, 0f, 0f, 1080f, 1920f);
            w.Fader.gameObject.SetActive(false);
            // The clouds here are canvas images (Cloud with ui true), limited to 900 at the top
            // and to ±700 at the sides.
            t.gameObject.RectChild("Clouds", 0f, 0f, 1080f, 1920f).Add<LevelSelectionClouds>(c => {
                c.TopLimit = 900; c.LeftLimit = -700; c.RightLimit = 700;
                c.CloudsPrefabs = Enumerable.Range(0, 3).Select(i => MenuBuilder.Cloud("map_cloud_" + i, true)).ToList();
            });
            B("Home", t, () => w.EscapeOnClick(), "Home", -400f, 860f);
            // Passing a click action makes the whole lives panel a button that calls the map
            // window, and the panel's own plus button is left out.
            MenuBuilder.LivesPanel(t, 0f, 860f, w.LivesPanelOnClick);
            B("Quests", t, w.QuestsButtonOnClick, "Trophies", 400f, 860f);
            LevelList(t);
        }

        /// <summary>
        /// The paged level list over the map: twelve level buttons a page, page dots, and a button
        /// per page; "List" shows it at the current level's page.
        /// </summary>
        static void LevelList(Transform window)
        {
            // The view's origin is its left edge, where Unity anchors the pages' strip; the strip
            // starts at the view's top left corner.
            GameObject panel = Ui.Rect("LevelList", window, -500f, 0f, 1000f, 1400f);
            panel.GetComponent<RectTransform>().pivot = new Vector2(0f, 0.5f);
            GameObject content = panel.RectChild("Pages", 0f, 600f, 1000f, 1200f);
            // The top pivot makes the pages' strip hang down from its anchored point.
            content.GetComponent<RectTransform>().pivot = new Vector2(0f, 1f);
            panel.Add<ScrollRect>().content = content.GetComponent<RectTransform>();
            var list = panel.Add<LevelSelectionButtons>();
            list.PagesProgressContainer = panel.RectChild("PageDots", 500f, -650f, 400f, 40f).GetComponent<RectTransform>();
            list.PagesProgressOn = Ui.Sprite("page_dot_on");
            list.PagesProgressOff = Ui.Sprite("page_dot_off");
            // Ceiling division gives enough pages for all levels. For example, with 50 levels and
            // 12 buttons a page, (50 + 11) / 12 = 5 pages.
            int pages = (Consts.LEVELS_COUNT + LevelPage.BUTTONS_COUNT - 1) / LevelPage.BUTTONS_COUNT;
            for (int p = 0; p < pages; p++) {
                GameObject pageGo = content.RectChild("Page" + (p + 1), 0f, 0f, 1000f, 1200f);
                var page = pageGo.Add<LevelPage>();
                page.Buttons = new List<LevelButton>();
                for (int i = 0; i < LevelPage.BUTTONS_COUNT; i++) {
                    // Level numbers are global and 1-based: the first button of the second page (p
                    // = 1, i = 0) gets BUTTONS_COUNT + 1.
                    int n = p * LevelPage.BUTTONS_COUNT + i + 1;
                    // Three columns at x = -300, 0, 300, and rows 300 apart going down from y =
                    // 450. For example, i = 4 gives column 1 and row 1, so x = 0 and y = 150.
                    GameObject go = pageGo.RectChild("Level" + n, -300f + (i % 3) * 300f, 450f - (i / 3) * 300f, 200f, 200f);
                    var button = go.Add<LevelButton>();
                    button.NumberText = Ui.Text("Number", go.transform);
                    button.LockedIcon = Ui.Image("Locked", go.transform).gameObject;
                    button.PassedIcon = Ui.Image("Passed", go.transform).gameObject;
                    go.GetComponent<Button>().onClick.AddListener(button.OnClick);
                    // The level starts and the list closes.
                    go.GetComponent<Button>().onClick.AddListener(() => panel.SetActive(false));
                    page.Buttons.Add(button);
                }
                // The loop variable is copied so that each page button's closure keeps its own
                // page. A for-loop variable is shared across iterations, so capturing p directly
                // would make every button use the final value.
                int index = p;
                // Page buttons line up along y = -600 from x = 50 in steps of 110 (p = 2 gives x =
                // 270). They are shrunk to 100 by 80 after creation, which overrides B's default
                // size.
                B("ShowPage" + (p + 1), panel.transform, () => list.SelectItem(index), (p + 1).ToString(), 50f + p * 110f, -600f).GetComponent<RectTransform>().sizeDelta = new Vector2(100f, 80f);
            }
            B("CloseList", panel.transform, () => panel.SetActive(false), "X", 950f, 650f);
            // The list starts hidden. "List" activates it before calling ShowCurrentPage, so the
            // page is chosen on an active list.
            panel.SetActive(false);
            B("List", window, () => { panel.SetActive(true); list.ShowCurrentPage(); }, "Level list", -400f, -860f);
        }

        static GameObject Loose()
        {
            // This window is built without a title; the caption text at y = 560 takes that place.
            var w = Window<LooseWindowUIController>("LooseWindow", UIConsts.FORM_ID.LOOSE_WINDOW, null);
            Transform t = w.transform;
            w.CaptionLabel = Ui.Text("Caption", t, "", 0f, 560f);
            w.LivesCounter = Ui.Text("LivesCounter", t, "", 0f, 400f);
            // UB adds UIButton on top of the plain button, and the ad button also gets
            // InternetReqButtonControl.
            w.ShowAdsButton = UB("WatchAd", t, w.ButtonShowAdsOnClick, "Watch an ad for " + Consts.MOVES_REWARD_FIRSTVIDEO + " moves", 0f, 200f);
            w.ShowAdsButton.gameObject.Add<InternetReqButtonControl>();
            w.ShopButton = UB("Shop", t, w.ButtonShopOnClick, "Shop", 0f, 0f);
            B("Restart", t, w.ButtonRestartOnClick, "Restart", -200f, -300f);
            B("Home", t, w.ButtonHomeOnClick, "Home", 200f, -300f);
            // The out arguments write straight into the window's ShowMoreAdsButton and
            // OnlyNowBadge fields.
            GameObject more = MoreAdsPopup(t, w.ButtonShowMoreAdsOnClick, w.MoreAdsOkButtonOnClick,
                "Watch one more for " + Consts.MOVES_REWARD_SECONDVIDEO + " moves", out w.ShowMoreAdsButton, out w.OnlyNowBadge);
            w.MoreAdsPopup = more;
            // The root is returned so that LivesShop can hold the loose window.
            return w.gameObject;
        }

        /// <summary>The second-ad offer the loose and lives-for-ads windows show after a first ad.</summary>
        static GameObject MoreAdsPopup(Transform parent, UnityAction more, UnityAction ok, string caption, out UIButton moreButton, out GameObject badge)
        {
            // The popup is created after the window's other children, so it is their last sibling
            // and draws over them when it is shown.
            GameObject popup = Ui.Rect("MoreAdsPopup", parent, 0f, 0f, 800f, 600f);
            moreButton = UB("WatchMoreAds", popup.transform, more, caption, 0f, 100f);
            badge = Ui.Text("OnlyNow", popup.transform, "Only now!", 0f, 250f).gameObject;
            B("MoreAdsOk", popup.transform, ok, "No, thanks", 0f, -150f);
            // Inactive returns the same object, so the popup is handed back already switched off.
            return popup.Inactive();
        }

        static void LeveledStatistic()
        {
            var w = Window<LeveledStatisticWindowUIController>("WinWindow", UIConsts.FORM_ID.LEVELED_STATISTIC_WINDOW, "Level complete!");
            Transform t = w.transform;
            // RectChild and Group return the CanvasGroup, and that group is what the window
            // stores. All three groups sit at the same point, 0, 300, at the default 200 by 100
            // size.
            w.BeamsGroup = t.gameObject.RectChild("Beams", 0f, 300f).Group();
            w.StarsGroup = t.gameObject.RectChild("Sparkles", 0f, 300f).Group();
            w.StarGroup = t.gameObject.RectChild("Star", 0f, 300f).Group();
            // The three star rows share one position and all start hidden.
            w.OneStar = Ui.Text("OneStar", t, "*", 0f, 300f).gameObject.Inactive();
            w.TwoStars = Ui.Text("TwoStars", t, "**", 0f, 300f).gameObject.Inactive();
            w.ThreeStars = Ui.Text("ThreeStars", t, "***", 0f, 300f).gameObject.Inactive();
            w.WinText = Ui.Text("WinText", t, "", 0f, 100f);
            // FinalWinText overlaps WinText at 0, 100 and starts hidden.
            w.FinalWinText = Ui.Text("FinalWinText", t, "You have passed every level!", 0f, 100f);
            w.FinalWinText.gameObject.SetActive(false);
            w.ProgressText = Ui.Text("ProgressText", t, "", 0f, 0f);
            // The effect is built as a prefab, kept out of the scene for cloning, rather than as a
            // child of the window.
            w.StatisticWindowEffect = Ui.Prefab("StatisticWindowEffect", true);
            // Home and Next get UIButton through UB, while Restart is a plain button.
            w.HomeButton = UB("Home", t, w.ButtonHomeOnClick, "Home", -300f, -400f);
            B("Restart", t, w.ButtonRestartOnClick, "Restart", 0f, -400f);
            w.ButtonNext = UB("Next", t, w.ButtonNextOnClick, "Next", 300f, -400f);
        }

        static GameObject LivesForAds()
        {
            var w = Window<LivesForAdsWindowUIController>("LivesForAdsWindow", UIConsts.FORM_ID.LIVES_FOR_ADS_WINDOW, "Out of lives");
            Transform t = w.transform;
            w.LivesCounter = Ui.Text("LivesCounter", t, "", 0f, 400f);
            w.ShowAdsButton = UB("WatchAd", t, w.ButtonShowAdsOnClick, "Watch an ad for " + Consts.LIVES_REWARD_FIRSTVIDEO + " lives", 0f, 200f);
            w.ShowAdsButton.gameObject.Add<InternetReqButtonControl>();
            // This button and the "LivesShop" button below are wired to the same
            // ButtonLivesShopOnClick.
            w.additionalLivesButton = UB("MoreLives", t, w.ButtonLivesShopOnClick, "More lives", 0f, 0f);
            B("LivesShop", t, w.ButtonLivesShopOnClick, "Lives shop", 0f, -200f);
            // The close button of this window calls ButtonHomeOnClick.
            B("Close", t, w.ButtonHomeOnClick, "X", 380f, 580f);
            // The popup is created last here too, so it sits above the window's buttons.
            w.MoreAdsPopup = MoreAdsPopup(t, w.ButtonShowMoreAdsOnClick, w.MoreAdsOkButtonOnClick,
                "Watch one more for " + Consts.LIVES_REWARD_SECONDVIDEO + " lives", out w.ShowMoreAdsButton, out w.OnlyNowBadge);
            return w.gameObject;
        }

        /// <summary>
        /// The lives shop stores the loose, lives-for-ads and main menu roots passed in, which is
        /// why its callers build those first.
        /// </summary>
        static void LivesShop(GameObject loose, GameObject livesForAds, GameObject mainMenu)
        {
            var w = Window<LivesShopWindowUIController>("LivesShopWindow", UIConsts.FORM_ID.LIVES_SHOP_WINDOW, "Lives shop");
            Transform t = w.transform;
            w.buttonBuyLives = B("BuyLives", t, w.ButtonBuyLivesOnClick, Consts.ADDITIONAL_LIVES + " lives", 0f, 100f);
            // The returned InAppButtonState is not kept; the field already holds the Button.
            w.buttonBuyLives.With<InAppButtonState>();
            B("Close", t, w.ButtonCloseOnClick, "X", 380f, 580f);
            w.looseWindow = loose;
            w.livesForAdsWindow = livesForAds;
            w.gameMainMenuWindow = mainMenu;
        }

        static void Shop()
        {
            var w = Window<ShopWindowUIController>("ShopWindow", UIConsts.FORM_ID.SHOP_WINDOW, "Shop");
            Transform t = w.transform;
            w.RallazoValute = Ui.Text("Coins", t, "", 0f, 450f);
            // The local function reuses the window transform t and adds InAppButtonState unless
            // state is false.
            Button Pack(string name, UnityAction a, string caption, float y, bool state = true)
            {
                Button b = B(name, t, a, caption, 0f, y);
                if (state) b.With<InAppButtonState>();
                return b;
            }
            int n = Consts.BOOSTER_BUY_AMOUNT;
            // Packs stack downward from y = 300 in steps of 150; the last two rows continue at
            // -300 and -420.
            w.SwapInAppButton = Pack("SwapPack", w.ButtonSwapPackOnClick, n + " swaps, 25 coins", 300f);
            w.HammerInAppButton = Pack("HammerPack", w.ButtonHammerPackOnClick, n + " hammers, 25 coins", 150f);
            w.RocketInAppButton = Pack("RocketPack", w.ButtonRocketPackOnClick, n + " fireworks, 25 coins", 0f);
            w.AllInPackInAppButton = Pack("AllInPack", w.ButtonAllInPackOnClick, n + " of each, 50 coins", -150f);
            // The moves pack and the remove-ads button pass false, so they get no
            // InAppButtonState.
            w.AdditionalMovesInAppButton = Pack("MovesPack", w.ButtonBuyMovesOnClick, "Extra moves", -300f, false);
            w.RemoveAdsInAppButton = Pack("RemoveAds", w.ButtonRemoveAdsOnClick, "Remove ads", -420f, false);
            B("RestorePurchases", t, w.ButtonRestorePurchasesOnClick, "Restore", -300f, -540f);
            // The sale badge sits beside the all-in pack row (y = -150) and starts hidden.
            w.DiscountBadge = Ui.Text("Discount", t, "Sale!", 300f, -150f).gameObject.Inactive();
            B("Close", t, w.ButtonCloseOnClick, "X", 380f, 580f);
        }

        static void Statistic()
        {
            var w = Window<StatisticWindowUIController>("GameOverWindow", UIConsts.FORM_ID.STATISTIC_WINDOW, "Game over");
            Transform t = w.transform;
            w.BeamsGroup = t.gameObject.RectChild("Beams", 0f, 300f).Group();
            w.StarsGroup = t.gameObject.RectChild("Sparkles", 0f, 300f).Group();
            // The points text starts at "0".
            w.PointsText = Ui.Text("Points", t, "0", 0f, 200f);
            w.BestPointsText = Ui.Text("BestPoints", t, "", 0f, 50f);
            B("Home", t, w.StatisticWindowButtonHomeOnClick, "Home", -300f, -400f);
            B("Restart", t, w.StatisticWindowButtonRestartOnClick, "Restart", 0f, -400f);
            B("Share", t, w.StatisticWindowButtonShareOnClick, "Share", 300f, -400f);
        }

        static void Trophies()
        {
            var w = Window<TrophiesWindowUIController>("TrophiesWindow", UIConsts.FORM_ID.TROPHIES_WINDOW, "Trophies");
            Transform t = w.transform;
            GameObject scroll = t.gameObject.RectChild("Scroll", 0f, -50f, 800f, 1000f);
            // The content hangs from the view's top, as its anchors and pivot put it in the editor.
            GameObject content = scroll.RectChild("Content", 0f, 500f, 800f, 1000f);
            content.GetComponent<RectTransform>().pivot = new Vector2(0.5f, 1f);
            scroll.Add<ScrollRect>().content = content.GetComponent<RectTransform>();
            w.ScrollObject = scroll;
            // Every ETrophyType except None gets one 800 by 150 item under the scroll content.
            foreach (ETrophyType type in Enum.GetValues(typeof(ETrophyType))) {
                if (type == ETrophyType.None) continue;
                GameObject itemGo = content.RectChild(type.ToString(), 0f, 0f, 800f, 150f);
                var item = itemGo.Add<TrophyItem>();
                item.NameText = Ui.Text("Name", itemGo.transform);
                // item is declared inside the loop body, so each listener passes its own item.
                itemGo.Add<Button>().onClick.AddListener(() => w.QuestButtonOnClick(item));
            }
            // The quest popup is added after the scroll view, so it draws above the list. Its
            // CanvasGroup is stored as AGroup.
            GameObject popup = t.gameObject.RectChild("QuestPopup", 0f, 0f, 700f, 500f);
            var quest = popup.Add<QuestInfoPopup>();
            quest.AGroup = popup.Group();
            quest.NameText = Ui.Text("Name", popup.transform, "", 0f, 150f);
            quest.DescriptionText = Ui.Text("Description", popup.transform, "", 0f, 0f);
            B("QuestOk", popup.transform, quest.ButtonOkOnClick, "OK", 0f, -180f);
            w.QuestPopup = quest;
            B("Close", t, () => w.EscapeOnClick(), "X", 380f, 580f);
        }

        /// <summary>The booster shown in a weekly slot or a prize box, with its rays and stars.</summary>
        static GameObject PrizeRewardPrefab()
        {
            // Weekly and daily rewards each call this, so each window gets one prefab, shared by
            // all of that window's slots or boxes.
            GameObject go = Ui.Prefab("PrizeReward", true);
            var reward = go.Add<PrizeReward>();
            reward.Rays = Ui.Image("Rays", go.transform).gameObject;
            reward.Rays2 = Ui.Image("Rays2", go.transform).gameObject;
            reward.Stars = Ui.Image("Stars", go.transform).gameObject;
            reward.RewardIcon = Ui.Image("RewardIcon", go.transform);
            // One sprite per EBoosterType name, in the order Enum.GetNames returns them, which is
            // the order of the enum's values; index i matches the booster at that position.
            reward.PowerupsImages = Enum.GetNames(typeof(EBoosterType)).Select(n => Ui.Sprite("powerup_" + n)).ToArray();
            return go;
        }

        static void WeeklyReward()
        {
            var w = Window<WeeklyRewardWindowUIController>("WeeklyRewardWindow", UIConsts.FORM_ID.WEEKLY_REWARD_WINDOW, "Weekly reward");
            Transform t = w.transform;
            w.CaptionLabel = Ui.Text("Caption", t, "Here is today's gift!", 0f, 450f);
            // The caption and the come-again label share the spot 0, 450.
            w.ComeAgainLabel = Ui.Text("ComeAgain", t, "Come again tomorrow!", 0f, 450f);
            GameObject prize = PrizeRewardPrefab();
            w.Boxes = new WeeklyBonusSlot[7];
            for (int i = 0; i < 7; i++) {
                // Seven slots laid out four to a row: x = -300 + (i % 4) * 200 and y = 200 - (i /
                // 4) * 300. For example, i = 5 gives x = -100 and y = -100.
                GameObject go = t.gameObject.RectChild("Day" + (i + 1), -300f + (i % 4) * 200f, 200f - (i / 4) * 300f, 180f, 250f);
                var slot = go.Add<WeeklyBonusSlot>();
                slot.PrizeRewardPrefab = prize;
                slot.TopRed = Ui.Image("TopRed", go.transform);
                slot.TopGreen = Ui.Image("TopGreen", go.transform);
                slot.Caption = Ui.Text("Caption", go.transform, "", 0f, 100f);
                // Each slot's particle effect lives on its own rect child and starts switched off.
                slot.ExplodeEffect = go.RectChild("Explode").Add<ParticleSystem>();
                slot.ExplodeEffect.gameObject.SetActive(false);
                slot.GiftImage = Ui.Image("Gift", go.transform);
                Ui.Text("Label", slot.GiftImage.transform, "gift");
                slot.GiftIcon = Ui.Image("GiftIcon", go.transform);
                slot.GreenCheckMark = Ui.Image("Taken", go.transform);
                Ui.Text("Label", slot.GreenCheckMark.transform, "taken");
                w.Boxes[i] = slot;
            }
            w.OkButton = B("Ok", t, w.OkButtonOnClick, "OK", 0f, -500f);
        }

        static void DailyRewards()
        {
            var w = Window<DailyRewardsWindowUIController>("DailyRewardsWindow", UIConsts.FORM_ID.DAILY_REWARDS_WINDOW, "Pick a box");
            GameObject prize = PrizeRewardPrefab();
            w.Boxes = new PrizeBox[3];
            for (int i = 0; i < 3; i++) {
                // Three boxes side by side at x = -300, 0, 300.
                GameObject go = w.gameObject.RectChild("Box" + (i + 1), -300f + i * 300f, 0f, 250f, 250f);
                var box = go.Add<PrizeBox>();
                box.PrizeRewardPrefab = prize;
                box.Box = Ui.Image("Box", go.transform).gameObject;
                Ui.Text("Label", box.Box.transform, "?");
                box.BlowParticle = go.RectChild("Blow").Add<ParticleSystem>();
                // The Button is added to each box's object here, and its click calls the box's
                // OnBoxPressed.
                go.Add<Button>().onClick.AddListener(box.OnBoxPressed);
                w.Boxes[i] = box;
            }
        }

        static void SaveData()
        {
            var w = Window<SaveDataWindowUIController>("SaveDataWindow", UIConsts.FORM_ID.SAVE_DATA_WINDOW, "Which progress do you keep?");
            Transform t = w.transform;
            // Both choices store GameObjects, not Buttons.
            w.ButtonFacebook = B("CloudSave", t, w.ButtonRemoteSaveOnClick, "The cloud copy", 0f, 100f).gameObject;
            w.ButtonLocal = B("LocalSave", t, w.ButtonLocalSaveOnClick, "This device's", 0f, -100f).gameObject;
        }
    }
}
