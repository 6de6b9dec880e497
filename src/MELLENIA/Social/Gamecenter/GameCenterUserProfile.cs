/*
 * Adds to the base id-and-name profile whether the player is the local user or a friend, read from
 * the same dictionary. The dictionary constructor lets the base read id and name first, and Init
 * then sets the player type. GameCenterModule builds one profile for the signed-in player and one
 * for each friend.
 */
using System.Collections.Generic;

namespace MELLENIA.Social.Gamecenter
{
  public class GameCenterUserProfile : PlayerSocialProfile
  {
    private GameCenterUserType playerType;
    private bool isAuthenticated;
    
    public GameCenterUserProfile()
    {
    }

    public GameCenterUserProfile(Dictionary<string, object> initDict)
      : base(initDict)
    {
      Init(initDict);
    }

    public GameCenterUserType PlayerType
    {
      get { return playerType; }
    }
    
    public bool IsAuthenticated
    {
      get { return isAuthenticated; }
    }
    
    public void Init(Dictionary<string, object> initDict)
    {
      if (initDict == null)
      {
        return;
      }

      if (initDict.ContainsKey("player_type"))
      {
        var typeString = (string) initDict["player_type"];

        // Only the exact string "local" marks the local player, and any other value, including
        // null, becomes a friend. If the key is missing, the type keeps its default,
        // GameCenterUserLocal.
        if (string.Equals(typeString, "local"))
        {
          playerType = GameCenterUserType.GameCenterUserLocal;
        }
        else
        {
          playerType = GameCenterUserType.GameCenterUserFriend;
        }
      }
    }
    
    public string Description()
    {
      if (playerType == GameCenterUserType.GameCenterUserLocal)
      {
        return "Local player <" + (!string.IsNullOrEmpty(Id) ? Id : "0") +">: " +
               (!string.IsNullOrEmpty(Name) ? Name : "unknown");
      }
      else
      {
        return "Friend <" + (!string.IsNullOrEmpty(Id) ? Id : "0") +">: " +
               (!string.IsNullOrEmpty(Name) ? Name : "unknown");
      }
    }

    public enum GameCenterUserType
    {
      GameCenterUserLocal = 0,
      GameCenterUserFriend = 1
    }
  }
}
