/*
 * Builds a name-to-sprite lookup from two parallel inspector lists paired by index, and rebuilds
 * it on request.
 */
using UnityEngine;
using System.Collections.Generic;

public class SpritesKeeper : MonoBehaviour {
    public List<Sprite> Sprites;
    public List<string> Names;
    private Dictionary<string, Sprite> Dict;

    private void Awake() {
        Dict = new Dictionary<string, Sprite>();

        ReformKeeper();
    }

    public void ReformKeeper() {
        Dict.Clear();
        // Entries pair by index, and the extra tail of the longer list is dropped. Five sprites
        // and four names give four entries.
        int count = Mathf.Min(Sprites.Count, Names.Count);

        if (count == 0) {
            return;
        }

        for (int i = 0; i < count; i++) {
            // Dictionary.Add throws on a duplicate name, which stops the rebuild partway.
            Dict.Add(Names[i], Sprites[i]);
        }
    }

    public Sprite GetSprite(string name) {
        Sprite sprite = null;
        // An unknown name leaves sprite as null, and that null is returned.
        Dict.TryGetValue(name, out sprite);
        return sprite;
    }
}
