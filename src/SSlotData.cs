/*
 * Serializable level description. Each SSlotData holds one board cell's position, piece type and
 * two integers. LevelData groups the slots with per-color resources, an int queue, a turn count
 * and the chip types in use.
 */
using System.Collections.Generic;

[System.Serializable]
public class SSlotData
{
    public SSlotData()
    {
        x = 0;
        y = 0;
        pt = EPipeType.None;
        // A default slot is an empty cell at the origin with p set to -1.
        p = -1;
        c = 0;
    }
    public SSlotData(int xx, int yy, EPipeType ppt, int pp, int cc)
    {
        x = xx;
        y = yy;
        pt = ppt;
        p = pp;
        c = cc;
    }

    public int x;
    public int y;
    public EPipeType pt;
    public int p;
    public int c;
}

[System.Serializable()]
public class LevelData 
{
    public List<long> Resources = null;
    public List<SSlotData> Slots = null;
    public List<int> Queue = null;
    public int AllTurnes = 0;
    public List<int> ChipsTypes = null;
    public int ColorsCount = 0;

    public LevelData()
    {
        Slots = new List<SSlotData>();
        Resources = new List<long>();
        ChipsTypes = new List<int>();
        // Starts with one zero resource and one chip type per classic color, numbered from 0;
        // ColorsCount matches that count.
        for (int i = 0; i < Consts.CLASSIC_GAME_COLORS; i++)
        {
            Resources.Add(0);
            ChipsTypes.Add(i);
        }
        Queue = new List<int>();
        AllTurnes = 0;
        ColorsCount = Consts.CLASSIC_GAME_COLORS;
    }
}
