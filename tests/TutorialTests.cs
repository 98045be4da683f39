/*
 * Plays early levels through text commands and checks each tutorial: the step it asks for, the
 * drags, taps and booster clicks it refuses while active, and that closing or finishing it clears
 * the three static TutorPopup flags. Play prepares the save before entering a level. QueuePairDrag
 * finds a queue-coloured drag the tutorial did not ask for. An unchanged MovesLeft shows that an
 * input was refused.
 */
using MELDENEX;
using Xunit;

/// <summary>Job 14: the tutorials, and what blocks and frees input while they play.</summary>
public class TutorialTests : HostTest
{
    /// <summary>
    /// These tutorial ids are marked seen for the booster levels so that only their booster
    /// tutorial appears; the theory rows add more ids after them.
    /// </summary>
    const string BEFORE_9 = "2_CARROTS_TUTOR STONE_TUTOR_A STONE_TUTOR_B";

    static GameBoard Board => Game.Game;

    /// <summary>Starts the game with levels 1..open open, the tutorials named seen, and plays `level`.</summary>
    string Play(int level, int open = 0, string seen = "")
    {
        Start();
        // The level played is always opened: Play(7, 7) opens levels 1 to 7, marks 1 to 6
        // completed and sets the last unlocked index to 6.
        open = System.Math.Max(open, level);
        for (int i = 0; i < open; i++)
            Game.Player.LevelsStates[i] = new LevelState { Locked = false, Completed = i < open - 1 };
        Game.Player.LastUnlockedLevelNumber = open - 1;
        // Empty entries are dropped, so an empty string marks nothing and the leading space in the
        // theory rows' ids adds no empty id.
        foreach (string id in seen.Split(' ', System.StringSplitOptions.RemoveEmptyEntries))
            Game.Player.SetTutorialShowed(id);
        string screen = Run("click Play", "click Levels", "click MapLevel" + level, "wait 3", "show");
        Assert.DoesNotContain("tutorial: \"#", screen);
        return screen;
    }

    /// <summary>A drag over a pair of neighbours in the queue's colours, other than the tutorial's.</summary>
    static string QueuePairDrag()
    {
        int a = Board.AQueuePanel.Pipes[0].AColor, b = Board.AQueuePanel.Pipes[1].AColor;
        // Only right and lower neighbours inside columns 1 to 5 are tried, so each pair is seen
        // once, and a pair whose first cell is NEEDED_A is skipped.
        for (int x = 1; x <= 5; x++)
            for (int y = 0; y < GameBoard.HEIGHT; y++)
                foreach (var (nx, ny) in new[] { (x + 1, y), (x, y + 1) }) {
                    if (nx > 5 || ny >= GameBoard.HEIGHT || new BoardPos(x, y) == TutorPopup.NEEDED_A) continue;
                    SPipe p = Board.Slots[x, y].Pipe, q = Board.Slots[nx, ny].Pipe;
                    if (p != null && q != null && p.PipeType == EPipeType.Colored && q.PipeType == EPipeType.Colored
                        && (p.AColor == a && q.AColor == b || p.AColor == b && q.AColor == a))
                        return $"drag {x} {y} {nx} {ny}";
                }
        // Null means no such pair exists, which the no-moves test expects and the theory replaces
        // with a wait.
        return null;
    }

    static void AssertInputFree()
    {
        Assert.False(TutorPopup.IS_IN_FORCING());
        Assert.False(TutorPopup.IS_BLOCKED_BY_BLOCKER);
        Assert.Equal(EBoosterType.None, TutorPopup.BOOSTER_TO_CLICK);
    }

    [Fact]
    public void Level1GuidedSwipeAcceptsOnlyTheShownPairAndIsNotShownAgain()
    {
        string screen = Play(1);
        Assert.Contains("tutorial: \"" + Localer.GetText("LEVEL_1_TUTOR_0"), screen);
        Assert.Contains("tutorial wants: drag 4 4 5 4", screen);

        // A pair in the queue's colours that the tutorial does not show, and the boosters, are refused.
        Run(QueuePairDrag(), "click Hammer", "wait 1");
        // Moves still at 5 and no booster selected show that both inputs were refused.
        Assert.Equal(5, Board.MovesLeft);
        Assert.Null(Board.SelectedBooster);

        Run("drag 4 4 5 4", "wait 8");
        Assert.Contains("window WinWindow", Run("show"));
        Assert.True(Game.Player.IsTutorialShowed("LEVEL_1_TUTOR"));

        // After a restart the tutorial is not shown again, and an ordinary pair takes a move, 5 to
        // 4.
        screen = Run("click Restart", "wait 4", "show");
        Assert.DoesNotContain("tutorial", screen);
        AssertInputFree();
        Run(QueuePairDrag());
        Assert.Equal(4, Board.MovesLeft);
    }

    [Fact]
    public void HomeDuringAGuidedSwipeFreesInputAndTheTutorialStartsOverNextTime()
    {
        Play(2);
        Run("drag 3 4 3 5", "wait 2");
        Assert.Contains("tutorial wants: drag 4 4 5 4", Run("show"));

        // Leaving mid-tutorial frees input without marking it seen, so the next visit starts again
        // at its first step.
        Run("click Home", "wait 2");
        AssertInputFree();
        Assert.False(Game.Player.IsTutorialShowed("LEVEL_2_TUTOR"));

        string screen = Run("click MapLevel2", "wait 4", "show");
        Assert.Contains(Localer.GetText("LEVEL_2_TUTOR_0"), screen);
        Assert.Contains("tutorial wants: drag 3 4 3 5", screen);
    }

    [Fact]
    public void WrongPairOnAnEarlyLevelShowsTheShownPairAndBlocksTheBoardMeanwhile()
    {
        Play(1, 5, "LEVEL_1_TUTOR");
        // With the level 1 tutorial already seen, a wrong pair starts a forcing phase, and even
        // the shown pair is refused until it ends.
        Run("drag 1 2 2 2", "wait 0.5");
        Assert.True(Board.GetTutorPopup().IsInForcingMatch());
        Run("drag 4 4 5 4");
        Assert.Equal(5, Board.MovesLeft);

        Run("wait 3");
        AssertInputFree();
        Run("drag 1 2 2 2", "wait 0.5");
        Assert.True(Board.GetTutorPopup().IsInForcingMatch());
        // Once forcing has run out, the shown pair is accepted, 5 to 4.
        Run("wait 3", "drag 4 4 5 4");
        Assert.Equal(4, Board.MovesLeft);

        // From level 5 on a wrong pair is only refused.
        Play(5, 5, "2_CARROTS_TUTOR");
        // w is the lowest colour outside the queue's first two, so painting two neighbours w
        // builds a pair the queue does not want.
        int a = Board.AQueuePanel.Pipes[0].AColor, b = Board.AQueuePanel.Pipes[1].AColor, w = 0;
        while (w == a || w == b) w++;
        Board.Slots[1, 0].Pipe.AColor = Board.Slots[2, 0].Pipe.AColor = w;
        Run("drag 1 0 2 0", "wait 0.5");
        Assert.False(TutorPopup.IS_IN_FORCING());
    }

    [Fact]
    public void BlockerPopupRefusesBoardAndBoostersUntilClosedThenItsSwipesFreeTheBoard()
    {
        string screen = Play(7, 7, "2_CARROTS_TUTOR");
        Assert.Contains(Localer.GetText("STONE_TUTOR_A"), screen);
        // The stone popup blocks board and boosters, so moves stay at 32.
        Assert.True(TutorPopup.IS_BLOCKED_BY_BLOCKER);
        Run(QueuePairDrag(), "click Swap");
        Assert.Equal(32, Board.MovesLeft);
        Assert.Null(Board.SelectedBooster);

        Assert.Contains("tutorial wants: drag 2 1 3 1", Run("click TutorialOk", "wait 3", "show"));
        // The queue pair is still refused, and the two guided swipes each take a move, 32 to 30,
        // and finish the second stone tutorial.
        Run(QueuePairDrag(), "drag 2 1 3 1", "wait 2", "drag 3 0 4 0", "wait 2");
        Assert.Equal(30, Board.MovesLeft);
        Assert.True(Game.Player.IsTutorialShowed("STONE_TUTOR_B"));
        AssertInputFree();
    }

    /// <summary>The fake level, its free boosters, only the named booster and slot answering, then a free board.</summary>
    [Theory]
    [InlineData(9, 10, "HAMMER_TUTOR_A", EBoosterType.DestroySelected, "Swap", "click Hammer;tap 1 1;tap 5 0", "")]
    [InlineData(10, 12, "SWAP_TUTOR_A", EBoosterType.Swap2, "Hammer", "click Swap;tap 1 4;tap 5 1;tap 5 4;drag 5 0 5 1", " HAMMER_TUTOR_A")]
    [InlineData(11, 10, "FIREWORKS_TUTOR_A", EBoosterType.DestroyRandomX, "Swap", "click Fireworks", " HAMMER_TUTOR_A SWAP_TUTOR_A")]
    public void BoosterTutorialPlaysOnItsFakeLevelAndGivesItsFreeBoosters(int level, int fakeMoves, string id, EBoosterType type, string other, string steps, string seen)
    {
        // Each row's seen ids start with a space so they join BEFORE_9 into one list.
        Assert.Contains(Localer.GetText(id), Play(level, level, BEFORE_9 + seen));
        Assert.Equal(fakeMoves, Board.MovesLeft);

        // Two OK clicks pass the popups; the player then holds 6 of the booster, and only it may
        // be clicked.
        Run("click TutorialOk", "wait 2", "click TutorialOk", "wait 2");
        Assert.Equal(6, Game.Player.BoostersAmount[(int)type]);
        Assert.Equal(type, TutorPopup.BOOSTER_TO_CLICK);
        // Another booster and a queue pair, or a plain wait when none exists, must both be
        // refused.
        Run("click " + other, QueuePairDrag() ?? "wait 0");
        Assert.Null(Board.SelectedBooster);
        Assert.Equal(fakeMoves, Board.MovesLeft);

        // Steps are split on ';' and each gets 2 seconds; using the booster once leaves 5.
        foreach (string step in steps.Split(';')) Run(step, "wait 2");
        Run("wait 5");
        Assert.Equal(5, Game.Player.BoostersAmount[(int)type]);
        Assert.True(Game.Player.IsTutorialShowed(id));
        AssertInputFree();
    }

    [Fact]
    public void NoPairLeftShowsTheNoMovesTutorialFirstAndReshufflesWhenItCloses()
    {
        Play(4, 4, "2_CARROTS_TUTOR");
        // Every coloured pipe but two gets colour w, leaving a at 1,0 and b at 5,0 far apart, so
        // no queue pair exists and the swap cannot make one.
        int a = Board.AQueuePanel.Pipes[0].AColor, b = Board.AQueuePanel.Pipes[1].AColor, w = 0;
        while (w == a || w == b) w++;
        foreach (SSlot slot in Board.Slots)
            if (slot.Pipe != null && slot.Pipe.PipeType == EPipeType.Colored) slot.Pipe.AColor = w;
        Board.Slots[1, 0].Pipe.AColor = a;
        Board.Slots[5, 0].Pipe.AColor = b;

        // A swap that leaves no pair in the queue's colours.
        string screen = Run("click Swap", "tap 2 3", "tap 3 3", "wait 2", "show");
        Assert.Contains(Localer.GetText("NO_MOVES_TUTOR"), screen);
        Assert.Null(QueuePairDrag());

        // Closing the popup reshuffles the board, which must leave a queue pair that is then
        // accepted.
        Run("click TutorialOk", "wait 4");
        AssertInputFree();
        Run(QueuePairDrag(), "wait 1");
        Assert.Equal(17, Board.MovesLeft);
    }

    [Fact]
    public void FiveMovesLeftPopupBlocksTheBoardUntilClosed()
    {
        Play(4, 4, "2_CARROTS_TUTOR");
        // With six moves left, one move reaches 5 and brings up the 5-moves popup.
        Board.MovesLeft = 6;
        Run(QueuePairDrag(), "wait 2");
        Assert.Contains(Localer.GetText("5_MOVES_TUTOR"), Run("show"));
        Assert.True(TutorPopup.IS_BLOCKED_BY_BLOCKER);
        Run("click TutorialOk", "wait 1");
        AssertInputFree();
    }
}
