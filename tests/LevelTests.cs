/*
 * Holds BoardSetup, helpers that edit the running board directly, and the level tests that use
 * them together with the host's commands. The helpers touch only columns 1 to WIDTH-2 and leave
 * the outer columns, where the rabbits and carrots stand. They work with the queue panel, whose
 * first two pipes give the colours a move must match. Play seeds level states and seen popups
 * before clicking through the map. The tests then check moves, the win and loose windows, rabbits,
 * stones, bombs, reshuffling and stars by reading slots, counters and the text shown.
 */
using System.Linq;
using MELDENEX;
using Xunit;

/// <summary>Board set-ups shared by the level and endless tests.</summary>
static class BoardSetup
{
    /// <summary>
    /// Popup ids passed to SetTutorialShowed, split on single spaces, so no tutorial opens over the
    /// board during a test.
    /// </summary>
    public const string SEEN = "2_CARROTS_TUTOR 5_MOVES_TUTOR NO_MOVES_TUTOR ALONE_TUTOR UNIVERSAL_TUTOR STONE_TUTOR_A STONE_TUTOR_B";

    static GameBoard Board => GameManager.Instance.Game;

    /// <summary>Empties row y but for the chips at (1,y) and (2,y), shows their colours as the queue pair and returns the drag that matches them.</summary>
    public static string LeaveOnlyPairInRow(int y)
    {
        // Starts at column 3 to keep the pair and stops before the last column to keep the carrot;
        // each removed chip's object is hidden, and the null check skips slots that are already
        // empty.
        for (int x = 3; x < GameBoard.WIDTH - 1; x++) Board.Slots[x, y].TakePipe()?.gameObject.SetActive(false);
        // Sets the queue's first two colours to the pair's colours, so the returned drag is a
        // valid match whatever the queue held.
        Board.AQueuePanel.Pipes[0].UpdateType(Board.Slots[1, y].Pipe.AColor, true);
        Board.AQueuePanel.Pipes[1].UpdateType(Board.Slots[2, y].Pipe.AColor, true);
        return $"drag 1 {y} 2 {y}";
    }

    /// <summary>A drag over two neighbouring chips in the queue's colours.</summary>
    public static string QueuePairDrag()
    {
        // Tries each slot's right and upper neighbour, so every adjacent pair is seen once; the
        // first pair found in either colour order is returned.
        int a = Board.AQueuePanel.Pipes[0].AColor, b = Board.AQueuePanel.Pipes[1].AColor;
        for (int x = 1; x < GameBoard.WIDTH - 1; x++)
            for (int y = 0; y < GameBoard.HEIGHT; y++)
                foreach (var (nx, ny) in new[] { (x + 1, y), (x, y + 1) }) {
                    // Keeps the neighbour inside the chip columns and the board's rows.
                    if (nx > GameBoard.WIDTH - 2 || ny >= GameBoard.HEIGHT) continue;
                    SPipe p = Board.Slots[x, y].Pipe, q = Board.Slots[nx, ny].Pipe;
                    if (p != null && q != null && p.PipeType == EPipeType.Colored && q.PipeType == EPipeType.Colored
                        && (p.AColor == a && q.AColor == b || p.AColor == b && q.AColor == a))
                        return $"drag {x} {y} {nx} {ny}";
                }
        // Null when no adjacent pair in the queue's colours exists.
        return null;
    }

    /// <summary>Gives every chip colour `color`, so no pair of the queue's colours (0-3) is left.</summary>
    public static void PaintAll(int color)
    {
        // Only Colored pipes are repainted; stones, rabbits and other pipes keep their colour.
        foreach (SSlot s in Board.Slots)
            if (s.Pipe != null && s.Pipe.PipeType == EPipeType.Colored) s.Pipe.AColor = color;
    }

    /// <summary>
    /// Writes each slot as "type:colour", or "." when empty, in the array's enumeration order, so
    /// equal strings mean the same pipes and colours in the same places.
    /// </summary>
    public static string Codes() => string.Join(",", Board.Slots.Cast<SSlot>().Select(s => s.Pipe == null ? "." : s.Pipe.PipeType + ":" + s.Pipe.AColor));
}

/// <summary>Jobs 4, 5 and 6: playing a level, the win window, the loose window.</summary>
public class LevelTests : HostTest
{
    static GameBoard Board => Game.Game;

    /// <summary>Starts with levels 1..level open and the board's popups seen, and plays `level` from its map button.</summary>
    string Play(int level)
    {
        Start();
        // All levels up to this one are open and all but the last completed, so only `level` is
        // new; CurrentLevel is set by the map click.
        for (int i = 0; i < level; i++) Game.Player.LevelsStates[i] = new LevelState { Locked = false, Completed = i < level - 1 };
        Game.Player.LastUnlockedLevelNumber = level - 1;
        foreach (string id in BoardSetup.SEEN.Split(' ')) Game.Player.SetTutorialShowed(id);
        return Run("click Play", "click Levels", "click MapLevel" + level, "wait 3", "show");
    }

    [Fact]
    public void ALevelTakesTheQueuePairOfNeighboursSpendingAMoveAndRefusesAWrongPairForFree()
    {
        string screen = Play(5);
        // Level 5 starts with 36 moves; the HUD shows the moves, then the level number.
        Assert.Contains("[LevelHud] \"36\"  \"5\"", screen);
        Assert.Contains("moves 36  state Play", screen);

        // A neighbour pair in other colours than the queue's.
        int a = Board.AQueuePanel.Pipes[0].AColor, b = Board.AQueuePanel.Pipes[1].AColor;
        // First row whose chips in columns 1 and 2 share no colour with the queue pair; First
        // throws if no row qualifies.
        int wy = Enumerable.Range(0, GameBoard.HEIGHT).First(y => new[] { a, b }.All(c => c != Board.Slots[1, y].Pipe.AColor && c != Board.Slots[2, y].Pipe.AColor));
        string before = BoardSetup.Codes();
        // A drag on a wrong pair must leave every slot unchanged and cost no move.
        Run($"drag 1 {wy} 2 {wy}", "wait 1");
        Assert.Equal(before, BoardSetup.Codes());
        Assert.Equal(36, Board.MovesLeft);

        string drag = BoardSetup.QueuePairDrag();
        // Reads the drag command's four numbers after the word "drag": x1 y1 x2 y2.
        int[] p = drag.Split(' ').Skip(1).Select(int.Parse).ToArray();
        SPipe chipA = Board.Slots[p[0], p[1]].Pipe, chipB = Board.Slots[p[2], p[3]].Pipe;
        screen = Run(drag, "wait 3", "show");
        // Matched chips are replaced in their slots, and their old objects hidden.
        Assert.NotSame(chipA, Board.Slots[p[0], p[1]].Pipe);
        Assert.NotSame(chipB, Board.Slots[p[2], p[3]].Pipe);
        Assert.False(chipA.gameObject.activeSelf);
        Assert.Contains("[LevelHud] \"35\"", screen);
        Assert.Contains("moves 35  state Play", screen);
        // Only the successful move is counted as a turn.
        Assert.Equal(1, Board._allTurns);
    }

    [Fact]
    public void WinningLevel1ShowsTheWinWindowPaysCoinsAndNextStartsLevel2()
    {
        Start();
        // On level 1's start board, dragging (4,4) to (5,4) is the winning match.
        string screen = Run("click Play", "click Levels", "click MapLevel1", "wait 3", "drag 4 4 5 4", "wait 6", "show");
        Assert.Contains("window WinWindow: \"Level complete!\"  \"***\"", screen);
        // The win pays one coin per move left, so 4 moves remained.
        Assert.Equal(4, Game.Player.PlayerCoins);
        Assert.True(Game.Player.LevelsStates[0].Completed);
        Assert.False(Game.Player.LevelsStates[1].Locked);

        // Completing level 1 unlocks level 2; Next starts it as index 1 with 6 moves.
        screen = Run("click Next", "wait 3", "show");
        Assert.Equal(1, Game.Player.CurrentLevel);
        Assert.Contains("[LevelHud] \"6\"  \"2\"", screen);
        Assert.DoesNotContain("WinWindow", screen);
    }

    [Fact]
    public void RunningOutOfMovesTakesALifeAndEachLossOffersAdsThatGiveBackTheLifeAndExtraMoves()
    {
        Play(5);
        // Loses twice, to show each loss offers the ads again.
        for (int loss = 0; loss < 2; loss++) {
            // One move left makes the next match the last move.
            Board.MovesLeft = 1;
            string screen = Run(BoardSetup.QueuePairDrag(), "wait 4", "show");
            Assert.Contains("window LooseWindow: \"Out of moves!\"  [WatchAd", screen);
            // Each loss takes one life, and the ads give it back, so lives are at the cap before
            // the next pass.
            Assert.Equal(Consts.MAX_LIVES_COUNT - 1, Game.Player.Lives);

            Assert.Contains("[WatchMoreAds", Run("click WatchAd", "show"));
            screen = Run("click WatchMoreAds", "wait 1", "show");
            // The moves after both ads are the sum of the two rewards, counted from zero.
            int moves = Consts.MOVES_REWARD_FIRSTVIDEO + Consts.MOVES_REWARD_SECONDVIDEO;
            Assert.Contains($"moves {moves}  state Play", screen);
            Assert.DoesNotContain("LooseWindow", screen);
            Assert.Equal(Consts.MAX_LIVES_COUNT, Game.Player.Lives);
        }
    }

    [Fact]
    public void LosingAtOneLifeThenRestartingAndLosingAgainLeavesLivesAtZero()
    {
        Play(5);
        // Starts the refill clock now and leaves one life, so the first loss reaches zero and no
        // life is refilled during the test.
        Game.Player.LivesStartCounterTime = System.DateTime.Now.Ticks;
        Game.Player.RemoveLives(Consts.MAX_LIVES_COUNT - 1);
        for (int loss = 0; loss < 2; loss++) {
            Board.MovesLeft = 1;
            Assert.Contains("window LooseWindow", Run(BoardSetup.QueuePairDrag(), "wait 4", "show"));
            // Lives stay at zero after the second loss as well.
            Assert.Equal(0, Game.Player.Lives);
            Run("click Restart", "wait 3");
        }
    }

    [Fact]
    public void EmptyingARowDropsTheRowsAboveByOneAndNewChipsFillTheTop()
    {
        Play(5);
        // References to rows 6 and 7 taken before the match, to check by identity that each
        // dropped one row.
        SPipe[] row6 = Enumerable.Range(1, 5).Select(x => Board.Slots[x, 6].Pipe).ToArray();
        SPipe[] row7 = Enumerable.Range(1, 5).Select(x => Board.Slots[x, 7].Pipe).ToArray();
        Run(BoardSetup.LeaveOnlyPairInRow(5), "wait 4");
        for (int x = 1; x <= 5; x++) {
            Assert.Same(row6[x - 1], Board.Slots[x, 5].Pipe);
            Assert.Same(row7[x - 1], Board.Slots[x, 6].Pipe);
            // The new top row is filled with fresh coloured chips.
            Assert.Equal(EPipeType.Colored, Board.Slots[x, 7].Pipe.PipeType);
        }
        // A single move is spent from the 36.
        Assert.Equal(35, Board.MovesLeft);
    }

    [Fact]
    public void ARabbitRunsWhenItsRowEmptiesAndTheLevelIsWonWhenTheLastOneIsHome()
    {
        Play(5);
        Run(BoardSetup.LeaveOnlyPairInRow(0), "wait 5");
        // The rabbit has left (0,0), a Key stands at column 6 of row 0, and the Key at (0,3) is
        // still there, so the level is not yet won.
        Assert.Null(Board.Slots[0, 0].Pipe);
        Assert.Equal(EPipeType.Key, Board.Slots[6, 0].Pipe.PipeType);
        Assert.Equal(EPipeType.Key, Board.Slots[0, 3].Pipe.PipeType);
        Assert.False(Board.CheckLeveledWinCondition());
        Assert.Equal(UISetType.LeveledGame, Game.CurrentMenu);

        // Clearing row 3 as well lets the last rabbit run, which wins the level.
        string screen = Run(BoardSetup.LeaveOnlyPairInRow(3), "wait 6", "show");
        Assert.Contains("window WinWindow", screen);
        Assert.True(Game.Player.LevelsStates[4].Completed);
        Assert.False(Game.Player.LevelsStates[5].Locked);
        // 34 coins: one per move left after two moves from 36.
        Assert.Equal(34, Game.Player.PlayerCoins);
    }

    [Fact]
    public void AStoneBesideTheLastCarrotInTheBottomRowLeavesTheTurnsGoing()
    {
        Play(7);
        // Once row 3's rabbit has run, a stone that falls into holes is swapped with the chip at
        // (3,0) in the bottom row.
        Run(BoardSetup.LeaveOnlyPairInRow(3), "wait 6");
        Assert.Null(Board.Slots[0, 3].Pipe);
        // As a level's data may place it: a stone that falls into holes, in the carrot's row.
        SSlot stoneSlot = Board.Slots.Cast<SSlot>().First(s => s.Pipe != null && s.Pipe.IsFallToHole());
        SPipe stone = stoneSlot.TakePipe(), chip = Board.Slots[3, 0].TakePipe();
        Board.Slots[3, 0].SetPipe(stone, true);
        stoneSlot.SetPipe(chip, true);

        Run(BoardSetup.QueuePairDrag(), "wait 4");
        // The game must still be in play, with the move counted: three drags from level 7's start
        // leave 30.
        Assert.True(Board.IsPlay());
        Assert.Equal(30, Board.MovesLeft);
    }

    [Fact]
    public void ABombChipClearedWhileItsCountdownWaitsLeavesTheNextCountdownOnTime()
    {
        Play(38);
        // Raises one turn event, then clears and restarts the board, so the bomb chip is created
        // after a turn was already signalled.
        var turn = new EventData(EventNames.OnTurnWasMadeEvent);
        turn.Data["turnsmade"] = 1;
        Game.EventManager.CallOnTurnWasMadeEvent(turn);
        Board.ClearBoardForce();
        Board.RestartGame();
        Run("wait 4");

        // Single requires exactly one Pipe_ColoredWithCounter on the restarted board.
        var bomb = Board.Slots.Cast<SSlot>().Select(s => s.Pipe).OfType<Pipe_ColoredWithCounter>().Single();
        Game.EventManager.CallOnTurnWasMadeEvent(turn);
        Run("wait 0.3");
        // After the one turn raised since the restart, the counter must read 4.
        Assert.Equal(4, bomb.Counter);
    }

    [Fact]
    public void ATapDuringARabbitRunEndsItAtOnceAndHidesEveryStepOfItsWay()
    {
        Play(5);
        // No wait after the drag, so the run is still going and the pooled step markers are
        // active.
        Run(BoardSetup.LeaveOnlyPairInRow(0));
        Assert.Contains(Board.Pool["SSteps"], s => s.activeSelf);
        // Any tap ends the run at once: the rabbit has left (0,0) and no step marker stays active.
        Run("tap 3 5");
        Assert.Null(Board.Slots[0, 0].Pipe);
        Assert.DoesNotContain(Board.Pool["SSteps"], s => s.activeSelf);
        Assert.Equal(UISetType.LeveledGame, Game.CurrentMenu);
    }

    [Fact]
    public void ABoardWithoutThePairIsReshuffledAndWithoutItsColoursAndBoostersTheLevelIsLost()
    {
        Play(5);
        BoardSetup.PaintAll(4);
        // Only (1,1) and (5,6) keep the queue's colours, and they are not neighbours, so no move
        // exists.
        Board.Slots[1, 1].Pipe.AColor = Board.AQueuePanel.Pipes[0].AColor;
        Board.Slots[5, 6].Pipe.AColor = Board.AQueuePanel.Pipes[1].AColor;
        Assert.False(Board.IsMovesExists());
        // With boosters still held, the check reshuffles the board into one that has a move.
        Board.CheckIfLoose();
        Run("wait 3");
        Assert.True(Board.IsMovesExists());
        Assert.True(Board.IsPlay());

        // With no booster and no queue colour on the board, the check ends the level with the
        // no-pairs window, and the moves stay at 36.
        for (int i = 0; i < Game.Player.BoostersAmount.Count; i++) Game.Player.BoostersAmount[i] = 0;
        BoardSetup.PaintAll(4);
        Board.CheckIfLoose();
        string screen = Run("wait 3", "show");
        Assert.Contains("window LooseWindow: \"No pairs left!\"", screen);
        Assert.Equal(36, Board.MovesLeft);
    }

    [Theory]
    [InlineData(8, 4, 1)]
    [InlineData(8, 0, 1)]
    [InlineData(6, 0, 3)]
    public void TheWinWindowShowsStarsForTheMovesLeftAndPaysACoinForEach(int level, int movesLeft, int stars)
    {
        Play(level);
        // The win is triggered directly with a chosen moves count: level 8 gives one star with 4
        // or 0 moves, level 6 gives three with 0, and the coins equal the moves left.
        Board.MovesLeft = movesLeft;
        Board.OnLeveledGameWin(false);
        string screen = Run("wait 3", "show");
        Assert.Contains("window WinWindow: \"Level complete!\"  \"" + new string('*', stars) + "\"", screen);
        Assert.Equal(stars, Game.rallazoScore.WinStar);
        Assert.Equal(movesLeft, Game.Player.PlayerCoins);
    }
}
