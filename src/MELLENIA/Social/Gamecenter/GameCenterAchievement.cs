/*
 * Holds one achievement's progress and display details, built from dictionaries decoded from JSON.
 * The constructor runs Init to set the progress fields. GameCenterModule later matches description
 * dictionaries to achievements by Identifier and passes each match to UpdateDescription, so the
 * title, description, points and flag fields keep their defaults until that second step. Both
 * methods ignore a null dictionary and overwrite only fields whose keys are present.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MELLENIA.Social.Gamecenter
{
  public class GameCenterAchievement
  {
    private string identifier;
    private double percentComplete;
    private bool completed;

    private string playerID;
    private string title;
    private string achievedDescription;
    private string unachievedDescription;
    private int maximumPoints;
    private bool replayable;
    private bool hidden;
    
    public GameCenterAchievement(Dictionary<string, object> initDict)
    {
      Init(initDict);
    }

    public string Identifier
    {
      get { return identifier; }
    }
    
    public double PercentComplete
    {
      get { return percentComplete; }
    }
    
    public bool Completed
    {
      get { return completed; }
    }
    
    public string PlayerID
    {
      get { return playerID; }
    }

    public string Title
    {
      get { return title; }
    }

    public string AchievedDescription
    {
      get { return achievedDescription; }
    }

    public string UnachievedDescription
    {
      get { return unachievedDescription; }
    }

    public int MaximumPoints
    {
      get { return maximumPoints; }
    }

    public bool Replayable
    {
      get { return replayable; }
    }

    public bool Hidden
    {
      get { return hidden; }
    }
    
    /// <summary>
    /// Can be called again after construction, and absent keys keep their current values rather
    /// than being reset.
    /// </summary>
    public void Init(Dictionary<string, object> initDict)
    {
      if (initDict != null)
      {
        if (initDict.ContainsKey("identifier"))
        {
          // A direct cast, so a non-string value under this key throws InvalidCastException, and a
          // JSON null gives a null identifier.
          identifier = (string) initDict["identifier"];
        }

        if (initDict.ContainsKey("percentComplete"))
        {
          percentComplete = Convert.ToDouble(initDict["percentComplete"]);
        }

        if (initDict.ContainsKey("completed"))
        {
          // Any number that rounds above zero counts as completed: 1 gives true, 0 or -1 give
          // false, and 0.6 rounds to 1 and gives true. Values beyond the short range throw
          // OverflowException.
          completed = Convert.ToInt16(initDict["completed"]) > 0 ? true : false;
        }

        if (initDict.ContainsKey("playerID"))
        {
          playerID = (string) initDict["playerID"];
        }
      }
    }
    
    public void UpdateDescription(Dictionary<string, object> descriptionDict)
    {
      if (descriptionDict != null)
      {
        if (descriptionDict.ContainsKey("title"))
        {
          title = (string) descriptionDict["title"];
        }

        if (descriptionDict.ContainsKey("achievedDescription"))
        {
          achievedDescription = (string) descriptionDict["achievedDescription"];
        }

        if (descriptionDict.ContainsKey("unachievedDescription"))
        {
          unachievedDescription = (string) descriptionDict["unachievedDescription"];
        }

        if (descriptionDict.ContainsKey("maximumPoints"))
        {
          maximumPoints = Convert.ToInt32(descriptionDict["maximumPoints"]);
        }

        if (descriptionDict.ContainsKey("replayable"))
        {
          // Replayable and hidden use the same rule as completed: the value is rounded to a short
          // and must be above zero.
          replayable = Convert.ToInt16(descriptionDict["replayable"]) > 0 ? true : false;
        }

        if (descriptionDict.ContainsKey("hidden"))
        {
          hidden = Convert.ToInt16(descriptionDict["hidden"]) > 0 ? true : false;
        }
      }
    }
    
    public string Description()
    {
      // An empty or null identifier prints as "-", while a null playerID concatenates as an empty
      // string.
      return "Achievement < identifier : " + (!string.IsNullOrEmpty(identifier) ? identifier : "-") +
             ", percentComplete : " + percentComplete + ", playerId : " + playerID + ">";
    }
  }
}
