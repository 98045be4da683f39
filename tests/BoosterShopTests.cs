/*
 * Drives level 3 through the host's commands to check the three in-level boosters and the coin
 * shop that opens when a booster's count is zero. PlayLevel3 writes the player's level states,
 * booster counts and coins right after Start and before any click, so the map and the level read
 * the seeded values. Each test then clicks, drags and taps, and reads back board slots, booster
 * counts and the text printed by "show". Amount and Chips read the live game state between
 * commands, so each assertion sees the board as the preceding waits left it.
 */
using System.Linq;
using MELDENEX;
using Xunit;

/// <summary>Jobs 9 and 10: the boosters in a level and the coin shop.</summary>
public class BoosterShopTests : HostTest
{
    /// <summary>
    /// Indexes BoostersAmount by the enum's integer value, so each count set by PlayLevel3 belongs
    /// to the booster whose enum value equals its list index.
    /// </summary>
    static int Amount(EBoosterType b) => Game.Player.BoostersAmount[(int)b];

    /// <summary>Starts level 3 (no tutorial) with these swap, fireworks, hammer counts and coins.</summary>
    void PlayLevel3(int swap, int fireworks, int hammer, int coins)
    {
        Start();
        // Opens levels 1 to 3 and completes only the first two, so MapLevel3 is clickable; the
        // level numbers in the player state are zero-based, hence 2 for level 3.
        for (int i = 0; i < 3; i++)
            Game.Player.LevelsStates[i] = new LevelState { Locked = false, Completed = i < 2 };
        Game.Player.LastUnlockedLevelNumber = Game.Player.CurrentLevel = 2;
        // Replaces the whole list rather than its items, so the counts are exactly these three
        // whatever Start loaded.
        Game.Player.BoostersAmount = new[] { swap, fireworks, hammer }.ToList();
        Game.Player.PlayerCoins = coins;
        Run("click Play", "click Levels", "click MapLevel3", "wait 3");
        // Fails at once if the level did not reach the play state after the wait.
        Assert.Equal(EGameState.Play, Game.Game.GameState);
    }

    /// <summary>
    /// Counts coloured chips on the 7 by 8 grid; empty slots and other pipe types are left out, so
    /// booster effects are measured on chips only.
    /// </summary>
    static int Chips() =>
        Enumerable.Range(0, 7).SelectMany(x => Enumerable.Range(0, 8).Select(y => Game.Game.GetSlot(x, y)))
            .Count(s => s.Pipe != null && s.Pipe.PipeType == EPipeType.Colored);

    [Fact]
    public void BoostersSwapBreakAndSpendOneEachAndOpenTheShopAtZero()
    {
        // One of each booster and no coins, so each count is zero after a single use and the shop
        // can sell nothing.
        PlayLevel3(1, 1, 1, 0);
        int moves = Game.Game.MovesLeft;
        SPipe a = Game.Game.GetSlot(1, 7).Pipe, b = Game.Game.GetSlot(2, 7).Pipe;

        // The swap booster exchanges the two chips in place: the Same checks compare object
        // identity, and the moves count must not drop.
        Run("click Swap", "drag 1 7 2 7", "wait 1");
        Assert.Same(b, Game.Game.GetSlot(1, 7).Pipe);
        Assert.Same(a, Game.Game.GetSlot(2, 7).Pipe);
        Assert.Equal(moves, Game.Game.MovesLeft);
        Assert.Equal(0, Amount(EBoosterType.Swap2));
        // With the swap count at zero, clicking Swap opens ShopWindow instead of selecting the
        // booster; Close shuts it before the hammer is tried.
        Assert.Contains("window ShopWindow", Run("click Swap", "show"));
        Run("click Close", "wait 1");

        int chips = Chips();
        Run("click Hammer", "tap 3 3", "wait 2");
        Assert.Null(Game.Game.GetSlot(3, 3).Pipe);
        // The hammer removes the tapped chip plus BOOSTER_DESTROYSELECTED_POWER more; for example,
        // with a power of 4 and 30 chips, 25 are left.
        Assert.Equal(chips - 1 - Consts.BOOSTER_DESTROYSELECTED_POWER, Chips());
        Assert.Equal(0, Amount(EBoosterType.DestroySelected));

        chips = Chips();
        // Fireworks needs no tap: it removes BOOSTER_DESTROYRANDOMX_POWER chips by itself during
        // the wait.
        string after = Run("click Fireworks", "wait 3", "show");
        Assert.Equal(chips - Consts.BOOSTER_DESTROYRANDOMX_POWER, Chips());
        Assert.Equal(0, Amount(EBoosterType.DestroyRandomX));
        Assert.Equal(moves, Game.Game.MovesLeft);
        // With all three counts at zero, each booster button shows "+" in place of a count.
        Assert.Contains("[Swap \"+\"]  [Hammer \"+\"]  [Fireworks \"+\"]", after);

    }

    [Fact]
    public void ShopSellsPacksForCoinsAndRaisesTheCounts()
    {
        // Fireworks starts one above the cap minus a pack, so one more pack would pass
        // BOOSTER_MAX_AMOUNT; with a cap of 5 and packs of 3 it starts at 3, and 3 + 3 = 6 > 5.
        PlayLevel3(0, Consts.BOOSTER_MAX_AMOUNT - Consts.BOOSTER_BUY_AMOUNT + 1, 2, 60);
        string shop = Run("click Swap", "show");
        Assert.Contains("\"Coins: 60\"", shop);
        Assert.Contains("[RocketPack \"3 fireworks, 25 coins\" (off)]", shop);
        // AllInPack is off even though 60 coins would cover its 50-coin price.
        Assert.Contains("[AllInPack \"3 of each, 50 coins\" (off)]", shop);

        // The two packs take 50 of the 60 coins between them.
        string bought = Run("click SwapPack", "click HammerPack", "show");
        Assert.Equal(10, Game.Player.PlayerCoins);
        Assert.Equal(Consts.BOOSTER_BUY_AMOUNT, Amount(EBoosterType.Swap2));
        Assert.Equal(2 + Consts.BOOSTER_BUY_AMOUNT, Amount(EBoosterType.DestroySelected));
        Assert.Contains("\"Coins: 10\"", bought);
        Assert.Contains("[Swap \"3\"]  [Hammer \"5\"]", bought);

        // Ten coins cannot pay for another pack, so the click changes neither the coins nor the
        // count.
        Run("click SwapPack");
        Assert.Equal(10, Game.Player.PlayerCoins);
        Assert.Equal(Consts.BOOSTER_BUY_AMOUNT, Amount(EBoosterType.Swap2));
        Assert.DoesNotContain("ShopWindow", Run("click Close", "wait 1", "show"));
    }

    [Fact]
    public void OnlyOneBoosterIsSelectedAndASecondClickDropsIt()
    {
        // Two of each, so a click selects its booster instead of opening the shop.
        PlayLevel3(2, 2, 2, 0);
        Run("click Swap");
        Assert.Equal(EBoosterType.Swap2, Game.Game.SelectedBooster.BoosterType);
        // A click on another booster replaces the selection, and clicking the selected one again
        // clears it to null.
        Run("click Hammer");
        Assert.Equal(EBoosterType.DestroySelected, Game.Game.SelectedBooster.BoosterType);
        Run("click Hammer");
        Assert.Null(Game.Game.SelectedBooster);

        // A hammer tap with nothing selected is an ordinary tap: nothing breaks, nothing is spent.
        int chips = Chips();
        Run("tap 3 3", "wait 1");
        Assert.Equal(chips, Chips());
        // Selecting and dropping boosters has spent none of them.
        Assert.Equal(new[] { 2, 2, 2 }, Game.Player.BoostersAmount);
    }
}
