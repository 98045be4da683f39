/// <summary>
/// A board cell, column x and row y; the code also keeps plain int pairs in it (a pair of colours,
/// a colour with its count).
/// </summary>
public struct BoardPos
{
    public int x;
    public int y;

    public BoardPos(int ax, int ay)
    {
        x = ax;
        y = ay;
    }

    public static bool operator ==(BoardPos a, BoardPos b)
    {
        return a.x == b.x && a.y == b.y;
    }

    public static bool operator !=(BoardPos a, BoardPos b)
    {
        return !(a == b);
    }

    public override bool Equals(object obj)
    {
        return obj is BoardPos && this == (BoardPos)obj;
    }

    public override int GetHashCode()
    {
        return x * 397 ^ y;
    }
}
