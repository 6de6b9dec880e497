/*
 * Maps experience points to levels using playerLevelData, a table expected to be sorted ascending
 * by both xp and level. InitPlayerLevels fills the table from a response callback. Until then the
 * lookups return -1 or 0. The instance is created lazily on first access and is a plain object,
 * not a Unity component.
 */
using MELLENIA.PlayerProfile;
using UnityEngine;

public class XPManager
{
    private static XPManager _instance = null;

    public static XPManager Instance
    {
        get
        {
            if (_instance == null)
            {
                Debug.Log("<color=white> CREATE XPManager INSTANCE</color>");

                _instance = new XPManager();
                _instance.Inited = false;
            }

            return XPManager._instance;
        }
    }

    public bool Inited { get; private set; }
    const int maxLevel = 200;

    public MELLENIA.PlayerProfile.PlayerLevelData[] playerLevelData;

    /// <summary>
    /// Caps the table's level at 200.
    /// </summary>
    public int GetLevel(int xp)
    {
        if (CalculateLevel(xp) <= maxLevel)
        {
            return CalculateLevel(xp);
        }
        else
        {
            return maxLevel;
        }
        
    }

    //Returns the players current level
    int CalculateLevel(int xp)
    {
        if(playerLevelData != null)
        {
            // SearchXP returns the exact match, or otherwise the last probed index, which may sit
            // on either side of xp. The branches below fix that up. Example: with xp 0, 100 and
            // 250 for levels 1 to 3, xp 150 probes index 2; since 250 > 150 > 100, the result is
            // level 2.
            int index = SearchXP(xp);
            // Index 0 returns the first level even when xp is below its threshold.
            if (index == 0 || playerLevelData[index].xp == xp)
            {
                return playerLevelData[index].level;
            }
            else if (playerLevelData[index].xp > xp && playerLevelData[index - 1].xp < xp)
            {
                return playerLevelData[index - 1].level;
            }
            else
            {
                // Reached when the probed entry is at or below xp. Example: xp 300 in the table
                // above probes index 2 and gives level 3.
                return playerLevelData[index].level;
            }
        } 
        return -1;
    }

    //Returns the required XP for the argument level.
    int CalculateXP(int Level)
    {
        // Binary search by level. It returns the matching entry's xp, or else the xp of the last
        // probed entry, which for a level above the table is the last entry.
        int FirstIndex = 0;
        int LastIndex = playerLevelData.Length - 1;
        int MiddleIndex = 0;

        do
        {
            MiddleIndex = FirstIndex + (LastIndex - FirstIndex) / 2; //Get Middle between last and first

            if(Level > playerLevelData[MiddleIndex].level)
            {
                FirstIndex = MiddleIndex + 1;
            }else
            {
                LastIndex = MiddleIndex - 1;
            }

            if (playerLevelData[MiddleIndex].level == Level)
            {
                return playerLevelData[MiddleIndex].xp;
            }
        }
        while (FirstIndex <= LastIndex);

        return playerLevelData[MiddleIndex].xp;
    }

    //returns the required xp for next level
    public int GetNextLevelXP(int currentLevel)
    {
        if(playerLevelData != null)
        {
            return CalculateXP(currentLevel + 1);
        }

        return -1;
    }

    //Returns how far along the slider should be based on level
    public float GetXPBarValue(int xp)
    {
        if (playerLevelData != null)
        {
            float currentLevelXpThreshold = CalculateXP(GetLevel(xp));
            float nextLevelXpThreshold = GetNextLevelXP(GetLevel(xp));
            // This happens at the top of the table, where the next level's lookup falls back to
            // the same or a lower entry, so the bar shows full.
            if (nextLevelXpThreshold <= currentLevelXpThreshold)
            {
                return 1f;
            }
            // The numerator uses the profile's current XP, not the xp argument. Example:
            // thresholds of 100 and 250 with a profile XP of 175 give 0.5.
            return ((PlayerProfile.Instance.XP - currentLevelXpThreshold) / (nextLevelXpThreshold - currentLevelXpThreshold));
        }
        return 0;
       
    }

    //Returns the point at which the players current xp lies between in the xp array, used for level calculations.
    int SearchXP(int XP)
    {
        int FirstIndex = 0;
        int LastIndex = playerLevelData.Length - 1;
        int MiddleIndex = 0;

        do
        {
            MiddleIndex = FirstIndex + (LastIndex - FirstIndex) / 2;

            if (XP > playerLevelData[MiddleIndex].xp)
            {
                FirstIndex = MiddleIndex + 1;
            }
            else
            {
                LastIndex = MiddleIndex - 1;
            }

            if (playerLevelData[MiddleIndex].xp == XP)
            {
                return MiddleIndex;
            }
        }
        while (FirstIndex <= LastIndex);

        return MiddleIndex;
    }


    public void InitPlayerLevels(bool success, object data)
    {
        if (success)
        {
           MELLENIA.PlayerProfile.PlayerLevelData[] levelDataResponse = data as MELLENIA.PlayerProfile.PlayerLevelData[];

           playerLevelData = new MELLENIA.PlayerProfile.PlayerLevelData[levelDataResponse.Length];
           playerLevelData = levelDataResponse;

        }
        else
        {
            Debug.Log("Error - Player Levels not loaded!");
        }
    }

    public bool CheckIfLeveled(int currentXP, int awardedXP)
    {
        int currentLevel = CalculateLevel(currentXP);
        int nextLevelXP = GetNextLevelXP(currentLevel);

        // Example: with 90 XP, 20 awarded and a next threshold of 100, the sum 110 reaches it, so
        // this returns true.
        if ((currentXP + awardedXP) >= nextLevelXP)
        {
            return true;
        }

        return false;
    }

    public int GetXPEarned(int score, int stars, int level)
    {
        int calculatedXP;

        // The level argument selects the multiplier: 1.30 for 2, 1.65 for 3, and 1.00 otherwise.
        switch (level)
        {
            case 2:
                // score / maxLevel is integer division and truncates first. Example: score 1000, 3
                // stars, level 2 gives 5 × 1.3 + 15 = 21.5, then × 1.30 = 27.95, floored to 27.
                calculatedXP = Mathf.FloorToInt(((score / maxLevel) * 1.3f + stars * 5) * 1.30f);
                break;
            case 3:
                calculatedXP = Mathf.FloorToInt(((score / maxLevel) * 1.3f + stars * 5) * 1.65f);
                break;
            default:
                calculatedXP = Mathf.FloorToInt(((score / maxLevel) * 1.3f + stars * 5) * 1.00f);
                break;
        }

        return calculatedXP;
    }
}
