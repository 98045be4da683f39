/*
 * Every frame writes the hours and minutes left until 9:00 of the next calendar day into the
 * attached Text, using a localized format.
 */
using UnityEngine;
using UnityEngine.UI;

public class DailyBonusButtonTimer : MonoBehaviour
{
    private Text _text;
    // Use this for initialization
    void Start()
    {
        _text = this.GetComponent<Text>();
    }

    // Update is called once per frame
    void Update()
    {
        System.DateTime todayTomorrow = System.DateTime.Now;
        todayTomorrow = todayTomorrow.AddDays(1);
        System.TimeSpan setTime = new System.TimeSpan(9, 0, 0);
        // The target is always tomorrow at 9:00, even before 9:00 today: at 20:30 it shows 12
        // hours 30 minutes, and at 08:00 it shows 25 hours 0 minutes.
        todayTomorrow = todayTomorrow.Date + setTime;
        long diff = todayTomorrow.Ticks - System.DateTime.Now.Ticks;
        System.TimeSpan daysUntilBonusTimespan = new System.TimeSpan(diff);
        _text.text = string.Format(Localer.GetText("WEEKLY_REWARD_TIMER"), (int)daysUntilBonusTimespan.TotalHours, daysUntilBonusTimespan.Minutes);
    }
}
