// Stand-in for the ad network SDK: rewarded videos, interstitials and the banner. A video is always
// loaded and is watched to the end at once; what was shown is recorded in Shown.
using System;
using System.Collections.Generic;

namespace Services
{
    public static class AdNetwork
    {
        public static readonly List<string> Shown = new List<string>();

        public static bool IsRewardedVideoLoaded()
        {
            return true;
        }

        /// <summary>Plays a rewarded video; onClosed gets whether it was watched to the end.</summary>
        public static void ShowRewardedVideo(Action<bool> onClosed)
        {
            Shown.Add("rewarded");
            onClosed(true);
        }

        public static void ShowInterstitial()
        {
            Shown.Add("interstitial");
        }

        public static void SetBannerVisible(bool visible)
        {
            Shown.Add(visible ? "banner_shown" : "banner_hidden");
        }
    }
}
