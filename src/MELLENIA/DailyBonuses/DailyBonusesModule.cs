/*
 * Tracks the daily bonus chain: which reward day the player is on and when a reward was last
 * taken. It derives one of three states from the hours between that save date and today's 02:00
 * UTC edge. Init and SetSaveData must run before CheckBonus, and CheckBonus must run before
 * GetReward or UpdateDateAndSaveData, because those use the edge date it sets. Claiming a reward
 * pays coins and XP to the player profile, advances the day and sends the save to the server. The
 * helper methods that move the stored date back push the chain into other states on the next
 * check.
 */
using System;
using UnityEngine;
using MELLENIA.Utils;
using MELLENIA.GUI;
using MELLENIA.PlayerProfile;
using MELLENIA.BackendConnection;



namespace MELLENIA.DailyBonuses
{
    public class DailyBonusesModule : Singleton<DailyBonusesModule>
    {
        DailyBonusConfig _config;

        DailyBonusPlayerSave _save;

        DateTime _edgeDate;

        /// <summary>
        /// Days above TotalDays wrap to 0 in UpdateDateAndSaveData, and reward lookups then fall
        /// back to day 1 when no table entry has day 0.
        /// </summary>
        int TotalDays = 10;
        public void Init(DailyBonusConfig config)
        {
            _config = config;
        }

        public DailBonusState CurrentState { get; private set; }

        public void SetSaveData(DailyBonusPlayerSave save)
        {
            _save = save;
            if (_save != null)
            {
                Debug.Log(_save);
            }
            if (_save == null)
            {
                _save = new DailyBonusPlayerSave();
                // A new save is dated 26 hours before today's UTC midnight, which is 28 hours
                // before the edge, so the first check gives HaveBonus.
                _save.Date = Converter.SecondsFromDateUnix(DateTime.UtcNow.Date.AddHours(-26));
                _save.Day = 1;
            }
        }

        public void CheckBonus()
        {
            DateTime lastDate = Converter.DateTimeFormSecondsUnix(_save.Date);
            // The edge is today's UTC midnight plus two hours and stays the same all day, whatever
            // the current time.
            _edgeDate = DateTime.UtcNow.Date.AddHours(2);
            double hours =  (_edgeDate-lastDate).TotalHours;
            Debug.Log("DailyBonus - currentState - " + CurrentState.ToString());
            // Example: a save dated at yesterday's edge gives 24 hours and HaveBonus, a save dated
            // at today's edge gives 0 and BonusReceived, and 48 hours or more resets the chain.
            if (hours < 24f)
            {
                Debug.Log("DailyBonus - Not elegible for reward <24hrs");
                CurrentState = DailBonusState.BonusReceived;
            }
            else if (hours >= 24f && hours < 48f)
            {
               
                CurrentState = DailBonusState.HaveBonus;
            }
            else
            {
                CurrentState = DailBonusState.BonusLost;
                // ResetSaveData dates the save 26 hours before the edge, so the next CheckBonus
                // gives HaveBonus, while CurrentState stays BonusLost for now.
                ResetSaveData();
            }
        }

        public DailyBonusModuleData GetInfo()
        {
            return new DailyBonusModuleData
            {
                Days = _config.dailyRewards,
                CurrentDay = _save.Day,
                InChain = CurrentState == DailBonusState.HaveBonus || CurrentState == DailBonusState.BonusReceived,
                ModuleState = CurrentState
            };
        }

        public void GetReward()
        {
            if (CurrentState != DailBonusState.HaveBonus) { return; }

            // The entry is matched by its day field, not by list index; an unknown day restarts at
            // day 1, so the table must contain a day 1 entry.
            DailyBonusDay reward = _config.dailyRewards.Find(d => d.day == _save.Day);

            if (reward == null)
            {
                _save.Day = 1;
                reward = _config.dailyRewards.Find(d => d.day == _save.Day);
            }
            GiveReward(reward);
            
            GUISystem.Instance.UpdateView("Top");
            // Saving before BonusReceived is set matters, because UpdateDateAndSaveData branches
            // on the state, which is still HaveBonus here, so it advances the day.
            UpdateDateAndSaveData();
            CurrentState = DailBonusState.BonusReceived;
        }

        public void RestoreChain()
        {
            //Leave empty
        }

        public void LooseChain()
        {
           
            // Setting BonusLost first makes UpdateDateAndSaveData take its restart branch, which
            // then switches the state back to HaveBonus.
            CurrentState = DailBonusState.BonusLost;
            UpdateDateAndSaveData();
        }

        void GiveReward(DailyBonusDay day)
        {
            PlayerProfile.PlayerProfile.Instance.AdjustCoins(day.coinReward, "dailyBonus");
            PlayerProfile.PlayerProfile.Instance.AdjustXP(day.xpReward);
        }

        public void SkipDaySaveData()
        {
            DateTime lastDateTime = Converter.DateTimeFormSecondsUnix(_save.Date);
            // Moving the stored date one day earlier adds 24 hours to the gap CheckBonus measures,
            // e.g. BonusReceived becomes HaveBonus.
            _save.Date = Converter.SecondsFromDateUnix(lastDateTime.AddDays(-1));
            ServerConnection.Instance.UpdateDailyBonusDataRequest(_save);
        }

        public void MoveBackaDaySaveData()
        {
           
            // Two days before midnight is 50 hours before the edge, so the next CheckBonus reports
            // BonusLost and resets.
            _save.Date = Converter.SecondsFromDateUnix(DateTime.UtcNow.Date.AddDays(-2));
            ServerConnection.Instance.UpdateDailyBonusDataRequest(_save);
        }

        public void ResetSaveData()
        {
          
            _save.Day = 1;
            _save.Date = Converter.SecondsFromDateUnix(DateTime.UtcNow.Date.AddDays(-1));
            ServerConnection.Instance.UpdateDailyBonusDataRequest(_save);
        }

        public void UpdateDateAndSaveData()
        {
            if(CurrentState == DailBonusState.BonusLost)
            {
                // Day 0 with a date 24 hours before the edge means the next check gives HaveBonus,
                // and the lookup falls back to day 1 unless the table has a day 0.
                _save.Day = 0;
                CurrentState = DailBonusState.HaveBonus;
                _save.Date = Converter.SecondsFromDateUnix(_edgeDate.AddDays(-1));
                Debug.Log("Daily Bonus : Saved Data at : " + _save.Date);

                ServerConnection.Instance.UpdateDailyBonusDataRequest(_save);

            }
            else
            {
                int value = _save.Day + 1;
                // Example with TotalDays 10: day 10 advances to 11, which wraps to 0.
                if (value > TotalDays)
                {
                    value = 0;
                }
                _save.Day = value;
                

                // Dating the save at the edge gives 0 hours on a same-day check and 24 hours on
                // the next day.
                _save.Date = Converter.SecondsFromDateUnix(_edgeDate);
                Debug.Log("Daily Bonus : Saved Data at : " + _save.Date);
                ServerConnection.Instance.UpdateDailyBonusDataRequest(_save);
            }
            
        }

        public int GetTodaysCoinReward()
        {
            // When it falls back, this getter sets _save.Day to 1 locally without sending the save
            // to the server.
            DailyBonusDay reward = _config.dailyRewards.Find(d => d.day == _save.Day);

            if (reward == null)
            {
                _save.Day = 1;
                reward = _config.dailyRewards.Find(d => d.day == _save.Day);
            }
            return reward.coinReward;
            
        }

        public int GetTodaysXPReward()
        {
            DailyBonusDay reward = _config.dailyRewards.Find(d => d.day == _save.Day);

            if (reward == null)
            {
                _save.Day = 1;
                reward = _config.dailyRewards.Find(d => d.day == _save.Day);
            }
            return reward.xpReward;
        }
    }
}
