/// <summary>
/// The trophies, in the order of the trophies window's items; the first is 1 (the window casts
/// child index + 1).
/// </summary>
public enum ETrophyType
{
    None = 0,
    Cloudbuster = 1,
    RavingRabbits,
    Stonecutter,
    Oryctolagus,
    Pentalagus,
    Lumberjack,
    Ccccombo,
    Sylvilagus,
    Nesolagus,
    Bunolagus,
    TwoCarrots,
    BunnyholeAndCarrot
}
