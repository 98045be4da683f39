using System.Collections.Generic;

public static class Extensions
{
    /// <summary>Fisher-Yates shuffle in place, with the game's random numbers.</summary>
    public static void Shuffle<T>(this List<T> list)
    {
        for (int i = list.Count - 1; i > 0; i--)
        {
            int j = UnityEngine.Random.Range(0, i + 1);
            T tmp = list[i];
            list[i] = list[j];
            list[j] = tmp;
        }
    }

    /// <summary>The values as a list, in insertion order.</summary>
    public static KVPList<TKey, TValue> ToKVPList<TKey, TValue>(this Dictionary<TKey, TValue> dictionary)
    {
        KVPList<TKey, TValue> res = new KVPList<TKey, TValue>();
        foreach (KeyValuePair<TKey, TValue> pair in dictionary)
        {
            res.Values.Add(pair.Value);
        }
        return res;
    }
}

public class KVPList<TKey, TValue>
{
    public List<TValue> Values = new List<TValue>();
}
