/// <summary>
/// UI sets: global, per screen or game mode, or none.
/// </summary>
public enum UISetType
{
    Global,
    MainMenu,
    EndlessGame,
    LeveledGame,
    ChallengeGame,
    NoUi
}
