/*
 * Runs the level-complete window. OpenForm updates the player (repays credit, marks the current
 * level completed, unlocks the next one, reads progress before and after), bumps achievements,
 * picks a win text unlike the last one and starts the star animation coroutine. Show and Hide fade
 * the CanvasGroup with LeanTween and hold _isHiding and Active through the fade. Hide also
 * destroys the reward effect and hides the star object once faded. The Next, Restart and Home
 * handlers hide the window and raise a UI switch event before the next game state starts; Next
 * also drives ad counters.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;


public class LeveledStatisticWindowUIController : BaseUIController {

    public UIButton HomeButton;
    public UIButton ButtonNext;
    public Text WinText;
    public GameObject StatisticWindowEffect;

    private CanvasGroup _canvasGroup;
    public CanvasGroup BeamsGroup;
    public CanvasGroup StarsGroup;
    public CanvasGroup StarGroup;

    private GameObject _effect;

    public GameObject OneStar;
    public GameObject TwoStars;
    public GameObject ThreeStars;

    /// <summary>
    /// Star object chosen by PlayAnimationRallazo from the WinStar score. Hide deactivates it after
    /// fading.
    /// </summary>
    private GameObject currentStars;

    public Text ProgressText;
    public Text FinalWinText;

    /// <summary>
    /// Degrees per second for rotating the background groups in Update. Beams turn one way and
    /// stars the other.
    /// </summary>
    public const float STARS_ROTATION_SPEED = 7.5f;
    public const float BEAMS_ROTATION_SPEED = 5;

    private string _progressForm;
    /// <summary>
    /// Completion progress read before and after OpenForm marks the level and unlocks the next.
    /// </summary>
    private float _prevProgress;
    private float _newProgress;
    private string _localyzed_text;

    public override bool OpenForm(EventData e) {
        Singleton<GameManager>.Instance.Player.RepayCredit();
        // Read before the level is marked completed, so it reflects the old state.
        _prevProgress = Singleton<GameManager>.Instance.Player.GetLevelsCompletionProgress();
        _localyzed_text = Localer.GetText("statistic_progress_text");
        int curlevel = Singleton<GameManager>.Instance.Player.CurrentLevel;
        // The state is read, changed and written back, so the change lands in LevelsStates even if
        // elements are value types.
        var levelState = Singleton<GameManager>.Instance.Player.LevelsStates[curlevel];
        levelState.Completed = true;
        Singleton<GameManager>.Instance.Player.LevelsStates[curlevel] = levelState;

        Singleton<GameManager>.Instance.Achievements.IncrementAchievement("YOUR_ACHIEVEMENT_ID_1", 1);
        Singleton<GameManager>.Instance.Achievements.IncrementAchievement("YOUR_ACHIEVEMENT_ID_2", 1);
        Singleton<GameManager>.Instance.Achievements.IncrementAchievement("YOUR_ACHIEVEMENT_ID_3", 1);
        Singleton<GameManager>.Instance.Achievements.IncrementAchievement("YOUR_ACHIEVEMENT_ID_4", 1);
        Singleton<GameManager>.Instance.Achievements.IncrementAchievement("YOUR_ACHIEVEMENT_ID_5", 1);

        // The last level has no next level, so Next and the regular win text give way to the final
        // text. LastUnlockedLevelNumber moves one past the last index, to LEVELS_COUNT.
        if (Singleton<GameManager>.Instance.Player.CurrentLevel == Consts.LEVELS_COUNT - 1) {
            ButtonNext.gameObject.SetActive(false);
            WinText.gameObject.SetActive(false);
            FinalWinText.gameObject.SetActive(true);
            Singleton<GameManager>.Instance.Player.LastUnlockedLevelNumber = Singleton<GameManager>.Instance.Player.CurrentLevel + 1;
        }
        else {
            // The analytics event fires only while the next level has not been visited.
            if (!Singleton<GameManager>.Instance.Player.LevelsStates[Singleton<GameManager>.Instance.Player.CurrentLevel + 1].Visited) {
                Singleton<GameManager>.Instance.Analytics.AnalyticsStartUserExpirience(7);
            }
            ButtonNext.gameObject.SetActive(true);
            WinText.gameObject.SetActive(true);
            FinalWinText.gameObject.SetActive(false);
            int nextLevel = Singleton<GameManager>.Instance.Player.CurrentLevel + 1;
            var nextLevelState = Singleton<GameManager>.Instance.Player.LevelsStates[nextLevel];
            // Unlocks only if still locked, so replaying an earlier level leaves
            // LastUnlockedLevelNumber unchanged.
            if (nextLevelState.Locked) {
                Singleton<GameManager>.Instance.Player.LastUnlockedLevelNumber = nextLevel;
                nextLevelState.Locked = false;
                Singleton<GameManager>.Instance.Player.LevelsStates[nextLevel] = nextLevelState;
            }
        }

        _newProgress = Singleton<GameManager>.Instance.Player.GetLevelsCompletionProgress();

        gameObject.SetActive(true);

        int prevWinTextId = Singleton<GameManager>.Instance.Player.PrevWinTextId;
        int winTextId = 0;
        // Re-rolls until the id differs from the last one shown: with 5 texts and a previous id of
        // 2, the result is 0, 1, 3 or 4. The loop needs at least two texts to be able to exit.
        do {
            winTextId = Random.Range(0, Consts.WIN_TEXTS_COUNT);
        }
        while (winTextId == prevWinTextId);
        Singleton<GameManager>.Instance.Player.PrevWinTextId = winTextId;
        // Looks up a key such as win_text_3.
        WinText.text = Localer.GetText("win_text_" + winTextId.ToString());

        HomeButton.gameObject.SetActive(false);
        // Started by name, so renaming PlayAnimationRallazo silently stops the animation.
        StartCoroutine("PlayAnimationRallazo");

        return true;
    }

    public override bool EscapeOnClick() {
        // During a fade, Escape is consumed without acting, so repeated presses cannot hide twice
        // or call GoHome again.
        if (_isHiding) {
            return true;
        }
        Hide();
        Singleton<GameManager>.Instance.Game.GoHome();
        return true;
    }

    private IEnumerator PlayAnimation() {
        LeanTween.cancel (StarGroup.gameObject);
        LeanTween.cancel (BeamsGroup.gameObject);
        LeanTween.cancel (StarsGroup.gameObject);
        LeanTween.cancel (ButtonNext.gameObject);
        BeamsGroup.alpha = 0;
        StarsGroup.alpha = 0;
        StarGroup.alpha = 0;

        StarGroup.transform.localScale = new Vector3(4, 4, 1);
        yield return new WaitForSeconds(0.5f);

        PlayRewardEffects();

        LeanTween.scale(StarGroup.gameObject, Vector3.one, 0.5f).setEase(LeanTweenType.easeInOutBack);
        LeanTween.value(StarGroup.gameObject, 0, 1, 0.5f).setOnUpdate(delegate(float val) {
                StarGroup.alpha = val;
            }
        );
        yield return new WaitForSeconds(0.5f);

        LeanTween.value(BeamsGroup.gameObject, 0, 1, 1f).setOnUpdate(delegate(float val) {
                BeamsGroup.alpha = val;
            }
        );
        LeanTween.value(StarsGroup.gameObject, 0, 1, 0.5f).setOnUpdate(delegate(float val) {
                StarsGroup.alpha = val;
            }
        );
        yield return new WaitForSeconds(0.5f);

        HighlightNextButton();
    }

    private void HighlightNextButton() {
        // Cancelling first removes any earlier pulse and any pending delayed restart on the
        // button, so only one chain runs.
        LeanTween.cancel(ButtonNext.gameObject);
        GameObject go = ButtonNext.gameObject;
        go.transform.localScale = new Vector3(1f, 1f, 1f);
        // Pulses toward 1.2x for four ping-pong loops, then after 4 seconds calls itself again.
        // The pulsing continues until LeanTween.cancel on the button stops it.
        LeanTween.scale(go, new Vector3(1.2f, 1.2f, 0), 0.2f).setLoopPingPong().setLoopCount(4).setEase(LeanTweenType.easeInOutSine).setOnComplete(delegate() {
            LeanTween.delayedCall(go, 4, delegate() {
                    HighlightNextButton();
                }
            );
        }
        );
    }

    void Update() {

        if (gameObject.activeSelf) {
            Vector3 angles = BeamsGroup.transform.eulerAngles;

            // At 5 degrees per second a full beam turn takes 72 seconds. The wrap keeps the angle
            // below 360.
            angles.z += Time.deltaTime * LeveledStatisticWindowUIController.BEAMS_ROTATION_SPEED;
            if (angles.z >= 360) {
                angles.z -= 360;
            }

            BeamsGroup.transform.eulerAngles = angles;

            angles = StarsGroup.transform.eulerAngles;
            // Stars turn the other way at 7.5 degrees per second, one turn per 48 seconds.
            angles.z -= Time.deltaTime * STARS_ROTATION_SPEED;
            if (angles.z <= -360) {
                angles.z += 360;
            }
            StarsGroup.transform.eulerAngles = angles;
        }
    }

    void HideButtons() {
        HomeButton.Disable();
        ButtonNext.Disable();
        bool isFinal = (Singleton<GameManager>.Instance.Player.CurrentLevel >= Consts.LEVELS_COUNT - 1);
        ButtonNext.gameObject.SetActive(!isFinal);
    }

    public void ButtonHomeOnClick() {
        Hide();
        Singleton<GameManager>.Instance.Game.GoHome();
    }

    public void ButtonRestartOnClick() {
        Hide();
        // Sets the menu, then raises the switch event with the same set under "setid", and only
        // then restarts the game.
        Singleton<GameManager>.Instance.CurrentMenu = UISetType.LeveledGame;

        EventData e23 = new EventData("OnUISwitchNeededEvent");
        e23.Data["setid"] = UISetType.LeveledGame;
        Singleton<GameManager>.Instance.EventManager.CallOnUISwitchNeededEvent(e23);
        Singleton<GameManager>.Instance.Game.RestartGame();
    }

    public void ButtonNextOnClick() {
        Hide();

        // Read before TransitToNextLevel increments it, so the checks below refer to the level
        // just finished.
        int currentLevel = Singleton<GameManager>.Instance.Player.CurrentLevel;

        // Different analytics ids are used for the first, the second and later levels, each only
        // while the next level is unvisited. This indexing relies on OpenForm hiding Next on the
        // last level.
        if (currentLevel == 0) {
            if (!Singleton<GameManager>.Instance.Player.LevelsStates[Singleton<GameManager>.Instance.Player.CurrentLevel + 1].Visited) {
                Singleton<GameManager>.Instance.Analytics.AnalyticsStartUserExpirience(3);
            }
        }
        else if (currentLevel == 1) {
            if (!Singleton<GameManager>.Instance.Player.LevelsStates[Singleton<GameManager>.Instance.Player.CurrentLevel + 1].Visited) {
                Singleton<GameManager>.Instance.Analytics.AnalyticsStartUserExpirience(6);
            }
        }
        else {
            if (!Singleton<GameManager>.Instance.Player.LevelsStates[Singleton<GameManager>.Instance.Player.CurrentLevel + 1].Visited) {
                Singleton<GameManager>.Instance.Analytics.AnalyticsStartUserExpirience(8);
            }
        }

        // From level index 11 on, banner ads are switched on.
        if (currentLevel > 10) {
            Singleton<GameManager>.Instance.Player.NoBannerAds = false;
            Singleton<GameManager>.Instance.Ads.SetBannerVisible(true);
        }
        // Counts Next presses since the last interstitial.
        Singleton<GameManager>.Instance.Player.NextLevelCounter++;
        if (currentLevel > 6) {
            // Levels 7 to 19 show an interstitial every 4th press and levels from 25 every 2nd.
            // Levels 0 to 6 and 20 to 24 show none, but the counter still grows. For example, at
            // level 8 presses 1 to 4 show one on the 4th and reset the counter to 0.
            if ((currentLevel < 20 && Singleton<GameManager>.Instance.Player.NextLevelCounter >= 4) ||
                (currentLevel > 24 && Singleton<GameManager>.Instance.Player.NextLevelCounter >= 2)) {

                Singleton<GameManager>.Instance.Player.NextLevelCounter = 0;
                Singleton<GameManager>.Instance.Ads.ShowInterstitial();
            }
        }

        TransitToNextLevel();
    }

    void TransitToNextLevel() {
        // On the last level CurrentLevel stays put, and the same level is played again.
        int curLevel = Singleton<GameManager>.Instance.Player.CurrentLevel + 1;
        if (curLevel < Singleton<GameManager>.Instance.Player.LevelsStates.Count) {
            Singleton<GameManager>.Instance.Player.CurrentLevel = curLevel;
        }
        Singleton<GameManager>.Instance.CurrentMenu = UISetType.LeveledGame;
        EventData e23 = new EventData("OnUISwitchNeededEvent");
        e23.Data["setid"] = UISetType.LeveledGame;
        Singleton<GameManager>.Instance.EventManager.CallOnUISwitchNeededEvent(e23);
        // Raised after the UI switch event, so the new UI set is requested before the level
        // starts.
        Singleton<GameManager>.Instance.Game.PlayLeveledGame(true);
    }

    protected override void Awake() {
        // Starts invisible and inactive. OpenForm activates it and Show fades it in.
        _canvasGroup = gameObject.GetComponent<CanvasGroup>();
        _canvasGroup.alpha = 0;
        gameObject.SetActive(false);
    }

    void Start() {
        ReInit();
    }

    public override void Show() {
        myRect.anchoredPosition3D = UIConsts.STOP_POSITION;
        _canvasGroup.interactable = false;
        // Counts as hiding during fade-in, so Escape is ignored and clicks are blocked until the
        // fade completes.
        _isHiding = true;
        Active = false;

        _canvasGroup.alpha = 0;

        // Alpha was just reset to 0, so the fade lasts the full SHOW_TWEEN_TIME.
        LeanTween.value(gameObject, _canvasGroup.alpha, 1, UIConsts.SHOW_TWEEN_TIME).setOnUpdate(delegate(float val) {
                _canvasGroup.alpha = val;
            }
       ).setOnComplete(delegate() {
                _isHiding = false;
                Active = true;
                _canvasGroup.interactable = true;
                OnShowed();
            }
       );
    }

    public override void Hide() {
        // Restores music volume to the player's setting.
        MusicManager.setMusicVolume(Singleton<GameManager>.Instance.Player.MusicVolume, 1);
        _isHiding = true;
        _canvasGroup.interactable = false;
        // Raised as the fade starts, not when it ends.
        Singleton<GameManager>.Instance.EventManager.CallOnHideWindowEvent(null);

        // Fades from the current alpha, so a hide during a show continues from the visible level.
        LeanTween.value(gameObject, _canvasGroup.alpha, 0, UIConsts.HIDE_TWEEN_TIME).setOnUpdate(delegate(float val) {
                _canvasGroup.alpha = val;
            }
       ).setOnComplete(delegate() {
                gameObject.SetActive(false);
                Active = false;
                _isHiding = false;
                // The effect is destroyed only after the fade, so it stays visible while the
                // window fades.
                if (_effect) {
                    Destroy(_effect);
                }
                // Assumes PlayAnimationRallazo already set currentStars; hiding before that would
                // throw here.
                currentStars.SetActive(false);
            }
       );
    }

    void PlayRewardEffects() {
        // Replaces any earlier effect, so this window tracks one effect instance at a time.
        if (_effect) {
            Destroy(_effect);
        }

        _effect = (GameObject)Instantiate(StatisticWindowEffect, Vector3.zero, Quaternion.identity);
        _effect.transform.SetParent(transform, false);
        // As first sibling it draws behind the window's other children.
        _effect.transform.SetAsFirstSibling();
        _effect.transform.localPosition = new Vector3(0, 0, 0);
    }

    public IEnumerator PlayAnimationRallazo() {
        // WinStar 1 to 3 picks the star object. Any other value only logs an error and leaves
        // currentStars as it was.
        switch (Singleton<GameManager>.Instance.rallazoScore.WinStar)
        {
            case 1:
                currentStars = OneStar;
                break;
            case 2:
                currentStars = TwoStars;
                break;
            case 3:
                currentStars = ThreeStars;
                break;
            default:
                Debug.LogError("GameManager.Instance.rallazoScore.WinStar is not in 1-3 range (its " + Singleton<GameManager>.Instance.rallazoScore.WinStar + ")");
                break;
        }

        currentStars.SetActive(true);
        // Stops tweens left from a previous showing before the scale restarts.
        LeanTween.cancel(currentStars.gameObject);

        // Starts at 4x and shrinks to 1x over 0.5 seconds with easeInOutBack.
        currentStars.transform.localScale = new Vector3(4, 4, 1);

        PlayRewardEffects();

        LeanTween.scale(currentStars.gameObject, Vector3.one, 0.5f).setEase(LeanTweenType.easeInOutBack);
        LeanTween.value(currentStars.gameObject, 0, 1, 0.5f);
        yield return new WaitForSeconds(0.5f);

        // After the stars land, the beams fade in over 1 second and the star group over 0.5
        // seconds.
        LeanTween.value(BeamsGroup.gameObject, 0, 1, 1f).setOnUpdate(delegate(float val)
        {
            BeamsGroup.alpha = val;
        });
        LeanTween.value(StarsGroup.gameObject, 0, 1, 0.5f).setOnUpdate(delegate(float val)
        {
            StarsGroup.alpha = val;
        });
        yield return new WaitForSeconds(0.5f);

        // The Next pulse begins about one second after the coroutine starts.
        LeanTween.cancel(ButtonNext.gameObject);
        HighlightNextButton();
    }
}
