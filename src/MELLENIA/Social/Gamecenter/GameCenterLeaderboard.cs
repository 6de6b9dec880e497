/*
 * Holds a leaderboard's identifier and title, read from a decoded JSON dictionary.
 * GameCenterModule builds one for each entry of the loaded leaderboard list. Init tolerates a null
 * dictionary and missing keys, which leave the fields null.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MELLENIA.Social.Gamecenter
{
  public class GameCenterLeaderboard
  {
    private string identifier;
    private string title;

    public GameCenterLeaderboard(Dictionary<string, object> initDict)
    {
      Init(initDict);
    }

    public string Identifier
    {
      get { return identifier; }
    }
    
    public string Title
    {
      get { return title; }
    }

    public void Init(Dictionary<string, object> initDict)
    {
      if (initDict == null)
      {
        return;
      }

      if (initDict.ContainsKey("identifier"))
      {
        identifier = (string) initDict["identifier"];
      }

      // groupIdentifier is used only when no identifier key is present.
      if (!initDict.ContainsKey("identifier") && initDict.ContainsKey("groupIdentifier"))
      {
        identifier = (string) initDict["groupIdentifier"];
      }
      
      if (initDict.ContainsKey("title"))
      {
        title = (string) initDict["title"];
      }
    }

    public string Description()
    {
      // Both fields print as "-" when null or empty, so a leaderboard with no title gives "title :
      // -".
      return "Leaderboard < identifier : " + (!string.IsNullOrEmpty(identifier) ? identifier : "-") +
             ", title : " + (!string.IsNullOrEmpty(title) ? title : "-") + ">";
    }
  }
}
