/*
 * Drives the home screen. When it is shown it asks the server for the player's challenges in four
 * states, filters and sorts them into playerGames, and uses the first reply to rebuild the whole
 * view through UpdateGui; later replies only refresh the battle list. UpdateGui builds a
 * dictionary of bundle, friend and friend-request data from the content provider and player
 * profile and passes it to the HomeView. Button and tab events from the view lead to navigation or
 * popups, while app events from the data requester and the profile trigger partial or full
 * refreshes. HACK_firstShow is set in OnGuiShown and cleared by OnChallengesUpdated, and it
 * decides which kind of refresh a reply gets.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using MELLENIA.GUI;
using MELLENIA.Cache;
using MELLENIA.Gameplay;
using MELLENIA.PlayerProfile;
using MELLENIA.Utils;
using MELLENIA.BackendConnection;
using MELLENIA.Callbacks;
using MELLENIA.Analytics;

public class HomeController : GuiBaseController
{
	private const string GameModeSolo = "solo";
	private const string GameModeBattle = "battle";

	/// <summary>
	/// Filtered, sorted challenges shown in the battle list; handlers look games up here by gameId,
	/// so it only holds what the last successful OnChallengesUpdated built.
	/// </summary>
	private List<PlayerGame> playerGames;

	/// <summary>
	/// True from OnGuiShown until the next OnChallengesUpdated reply, whether that reply succeeds
	/// or fails; while true, the reply rebuilds the whole GUI instead of calling UpdateBattles.
	/// </summary>
	private bool HACK_firstShow;

	/// <summary>
	/// Challenge states requested from the server, and the order in which OnChallengesUpdated
	/// appends them before sorting; with four entries the sort always uses CreatedAt.
	/// </summary>
	private readonly List<string> DefaultStatesFilter = new List<string>(new string[] { "ISSUED", "RECEIVED", "RUNNING", "COMPLETE" });

	/// <summary>
	/// Bundle and ownership flag read by OnConfirmedPushNotesPopup to choose between the pack stats
	/// screen and the locked pack popup; both are reset there after use.
	/// </summary>
	private MusicBundle _playTabPressedBundle;
	private bool _playTabPressedOwned;

	public HomeController() : base()
	{
	}

	#region impl
	public override void OnInit()
	{
		// Starts with an empty list and the flag off, so replies that arrive before the first show
		// only update battles.
		playerGames = new List<PlayerGame>();

		HACK_firstShow = false;
	}

	public override void OnGuiShown(Dictionary<string, object> param = null)
	{
		HACK_firstShow = true;
		// The flag is set before the request so that the reply, which arrives later in
		// OnChallengesUpdated, does the full rebuild.
		ServerConnection.Instance.LoadPlayerChallenges(DefaultStatesFilter, OnChallengesUpdated);
	}

	public override void OnGuiHidden()
	{
	}

	public override void UpdateGui(Dictionary<string, object> param = null)
	{
		// A param carrying "Battles" comes from the first-show path in OnChallengesUpdated; that
		// same dictionary is reused so the battle list reaches the view along with the entries
		// added below.
		var gui_data = new Dictionary<string, object>();
		if (param != null && param.ContainsKey("Battles"))
		{
			gui_data = param;
		}

		var lastBoughtBundle = MELLENIAContentProvider.Instance.GetBundle(MELLENIA.PlayerProfile.PlayerProfile.Instance.GetLastBoughtBundleID());
		gui_data.Add("LastBoughtBundle", lastBoughtBundle);
		
		
		var lastPlayedBundle = MELLENIAContentProvider.Instance.GetBundle(MELLENIA.PlayerProfile.PlayerProfile.Instance.GetLastPlayedBundleID());
		// Falls back to the starter pack when no last-played bundle resolves or when it is the
		// last-bought bundle, so the two entries differ unless the last-bought bundle is the
		// starter pack itself.
		if (lastPlayedBundle == null || lastPlayedBundle == lastBoughtBundle)
		{
			lastPlayedBundle = MELLENIAContentProvider.Instance.GetBundle("01_starter_pack");	
		}
		
		gui_data.Add("LastPlayedBundle", lastPlayedBundle);

		var featuredBundles = MELLENIAContentProvider.Instance.GetFeaturedBundles();
		
		// When no featured list comes back, the "bundles" key is left out rather than added with a
		// null value.
		if (featuredBundles != null)
		{
			gui_data.Add("bundles", featuredBundles);
		}

		gui_data.Add("friends", MELLENIA.PlayerProfile.PlayerProfile.Instance.Friends);
		gui_data.Add("friendInvites", MELLENIA.PlayerProfile.PlayerProfile.Instance.FriendsRequests);

		_view.UpdateGui(gui_data);

		// After the home view, the view named "Top" is refreshed as well.
		GUISystem.Instance.UpdateView("Top");
	}

	/// <summary>
	/// Each handler attached here is detached in UnsubscribeViewEvents; both methods cast _view to
	/// HomeView.
	/// </summary>
	public override void SubscribeViewEvents()
	{
		(_view as HomeView).EvSeeAllPacksButtonPressed += OnSeeAllPacksPressed;
		(_view as HomeView).EvSOTDButtonPressed += OnSOTDButtonPressed;
		
		(_view as HomeView).EvPlayAllTabButtonPressed += OnPlayAllTabButtonPressed;
		(_view as HomeView).EvActiveBattleTabAcceptPressed += OnActiveBattleTabAcceptButtonPressed;
		(_view as HomeView).EvRandomButtonPressed += OnRandomPressed;
		(_view as HomeView).EvResultButtonPressed += OnPlayResultPressed;
		(_view as HomeView).EvChallengeFriendPressed += OnChallengeFriendPressed;
		(_view as HomeView).EvAddFriendsTabAcceptPressed += OnAddFriendsAcceptPressed;
		(_view as HomeView).EvAddFriendsTabDeclinePressed += OnAddFriendsDeclinePressed;
		(_view as HomeView).EvAddFriendButtonPressed += OnAddFriendPressed;
		(_view as HomeView).EvChallengeAFriendButtonPressed += OnGoToChallengeView;
		(_view as HomeView).EvVIPPromoPressed += OnVIPAdPressed;
		
		(_view as HomeView).EvFBTabPressed += OnFBTabPressed;
	}

	public override void UnsubscribeViewEvents()
	{
		(_view as HomeView).EvSeeAllPacksButtonPressed -= OnSeeAllPacksPressed;
		(_view as HomeView).EvSOTDButtonPressed -= OnSOTDButtonPressed;
		(_view as HomeView).EvPlayAllTabButtonPressed -= OnPlayAllTabButtonPressed;
		(_view as HomeView).EvActiveBattleTabAcceptPressed -= OnActiveBattleTabAcceptButtonPressed;
		(_view as HomeView).EvRandomButtonPressed -= OnRandomPressed;
		(_view as HomeView).EvResultButtonPressed -= OnPlayResultPressed;
		(_view as HomeView).EvChallengeFriendPressed -= OnChallengeFriendPressed;
		(_view as HomeView).EvAddFriendsTabAcceptPressed -= OnAddFriendsAcceptPressed;
		(_view as HomeView).EvAddFriendsTabDeclinePressed -= OnAddFriendsDeclinePressed;
		(_view as HomeView).EvAddFriendButtonPressed -= OnAddFriendPressed;
		(_view as HomeView).EvChallengeAFriendButtonPressed -= OnGoToChallengeView;
		(_view as HomeView).EvVIPPromoPressed  -=OnVIPAdPressed;
		
		(_view as HomeView).EvFBTabPressed -= OnFBTabPressed;
	}
	#endregion

	private void OnFBTabPressed()
	{
		Application.OpenURL("http://links.example/GamePageFB");
	}
	
	private void OnVIPAdPressed()
	{
		// Only non-subscribers see the popup; for subscribers the press does nothing here.
		if (!MELLENIA.PlayerProfile.PlayerProfile.Instance.Subscribed)
		{
			GUISystem.Instance.ShowPopup("NonSubscriberMessagePopup");
		}
	}
	
	private void OnSOTDButtonPressed()
	{
		// When offline, the lost-connection popup gets this same method as its callback, so a
		// retry runs the connectivity check again.
		if (Singleton<AppModes>.Instance.IsInternetAvailable)
		{
			Singleton<MELLENIA.SongOfTheDay.SOTDModule>.Instance.ShowSOTDGame();
		}
		else
		{
			Dictionary<string, object> param = new Dictionary<string, object>
			{
				{"callback", new SimpleCallback(OnSOTDButtonPressed)},
				{"showBackButton", true}
			};
			GUISystem.Instance.ShowPopup("NewLostConnection", param);
		}
	}

	private void OnSeeAllPacksPressed()
	{
		GUISystem.Instance.NavigateAnim("PackSelect");
	}

	void OnGoToChallengeView()
	{
		// The tutorial popup shows only when the stored BattleTutComplete value is below 2 and the
		// player has fewer than 2 friends; for example, a value of 1 with 3 friends goes straight
		// to the carousel at target 1.
		if(PlayerPrefs.GetInt("BattleTutComplete",0)<2 && MELLENIA.PlayerProfile.PlayerProfile.Instance.Friends.Count<2)
		{
			GUISystem.Instance.ShowPopup("BattleTutorialPopup");

		}else{
			Dictionary<string, object> param = new Dictionary<string, object> {
				{"BattleCarouselTarget", 1}
			};
			GUISystem.Instance.NavigateAnim("BattleCarouselView", param);
		}
	}



	private void OnAddFriendsAcceptPressed(string id)
	{
		// After accepting, both the request list and the friend list are forced to refresh, then
		// the home GUI is rebuilt right away from the profile's current data.
		ServerConnection.Instance.AcceptFriendRequest(id);
		UnitySingleton<DataRequester>.Instance.ForceFriendRequestUpdate();
		UnitySingleton<DataRequester>.Instance.ForceFriendsUpdate();
		UpdateGui();
		(_view as HomeView).SetDefaultChallengeTab();
	}

	private void OnAddFriendsDeclinePressed(string id)
	{
		// Declining forces only the request list to refresh and does not rebuild the GUI.
		ServerConnection.Instance.DeclineFriendRequest(id);
		UnitySingleton<DataRequester>.Instance.ForceFriendRequestUpdate();
		
		(_view as HomeView).SetDefaultChallengeTab();
	}

	private void OnPlayAllTabButtonPressed(MusicBundle playlist, bool owned, bool featured)
	{
		// Owned bundles open the pack stats screen keyed by "bundleId"; other bundles open the
		// locked pack popup, whose parameter key is "bundle".
		if (owned)
		{
			Debug.Log("Bundle has been bought, open pack info screen");
			
			var param = new Dictionary<string, object>();
			param.Add("bundleId", playlist.bundleId);
			GUISystem.Instance.NavigateAnim("PackStats", param);
			Debug.LogFormat("Play game with bundle {0}", playlist.bundleId);
		}
		else
		{
			var extra_params = new Dictionary<string, object>();
			extra_params.Add("bundle", playlist.bundleId);
			GUISystem.Instance.ShowPopup("LockedPackPopup", extra_params);
			Debug.LogFormat("Purchase bundle {0}", playlist.bundleId);
			
			
		}
	}

	private void OnConfirmedPushNotesPopup(bool activated)
	{
		// Passes the player's push choice to the profile, then branches like
		// OnPlayAllTabButtonPressed, but on the stored bundle and flag.
		MELLENIA.PlayerProfile.PlayerProfile.Instance.OnPushNotificationsSetup(activated);
		if(_playTabPressedOwned){
			Debug.Log("Bundle has been bought, open pack info screen");
			
			var param = new Dictionary<string, object>();
			param.Add("bundleId", _playTabPressedBundle.bundleId);
			
			GUISystem.Instance.NavigateAnim("PackStats", param);
			Debug.LogFormat("Play game with bundle {0}", _playTabPressedBundle.bundleId);
		}else{
			var extra_params = new Dictionary<string, object>();
			extra_params.Add("bundle", _playTabPressedBundle.bundleId);
			GUISystem.Instance.ShowPopup("LockedPackPopup", extra_params);
			Debug.LogFormat("Purchase bundle {0}", _playTabPressedBundle.bundleId);
		}
		_playTabPressedBundle = null;
		_playTabPressedOwned = false;
	}

	#region AppEvents
	public override void SubscribeAppEvents()
	{
		// Battle updates from the data requester go to the same handler as the server load started
		// in OnGuiShown.
		UnitySingleton<DataRequester>.Instance.EvBattlesUpdated += OnChallengesUpdated;
		UnitySingleton<DataRequester>.Instance.EvFriendsUpdated += OnFriendsUpdated;

		// This is a static event on the PlayerProfile class; any subscription change rebuilds the
		// whole GUI.
		MELLENIA.PlayerProfile.PlayerProfile.EvSubscriptionStateChanged += PlayerProfile_EvSubscriptionStateChanged;
	}

	public override void UnsubscribeAppEvents()
	{
		UnitySingleton<DataRequester>.Instance.EvBattlesUpdated -= OnChallengesUpdated;
		UnitySingleton<DataRequester>.Instance.EvFriendsUpdated -= OnFriendsUpdated;

		MELLENIA.PlayerProfile.PlayerProfile.EvSubscriptionStateChanged -= PlayerProfile_EvSubscriptionStateChanged;
	}

	private void PlayerProfile_EvSubscriptionStateChanged()
	{
		UpdateGui();
	}

	/// <summary>
	/// The data argument isn't read; games are rebuilt from the profile's stored challenges for
	/// each filter state.
	/// </summary>
	void OnChallengesUpdated(bool success, object data)
	{
		if (success)
		{
			playerGames.Clear();
			var bundles = MELLENIAContentProvider.Instance.GetAllowedBundlesList();
			foreach (var state in DefaultStatesFilter)
			{
				// A challenge is kept only if its bundleId matches a bundle in the allowed list; a
				// challenge on any other bundle is dropped.
				playerGames.AddRange(
					MELLENIA.PlayerProfile.PlayerProfile.Instance.GetChallenges(state)
						.FindAll(g => bundles.Exists(b => b.bundleId == g.bundleId)));
			}
			// Newest-finished-first order applies only when COMPLETE is the sole filter state;
			// with the current four states the else branch sorts newest-created-first, and both
			// comparers treat null entries as equal.
			if (DefaultStatesFilter.Contains("COMPLETE") && DefaultStatesFilter.Count == 1)
			{
				playerGames.Sort((x, y) =>
				{
					if (x == null || y == null)
					{
						return 0;
					}

					return y.FinishedAt.CompareTo(x.FinishedAt);
				});
			}
			else
			{
				playerGames.Sort((x, y) =>
				{
					if (x == null || y == null)
					{
						return 0;
					}

					return y.CreatedAt.CompareTo(x.CreatedAt);
				});
			}

			// The first reply after a show rebuilds everything, passing the battles under
			// "Battles"; later replies only refresh the battle list.
			if (HACK_firstShow)
			{
				var param_dict = new Dictionary<string, object>{ { "Battles", playerGames } };
				UpdateGui(param_dict);
				HACK_firstShow = false;
            }
			else
			{
				(_view as HomeView).UpdateBattles(playerGames);
			}
		}
		else
		{
			// On failure the first show still builds the GUI without battles, and later failures
			// change nothing.
			if (HACK_firstShow)
			{
				UpdateGui();
				HACK_firstShow = false;
			}
		}
	}

	void OnActiveBattleTabAcceptButtonPressed(string id)
	{
		// The game is found by id in the last built list; the method returns early, before
		// contacting the server, when the bundle is unknown or the player lacks energy.
		var game = playerGames.Find(g => g.gameId == id);

		var bundle = MELLENIAContentProvider.Instance.GetBundle(game.bundleId);
		if(bundle==null){
			return;
		}
		if (!MELLENIA.PlayerProfile.PlayerProfile.Instance.HasEnoughEnergyToPlay(bundle))
		{
			Debug.LogFormat("Player doesn't have enough energy to play: {0}", game.bundleId);

			GUISystem.Instance.ShowPopup("NoEnergy");

			return;
		}

		ServerConnection.Instance.AcceptChallenge(null, game.challengeInstanceId);

		var playerPanelData = new GameplayPlayersPanelData();
		var param = new Dictionary<string, object>();
		// The local player is player one when their user id equals the challenge master id.
		var iamPlayerOne = (game.challengeMasterId == ServerConnection.Instance.GamesparkUserId);

		Debug.LogFormat("Player is{0} Player 1", (iamPlayerOne ? string.Empty : "n't")) ;


		playerPanelData.isSingle = false;
		// When we joined as player two and the game has no player two record yet, one is built
		// from our own profile so the panel fields below can be read.
		if (!iamPlayerOne && game.playerTwo == null)
		{
			//we are player two but for some reason we do not have player two data therefore we create it
			game.playerTwo = new PlayerData();
			game.playerTwo.avgAnswerTime = 0f;
			game.playerTwo.displayName = MELLENIA.PlayerProfile.PlayerProfile.Instance.DisplayName;
			game.playerTwo.lastPlayedTrack = 0;
			game.playerTwo.totalDiscs = 0;
			game.playerTwo.totalStars = 0;
			game.playerTwo.trackData = new List<PlayerTrackData>();
			game.playerTwo.uid = ServerConnection.Instance.GamesparkUserId;
			game.playerTwo.profilePicture = MELLENIA.PlayerProfile.PlayerProfile.Instance.ProfilePicture;
            game.playerTwo.totalXP = MELLENIA.PlayerProfile.PlayerProfile.Instance.XP;
		}

		// Panel player one is always the local player; for example, when we are player two, every
		// player-one field comes from game.playerTwo.
		playerPanelData.playerOneName = iamPlayerOne ? game.playerOne.displayName : game.playerTwo.displayName;
		playerPanelData.playerOneUid = iamPlayerOne ? game.playerOne.uid : game.playerTwo.uid;
		playerPanelData.playerOneDiscs = iamPlayerOne ? game.playerOne.totalDiscs : game.playerTwo.totalDiscs;
		playerPanelData.playerOneStars = iamPlayerOne ? game.playerOne.totalStars : game.playerTwo.totalStars;
		playerPanelData.playerOneProfilePicture = iamPlayerOne ? game.playerOne.profilePicture : game.playerTwo.profilePicture;
		playerPanelData.playerTwoName = iamPlayerOne ? game.playerTwo.displayName : game.playerOne.displayName;
		playerPanelData.playerTwoUid = iamPlayerOne ? game.playerTwo.uid : game.playerOne.uid;
		playerPanelData.playerTwoDiscs = 0; //we don't want to show discs until ready
		playerPanelData.playerTwoStars = iamPlayerOne ? game.playerTwo.totalStars : 0; //we don't want to show stars until ready
		playerPanelData.playerTwoProfilePicture = iamPlayerOne ? game.playerTwo.profilePicture : game.playerOne.profilePicture;
		playerPanelData.playerOneFB = iamPlayerOne ? game.playerOne.fbId : game.playerTwo.fbId;
		playerPanelData.playerTwoFB = iamPlayerOne ? game.playerTwo.fbId : game.playerOne.fbId;

		param.Add("playerData", playerPanelData);
		Singleton<GameplayModule>.Instance.ContinueGame(game, MELLENIAContentProvider.Instance.GetBundle(game.bundleId));

		// The gameplay module is given the game before the loading screen opens with the panel
		// data.
		GUISystem.Instance.Navigate("BattleLoading", param);
		AnalyticsManager.Instance.TrackEvent(EventsList.accept_challenge);
	}

	void OnRandomPressed()
	{
		// Uses the same offline retry pattern as OnSOTDButtonPressed; the random opponent arrives
		// in FindRandOpponent.
		if (Singleton<AppModes>.Instance.IsInternetAvailable)
		{
			ServerConnection.Instance.GetRandomPlayerRequest(FindRandOpponent);
			AnalyticsManager.Instance.TrackEvent(EventsList.h2h_random);
		}
		else
		{
			var param = new Dictionary<string, object>
			{
				{"callback", new SimpleCallback(OnRandomPressed)},
				{"showBackButton", true}
			};
			GUISystem.Instance.ShowPopup("NewLostConnection", param);
		}
	}

	void FindRandOpponent(bool isSuccess, object loadedData)
	{
		// PackSelect opens with the opponent's uid only when the request succeeds and returns a
		// PlayerData; in every other case nothing happens.
		if (isSuccess)
		{
			var playerData = loadedData as PlayerData;
			if (playerData == null)
			{
				return;
			}
			var param = new Dictionary<string, object>();
			param.Add("otherPlayer", playerData.uid);
			GUISystem.Instance.NavigateAnim("PackSelect", param);
		}
	}
	
	void OnPlayResultPressed(string id)
	{
		var game = playerGames.Find(g => g.gameId == id);

		// The results use only player one's figures, while the panel below shows both players'
		// disc totals.
		var results = new GameplayResultsContainerData()
		{
			BundleId = game.bundleId,
			BundleLevel = game.level,
			TotalDiscs = game.playerOne.totalDiscs,
			ComboDiscs = game.playerOne.ComboDisks,
			TotalStars = game.playerOne.totalStars,
			Coins = game.playerOne.earnedCoins,
			NewChartPosition = false,
			NewHighScore = game.playerOne.isHighScore
		};
		
		var param = new Dictionary<string, object>();
		param.Clear();
		param.Add("resultsData", results);

		var playerPanelData = new GameplayPlayersPanelData
		{
			playerOneName = game.playerOne.displayName,
			playerOneUid = game.playerOne.uid,
			playerOneFB = game.playerOne.fbId,
			playerOneProfilePicture = game.playerOne.profilePicture,
			playerOneDiscs = game.playerOne.totalDiscs,
			playerTwoName = game.playerTwo.displayName,
			playerTwoUid = game.playerTwo.uid,
			playerTwoFB = game.playerTwo.fbId,
			playerTwoProfilePicture = game.playerTwo.profilePicture,
			playerTwoDiscs = game.playerTwo.totalDiscs,
		};

		param.Add("playerData", playerPanelData);
		param.Add("onlyShowAnim", true);

		GUISystem.Instance.Navigate("PostBattleReceive", param);
		// The server is told the result was seen after navigation has already started.
		ServerConnection.Instance.SeenChallengeResult(null, game);
		UnitySingleton<DataRequester>.Instance.ForceBattlesUpdate(); //this will update the list of playerGames
	}

	void OnFriendsUpdated()
	{
		(_view as HomeView).UpdateFriends(MELLENIA.PlayerProfile.PlayerProfile.Instance.Friends);
	}

	void OnChallengeFriendPressed(string uid)
	{
		var param = new Dictionary<string, object>();
		// Uses the same "otherPlayer" key as FindRandOpponent, so PackSelect starts a challenge
		// against this uid.
		param.Add("otherPlayer", uid);
		
		GUISystem.Instance.NavigateAnim("PackSelect", param);
	}

	void OnAddFriendPressed()
	{
		GUISystem.Instance.NavigateAnim("AddFriendPopup");
	}
	#endregion AppEvents
}
