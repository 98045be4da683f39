using System;

/// <summary>
/// One trophy of the trophies data file (GameData.XMLtrophiesData, keyed by Id).
/// </summary>
[Serializable]
public class TrophyData
{
    public string Id;
    public int Reward;
}
