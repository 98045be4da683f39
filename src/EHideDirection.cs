/// <summary>
/// Three ways of hiding: horizontally, vertically or by alpha.
/// </summary>
public enum EHideDirection
{
    Horizontal = 0,
    Vertical = 1,
    Alpha = 2
}
