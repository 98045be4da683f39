/// <summary>
/// Click catcher modes; NONE is -1, so zero means CLEAR.
/// </summary>
public enum EClicksCatcherType
{
    NONE = -1,
    CLEAR = 0,
    NORMAL = 1,
    CLEAR_FADEOUT = 2
}
