/*
 * Runs the weekly reward window, where the player claims one booster a day over a seven-day track.
 * OpenForm resets a finished week, builds the week's list when it is empty, sets up each slot by
 * its array position and, when a reward is due, schedules ShowReward. ShowRewardCo grants the
 * booster, stores the next claim time and plays the slot's unlock. After timed waits it enables
 * the OK button and advances the day index. OkButtonOnClick may ask for push permission once, then
 * closes the window and saves.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class WeeklyRewardWindowUIController : BaseUIController
{
    private enum WindowState
    {
        Initializing = 0,
        Shuffle = 1,
        WaitForClick = 2,
        Clicked = 3
    }

    public Button OkButton;
    public WeeklyBonusSlot[] Boxes;

    public Text CaptionLabel;
    public Text ComeAgainLabel;

    private bool _rewardTaked;

    protected override void Awake()
    {
        // The window starts hidden until it is opened.
        gameObject.SetActive(false);
    }

    void InitWeeklyRewardsData()
    {
    }

    public override bool OpenForm(EventData e)
    {
        bool rewardAvailable = IsRewardAvailable();

        // An index above 6 means all seven days were claimed. The week restarts only when a new
        // claim is due, so a finished week stays on screen until then.
        if (rewardAvailable && GameManager.Instance.Player.WeeklyRewardsDayIndex > 6)
        {
            GameManager.Instance.Player.WeeklyRewardsDayIndex = 0;
            GameManager.Instance.Player.WeeklyRewards.Clear();
        }

        // The six boosters are shuffled before None is appended, so None always sits at index 6
        // and the last day grants one of each booster.
        if (GameManager.Instance.Player.WeeklyRewards == null || GameManager.Instance.Player.WeeklyRewards.Count == 0)
        {
            GameManager.Instance.Player.WeeklyRewards = new List<MELDENEX.EBoosterType>();
            GameManager.Instance.Player.WeeklyRewards.Add(MELDENEX.EBoosterType.DestroyRandomX);
            GameManager.Instance.Player.WeeklyRewards.Add(MELDENEX.EBoosterType.DestroyRandomX);
            GameManager.Instance.Player.WeeklyRewards.Add(MELDENEX.EBoosterType.DestroySelected);
            GameManager.Instance.Player.WeeklyRewards.Add(MELDENEX.EBoosterType.DestroySelected);
            GameManager.Instance.Player.WeeklyRewards.Add(MELDENEX.EBoosterType.Swap2);
            GameManager.Instance.Player.WeeklyRewards.Add(MELDENEX.EBoosterType.Swap2);
            GameManager.Instance.Player.WeeklyRewards.Shuffle();
            GameManager.Instance.Player.WeeklyRewards.Add(MELDENEX.EBoosterType.None);
        }

        int dayIndex = 0;
        // Slots get day indices in array order, so Boxes must be listed starting from the first
        // day.
        foreach (WeeklyBonusSlot box in Boxes)
        {
            box.InitWithDayIndex(dayIndex, rewardAvailable);
            dayIndex++;
        }

        _rewardTaked = false;

        CaptionLabel.gameObject.SetActive(rewardAvailable);
        ComeAgainLabel.gameObject.SetActive(!rewardAvailable);

        // During a claim the OK button stays disabled until ShowRewardCo enables it.
        OkButton.interactable = !rewardAvailable;

        if (rewardAvailable)
        {
            // Invoke finds the method by its name, so renaming ShowReward breaks this call.
            Invoke("ShowReward", 0.3f);
        }
        
        return true;
    }

    public static bool IsRewardLocked()
    {
        // The level index is zero-based, so the constant counts levels. With no level states this
        // returns false.
        return GameManager.Instance.Player.LevelsStates.Count > 0 && !(GameManager.Instance.Player.LevelsStates[Consts.LEVELS_TO_DAILY_REWARDS - 1].Completed);
    }

    public static bool IsRewardAvailable()
    {
        // Counts whole days since the stored time. That time is set to 9:00 on the claim day, so a
        // claim at 22:00 Monday makes the next one available from 9:00 Tuesday.
        long ticks = DateTime.Now.Ticks - GameManager.Instance.Player.DailyRewardCounterTime;
        TimeSpan ts = new TimeSpan(ticks);

        return GameManager.Instance.Player.LevelsStates.Count > 0 && GameManager.Instance.Player.LevelsStates[Consts.LEVELS_TO_DAILY_REWARDS - 1].Completed && ts.Days >= 1;
    }

    public override bool EscapeOnClick()
    {
        // Back is always consumed, but it closes the window only when the window is not already
        // hiding and OK is enabled.
        if(_isHiding || !OkButton.interactable)
        {
            return true;
        }


        OkButtonOnClick();
        return true;
    }

    void Start()
    {
        ReInit();
    }

    void ShowReward()
    {
        StartCoroutine(ShowRewardCo());
    }


    IEnumerator ShowRewardCo()
    {
        // The day index is read here and incremented only at the end, so the reward, the unlocked
        // slot and the index all refer to the same day.
        MELDENEX.EBoosterType rewardType = GameManager.Instance.Player.WeeklyRewards[GameManager.Instance.Player.WeeklyRewardsDayIndex];

        DateTime startDailyRewardTime = DateTime.Now;
        TimeSpan ts = new TimeSpan(9, 0, 0);
        startDailyRewardTime = startDailyRewardTime.Date + ts;

        // The push is set for 9:00 tomorrow, when IsRewardAvailable turns true again.
        GameManager.Instance.PushNotifications.ScheduleLocalPush(startDailyRewardTime.AddDays(1), Localer.GetText("PushDailyRewardRecharged"));

        // None gives one of each booster. BoostersAmount is indexed by the enum's integer value.
        if (rewardType == MELDENEX.EBoosterType.None)
        {
            GameManager.Instance.Player.BoostersAmount[(int)MELDENEX.EBoosterType.DestroyRandomX]++;
            GameManager.Instance.Player.BoostersAmount[(int)MELDENEX.EBoosterType.DestroySelected]++;
            GameManager.Instance.Player.BoostersAmount[(int)MELDENEX.EBoosterType.Swap2]++;
        }
        else
        {
            GameManager.Instance.Player.BoostersAmount[(int)rewardType]++;
        }

        GameManager.Instance.Player.DailyRewardCounterTime = startDailyRewardTime.Ticks;
        GameManager.Instance.Player.LastReward = rewardType;
        // The booster is already granted, and the waits only pace the animation: unlock at 1 s,
        // label switch at 2 s, OK enabled and day advanced at 5 s.
        yield return new WaitForSeconds(1f);
        Boxes[GameManager.Instance.Player.WeeklyRewardsDayIndex].PlayUnlock();

        yield return new WaitForSeconds(1f);

        _rewardTaked = true;  

        CaptionLabel.gameObject.SetActive(false);
        ComeAgainLabel.gameObject.SetActive(true);

        yield return new WaitForSeconds(3f);
        OkButton.interactable = true;

        GameManager.Instance.Player.WeeklyRewardsDayIndex++;
    }



    public void OkButtonOnClick()
    {
        // Permission is requested at most once, and only after a claim during this opening.
        if(_rewardTaked && !GameManager.Instance.Player.AskedForPushNotifications)
        {
            GameManager.Instance.PushNotifications.AskForAccess();
            GameManager.Instance.Player.AskedForPushNotifications = true;
        }
        Hide();
        // The save runs on every close, whether or not a reward was claimed.
        GameManager.Instance.Settings.FastSave();
    }
}
