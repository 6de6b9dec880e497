using System;
using System.Collections.Generic;
using System.Linq;

using MELLENIA.BackendConnection;
using MELLENIA.Callbacks;
using MELLENIA.Cache;
using MELLENIA.Gameplay;
using MELLENIA.GUI;
using MELLENIA.PlayerProfile;
using MELLENIA.Utils;
using UnityEngine;

using MELLENIA.Analytics;

/// <summary>
/// Controller for the head-to-head carousel: friend requests, friends, open and finished battles
/// and live opponents, plus the challenge, accept, decline and rechallenge actions.
/// </summary>
public class BattleCarouselController : GuiBaseController
{
	private const string GameModeSolo = "solo";
	private const string GameModeBattle = "battle";
	private List<PlayerGame> playerGames;
	
	/// <summary>
	/// States requested from the server on show and used to rebuild playerGames. With more than one
	/// state here, the list is sorted by creation time instead of finish time.
	/// </summary>
	private readonly List<string> DefaultStatesFilter = new List<string>(){"ISSUED", "RECEIVED", "RUNNING", "COMPLETE"};
	
	/// <summary>
	/// True from OnGuiShown until the first challenge callback. That first callback does a full
	/// UpdateGui, and any later ones only refresh the battle list.
	/// </summary>
	private bool HACK_firstShow;
	
	public override void OnInit( )
	{
		playerGames = new List<PlayerGame>( );

        HACK_firstShow = false;
	}
	
	public override void OnGuiShown( Dictionary<string, object> param = null )
	{
		// Set before the request so the callback, even an immediate one, knows it is the first
		// load.
		HACK_firstShow = true;
		
		ServerConnection.Instance.LoadPlayerChallenges(DefaultStatesFilter, OnChallengesUpdated);

		if ( param != null )
		{
			UpdateGui( param );
		}
	}
	
	public override void OnGuiHidden( )
	{
		
	}
	
	/// <summary>
	/// Builds the dictionary handed to the view. The caller's param is kept only if it has
	/// "Battles". Otherwise a fresh dictionary is used, so keys such as "FocusedTab" never reach
	/// the view.
	/// </summary>
	public override void UpdateGui( Dictionary<string, object> param = null )
	{
        Dictionary<string, object> paramDict = new Dictionary<string, object>();

        if ( param != null )
        {
            if(param.ContainsKey("Battles"))
            {
                // This aliases the caller's dictionary, so the Add calls below write into it.
                // Calling twice with the same dictionary would throw on the duplicate "friends"
                // keys.
                paramDict = param;
            }
        }

        if(param != null)
        {
            if(param.ContainsKey("BattleCarouselTarget"))
            {
                int target = (int)param["BattleCarouselTarget"];
                // If param already held "Battles", paramDict is param and this key already exists,
                // so Add throws ArgumentException.
                paramDict.Add("BattleCarouselTarget", target);
            }
        }

        paramDict.Add("friendInvites", PlayerProfile.Instance.FriendsRequests);
        paramDict.Add("friends", PlayerProfile.Instance.Friends);

        _view.UpdateGui(paramDict);

        GUISystem.Instance.UpdateView("Top");
	}

    #region ViewEvents

    public override void SubscribeViewEvents()
    {
        (_view as BattleCarouselView).EvAddFriendsButtonPressed += AddFriendButtonPressed;
        (_view as BattleCarouselView).EvAddFriendProfileButtonPressed += OnAddFriendProfileButtonPressed;
        (_view as BattleCarouselView).EvAddFriendsTabAcceptPressed += OnAddFriendsAcceptPressed;
        (_view as BattleCarouselView).EvAddFriendsTabDeclinePressed += OnAddFriendsDeclinePressed;

        (_view as BattleCarouselView).EvBattleTabProfileButtonPressed += OnBattleTabProfilePressed;
        (_view as BattleCarouselView).EvBattleTabBattleButtonPressed += OnBattleTabBattlePressed;
        (_view as BattleCarouselView).EvBattleTabSeeMorePressed += OnBattleTabSeeMorePressed;
        (_view as BattleCarouselView).EvBattleTabRandomPressed += OnBattleTabRandomPressed;

        (_view as BattleCarouselView).EvActiveBattleTabAcceptPressed += OnActiveBattleTabAcceptButtonPressed;
        (_view as BattleCarouselView).EvActiveBattleTabDeclinePressed += OnActiveBattleTabRejectButtonPressed;
        (_view as BattleCarouselView).EvActiveBattleTabPlayResultPressed += OnActiveBattleTabPlayResultPressed;
        (_view as BattleCarouselView).EvActiveBattleTabRechallengePressed += OnActiveBattleTabRechallengePressed;
        (_view as BattleCarouselView).EvActiveBattleTabEndPressed += OnActiveBattleTabEndPressed;
        (_view as BattleCarouselView).EvActiveBattleTabDeclineAcknowledgePressed += OnActiveBattleTabDeclineAcknowledgePressed;
        (_view as BattleCarouselView).EvActiveBattleTabSeeMorePressed += OnActiveBattleSeeMorePressed;

        (_view as BattleCarouselView).EvBattleHistoryTabSeeMorePressed += OnBattleHistorySeeMorePressed;

        (_view as BattleCarouselView).EvLiveBattleTabBattleButtonPressed += OnLiveBattleBattlePressed;
        (_view as BattleCarouselView).EvLiveBattleTabProfileButtonPressed += OnLiveBattleProfilePressed;
        (_view as BattleCarouselView).EvLiveBattleTabRefreshPressed += OnLiveBattleRefreshPressed;
        (_view as BattleCarouselView).EvLiveBattleTabSeeMorePressed += OnLiveBattleSeeMorePressed;
    }
    
    public override void UnsubscribeViewEvents()
    {
        (_view as BattleCarouselView).EvAddFriendsButtonPressed -= AddFriendButtonPressed;
        (_view as BattleCarouselView).EvAddFriendProfileButtonPressed -= OnAddFriendProfileButtonPressed;
        (_view as BattleCarouselView).EvAddFriendsTabAcceptPressed -= OnAddFriendsAcceptPressed;
        (_view as BattleCarouselView).EvAddFriendsTabDeclinePressed -= OnAddFriendsDeclinePressed;

        (_view as BattleCarouselView).EvBattleTabProfileButtonPressed -= OnBattleTabProfilePressed;
        (_view as BattleCarouselView).EvBattleTabBattleButtonPressed -= OnBattleTabBattlePressed;
        (_view as BattleCarouselView).EvBattleTabSeeMorePressed -= OnBattleTabSeeMorePressed;
        (_view as BattleCarouselView).EvBattleTabRandomPressed -= OnBattleTabRandomPressed;

        (_view as BattleCarouselView).EvActiveBattleTabAcceptPressed -= OnActiveBattleTabAcceptButtonPressed;
        (_view as BattleCarouselView).EvActiveBattleTabDeclinePressed -= OnActiveBattleTabRejectButtonPressed;
        (_view as BattleCarouselView).EvActiveBattleTabPlayResultPressed -= OnActiveBattleTabPlayResultPressed;
        (_view as BattleCarouselView).EvActiveBattleTabRechallengePressed -= OnActiveBattleTabRechallengePressed;
        (_view as BattleCarouselView).EvActiveBattleTabEndPressed -= OnActiveBattleTabEndPressed;
        (_view as BattleCarouselView).EvActiveBattleTabDeclineAcknowledgePressed -= OnActiveBattleTabDeclineAcknowledgePressed;
        (_view as BattleCarouselView).EvActiveBattleTabSeeMorePressed -= OnActiveBattleSeeMorePressed;

        (_view as BattleCarouselView).EvBattleHistoryTabSeeMorePressed -= OnBattleHistorySeeMorePressed;

        (_view as BattleCarouselView).EvLiveBattleTabBattleButtonPressed -= OnLiveBattleBattlePressed;
        (_view as BattleCarouselView).EvLiveBattleTabProfileButtonPressed -= OnLiveBattleProfilePressed;
        (_view as BattleCarouselView).EvLiveBattleTabRefreshPressed -= OnLiveBattleRefreshPressed;
        (_view as BattleCarouselView).EvLiveBattleTabSeeMorePressed -= OnLiveBattleSeeMorePressed;
    }

    #region  Friends Tab Events
    private void AddFriendButtonPressed()
    {
        GUISystem.Instance.NavigateAnim("AddFriendPopup");
    }

    private void OnAddFriendProfileButtonPressed(string id)
    {
        // Find returns null when no friend has this id, and the profile screen then gets a null
        // "friend".
        PlayerFriend friend = PlayerProfile.Instance.Friends.Find(new System.Predicate<PlayerFriend>(f => f.UserId == id));

        var data = new Dictionary<string, object>();
        data.Add("friend", friend);

        GUISystem.Instance.NavigateAnim("FriendsProfile", data);
    }

    private void OnAddFriendsAcceptPressed(string id)
    {
        ServerConnection.Instance.AcceptFriendRequest(id);

        DataRequester.Instance.ForceFriendRequestUpdate();
		DataRequester.Instance.ForceFriendsUpdate();
    }

    private void OnAddFriendsDeclinePressed(string id)
    {
        ServerConnection.Instance.DeclineFriendRequest(id);

        DataRequester.Instance.ForceFriendRequestUpdate();
    }
    #endregion

    #region Battle Tab Events
    private void OnBattleTabProfilePressed(PlayerData data)
    {
        var param = new Dictionary<string, object>();

        PlayerFriend friend = PlayerProfile.Instance.Friends.Find(new System.Predicate<PlayerFriend>(f => f.UserId == data.uid));
        param.Add("friend", friend);
        GUISystem.Instance.NavigateAnim("FriendsProfile", param);
    }

    private void OnBattleTabBattlePressed( string uid )
    {
        bool battleExists = playerGames.Exists(g => g.IsActiveBattle( ) && (g.playerOne.uid == uid || g.playerTwo.uid == uid));

        if (battleExists)
        {
            Dictionary<string, object> param = new Dictionary<string, object>( );

            // With localisation on these values are lookup keys. With it off the popup shows the
            // literal English text under the same parameter names.
            if ( UILocalisation.Instance.Enabled )
            {
                param.Add( "TitleLocalisationKey", "messagespopup_activebattleexists_title" );
    			param.Add( "MessageLocalisationKey", "messagespopup_activebattleexists_message" );
            }
            else
            {
                param.Add( "TitleLocalisationKey", "Active Battle Exists" );
    			param.Add( "MessageLocalisationKey", "Battle already exists between you and this player!" );
            }

			param.Add("Warning", true);

			GUISystem.Instance.ShowPopup( "NewMessage", param );
        }
        else
        {
        	Dictionary<string, object> paramDict = new Dictionary<string, object>();

	        paramDict.Add("otherPlayer", uid);

            GUISystem.Instance.NavigateAnim("PackSelect", paramDict);
        }
    }

    private void OnBattleTabSeeMorePressed()
    {
        GUISystem.Instance.NavigateAnim("SelectOpponent");
    }

    private void OnBattleTabRandomPressed()
    {
    	if (AppModes.Instance.IsInternetAvailable)
    	{
    	    ServerConnection.Instance.GetRandomPlayerRequest(FindRandOpponent);
			AnalyticsManager.Instance.TrackEvent(EventsList.h2h_random);
    	}
    	else
    	{
    		Dictionary<string, object> param = new Dictionary<string, object>();
			// The retry callback re-runs this handler, so the connectivity check happens again on
			// retry.
			param.Add("callback", new SimpleCallback(OnBattleTabRandomPressed));
			param.Add("showBackButton", true);
			GUISystem.Instance.ShowPopup( "NewLostConnection", param);
    	}
    }
    
    /// <summary>
    /// Does nothing on failure or when the payload is not PlayerData, so a failed lookup leaves the
    /// player where they were.
    /// </summary>
    private void FindRandOpponent(bool isSuccess, object loadedData)
    {
        if(isSuccess)
		{
			PlayerData otherPlayer = loadedData as PlayerData;
	
			if ( otherPlayer == null )
			{
				return;
			}
			
			Dictionary<string, object> param = new Dictionary<string, object>( );
			param.Add( "otherPlayer", otherPlayer.uid );
			
			GUISystem.Instance.NavigateAnim("PackSelect", param);
			AnalyticsManager.Instance.TrackEvent(EventsList.h2h_random);
        }
    }
    #endregion

    #region Active Battle Tab Events
    /// <summary>
    /// Handles both the initial load and every later battles update. It is also passed as the
    /// callback to decline and decline-acknowledge. On failure after the first show, the displayed
    /// list is left unchanged.
    /// </summary>
    private void OnChallengesUpdated(bool success, object data)
    {
        if (success)
        {
            // The list is rebuilt from the profile cache on each success, so handlers that Find by
            // gameId only see games from the latest update.
            playerGames.Clear();

            List<MusicBundle> bundles = MELLENIAContentProvider.Instance.GetAllowedBundlesList();

            foreach(string stateFilterName in DefaultStatesFilter)
            {
                // Getting only the challenges with bundls we own
                playerGames.AddRange(PlayerProfile.Instance.GetChallenges(stateFilterName).FindAll(g =>
                {
                    return bundles.Exists(b => { return b.bundleId == g.bundleId; });
                }));
            }

            // The finish-time order applies only when "COMPLETE" is the sole filter. With the four
            // default states, the newest created game comes first.
            if(DefaultStatesFilter.Contains("COMPLETE") 
                && DefaultStatesFilter.Count == 1)
            {
                playerGames.Sort(delegate(PlayerGame x, PlayerGame y) 
                {
                    // Treating null as equal keeps Sort from failing on a null entry. Those
                    // entries end up in an unspecified position.
                    if (x == null || y == null) 
                        return 0;

                    return y.FinishedAt.CompareTo(x.FinishedAt);
                });
            }
            else
            {
                playerGames.Sort(delegate(PlayerGame x, PlayerGame y) 
                {
                    if (x == null || y == null) 
                        return 0;

                    return y.CreatedAt.CompareTo(x.CreatedAt);
                });
            }

            if(HACK_firstShow)
            {
                Dictionary<string, object> param = new Dictionary<string, object>();
                param.Add("Battles", playerGames);

                UpdateGui(param);

                HACK_firstShow = false;
            }
            else
            {
                (_view as BattleCarouselView).UpdateBattles(playerGames);
            }
        }
        else if(HACK_firstShow)
        {
            // Even if the first load fails, the friend tabs are still filled from the profile
            // cache.
            UpdateGui();

            HACK_firstShow = false;
        }
    }

    private void OnActiveBattleTabAcceptButtonPressed(string id)
    {
        // Find returns null for an unknown id, and the next line would then throw. The same holds
        // for the other gameId handlers.
        PlayerGame playerGame = playerGames.Find(g => g.gameId == id);

		MusicBundle bundle = MELLENIAContentProvider.Instance.GetBundle( playerGame.bundleId );
		if ( bundle == null )
		{
			return;
		}
		
		// Checked before the server accept, so a player without enough energy leaves the challenge
		// unaccepted.
		if ( PlayerProfile.Instance.EnergyValue < bundle.energy )
		{
			Debug.LogFormat( "Player doesn't have enough energy to play: {0}", playerGame.bundleId );

			GUISystem.Instance.ShowPopup( "NoEnergy" );
			return;
		}

        ServerConnection.Instance.AcceptChallenge(null, playerGame.challengeInstanceId);

        GameplayPlayersPanelData playerData = new GameplayPlayersPanelData();
        Dictionary<string, object> param = new Dictionary<string, object>();

        // The player who created the challenge is treated as playerOne. The panel always puts the
        // local player on the left, swapping sides when they are not master.
        bool isMasterPlayer = (playerGame.challengeMasterId == ServerConnection.Instance.GamesparkUserId);

        Debug.LogFormat("Player is{0} Player 1", isMasterPlayer ? string.Empty : "n't");

        playerData.isSingle = false;

        if(!isMasterPlayer && playerGame.playerTwo == null)
        {
            playerGame.playerTwo = new PlayerData();
            playerGame.playerTwo.avgAnswerTime = 0;
            playerGame.playerTwo.displayName = PlayerProfile.Instance.DisplayName;
            playerGame.playerTwo.lastPlayedTrack = 0;
            playerGame.playerTwo.totalDiscs = 0;
            playerGame.playerTwo.totalStars = 0;
            playerGame.playerTwo.trackData = new List<PlayerTrackData>();
            playerGame.playerTwo.uid = ServerConnection.Instance.GamesparkUserId;
            playerGame.playerTwo.profilePicture = PlayerProfile.Instance.ProfilePicture;
            playerGame.playerTwo.totalXP = PlayerProfile.Instance.XP;
        }

        playerData.playerOneName = isMasterPlayer ? playerGame.playerOne.displayName : playerGame.playerTwo.displayName;
        playerData.playerOneUid = isMasterPlayer ? playerGame.playerOne.uid : playerGame.playerTwo.uid;
        playerData.playerOneDiscs = isMasterPlayer ? playerGame.playerOne.totalDiscs : playerGame.playerTwo.totalDiscs;
        playerData.playerOneStars = isMasterPlayer ? playerGame.playerOne.totalStars : playerGame.playerTwo.totalStars;
        playerData.playerOneProfilePicture = isMasterPlayer ? playerGame.playerOne.profilePicture : playerGame.playerTwo.profilePicture;

        playerData.playerTwoName = isMasterPlayer ? playerGame.playerTwo.displayName : playerGame.playerOne.displayName;
        playerData.playerTwoUid = isMasterPlayer ? playerGame.playerTwo.uid : playerGame.playerOne.uid;
        // Discs are zeroed for the opponent. Stars are shown only when the local player is master,
        // so the accepter does not see the challenger's earned result.
        playerData.playerTwoDiscs = 0;
        playerData.playerTwoStars = isMasterPlayer ? playerGame.playerTwo.totalStars : 0;
        playerData.playerTwoProfilePicture = isMasterPlayer ? playerGame.playerTwo.profilePicture : playerGame.playerOne.profilePicture;
        

        playerData.playerOneFB = isMasterPlayer ? playerGame.playerOne.fbId : playerGame.playerTwo.fbId;
        playerData.playerTwoFB = isMasterPlayer ? playerGame.playerTwo.fbId : playerGame.playerOne.fbId;

        param.Add("playerData", playerData);

        // The game is set up before navigating, so BattleLoading's config and track events belong
        // to this challenge.
        GameplayModule.Instance.ContinueGame(playerGame, MELLENIAContentProvider.Instance.GetBundle(playerGame.bundleId));
        GUISystem.Instance.Navigate("BattleLoading", param );

        AnalyticsManager.Instance.TrackEvent(EventsList.accept_challenge);
    }

    private void OnActiveBattleTabRejectButtonPressed(string id)
    {
        PlayerGame playerGame = playerGames.Find(g => g.gameId == id);

        ServerConnection.Instance.DeclineChallenge(OnChallengesUpdated, playerGame);
        DataRequester.Instance.ForceBattlesUpdate();

        AnalyticsManager.Instance.TrackEvent(EventsList.decline_challenge);
    }

    private void OnActiveBattleTabPlayResultPressed(string id)
    {
        // Results always come from playerOne's fields. The screen only replays the animation
        // because of "onlyShowAnim".
        PlayerGame playerGame = playerGames.Find(g => g.gameId == id);
        GameplayResultsContainerData resultsData  = new GameplayResultsContainerData() 
        {
            BundleId = playerGame.bundleId, 
            BundleLevel = playerGame.level, 
            TotalDiscs = playerGame.playerOne.totalDiscs, 
            ComboDiscs = playerGame.playerOne.ComboDisks, 
            TotalStars = playerGame.playerOne.totalStars, 
            Coins = playerGame.playerOne.earnedCoins, 
            NewChartPosition = false, 
            NewHighScore = playerGame.playerOne.isHighScore
        };

        var param = new Dictionary<string, object>();
        param.Clear();
        param.Add("resultsData", resultsData);

        GameplayPlayersPanelData playerData = new GameplayPlayersPanelData()
        {
            playerOneName = playerGame.playerOne.displayName,
            playerOneFB = playerGame.playerOne.fbId,
            playerOneUid = playerGame.playerOne.uid,
            playerOneProfilePicture = playerGame.playerOne.profilePicture,
            playerOneDiscs = playerGame.playerOne.totalDiscs,
            playerTwoName = playerGame.playerTwo.displayName,
            playerTwoFB = playerGame.playerTwo.fbId,
            playerTwoUid = playerGame.playerTwo.uid,
            playerTwoProfilePicture = playerGame.playerTwo.profilePicture,
            playerTwoDiscs = playerGame.playerTwo.totalDiscs
        };

        param.Add("playerData", playerData);
        param.Add("onlyShowAnim", true);

        GUISystem.Instance.Navigate("PostBattleReceive", param);

        // update seen to true
        ServerConnection.Instance.SeenChallengeResult(null, playerGame);
        DataRequester.Instance.ForceBattlesUpdate();

        AnalyticsManager.Instance.TrackEvent(EventsList.finished_challenge);
    }

    private void OnActiveBattleTabRechallengePressed(string id)
    {
        PlayerGame playerGame = playerGames.Find(g => g.gameId == id);

        Dictionary<string, object> param = new Dictionary<string, object>();
        // The opponent is whichever side is not the local GameSparks user, whichever slot that is.
        string otherPlayerId = (playerGame.playerOne.uid == ServerConnection.Instance.GamesparkUserId ? playerGame.playerTwo.uid : playerGame.playerOne.uid);
        param.Add("otherPlayer", otherPlayerId);
        param.Add("isNextChallenge", true);
        param.Add("friendsChallenge", playerGame.challengeInstanceId);

        GUISystem.Instance.NavigateAnim("PackSelect", param);

        AnalyticsManager.Instance.TrackEvent(EventsList.restart_challenge);
    }

    private void OnActiveBattleTabEndPressed(string id)
    {
        PlayerGame playerGame = playerGames.Find(g => g.gameId == id);

        // Ends the match by writing a custom state string, then forces a refresh so the list
        // reflects it.
        ServerConnection.Instance.SetChallengeCustomMatchState(playerGame.challengeInstanceId, "P2_RESULT_END");

        DataRequester.Instance.ForceBattlesUpdate();

        AnalyticsManager.Instance.TrackEvent(EventsList.quit_challenge);
    }

    private void OnActiveBattleTabDeclineAcknowledgePressed(string id)
    {
        PlayerGame playerGame = playerGames.Find(g => g.gameId == id);

        ServerConnection.Instance.DeclineAcknowledge(OnChallengesUpdated, playerGame);
        DataRequester.Instance.ForceBattlesUpdate();
    }

    private void OnActiveBattleSeeMorePressed()
    {
    }
    #endregion

    #region Battle History Tab Events
    private void OnBattleHistorySeeMorePressed()
    {
        Dictionary<string, object> param = new Dictionary<string, object>();
        // This param is built but never passed on.
        param.Add("showHistory", true);
        AnalyticsManager.Instance.TrackEvent(EventsList.accept_challenge);
    }
    #endregion

    #region Live Battle Tab Events
    private void OnLiveBattleSeeMorePressed()
    {
        GUISystem.Instance.NavigateAnim("SelectOpponent");
    }

    private void OnLiveBattleBattlePressed( string uid ) {
        Dictionary<string, object> param = new Dictionary<string, object>();
        param.Add("otherPlayer", uid);
        param.Add("isRealtime", true);

        GUISystem.Instance.NavigateAnim("PackSelect", param);
    }

    private void OnLiveBattleProfilePressed(PlayerData data)
    {
        var param = new Dictionary<string, object>();

        PlayerFriend friend = PlayerProfile.Instance.Friends.Find(new System.Predicate<PlayerFriend>(f => f.UserId == data.uid));
        param.Add("friend", friend);

        GUISystem.Instance.NavigateAnim("FriendsProfile", param);
    }

    private void OnLiveBattleRefreshPressed()
    {
        var param = new Dictionary<string, object>();
        // UpdateGui drops param unless it has "Battles", so "FocusedTab" never reaches the view
        // from here.
        param.Add("FocusedTab", 5);
        UpdateGui(param);
    }
    #endregion

    #endregion

    #region AppEvents

    public override void SubscribeAppEvents()
    {
        DataRequester.Instance.EvFriendRequestsUpdated += OnFriendRequestsUpdated;
        DataRequester.Instance.EvFriendsUpdated += OnFriendsUpdated;
        DataRequester.Instance.EvBattlesUpdated += OnChallengesUpdated;
    }
    public override void UnsubscribeAppEvents()
    {
        DataRequester.Instance.EvFriendRequestsUpdated -= OnFriendRequestsUpdated;
        DataRequester.Instance.EvFriendsUpdated -= OnFriendsUpdated;
        DataRequester.Instance.EvBattlesUpdated -= OnChallengesUpdated;
    }

    private void OnFriendRequestsUpdated()
    {
        (_view as BattleCarouselView).UpdateAddFriendsTab(PlayerProfile.Instance.FriendsRequests, PlayerProfile.Instance.Friends);
    }
    private void OnFriendsUpdated()
    {
        (_view as BattleCarouselView).UpdateAddFriendsTab(PlayerProfile.Instance.FriendsRequests, PlayerProfile.Instance.Friends);
        (_view as BattleCarouselView).UpdateFriends(PlayerProfile.Instance.Friends);
    }
    #endregion
}
