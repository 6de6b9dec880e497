/*
 * Holds one leaderboard score entry parsed from a decoded JSON dictionary. The constructor
 * forwards to Init, which copies each present key and leaves absent ones at null or zero.
 * GameCenterModule creates these from the loaded scores list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MELLENIA.Social.Gamecenter
{
  public class GameCenterScore
  {
    private string leaderboardIdentifier;
    private string playerID;
    private long value;
    private string formattedValue;
    /// <summary>
    /// Kept as the raw string from the dictionary and never parsed into a date type.
    /// </summary>
    private string date;
    
    public GameCenterScore(Dictionary<string, object> initDict)
    {
      Init(initDict);
    }

    public string LeaderboardIdentifier
    {
      get { return leaderboardIdentifier; }
    }
    
    public string PlayerID
    {
      get { return playerID; }
    }
    
    public long Value
    {
      get { return value; }
    }
    
    public string FormattedValue
    {
      get { return formattedValue; }
    }
    
    public string Date
    {
      get { return date; }
    }
    
    public void Init(Dictionary<string, object> initDict)
    {
      if (initDict != null)
      {
        if (initDict.ContainsKey("leaderboardIdentifier"))
        {
          leaderboardIdentifier = (string) initDict["leaderboardIdentifier"];
        }

        if (initDict.ContainsKey("playerID"))
        {
          playerID = (string) initDict["playerID"];
        }

        if (initDict.ContainsKey("value"))
        {
          // Accepts the long or double that a JSON number decodes to. A double such as 12.5 rounds
          // to 12, and a value outside the long range throws OverflowException.
          value = Convert.ToInt64(initDict["value"]);
        }

        if (initDict.ContainsKey("formattedValue"))
        {
          formattedValue = (string) initDict["formattedValue"];
        }

        if (initDict.ContainsKey("date"))
        {
          date = (string) initDict["date"];
        }
      }
    }
    
    public string Description()
    {
      // Shows formattedValue rather than Value. A missing identifier or playerID prints as "-",
      // while a null formattedValue or date prints as nothing.
      return "Score < identifier : " + (!string.IsNullOrEmpty(leaderboardIdentifier) ? leaderboardIdentifier : "-") +
             ", value : " + formattedValue + ", date : " + date + ", playerID : " + (!string.IsNullOrEmpty(playerID) ? playerID : "-") + ">";
    }
  }
}
