/*
 * Serializable endless-mode entry that pairs a moves trigger with a list of blockers.
 */
using System;
using System.Collections.Generic;

[Serializable]
public struct EndlessDataElement
{
    public int MovesTrigger;
    public List<EBlockerType> Blockers;
}
