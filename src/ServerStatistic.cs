using System;
using Services;

/// <summary>
/// Reports each level session (from StartLevelSession to PostSessionToServer) to the statistics server.
/// </summary>
public class ServerStatistic
{
    private DateTime _sessionStart = DateTime.Now;

    public void StartLevelSession(int level)
    {
        _sessionStart = DateTime.Now;
    }

    public void PostSessionToServer(int level, bool win, int turns, int reshuffles)
    {
        StatisticsServer.Session session = new StatisticsServer.Session();
        session.Level = level;
        session.Win = win;
        session.Turns = turns;
        session.Reshuffles = reshuffles;
        session.Seconds = (float)(DateTime.Now - _sessionStart).TotalSeconds;
        StatisticsServer.PostSession(session);
    }
}
