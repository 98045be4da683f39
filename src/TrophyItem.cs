using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// An item of the trophies list.
/// </summary>
public class TrophyItem : MonoBehaviour
{
    public string Id;
    public Text NameText;

    /// <summary>Shows the trophy of that type; returns false (and hides the item) when the data has no such trophy.</summary>
    public bool UpdateTrophy(ETrophyType type)
    {
        Id = type.ToString();
        bool known = Singleton<GameManager>.Instance.GameData.XMLtrophiesData.ContainsKey(Id);
        gameObject.SetActive(known);
        NameText.text = Localer.GetText("trophy_" + Id);
        return known;
    }
}
