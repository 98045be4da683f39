// Stand-in for the analytics SDK: records every event it was sent, with its parameters, in Sent.
using System.Collections.Generic;

namespace Services
{
    public static class AnalyticsService
    {
        public static readonly List<KeyValuePair<string, Dictionary<string, object>>> Sent = new List<KeyValuePair<string, Dictionary<string, object>>>();

        public static void LogEvent(string name, Dictionary<string, object> parameters)
        {
            Sent.Add(new KeyValuePair<string, Dictionary<string, object>>(name, parameters));
        }
    }
}
