/// <summary>
/// Developer cheats, checked every frame by the board; a player's build has none.
/// </summary>
public static class Cheats
{
    public static void CheckMatchCheats(GameBoard game)
    {
    }
}
