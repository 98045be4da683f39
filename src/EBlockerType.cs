/*
 * Serializable blocker kinds, as listed by each EndlessDataElement entry.
 */
using System;

[Serializable]
public enum EBlockerType
{
    Stone = 0,
    Hamp = 1,
    Cloud = 2,
}
