// Stand-in for the achievements service (Google Play Games): records each increment it was sent in Sent.
using System.Collections.Generic;

namespace Services
{
    public static class AchievementsService
    {
        public static readonly List<KeyValuePair<string, int>> Sent = new List<KeyValuePair<string, int>>();

        public static void IncrementAchievement(string id, int steps)
        {
            Sent.Add(new KeyValuePair<string, int>(id, steps));
        }
    }
}
