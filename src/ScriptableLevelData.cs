using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One level as saved in Resources/Levels/&lt;n&gt;_&lt;name&gt;.json (&lt;n&gt;tutorial for a tutorial's fake
/// level). NeededStates are the fixed pieces; FillEmpty fills the other cells of columns 1-5 with
/// chips of the first ColorsCount ChipsTypes.
/// </summary>
public class ScriptableLevelData : ScriptableObject
{
    /// <summary>Also seeds the random numbers of the level.</summary>
    public int Id;
    /// <summary>Percent of queue pairs taken from a pair that can be matched on the board.</summary>
    public float Luck;
    /// <summary>New chips drop in from the top when a row empties.</summary>
    public bool PipesFalls = true;
    public int ColorsCount = 4;
    public int MaxMovesCount;
    public List<SSlotData> NeededStates = new List<SSlotData>();
    public bool FillEmpty = true;
    public List<int> ChipsTypes = new List<int>();
    /// <summary>World positions of the board's decorations, one each.</summary>
    public List<Vector3> DecorPoses = new List<Vector3>();
    /// <summary>Colours the queue shows first, two a pair.</summary>
    public List<int> Queue = new List<int>();
}
