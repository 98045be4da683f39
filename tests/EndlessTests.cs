/*
 * Plays the endless mode through the host to check its start board, scoring, resuming, rabbit
 * runs, stone and cloud arrivals, and the game-over window. PlayEndless writes level states and
 * seen popups before the first click, so the game-mode window offers Endless and no tutorial popup
 * opens over the board. The tests build moves with BoardSetup's helpers and compare the board and
 * points afterwards. Some set internal counters such as _allTurns, or the score, directly to reach
 * a turn-dependent case without playing every turn.
 */
using System.Linq;
using MELDENEX;
using Xunit;

/// <summary>Jobs 7 and 8: the endless game and its game over.</summary>
public class EndlessTests : HostTest
{
    /// <summary>
    /// Evaluated on each access, so it follows whatever board GameManager holds at that moment.
    /// </summary>
    static GameBoard Board => Game.Game;

    /// <summary>Starts with Endless unlocked and the board's popups seen, and opens it from the game-mode window.</summary>
    string PlayEndless()
    {
        Start();
        // Endless opens once the level after UNLOCK_ENDLES_AFTER is open: with a value of 10,
        // levels 1 to 12 are opened and 1 to 11 completed.
        int open = Consts.UNLOCK_ENDLES_AFTER + 2;
        for (int i = 0; i < open; i++) Game.Player.LevelsStates[i] = new LevelState { Locked = false, Completed = i < open - 1 };
        Game.Player.LastUnlockedLevelNumber = open - 1;
        // Marks every popup in SEEN as shown, so none opens over the board and swallows a drag.
        foreach (string id in BoardSetup.SEEN.Split(' ')) Game.Player.SetTutorialShowed(id);
        return Run("click Play", "click Endless", "wait 3", "show");
    }

    [Fact]
    public void EndlessStartsFromTheStartBoardScoresPairsAndHomeThenEndlessResumesTheSameBoard()
    {
        string screen = PlayEndless();
        Assert.Contains("== EndlessGame ==", screen);
        Assert.Contains("points 0  state Play", screen);
        // A fresh endless game lays out the start level exactly: each SSlotData names a position
        // and the pipe type expected there.
        foreach (SSlotData s in Game.GameData.StartLevelData.Slots)
            Assert.Equal(s.pt, Board.Slots[s.x, s.y].Pipe.PipeType);

        // QueuePairDrag finds neighbours in the queue's two colours; matching them scores one
        // POINTS_FOR_MATCH.
        screen = Run(BoardSetup.QueuePairDrag(), "wait 3", "show");
        Assert.Contains("[EndlessHud] \"Endless\"  \"" + Consts.POINTS_FOR_MATCH + "\"", screen);
        Assert.Contains($"points {Consts.POINTS_FOR_MATCH}  state Play", screen);
        // Board snapshot taken after the match, for comparison with the resumed game.
        string board = BoardSetup.Codes();

        // Two Home clicks reach the main menu; entering Endless again must restore the same board
        // and points, not start a new game.
        Run("click Home", "click Home", "click Play", "click Endless", "wait 3");
        Assert.Equal(UISetType.EndlessGame, Game.CurrentMenu);
        Assert.Equal(board, BoardSetup.Codes());
        Assert.Equal(Consts.POINTS_FOR_MATCH, Board.GetTotalPoints());

        // A rabbit that runs home on the resumed board is replaced as on a fresh one.
        Run(BoardSetup.LeaveOnlyPairInRow(1), "wait 6");
        // Both matches and the run score: with 10 points a match and 50 for the run, the total is
        // 2 × 10 + 50 = 70.
        Assert.Equal(2 * Consts.POINTS_FOR_MATCH + Consts.POINTS_FOR_RABBITS_RUN, Board.GetTotalPoints());
        Assert.Equal(2, Board.GetAmountOfRabbits());
    }

    [Fact]
    public void ABoardWithNoPairLeftEndsTheGameWithScoreBestScoreAndCoinsAndRestartNeedsALife()
    {
        PlayEndless();
        // A known score of 400, so the window, the best score and the coins can be checked against
        // it.
        Board.SetResourceForce(400, 0);
        // With the hammer and fireworks spent, no booster can make a pair, so the no-pair check
        // ends the game.
        Game.Player.BoostersAmount[(int)EBoosterType.DestroySelected] = 0;
        Game.Player.BoostersAmount[(int)EBoosterType.DestroyRandomX] = 0;
        BoardSetup.PaintAll(4);
        // The swap is the turn after which the game finds no pair and ends.
        string screen = Run("click Swap", "drag 1 0 2 0", "wait 4", "show");
        Assert.Contains("window GameOverWindow: \"Game over\"  \"400\"  \"Best: 400\"", screen);
        Assert.Equal(400, Game.Player.BestScore);
        // Coins credited equal the endless coin formula applied to 400 points.
        Assert.Equal(Game.rallazoScore.GetEndlessCoins(400), Game.Player.PlayerCoins);
        // Game over takes one life and clears the saved endless game.
        Assert.Equal(Consts.MAX_LIVES_COUNT - 1, Game.Player.Lives);
        Assert.Null(Game.Player.SavedGame);

        Assert.Equal("shared: I scored 400 points in the endless game!\n", Run("click Share"));

        // Starts the refill clock now, so no life comes back during the test's short waits.
        Game.Player.LivesStartCounterTime = System.DateTime.Now.Ticks;
        Game.Player.RemoveLives(Game.Player.Lives);
        // With no lives, Restart opens LivesForAdsWindow over the game-over window instead of
        // restarting.
        screen = Run("click Restart", "show");
        Assert.Contains("window GameOverWindow", screen);
        Assert.Contains("window LivesForAdsWindow", screen);

        Game.Player.AddLives(1);
        // Esc closes the lives window; with one life, Restart begins again at zero points on the
        // start board, and the best score stays.
        Run("esc", "click Restart", "wait 3");
        Assert.Equal(UISetType.EndlessGame, Game.CurrentMenu);
        Assert.Equal(0, Board.GetTotalPoints());
        Assert.Equal(400, Game.Player.BestScore);
        foreach (SSlotData s in Game.GameData.StartLevelData.Slots)
            Assert.Equal(s.pt, Board.Slots[s.x, s.y].Pipe.PipeType);
    }

    [Fact]
    public void ARabbitReachingItsCarrotScoresAndANewRabbitAndCarrotCome()
    {
        PlayEndless();
        Run(BoardSetup.LeaveOnlyPairInRow(1), "wait 6");
        // The pair match and the rabbit's run both score.
        Assert.Equal(Consts.POINTS_FOR_MATCH + Consts.POINTS_FOR_RABBITS_RUN, Board.GetTotalPoints());
        Assert.Equal(2, Board.GetAmountOfRabbits());
        // Column 6 must hold two KeyHole pipes, so a new carrot came with the new rabbit.
        Assert.Equal(2, Enumerable.Range(0, GameBoard.HEIGHT).Count(y => Board.Slots[6, y].Pipe?.PipeType == EPipeType.KeyHole));
    }

    [Fact]
    public void StonesComeInTheNewTopRowsAndCloudsFromBelowOnTheirTurns()
    {
        PlayEndless();
        // The turn counter one below ENDLESS_STONES_START makes the drag's turn the one on which
        // stones begin.
        Board._allTurns = Consts.ENDLESS_STONES_START - 1;
        // Clearing row 7 drops the rows above it into new top rows; one slot in columns 1 to 5 of
        // row 7 must be a Blocker with AColor 1, and the stone queue must be used up.
        Run(BoardSetup.LeaveOnlyPairInRow(7), "wait 4");
        var top = Enumerable.Range(1, 5).Select(x => Board.Slots[x, 7].Pipe).ToList();
        Assert.Equal(1, top.Count(p => p.PipeType == EPipeType.Blocker && p.AColor == 1));
        Assert.Empty(Game.Player.EndlessBlockersQueue);

        // Moves the counter to just before clouds begin.
        Board._allTurns = Consts.ENDLESS_CLOUDS_START - 1;
        // Empties (3,0) in the bottom row, so the cloud has a slot to come into from below.
        Board.Slots[3, 0].TakePipe().gameObject.SetActive(false);
        Run(BoardSetup.QueuePairDrag(), "wait 4");
        Assert.Equal(EPipeType.Balloon, Board.Slots[3, 0].Pipe.PipeType);
        // The cloud queue is used up once the cloud is placed.
        Assert.Equal(0, Game.Player.EndlessCloudsQueue);
    }
}
