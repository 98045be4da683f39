using System.Collections.Generic;
using Services;

/// <summary>
/// The game's analytics events, sent to the analytics service.
/// </summary>
public class Analytics
{
    public void AnalyticsLevelStart(int level)
    {
        Send("level_start", "level", level);
    }

    /// <summary>result: 1 for a win, 0 for a loss.</summary>
    public void AnalyticsLevelEnd(int level, int turns, int result)
    {
        Send("level_end", "level", level, "turns", turns, "result", result);
    }

    public void AnalyticsEndlessLevelStart()
    {
        Send("endless_start");
    }

    public void AnalyticsEndlessLevelEnd()
    {
        Send("endless_end");
    }

    public void AnalyticsPowerupUsed(int booster, int level, int movesLeft)
    {
        Send("powerup_used", "booster", booster, "level", level, "moves_left", movesLeft);
    }

    public void AnalyticsShopWindowOpened(int level)
    {
        Send("shop_opened", "level", level);
    }

    /// <summary>A step of the first-time user experience.</summary>
    public void AnalyticsStartUserExpirience(int step)
    {
        Send("ftue_step", "step", step);
    }

    // Parameters come in name, value pairs.
    private void Send(string eventName, params object[] parameters)
    {
        Dictionary<string, object> data = new Dictionary<string, object>();
        for (int i = 0; i < parameters.Length; i += 2)
        {
            data[(string)parameters[i]] = parameters[i + 1];
        }
        AnalyticsService.LogEvent(eventName, data);
    }
}
