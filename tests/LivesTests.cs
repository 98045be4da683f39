/*
 * Checks the lives count, its refill countdown and the lives windows by writing the player's lives
 * state, often across a quit and a new start of the host. Ago turns minutes and seconds into a
 * past tick value; the tests store it as LivesStartCounterTime to stand for elapsed time. Restart
 * writes lives, the clock and the credit, then quits and starts again, so the start-up refill and
 * credit handling run on those values. Timers are matched on their leading digits only, such as
 * "29:5", so the checks hold a few seconds either side.
 */
using System;
using Play;
using Xunit;

/// <summary>Job 11: lives, their refill countdown, lives for ads and the lives shop.</summary>
public class LivesTests : HostTest
{
    /// <summary>
    /// Local time that far in the past, in ticks: Ago(10, 3) is ten minutes and three seconds
    /// before now.
    /// </summary>
    static long Ago(int minutes, int seconds = 0) => DateTime.Now.AddMinutes(-minutes).AddSeconds(-seconds).Ticks;

    /// <summary>Saves these lives, refill start and credit, and starts the game again.</summary>
    void Restart(int lives, long startTicks, int credit = 0)
    {
        // Written before quitting, so the next Start reads these values.
        Game.Player.Lives = lives;
        Game.Player.LivesStartCounterTime = startTicks;
        Game.Player.LivesCredit = credit;
        Host.Quit();
        Start();
    }

    [Fact]
    public void AtZeroLivesAdsAndTheLivesShopGiveLives()
    {
        Start();
        Restart(0, Ago(1));
        string window = Run("click Play", "click Levels", "click Lives", "wait 1", "show");
        // At zero lives the panel shows "+" and a countdown at 28:5x, one minute having passed.
        Assert.Contains("[Lives \"lives: + 28:5", window);
        Assert.Contains("window LivesForAdsWindow", window);

        string second = Run("click WatchAd", "show");
        Assert.Equal(Consts.LIVES_REWARD_FIRSTVIDEO, Game.Player.Lives);
        Assert.Contains("[WatchMoreAds", second);
        // After the first ad, the offer switches to WatchMoreAds.
        Assert.DoesNotContain("[WatchAd ", second);

        string closed = Run("click WatchMoreAds", "wait 1", "show");
        Assert.Equal(Consts.LIVES_REWARD_FIRSTVIDEO + Consts.LIVES_REWARD_SECONDVIDEO, Game.Player.Lives);
        Assert.DoesNotContain("LivesForAdsWindow", closed);

        Game.Player.Lives = 0;
        string shop = Run("click Lives", "wait 1", "click LivesShop", "wait 1", "click BuyLives", "show");
        // The lives shop adds ADDITIONAL_LIVES to zero lives.
        Assert.Equal(Consts.ADDITIONAL_LIVES, Game.Player.Lives);
        // A second pack would pass the cap, so it is not offered.
        Assert.Contains("[BuyLives \"3 lives\" (off)]", shop);

        string back = Run("click Close", "wait 1", "show");
        Assert.DoesNotContain("LivesShopWindow", back);
        // Closing the shop returns to the lives-for-ads window underneath.
        Assert.Contains("window LivesForAdsWindow", back);
    }

    [Fact]
    public void SpendingALifeFromFullStartsTheCountdownAndSpendingMoreLeavesItRunning()
    {
        Start();
        Game.Player.RemoveLives(1);
        // Spending from full sets the clock to now, within two seconds, and the timer shows 29:5x.
        Assert.InRange(Game.Player.LivesStartCounterTime, Ago(0, 2), DateTime.Now.Ticks);
        Assert.Contains("[Lives \"lives: 4 29:5", Run("click Play", "click Levels", "show"));

        // A clock 10 minutes and 3 seconds old survives the next spend, so the timer reads 19:5x
        // instead of starting over.
        Game.Player.LivesStartCounterTime = Ago(10, 3);
        Game.Player.RemoveLives(1);
        Assert.Contains("[Lives \"lives: 3 19:5", Run("wait 0.1", "show"));
    }

    [Theory]
    [InlineData(65, 3, "24:5")]
    [InlineData(300, 5, "Full")]
    public void StartGrantsTheLivesEarnedWhileAwayUpToTheCap(int minutesAway, int lives, string timer)
    {
        Start();
        Restart(1, Ago(minutesAway));
        Assert.Equal(lives, Game.Player.Lives);
        Assert.Contains("\"lives:\"  \"" + lives + "\"  \"" + timer, StartOutput);
    }

    [Fact]
    public void ALevelLeftUnfinishedCostsALifeAtTheNextStartEvenFromFull()
    {
        Start();
        // Leaving level 1 by Home keeps the lives full for now; the unfinished level is charged at
        // the next start.
        Run("click Play", "click Levels", "click MapLevel1", "wait 2", "click Home", "wait 1");
        Assert.Equal(Consts.MAX_LIVES_COUNT, Game.Player.Lives);
        Host.Quit();
        Start();
        Assert.Equal(Consts.MAX_LIVES_COUNT - 1, Game.Player.Lives);
        Assert.Equal(0, Game.Player.LivesCredit);
        Assert.Contains("\"lives:\"  \"4\"  \"29:5", StartOutput);

        // With a credit of 1 and zero lives, the start leaves lives at zero.
        Restart(0, Ago(1), 1);
        Assert.Equal(0, Game.Player.Lives);
    }

    [Fact]
    public void TheRunningClockAddsALifeEachPeriodAndStopsAtTheCap()
    {
        Start();
        Game.Player.RemoveLives(2);
        // From 3 lives, a clock one period and two seconds old adds one life, leaving 4 with the
        // countdown at 29:5x.
        Game.Player.LivesStartCounterTime = Ago(Consts.MINUTES_FOR_NEW_LIFE, 2);
        Assert.Contains("\"lives:\"  \"4\"  \"29:5", Run("wait 0.1", "show"));

        // Another full period brings the lives to the cap, and the timer shows Full.
        Game.Player.LivesStartCounterTime = Ago(Consts.MINUTES_FOR_NEW_LIFE, 5);
        Assert.Contains("\"lives:\"  \"5\"  \"Full\"", Run("wait 0.1", "show"));

        // At the cap, an elapsed period adds nothing.
        Game.Player.LivesStartCounterTime = Ago(Consts.MINUTES_FOR_NEW_LIFE, 9);
        Run("wait 0.1");
        Assert.Equal(Consts.MAX_LIVES_COUNT, Game.Player.Lives);
    }
}
