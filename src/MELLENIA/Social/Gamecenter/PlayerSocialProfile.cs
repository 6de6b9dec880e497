/*
 * Base profile holding a player's id and name from a decoded JSON dictionary, with a parameterless
 * constructor for an empty profile.
 */
using System.Collections.Generic;

namespace MELLENIA.Social.Gamecenter
{
  public class PlayerSocialProfile
  {
    private string id;
    private string name;
    
    public PlayerSocialProfile()
    {
    }

    /// <summary>
    /// The dictionary must not be null, because ContainsKey is called on it directly and a null
    /// dictionary throws NullReferenceException.
    /// </summary>
    public PlayerSocialProfile(Dictionary<string, object> initDict)
    {
      if (initDict.ContainsKey("id"))
      {
        id = (string) initDict["id"];
      }

      if (initDict.ContainsKey("name"))
      {
        name = (string) initDict["name"];
      }
    }
    
    #region Class members

    public string Id
    {
      get { return id; }
    }
    
    public string Name
    {
      get { return name; }
    }

    public string Description()
    {
      // A missing id prints as "0" and a missing name as "unknown".
      return "PlayerSocialProfile < id : " + (!string.IsNullOrEmpty(Id) ? Id : "0") +
             " , name : " + (!string.IsNullOrEmpty(Name) ? Name : "unknown") + " >";
    }
    #endregion
  }
}
