/*
 * Constants for the game's windows: enum ids for each form and the one scene, plus the positions,
 * timings and ease curves of a window's show and hide tweens.
 */
using UnityEngine;

namespace MELDENEX
{
    public static class UIConsts
    {
        public enum FORM_ID
        {
            GAME_MODE_WINDOW,
            LEVEL_SELECTION_WINDOW_NEW,
            LEVELED_STATISTIC_WINDOW,
            STATISTIC_WINDOW,
            LOOSE_WINDOW,
            SHOP_WINDOW,
            LIVES_FOR_ADS_WINDOW,
            LIVES_SHOP_WINDOW,
            TROPHIES_WINDOW,
            WEEKLY_REWARD_WINDOW,
            DAILY_REWARDS_WINDOW,
            SAVE_DATA_WINDOW
        }

        public enum SCENE_ID
        {
            GAME_SCENE_WEBGL
        }

        // A hidden window waits above the screen and slides down to the centre.
        public static readonly Vector3 START_POSITION = new Vector3(0f, 2200f, 0f);
        public static readonly Vector3 STOP_POSITION = Vector3.zero;

        /// <summary>
        /// Showing runs 0.35 s after a 0.05 s delay and hiding 0.25 s with no delay, so a window
        /// leaves faster than it arrives.
        /// </summary>
        public const float SHOW_TWEEN_TIME = 0.35f;
        public const float HIDE_TWEEN_TIME = 0.25f;
        public const float SHOW_DELAY_TIME = 0.05f;
        public const float HIDE_DELAY_TIME = 0f;

        /// <summary>
        /// easeOutBack overshoots the stop point and settles back, while easeInBack first pulls
        /// back slightly, then speeds away.
        /// </summary>
        public const LeanTweenType SHOW_EASE = LeanTweenType.easeOutBack;
        public const LeanTweenType HIDE_EASE = LeanTweenType.easeInBack;
    }
}
