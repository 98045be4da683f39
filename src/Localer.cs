using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game's texts from Resources/Texts: one "key=text" a line, "\n" in a text for a line break,
/// lines starting with "//" ignored. A missing key comes back as "#" + key.
/// </summary>
public static class Localer
{
    private static Dictionary<string, string> _texts;

    public static string GetText(string key)
    {
        if (_texts == null)
        {
            Load();
        }

        string text;
        if (_texts.TryGetValue(key, out text))
        {
            return text;
        }
        return "#" + key;
    }

    private static void Load()
    {
        _texts = new Dictionary<string, string>();
        TextAsset asset = Resources.Load<TextAsset>("Texts");
        foreach (string line in asset.text.Split('\n'))
        {
            int separator = line.IndexOf('=');
            if (separator <= 0 || line.StartsWith("//"))
            {
                continue;
            }
            _texts[line.Substring(0, separator).Trim()] = line.Substring(separator + 1).Trim().Replace("\\n", "\n");
        }
    }
}
