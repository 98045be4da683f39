/*
 * Exercises the main menu, the game-mode window, the level map and the paged level list through
 * host clicks, direct input and event-system state. OpenLevels writes level states before the
 * menus are opened, so each window shows those unlocks. One test drives a raw pointer press and
 * release across separate engine frames, to check that a release over the UI cancels a map click
 * and does not block the next one.
 */
using System.Linq;
using MELDENEX;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>Jobs 2, 3 and 17: main menu and game mode, the level map, the paged level list.</summary>
public class MenuMapTests : HostTest
{
    /// <summary>Opens levels 1..count (all but the last completed) and makes the last the current one.</summary>
    static void OpenLevels(int count)
    {
        for (int i = 0; i < count; i++)
            Game.Player.LevelsStates[i] = new LevelState { Locked = false, Completed = i < count - 1 };
        // Level numbers in the player state are zero-based, so count - 1 is the last opened level.
        Game.Player.LastUnlockedLevelNumber = Game.Player.CurrentLevel = count - 1;
    }

    [Fact]
    public void GameModeOffersEndlessOnceTheLevelAfterUnlockEndlesAfterIsOpen()
    {
        Start();
        string menu = Run("click Play", "show");
        Assert.Contains("window GameModeWindow", menu);
        // Until the level after UNLOCK_ENDLES_AFTER is open, only the locked Endless button shows.
        Assert.Contains("[EndlessLocked", menu);
        Assert.DoesNotContain("[Endless]", menu);
        Assert.DoesNotContain("GameModeWindow", Run("esc", "show"));

        // UNLOCK_ENDLES_AFTER + 1 opened levels is one short; + 2 shows Endless.
        OpenLevels(Consts.UNLOCK_ENDLES_AFTER + 1);
        Assert.Contains("[EndlessLocked", Run("click Play", "show"));
        Run("esc");

        OpenLevels(Consts.UNLOCK_ENDLES_AFTER + 2);
        string open = Run("click Play", "show");
        Assert.Contains("[Endless]", open);
        Assert.DoesNotContain("[EndlessLocked", open);
    }

    [Fact]
    public void MapStartsOnlyOpenLevelsAndItsLivesPanelOpensLivesForAdsAtZeroLives()
    {
        Start();
        string map = Run("click Play", "click Levels", "show");
        // On a fresh start only level 1 is active.
        Assert.Contains("map (click MapLevel<n>): 1 active, 2-" + Consts.LEVELS_COUNT + " locked", map);

        // A locked level starts nothing, and with lives left the lives panel opens no window.
        Run("click MapLevel2", "click Lives");
        Assert.Equal(UISetType.NoUi, Game.CurrentMenu);
        Assert.DoesNotContain("LivesForAdsWindow", Run("show"));

        Run("esc");
        Assert.Equal(UISetType.MainMenu, Game.CurrentMenu);
        // Esc from the map returns to the main menu and hides the map object.
        Assert.False(Play.GameSceneBuilder.Map.activeSelf);

        Game.Player.LivesStartCounterTime = System.DateTime.Now.Ticks;
        Game.Player.RemoveLives(Game.Player.Lives);
        Assert.Contains("window LivesForAdsWindow", Run("click Play", "click Levels", "click Lives", "show"));
        // At zero lives an open level still starts from the map.
        Run("esc", "click MapLevel1");
        Assert.Equal(UISetType.LeveledGame, Game.CurrentMenu);
        Assert.Equal(0, Game.Player.CurrentLevel);
    }

    [Fact]
    public void AMapButtonReleasedOverTheUiClicksNothingAndLeavesTheNextTapWorking()
    {
        Start();
        OpenLevels(2);
        Run("click Play", "click Levels");
        Vector3 level1 = Camera.main.WorldToScreenPoint(GameObject.Find("MapLevel1").transform.position);
        // Press off the UI and release over it, each on its own frame; no level must start.
        EventSystem.PointerOverUI = false;
        Input.SetMouse(level1, true);
        EngineLoop.Frame();
        EventSystem.PointerOverUI = true;
        Input.SetMouse(level1, false);
        EngineLoop.Frame();
        Assert.Equal(UISetType.NoUi, Game.CurrentMenu);

        // The next map click still starts its level.
        Run("click MapLevel2");
        Assert.Equal(UISetType.LeveledGame, Game.CurrentMenu);
        Assert.Equal(1, Game.Player.CurrentLevel);
    }

    [Fact]
    public void PagedListShowsTwelveLevelsAPageWithItsDotAndStartsTheLevel()
    {
        Start();
        OpenLevels(14);
        string list = Run("click Play", "click Levels", "click List", "show");
        // Page 2 holds levels 13 to 24; levels 15 and up are locked and shown off.
        Assert.Contains("[Level13 \"13\"]  [Level14 \"14\"]  [Level15 \"15\" (off)]", list);
        Assert.Contains("[Level24 \"24\" (off)]", list);
        Assert.DoesNotContain("[Level12 ", list);
        Assert.DoesNotContain("[Level25 ", list);

        Image[] dots = GameObject.Find("PageDots").GetComponentsInChildren<Image>();
        // One dot per 12 levels, rounded up: 40 levels give 4 dots.
        Assert.Equal((Consts.LEVELS_COUNT + 11) / 12, dots.Length);
        Assert.Equal(new[] { "page_dot_off", "page_dot_on", "page_dot_off" }, dots.Take(3).Select(d => d.sprite.name));

        // A slow coast resting on the page snaps back to it, as the scroll's value-changed call does.
        var pages = GameObject.Find("LevelList").GetComponent<LevelSelectionButtons>();
        // A slow leftward velocity with the call below leaves the list on page 2 with its dot lit.
        pages.GetComponent<ScrollRect>().velocity = new Vector2(-20f, 0f);
        pages.ScrollViewOnValueChanged(Vector2.zero);
        Assert.Contains("[Level13 ", Run("wait 1", "show"));
        Assert.Equal("page_dot_on", dots[1].sprite.name);

        string first = Run("click ShowPage1", "wait 1", "show");
        Assert.Contains("[Level1 \"1\"]", first);
        Assert.DoesNotContain("[Level13 ", first);
        Assert.Equal("page_dot_on", dots[0].sprite.name);

        // Locked levels refuse the click.
        Assert.Contains("not interactable", Run("click Level15"));
        Run("click Level13");
        Assert.Equal(UISetType.LeveledGame, Game.CurrentMenu);
        // Level13 is index 12, and starting it removes the list.
        Assert.Equal(12, Game.Player.CurrentLevel);
        Assert.Null(GameObject.Find("LevelList"));
    }
}
