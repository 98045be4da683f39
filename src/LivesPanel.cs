/*
 * Shows the player's lives count and a mm:ss countdown to the next refill, driven by static state
 * that every panel instance shares. InitLivesPanel settles any pending credit and the lives earned
 * while away, working from the ticks stored in LivesStartCounterTime. The static UpdateLivesPanel
 * then advances the countdown, adds a life when it runs out and raises the lives-changed event
 * through OnLivesCountChangedStatic. Each instance's Update formats the shared remaining time, and
 * OnLivesCountChanged refreshes the count, animating it when it jumps by more than one.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class LivesPanel : MonoBehaviour
{
    private const float CHANGE_SPEED = 0.05f;
    public static Int32 CurrentAmount = 0;
    public static Boolean NeedTimerUpdate = false;
    /// <summary>
    /// The length of one refill period, taken from the constant rather than from the field's name.
    /// </summary>
    private static TimeSpan _thirtyMinutes = new TimeSpan(0, Consts.MINUTES_FOR_NEW_LIFE, 0);
    /// <summary>
    /// Seconds part of the last elapsed span that UpdateTimer processed; InitLivesPanel sets it to
    /// -1 so the next tick always runs.
    /// </summary>
    public static Int32 LastSeconds = 0;
    /// <summary>
    /// After UpdateTimer this holds the time remaining, not the time elapsed, and every instance's
    /// Update reads it.
    /// </summary>
    private static TimeSpan _elapsedSpan = TimeSpan.Zero;
    private static TimeSpan _elapsedSpanTemp = TimeSpan.Zero;

    public Text TimerText;
    public Text AmountText;
    public GameObject CountGameObject;
    public CanvasGroup Group;

    private String _m = String.Empty;
    private String _s = String.Empty;
    /// <summary>
    /// -1 is never a real component, so either field at -1 forces that part to be reformatted on
    /// the next Update.
    /// </summary>
    private Int32 _prevSeconds = -1;
    private Int32 _prevMinutes = -1;

    static private String _fullString = Localer.GetText("Full");

    void Awake() {
        EventManager.OnLivesCountChangedEvent += OnLivesCountChanged;
        EventManager.OnShowWindowEvent += OnWindowShowEvent;
    }

    void OnDestroy() {
        EventManager.OnLivesCountChangedEvent -= OnLivesCountChanged;
        EventManager.OnShowWindowEvent -= OnWindowShowEvent;
    }

    private void OnWindowShowEvent(EventData e) {
        // Unless the event data carries a sign, the handler treats it as "+", so reopening a
        // window never restarts the refill clock.
        LivesPanel.OnLivesCountChangedStatic(new EventData(String.Empty));
    }

    // Use this for initialization
    void Start() {
        UserData user = GameManager.Instance.Player;
        if (LivesPanel.NeedTimerUpdate) {
        }
        else {
            // With no refill pending the panel stops taking clicks and shows the full text.
            Group.blocksRaycasts = false;
            SetCounterText(_fullString);
        }
        // A running count tween would otherwise keep overwriting the value set directly here.
        LeanTween.cancel(CountGameObject);
        SetAmountForce(user.Lives);
    }

    public static void InitLivesPanel() {
        NeedTimerUpdate = false;
        LastSeconds = -1;
        UserData user = GameManager.Instance.Player;
        CurrentAmount = user.Lives;
        // A pending credit costs one life, never going below zero, before offline refill is
        // counted. From full, the refill clock starts now, as when RemoveLives spends a life.
        if (user.LivesCredit > 0) {
            if (user.Lives == Consts.MAX_LIVES_COUNT) {
                user.LivesStartCounterTime = DateTime.Now.Ticks;
            }
            user.Lives--;
            if (user.Lives < 0) {
                user.Lives = 0;
            }
            GameManager.Instance.Player.RepayCredit();
            CurrentAmount = user.Lives;
        }
        NeedTimerUpdate = CurrentAmount < Consts.MAX_LIVES_COUNT;
        if (NeedTimerUpdate) {
            TimeSpan elapsedSpanForLives = GetElapsedTimeForLivesCounter();
            // The int cast truncates before dividing, so only whole periods count, and zero or
            // negative elapsed time adds nothing.
            Int32 num = (Int32)elapsedSpanForLives.TotalMinutes / Consts.MINUTES_FOR_NEW_LIFE;
            if (num > 0) {
                user.Lives = Mathf.Min(Consts.MAX_LIVES_COUNT, user.Lives + num);
                NeedTimerUpdate = user.Lives < Consts.MAX_LIVES_COUNT;
                if (NeedTimerUpdate) {
                    // Moves the clock forward by exactly the periods consumed (600,000,000 ticks
                    // is one minute) so the partial period is kept; with 30-minute periods, 75
                    // minutes adds two lives and leaves 15 minutes counted.
                    Int64 num2 = (Int64)((Int64)num * (Int64)Consts.MINUTES_FOR_NEW_LIFE);
                    user.LivesStartCounterTime += num2 * 600000000L;
                }
            }
        }
    }

    private static TimeSpan GetElapsedTimeForLivesCounter() {
        // Uses local DateTime.Now, the same clock used wherever the start time is written.
        Int64 num = DateTime.Now.Ticks - GameManager.Instance.Player.LivesStartCounterTime;
        return new TimeSpan(num);
    }

    public void SetAmountForce(Int32 amount) {
        CurrentAmount = amount;
        if (CurrentAmount == 0) {
            // Zero lives shows "+" instead of a number.
            AmountText.text = "+";
        }
        else {
            AmountText.text = amount.ToString();
        }
    }

    public static void OnLivesCountChangedStatic(EventData e) {
        Int32 lives = GameManager.Instance.Settings.User.Lives;

        String sign = "+";
        if (e != null && e.Data.ContainsKey("sign")) {
            sign = (String)e.Data["sign"];
        }

        NeedTimerUpdate = lives < Consts.MAX_LIVES_COUNT;
        // Only a loss from full restarts the clock; any other change keeps the countdown already
        // running.
        if (sign == "-" && lives == Consts.MAX_LIVES_COUNT - 1) {
            GameManager.Instance.Player.LivesStartCounterTime = DateTime.Now.Ticks;
        }
        // Raises the lives-changed event that panels subscribed in Awake handle.
        GameManager.Instance.EventManager.CallOnLivesCountChangedEvent(e);
    }

    void OnLivesCountChanged(EventData e) {
        Int32 lives = GameManager.Instance.Settings.User.Lives;
        // The panel takes clicks, which open the lives form, only while a refill is pending.
        Group.blocksRaycasts = NeedTimerUpdate;
        UpdateAmount();
        if (lives == Consts.MAX_LIVES_COUNT) {
            SetCounterText(_fullString);
            _prevMinutes = -1;
            _prevSeconds = -1;
        }
    }

    public void UpdateAmount() {
        LeanTween.cancel(CountGameObject);
        Int32 needAmount = GameManager.Instance.Player.Lives;
        Int32 diff = Mathf.Abs(needAmount - CurrentAmount);
        // A change of one is set at once; bigger jumps tween at 0.05 s per life, so 0 to 5 takes
        // 0.25 s, with each value truncated to an int.
        if (diff <= 1) {
            SetAmountForce(needAmount);
        }
        else {
            LeanTween.value(CountGameObject, (Single)CurrentAmount, (Single)needAmount, diff * CHANGE_SPEED)
                .setOnUpdate(delegate (Single val) {
                    SetAmountForce((Int32)val);
                });
        }
    }

    public static void UpdateLivesPanel() {
        if (LivesPanel.NeedTimerUpdate) {
            UpdateTimer();
        }
    }

    static void UpdateTimer() {
        _elapsedSpanTemp = GetElapsedTimeForLivesCounter();
        // Work runs only when the seconds part changes, so at most once per displayed second
        // however often this is called.
        if (_elapsedSpanTemp.Seconds != LastSeconds) {
            _elapsedSpan = _elapsedSpanTemp;
            LastSeconds = _elapsedSpan.Seconds;
            // Remaining time is the period minus the elapsed time.
            _elapsedSpan = _thirtyMinutes - _elapsedSpan;
            // Fires once elapsed reaches the period; the clock restarts from now, and the "+"
            // event recomputes NeedTimerUpdate, stopping the timer at full.
            if (_elapsedSpan.Minutes <= 0 && _elapsedSpan.Seconds <= 0) {
                GameManager.Instance.Player.Lives++;
                GameManager.Instance.Player.LivesStartCounterTime = DateTime.Now.Ticks;
                LivesPanel.OnLivesCountChangedStatic(new EventData("OnLivesCountChangedEvent"));
            }
        }
    }

    void Update() {
        if (NeedTimerUpdate) {
            Boolean four = false;
            // The text is rebuilt only when the minutes or the seconds part has changed since the
            // last frame.
            if (this._prevSeconds != _elapsedSpan.Seconds) {
                four = true;
                this._prevSeconds = _elapsedSpan.Seconds;
                this._s = String.Format("{0:00}", _elapsedSpan.Seconds);
            }
            if (this._prevMinutes != _elapsedSpan.Minutes) {
                four = true;
                this._prevMinutes = _elapsedSpan.Minutes;
                this._m = String.Format("{0:00}", _elapsedSpan.Minutes);
            }
            if (four) {
                SetCounterText(this._m + ":" + this._s);
            }
        }
        else {
            SetCounterText(_fullString);
            this._prevMinutes = -1;
            this._prevSeconds = -1;
        }
    }

    public void PlusButtonOnClick() {
        EventData ed = new EventData("OnOpenFormNeededEvent");
        ed.Data["form"] = UIConsts.FORM_ID.LIVES_FOR_ADS_WINDOW;
        ed.Data["parameter"] = String.Empty;
        GameManager.Instance.EventManager.CallOnOpenFormNeededEvent(ed);
    }

    private void SetCounterText(String atext) {
        TimerText.text = atext;
    }

}
