/// <summary>
/// Pipe kinds, numbered consecutively from None at zero to Last at ten.
/// </summary>
public enum EPipeType
{
    None = 0,
    Colored = 1,
    Blocker = 2,
    Key = 3,
    KeyHole = 4,
    Hole = 5,
    BunnyHole = 6,
    Balloon = 7,
    ChangeColor = 8,
    BombCounter = 9,
    Last = 10,
}
