/*
 * Reads three Resources text assets once, when constructed: the start board as JSON into
 * LevelData, and two XML files whose spline and trophy elements are keyed by their id attribute. A
 * repeated id overwrites the earlier entry.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Linq;
using UnityEngine;

/// <summary>
/// The game's data files: the endless start board (StartLevelData.json), the spline paths of the
/// effects (Splines.xml) and the trophies' rewards (Trophies.xml).
/// </summary>
public class GameData
{
    public LevelData StartLevelData;
    public Dictionary<string, List<Vector3>> XMLSplineData = new Dictionary<string, List<Vector3>>();
    public Dictionary<string, TrophyData> XMLtrophiesData = new Dictionary<string, TrophyData>();

    public GameData()
    {
        StartLevelData = JsonUtility.FromJson<LevelData>(Resources.Load<TextAsset>("StartLevelData").text);

        foreach (XElement spline in XDocument.Parse(Resources.Load<TextAsset>("Splines").text).Root.Elements("spline"))
        {
            List<Vector3> points = new List<Vector3>();
            foreach (XElement point in spline.Elements("point"))
            {
                points.Add(new Vector3(ReadFloat(point, "x"), ReadFloat(point, "y"), ReadFloat(point, "z")));
            }
            // Points keep the order they have in the file.
            XMLSplineData[(string)spline.Attribute("id")] = points;
        }

        foreach (XElement trophy in XDocument.Parse(Resources.Load<TextAsset>("Trophies").text).Root.Elements("trophy"))
        {
            TrophyData data = new TrophyData();
            data.Id = (string)trophy.Attribute("id");
            // The reward attribute is required: the int cast throws when it is absent.
            data.Reward = (int)trophy.Attribute("reward");
            XMLtrophiesData[data.Id] = data;
        }
    }

    private static float ReadFloat(XElement element, string name)
    {
        XAttribute attribute = element.Attribute(name);
        // A missing coordinate counts as 0, and InvariantCulture makes "1.5" parse the same under
        // a locale that uses a decimal comma.
        return attribute == null ? 0f : float.Parse(attribute.Value, CultureInfo.InvariantCulture);
    }
}
