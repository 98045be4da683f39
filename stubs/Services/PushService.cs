// Stand-in for the local push notifications service: records the scheduled notifications in Sent and
// counts the requests for the player's permission.
using System;
using System.Collections.Generic;

namespace Services
{
    public static class PushService
    {
        public static readonly List<KeyValuePair<DateTime, string>> Sent = new List<KeyValuePair<DateTime, string>>();
        public static int AccessRequests;

        public static void ScheduleLocalNotification(DateTime fireTime, string text)
        {
            Sent.Add(new KeyValuePair<DateTime, string>(fireTime, text));
        }

        public static void RequestAccess()
        {
            AccessRequests++;
        }
    }
}
