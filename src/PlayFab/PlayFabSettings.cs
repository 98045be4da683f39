/*
 * Log levels are bit flags, and All (15) combines Debug, Info, Warning and Error; also defines the
 * web request types.
 */
using System;

namespace PlayFab
{
    [Flags]
    public enum PlayFabLogLevel
    {
        None = 0,
        Debug = 1,
        Info = 2,
        Warning = 4,
        Error = 8,
        All = 15,
    }

    public enum WebRequestType
    {
        UnityWww = 0,
        HttpWebRequest = 1,
        UnityWebRequest = 2,
        CustomHttp = 3,
    }
}
