/// <summary>
/// Twelve string constants, one for each achievement, used wherever an achievement id is expected.
/// Because they are const, each value is copied into the code that uses it at compile time. Code
/// that references them must therefore be rebuilt after a value changes. Otherwise it keeps the old
/// id. Callers should also match these exact strings, since an id that differs in any character
/// refers to a different achievement.
/// </summary>
public static class GPGSIds
{
    public const string achievement_cloudbuster = "YOUR_ACHIEVEMENT_ID_CLOUDBUSTER";
    public const string achievement_raving_rabbits = "YOUR_ACHIEVEMENT_ID_RAVING_RABBITS";
    public const string achievement_stonecutter = "YOUR_ACHIEVEMENT_ID_STONECUTTER";
    public const string achievement_oryctolagus = "YOUR_ACHIEVEMENT_ID_ORYCTOLAGUS";
    public const string achievement_pentalagus = "YOUR_ACHIEVEMENT_ID_PENTALAGUS";
    public const string achievement_lumberjack = "YOUR_ACHIEVEMENT_ID_LUMBERJACK";
    public const string achievement_ccccombo = "YOUR_ACHIEVEMENT_ID_CCCCOMBO";
    public const string achievement_sylvilagus = "YOUR_ACHIEVEMENT_ID_SYLVILAGUS";
    public const string achievement_nesolagus = "YOUR_ACHIEVEMENT_ID_NESOLAGUS";
    public const string achievement_bunolagus = "YOUR_ACHIEVEMENT_ID_BUNOLAGUS";
    public const string achievement_two_carrots = "YOUR_ACHIEVEMENT_ID_TWO_CARROTS";
    public const string achievement_bunnyhole_and_carrot = "YOUR_ACHIEVEMENT_ID_BUNNYHOLE_AND_CARROT";
}
