using UnityEngine;

/// <summary>
/// Developer keys for testing levels, in the editor only: M gives five more moves, L loses the level.
/// </summary>
public static class Cheats
{
    public static void CheckMatchCheats(GameBoard game)
    {
#if UNITY_EDITOR
        if (GameBoard.GameType != EGameType.Leveled || !game.IsPlay())
            return;

        if (Input.GetKeyDown(KeyCode.M))
        {
            game.MovesLeft += 5;
            game.AMovesPanel.SetAmountForce(game.MovesLeft, game.AdditionalMovesLeft);
        }
        else if (Input.GetKeyDown(KeyCode.L))
        {
            game.OnLeveledGameLoose();
        }
#endif
    }
}
