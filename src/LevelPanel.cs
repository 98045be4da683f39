/*
 * Writes the player's current level as a one-based number, so index 0 shows "1".
 */
using UnityEngine;
using UnityEngine.UI;

    public class LevelPanel : MonoBehaviour {
        public Text AText;
     
        public void SetText() {
            AText.text = (GameManager.Instance.Player.CurrentLevel + 1).ToString();
        }
    }
