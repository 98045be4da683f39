/*
 * Tests the weekly reward and the daily prize boxes by clicking them and comparing booster counts
 * with a snapshot taken before. PushService.Sent collects scheduled notifications keyed by time,
 * and is cleared first so only this test's entries count. LeanTween.isTweening on the WeeklyReward
 * button shows whether it is animating. Each reward pays once a day: a second claim on the same
 * day leaves the booster sum unchanged, and moving DailyBoxOpenedTime back a day lets the boxes
 * pay again.
 */
using System;
using System.Linq;
using MELDENEX;
using Services;
using UnityEngine;
using Xunit;

/// <summary>Jobs 12 and 13: the weekly reward and the daily prize boxes.</summary>
public class RewardTests : HostTest
{
    [Fact]
    public void WeeklyRewardGivesTheDaysBoosterOnceADayAfterItsLevel()
    {
        Start();
        PushService.Sent.Clear();
        int[] start = Game.Player.BoostersAmount.ToArray();
        // Until level LEVELS_TO_DAILY_REWARDS is completed, the reward gives nothing and schedules
        // no notification.
        Assert.Contains("Come again tomorrow!", Run("click WeeklyReward", "wait 6", "show"));
        Assert.Equal(start, Game.Player.BoostersAmount);
        Assert.Empty(PushService.Sent);

        Run("click Ok");
        // Completing that level sets the button animating.
        Game.Player.LevelsStates[Consts.LEVELS_TO_DAILY_REWARDS - 1] = new LevelState { Completed = true };
        GameObject button = GameObject.Find("WeeklyReward");
        Run("wait 3");
        Assert.True(LeanTween.isTweening(button));

        Assert.Contains("Here is today's gift!", Run("click WeeklyReward", "show"));
        EBoosterType day = Game.Player.WeeklyRewards[0];
        // Day 1 gives one of WeeklyRewards[0] and nothing else, moves the day index to 1 and
        // schedules a notification for 9:00 tomorrow.
        Assert.Contains("\"Day 1\"  \"taken\"  <powerup_" + day + ">", Run("wait 6", "show"));
        Assert.Equal(start[(int)day] + 1, Game.Player.BoostersAmount[(int)day]);
        Assert.Equal(start.Sum() + 1, Game.Player.BoostersAmount.Sum());
        Assert.Equal(1, Game.Player.WeeklyRewardsDayIndex);
        Assert.Equal(DateTime.Today.AddDays(1).AddHours(9), Assert.Single(PushService.Sent).Key);

        // A second claim the same day changes nothing; afterwards the button shows the wait and
        // stops animating.
        Run("click Ok", "click WeeklyReward", "wait 6");
        Assert.Equal(start.Sum() + 1, Game.Player.BoostersAmount.Sum());
        Assert.Equal(1, Game.Player.WeeklyRewardsDayIndex);
        Assert.Contains("[WeeklyReward \"Next gift in ", Run("click Ok", "wait 3", "show"));
        Assert.False(LeanTween.isTweening(button));
    }

    [Fact]
    public void PrizeBoxBurstsAndGivesItsBoosterOnceADay()
    {
        Start();
        Run("click DailyBoxes");
        var window = Play.GameSceneBuilder.Windows.OfType<DailyRewardsWindowUIController>().Single();
        PrizeBox box = window.Boxes[1];
        int[] start = Game.Player.BoostersAmount.ToArray();

        // Only the first box clicked pays: Boxes[1] is Box2, and the later Box1 click adds
        // nothing.
        Run("click Box2", "click Box1");
        Assert.Equal(start[(int)box.RewardType] + 1, Game.Player.BoostersAmount[(int)box.RewardType]);
        Assert.Equal(start.Sum() + 1, Game.Player.BoostersAmount.Sum());

        string burst = Run("wait 1", "show");
        Assert.True(box.BlowParticle.isPlaying);
        Assert.False(box.Box.activeSelf);
        Assert.Contains("[Box2]  <powerup_" + box.RewardType + ">", burst);
        // The box not chosen shrinks to zero scale.
        Assert.Equal(Vector3.zero, window.Boxes[0].Box.transform.localScale);

        // The window closes by itself after the burst.
        Assert.DoesNotContain("DailyRewardsWindow", Run("wait 4", "show"));

        // Opened again the same day, the boxes give nothing; a day later they give again.
        Run("click DailyBoxes", "click Box1", "wait 5", "esc");
        Assert.Equal(start.Sum() + 1, Game.Player.BoostersAmount.Sum());
        // Moving the opened time back a day lets the boxes pay again.
        Game.Player.DailyBoxOpenedTime -= TimeSpan.TicksPerDay;
        Run("click DailyBoxes", "click Box1");
        Assert.Equal(start.Sum() + 2, Game.Player.BoostersAmount.Sum());
    }
}
