/*
 * Checks that a first start shows loading and the main menu with a new player at full lives and
 * only level one open, and that coins survive a quit and restart.
 */
using Play;
using Xunit;

public class StartTests : HostTest
{
    [Fact]
    public void StartShowsLoadingThenMainMenuAndSavesTheNewPlayer()
    {
        string output = Start();

        Assert.Contains("Loading 0%", output);
        Assert.Contains("== MainMenu ==", output);
        Assert.Equal(UISetType.MainMenu, Game.CurrentMenu);
        Assert.Equal(Consts.MAX_LIVES_COUNT, Game.Player.Lives);
        Assert.False(Game.Player.LevelsStates[0].Locked);
        Assert.True(Game.Player.LevelsStates[1].Locked);

        Game.Player.PlayerCoins = 7;
        Host.Quit();
        Start();
        Assert.Equal(7, Game.Player.PlayerCoins);
    }
}
