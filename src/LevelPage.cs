/*
 * Activates one page and binds its twelve buttons to consecutive level states from the GameManager
 * singleton's player; page n shows levels n*12 to n*12+11.
 */
using UnityEngine;
using System.Collections.Generic;

public class LevelPage : MonoBehaviour {
    public const int BUTTONS_COUNT = 12;
    public List<LevelButton> Buttons;

    public void PrepareButtons(int page) {
        gameObject.SetActive(true);

        for (int i = 0; i < BUTTONS_COUNT; ++i) {
            int buttonNumber = page * BUTTONS_COUNT + i;
            LevelButton button = Buttons[i];

            // Slots past the last level state have their button deactivated instead of
            // initialised.
            if (buttonNumber < Singleton<GameManager>.Instance.Player.LevelsStates.Count) {
                button.InitLevelButton(buttonNumber, Singleton<GameManager>.Instance.Player.LevelsStates[buttonNumber]);
            }
            else {
                button.gameObject.SetActive(false);
            }
        }
    }
}
