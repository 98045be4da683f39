/// <summary>
/// Game states; the default value, zero, is Pause rather than Play.
/// </summary>
public enum EGameState
{
    Pause = 0,
    Play = 1,
    Loose = 2
}
