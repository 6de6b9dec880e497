/*
 * Defines the serializable reward table, with one entry per day number holding coin and XP
 * amounts. It also defines a snapshot the module builds for screens, and the player save with the
 * current day and the last bonus date.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using MELLENIA.BackendConnection;

namespace MELLENIA.DailyBonuses
{
    [Serializable]
    public class DailyBonusConfig
    {
        public List<DailyBonusDay> dailyRewards;
    }
    [Serializable]
    public class DailyBonusDay
    {
        public int day;

        public int coinReward;

        public int xpReward;


    }

    public class DailyBonusModuleData
    {
        public List<DailyBonusDay> Days;

        public int CurrentDay;

        /// <summary>
        /// GetInfo sets this true in the HaveBonus and BonusReceived states.
        /// </summary>
        public bool InChain;

        public DailBonusState ModuleState;

        public override string ToString()
        {
            string result = string.Empty;

            result += "Days: \n";
            // Days must not be null, or this loop throws.
            foreach (var d in Days)
            {
                // DailyBonusDay does not override ToString, so each entry prints as its type name.
                result += "\t-" + d.ToString() + "\n";
            }
            result += "Current day: " + CurrentDay + "\n";
            result += "in chan: " + InChain + "\n";
            return result;
        }
    }

    [Serializable]
    public class DailyBonusPlayerSave
    {
        
        public int Day;
        
        /// <summary>
        /// Unix seconds, written through Converter.SecondsFromDateUnix by DailyBonusesModule.
        /// </summary>
        public int Date;

        public override string ToString()
        {
            return string.Format("[DailyBonusPlayerSave: Day={0}, Date={1}]", Day, Date);
        }
    }

}
