/*
 * Candidate aim holding a value, a BoardPos named Colors, and a list of slots.
 */
using System.Collections.Generic;

public struct PossibleAim
{
    public int Value;
    public BoardPos Colors;
    public List<SSlot> Slots;
}
