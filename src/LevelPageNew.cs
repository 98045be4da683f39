/*
 * Runs one page of level buttons that slides horizontally with LeanTween. ShowPage and
 * ShowPageForce first bind twelve buttons starting at any level index, then place the page at
 * local x 0. HidePage slides it out to a side and deactivates it when the tween completes.
 */
using UnityEngine;
using System.Collections.Generic;


public class LevelPageNew : MonoBehaviour {
    public const int BUTTONS_COUNT = 12;
    public List<LevelButton> Buttons;

    private const float CHANGE_PAGE_TIME = 0.2f;
    private const float SIDE_X_POSITION = 1200;

    public void HidePageForce() {
        gameObject.SetActive(false);
    }

    public void HidePage(int side) {
        // The page leaves toward the side opposite to the argument: side 1 ends at x -1200, side
        // -1 at +1200, over 0.2 seconds.
        LeanTween.moveLocalX(gameObject, SIDE_X_POSITION * side * -1, CHANGE_PAGE_TIME).setEase(LeanTweenType.easeOutBack).setOnComplete(delegate () {
            gameObject.SetActive(false);
        });
    }

    void PrepareButtons(int startLevel) {
        gameObject.SetActive(true);
        for (int i = 0; i < BUTTONS_COUNT; ++i) {
            // Unlike LevelPage, the argument is a first level index rather than a page number.
            int buttonNumber = i + startLevel;
            LevelButton button = Buttons[i];

            if (buttonNumber < Singleton<GameManager>.Instance.Player.LevelsStates.Count) {
                button.InitLevelButton(buttonNumber, Singleton<GameManager>.Instance.Player.LevelsStates[buttonNumber]);
            }
            else {
                button.gameObject.SetActive(false);
            }
        }
    }

    public void ShowPageForce(int startLevel) {
        PrepareButtons(startLevel);
        gameObject.SetActive(true);
        transform.localPosition = new Vector3(0, transform.localPosition.y, 0);
    }

    public float ShowPage(int startLevel, int side) {
        PrepareButtons(startLevel);
        gameObject.SetActive(true);
        // Starting at side*1200 makes an incoming page enter from the side that HidePage(side)
        // does not use. Returning CHANGE_PAGE_TIME lets the caller wait for the slide.
        transform.localPosition = new Vector3(side * SIDE_X_POSITION, transform.localPosition.y, 0);
        LeanTween.moveLocalX(gameObject, 0, CHANGE_PAGE_TIME).setEase(LeanTweenType.easeOutBack);
        return CHANGE_PAGE_TIME;
    }
}
