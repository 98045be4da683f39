// Stand-in for the platform's share sheet (a screenshot with a text): records the shared texts in Sent.
using System.Collections.Generic;

namespace Services
{
    public static class ShareService
    {
        public static readonly List<string> Sent = new List<string>();

        public static void ShareScreenshot(string text)
        {
            Sent.Add(text);
        }
    }
}
