/// <summary>
/// Game modes; None is -1, so default(EGameType) is Endless.
/// </summary>
public enum EGameType
{
    None = -1,
    Endless = 0,
    Leveled = 1
}
