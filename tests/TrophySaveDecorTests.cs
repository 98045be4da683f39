/*
 * Drives the game with text commands to check three things. The trophies list opens at the
 * player's current quest and shows each reward. Start offers a local-or-cloud choice only when the
 * cloud copy of the user differs. Clouds, the hiding bunny, camera sizes and frame-rate counters
 * change as time passes. Each test begins with Start, and Host.Quit followed by Start stands for a
 * later session.
 */
using System;
using System.Globalization;
using MELDENEX;
using Play;
using Services;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Jobs 15, 16 and 18: trophies, the save-data choice, decoration and counters.</summary>
public class TrophySaveDecorTests : HostTest
{
    [Fact]
    public void TrophiesListOpensAtTheCurrentQuestAndAnItemShowsItsReward()
    {
        Start();
        string first = Run("click Play", "click Levels", "click Quests", "wait 1", "show");
        Assert.Contains("window TrophiesWindow: \"Trophies\"  [Cloudbuster ", first);
        Assert.DoesNotContain("[Bunolagus ", first);

        // A quest index just below Bunolagus's value must move the list far enough that Bunolagus
        // is listed and Cloudbuster, which came right after the title before, is not.
        Game.Player.CurrentQuest = (int)ETrophyType.Bunolagus - 1;
        string last = Run("esc", "click Quests", "wait 1", "show");
        Assert.Contains("[Bunolagus ", last);
        Assert.DoesNotContain("[Cloudbuster ", last);

        string reward = Run("click Nesolagus", "show");
        Assert.Contains("\"Nesolagus: pass level 40\"  \"Complete this trophy to get 60 coins.\"  [QuestOk \"OK\"]", reward);
        Assert.DoesNotContain("QuestOk", Run("click QuestOk", "show"));
    }

    /// <summary>
    /// Rewrites the cloud "User" entry with only the coin count changed, so the cloud copy differs
    /// from the local one in that field alone.
    /// </summary>
    static void CloudCopyWithCoins(int coins)
    {
        UserData other = JsonUtility.FromJson<UserData>(CloudSave.Load("User"));
        other.PlayerCoins = coins;
        CloudSave.Save("User", JsonUtility.ToJson(other));
    }

    [Fact]
    public void StartOffersTheChoiceOnlyWhenTheCloudCopyDiffers()
    {
        Start();
        // Lives refilled at start (the player was away) do not count as a difference.
        Game.Player.PlayerCoins = 3;
        Game.Player.Lives = 2;
        // Backdating the life timer by one minute more than a life takes earns one life on the
        // next start, so the 2 lives become the 3 checked below.
        Game.Player.LivesStartCounterTime = DateTime.Now.Ticks - TimeSpan.FromMinutes(Consts.MINUTES_FOR_NEW_LIFE + 1).Ticks;
        Host.Quit();
        Assert.DoesNotContain("SaveDataWindow", Start());
        Assert.Equal(3, Game.Player.Lives);

        Host.Quit();
        CloudCopyWithCoins(500);
        Assert.Contains("window SaveDataWindow", Start());
        // Keeping the local copy leaves 3 coins and must stop the prompt on later starts.
        Assert.DoesNotContain("SaveDataWindow", Run("click LocalSave", "show"));
        Assert.Equal(3, Game.Player.PlayerCoins);
        Host.Quit();
        Assert.DoesNotContain("SaveDataWindow", Start());

        Host.Quit();
        CloudCopyWithCoins(500);
        Start();
        // Taking the cloud copy returns to the main menu within 3 seconds with its 500 coins,
        // which then persist.
        string remote = Run("click CloudSave", "wait 3", "show");
        Assert.Contains("== MainMenu ==", remote);
        Assert.DoesNotContain("SaveDataWindow", remote);
        Assert.Equal(500, Game.Player.PlayerCoins);
        Host.Quit();
        Assert.DoesNotContain("SaveDataWindow", Start());
        Assert.Equal(500, Game.Player.PlayerCoins);
    }

    [Fact]
    public void CloudsAndBunnyMoveCameraFollowsTheUiSetAndCountersShowTheFrameRate()
    {
        Start();
        Transform cloud = MenuBuilder.Clouds.transform.GetChild(0);
        float x = cloud.localPosition.x;
        Run("wait 0.5");
        Assert.True(cloud.localPosition.x > x);
        // The FPS label is parsed with the invariant culture, and both counters expect 60 frames a
        // second.
        Assert.Equal(60f, float.Parse(GameObject.Find("FPS").GetComponent<Text>().text, CultureInfo.InvariantCulture), 1f);
        Assert.EndsWith("(60 fps)", GameObject.Find("FPSCounter").GetComponent<FPSCounter>().fpsText.text);
        Assert.Equal(GameSceneBuilder.BOARD_CAMERA_SIZE, Camera.main.orthographicSize);

        Run("click Play", "click Levels");
        Assert.Equal(GameSceneBuilder.MAP_CAMERA_SIZE, Camera.main.orthographicSize);
        Transform bunny = GameObject.Find("HidingBunny").transform;
        Vector3 hidden = bunny.localPosition;
        // The bunny rises within 3 seconds and is back exactly where it hid after 8 more.
        Run("wait 3");
        Assert.True(bunny.localPosition.y > hidden.y);
        Run("wait 8");
        Assert.Equal(hidden, bunny.localPosition);

        Run("click MapLevel1");
        Assert.Equal(GameSceneBuilder.BOARD_CAMERA_SIZE, Camera.main.orthographicSize);
    }
}
