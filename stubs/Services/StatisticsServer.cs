// Stand-in for the game's statistics server: records each level session it was sent in Sent.
using System.Collections.Generic;

namespace Services
{
    public static class StatisticsServer
    {
        public struct Session
        {
            public int Level;
            public bool Win;
            public int Turns;
            public int Reshuffles;
            public float Seconds;
        }

        public static readonly List<Session> Sent = new List<Session>();

        public static void PostSession(Session session)
        {
            Sent.Add(session);
        }
    }
}
