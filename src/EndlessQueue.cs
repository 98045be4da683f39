using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// What an endless game brings as it goes on: stones and stumps in the new top rows and clouds from
/// below, each from its START turn every RATIO turns, and a new rabbit with its carrot when one got
/// home or after ENDLESS_MOVES_TO_STRAIGHT_CARROT turns, up to ENDLESS_MAX_CARROTS_COUNT carrots.
/// After ENDLESS_STRAIGHT_CARROTS_NEEDED straight ones the next rabbit comes through a burrow. The
/// counters live in the player's data, so a saved game goes on where it stopped.
/// </summary>
public class EndlessQueue : MonoBehaviour
{
    // Pipe_Blocker colours: a stump only sinks with its row, a stone also falls into a gap below.
    private const int STUMP_COLOR = 0;
    private const int STONE_COLOR = 1;

    public void OnTurnWasMade()
    {
        UserData player = Singleton<GameManager>.Instance.Player;
        int turn = Singleton<GameManager>.Instance.Game._allTurns;

        if (IsTurnFor(turn, Consts.ENDLESS_STONES_START, Consts.ENDLESS_STONES_RATIO)) {
            player.EndlessBlockersQueue.Add(EBlockerType.Stone);
        }
        if (IsTurnFor(turn, Consts.ENDLESS_HAMPS_START, Consts.ENDLESS_HAMPS_RATIO)) {
            player.EndlessBlockersQueue.Add(EBlockerType.Hamp);
        }
        if (IsTurnFor(turn, Consts.ENDLESS_CLOUDS_START, Consts.ENDLESS_CLOUDS_RATIO)) {
            player.EndlessCloudsQueue++;
        }
    }

    private bool IsTurnFor(int turn, int start, int ratio)
    {
        return turn >= start && (turn - start) % ratio == 0;
    }

    /// <summary>
    /// Called for each carrot taken this turn (true) and once on a turn where nothing fell (false),
    /// which also lets the queued clouds in. Returns true when something was put on the board.
    /// </summary>
    public bool TryAddNewRabbitAndCarrot(bool carrotWasTaken)
    {
        GameBoard game = Singleton<GameManager>.Instance.Game;
        UserData player = Singleton<GameManager>.Instance.Player;

        bool added = !carrotWasTaken && game.AddNewClouds();

        if (player.EndlessCarrotsCount >= Consts.ENDLESS_MAX_CARROTS_COUNT
         || (!carrotWasTaken && player.EndlessStraightCarrotsCounter < Consts.ENDLESS_MOVES_TO_STRAIGHT_CARROT)) {
            return added;
        }

        // Rows with both side cells free.
        List<int> rows = new List<int>();
        for (int y = 0; y < GameBoard.HEIGHT; y++) {
            if (game.GetSlot(0, y).IsEmpty() && game.GetSlot(GameBoard.WIDTH - 1, y).IsEmpty()) {
                rows.Add(y);
            }
        }

        if (rows.Count == 0) {
            return added;
        }

        GameBoard.ShuffleList(rows);

        int burrowRow = -1;
        if (player.EndlessStraightCarrotsNeeded > 0) {
            player.EndlessStraightCarrotsNeeded--;
        } else if (rows.Count > 1) {
            burrowRow = rows[1];
            player.EndlessStraightCarrotsNeeded = Consts.ENDLESS_STRAIGHT_CARROTS_NEEDED;
        }

        game.AddNewRabbitAndCarrot(rows[0], burrowRow);
        return true;
    }

    /// <summary>
    /// The next top row: a chip of a random colour in each of the five inner columns, one of them
    /// the next queued blocker if there is one.
    /// </summary>
    public List<SPipe> CreateNextPipesForEndlessGame()
    {
        GameBoard game = Singleton<GameManager>.Instance.Game;
        List<EBlockerType> blockers = Singleton<GameManager>.Instance.Player.EndlessBlockersQueue;

        int blockerAt = blockers.Count > 0 ? Random.Range(0, GameBoard.WIDTH - 2) : -1;

        List<SPipe> res = new List<SPipe>();
        for (int i = 0; i < GameBoard.WIDTH - 2; i++) {
            if (i == blockerAt) {
                int color = blockers[0] == EBlockerType.Hamp ? STUMP_COLOR : STONE_COLOR;
                blockers.RemoveAt(0);
                res.Add(game.CreatePipe(EPipeType.Blocker, Consts.NO_VALUE_NEEDED, color));
            } else {
                res.Add(game.CreatePipe(EPipeType.Colored, 0, -1));
            }
        }

        return res;
    }
}
