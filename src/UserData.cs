/*
 * Holds one player's progress and settings as a single serializable object, with small helpers
 * that change lives, extra moves and tutorial records, and that measure level completion. The two
 * lives methods change the count and then notify LivesPanel through its static handler, so the
 * panel hears about every change made here.
 */
using System;
using System.Collections.Generic;

namespace MELDENEX
{
    /// <summary>
    /// This is a struct, so LevelsStates[i] yields a copy: to change a level, read the element,
    /// edit it and store it back at the same index.
    /// </summary>
    [Serializable]
    public struct LevelState
    {
        public bool Locked;
        public bool Completed;
        public bool Visited;
    }

    /// <summary>
    /// The player's progress, saved as JSON by Settings. A new player starts with full lives, the
    /// first level open and BOOSTER_BUY_AMOUNT of each booster.
    /// </summary>
    [Serializable]
    public class UserData
    {
        public int CurrentLevel = 0;
        public int LastUnlockedLevelNumber = 0;
        public List<LevelState> LevelsStates = new List<LevelState>();

        public int Lives = Consts.MAX_LIVES_COUNT;
        // Lives owed by a level in progress; LivesPanel.InitLivesPanel takes one at the next start.
        public int LivesCredit = 0;
        public long LivesStartCounterTime = 0;

        // By (int)EBoosterType: Swap2, DestroyRandomX, DestroySelected.
        public List<int> BoostersAmount = new List<int>();
        public int PlayerCoins = 0;
        public int AdditionalMoves = 0;
        public bool AdditionalMovesInApp = false;

        public long BestScore = 0;
        public LevelData SavedGame = null;
        public int EndlessCarrotsCount = 0;
        public int EndlessStraightCarrotsCounter = 0;
        public int EndlessStraightCarrotsNeeded = Consts.ENDLESS_STRAIGHT_CARROTS_NEEDED;
        public int EndlessCloudsQueue = 0;
        public List<EBlockerType> EndlessBlockersQueue = new List<EBlockerType>();

        public List<string> TutorialsShowed = new List<string>();
        public bool HighlightQueue = true;
        public bool ShowWrongTutor = true;

        public float MusicVolume = 1f;
        public float SoundVolume = 1f;
        public bool Bump = true;
        public bool Shake = true;

        public List<EBoosterType> WeeklyRewards = new List<EBoosterType>();
        public int WeeklyRewardsDayIndex = 0;
        public long DailyRewardCounterTime = 0;
        public long DailyBoxOpenedTime = 0;
        public EBoosterType LastReward = EBoosterType.None;
        public bool AskedForPushNotifications = false;

        public int PrevWinTextId = -1;
        public int NextLevelCounter = 0;
        public bool NoBannerAds = true;
        public int CurrentQuest = 0;

        public UserData()
        {
            for (int i = 0; i < Consts.LEVELS_COUNT; i++)
            {
                LevelState state = new LevelState();
                // Only index 0 gets Locked set to false, so with three levels the states are open,
                // locked, locked.
                state.Locked = i > 0;
                LevelsStates.Add(state);
            }
            // The loop count is the integer value of None, so the list gets one entry for each
            // booster type declared before None, and index (int)type reaches that type's amount.
            for (int i = 0; i < (int)EBoosterType.None; i++)
            {
                BoostersAmount.Add(Consts.BOOSTER_BUY_AMOUNT);
            }
        }

        public void AddLives(int amount)
        {
            Lives += amount;
            // No upper limit is applied here, and this event carries no sign entry, unlike the one
            // RemoveLives sends.
            LivesPanel.OnLivesCountChangedStatic(new EventData("OnLivesCountChangedEvent"));
        }

        public void RemoveLives(int amount)
        {
            // The count is floored at zero, so 1 life minus 3 gives 0, not -2. The "sign" entry
            // set to "-" marks the change as a loss for the panel.
            Lives = Math.Max(0, Lives - amount);
            EventData e = new EventData("OnLivesCountChangedEvent");
            e.Data["sign"] = "-";
            LivesPanel.OnLivesCountChangedStatic(e);
        }

        public void AddLiveCredit()
        {
            LivesCredit++;
        }

        public void RepayCredit()
        {
            // Clears the whole credit at once, whatever its size, and leaves Lives untouched.
            LivesCredit = 0;
        }

        public void RemoveAdditionalMove()
        {
            // The guard keeps the count from going below zero; at 0 the call does nothing.
            if (AdditionalMoves > 0)
            {
                AdditionalMoves--;
            }
        }

        public void SaveLastGame(LevelData levelData)
        {
            SavedGame = levelData;
        }

        public bool IsTutorialShowed(string id)
        {
            return TutorialsShowed.Contains(id);
        }

        public void SetTutorialShowed(string id)
        {
            // The check stores each id only once, so IsTutorialShowed remains a plain membership
            // test.
            if (!TutorialsShowed.Contains(id))
            {
                TutorialsShowed.Add(id);
            }
        }

        /// <summary>The share of completed levels, 0 to 1.</summary>
        public float GetLevelsCompletionProgress()
        {
            int completed = 0;
            for (int i = 0; i < LevelsStates.Count; i++)
            {
                if (LevelsStates[i].Completed)
                {
                    completed++;
                }
            }
            // Completed states are divided by all states, so 3 completed out of 60 gives 0.05. An
            // empty list gives 0f / 0, which is NaN.
            return (float)completed / LevelsStates.Count;
        }
    }
}
