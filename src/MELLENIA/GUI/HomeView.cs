/*
 * Drives the home screen: OnInit builds three scrolling areas (four play-now tabs and three VIP
 * tabs cloned from prefabs, plus a battle area of three fixed panels found by name) and wires the
 * buttons it fetches to public events for outside subscribers. UpdateGui takes a dictionary of
 * optional entries and sends each one to the matching tab. Battle data goes through UpdateBattles,
 * which features at most one game and keeps the list in playerGames; UpdateFriends reads that list
 * to skip friends already in an active battle. IDs remembered while panels are filled are what the
 * button events pass back out.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using MELLENIA.Cache;
using MELLENIA.Utils;
using MELLENIA.BackendConnection;
using MELLENIA.PlayerProfile;
using MELLENIA.Gameplay;
using DG.Tweening;

namespace MELLENIA.GUI
{
	/// <summary>
	/// Screen view built on GuiBaseView; OnInit must run before UpdateGui or the Update* methods,
	/// because they all write into the structs OnInit fills.
	/// </summary>
	public class HomeView : GuiBaseView
	{
		/// <summary>
		/// Prefab cloned four times for the play-now row; each clone's play, song-of-the-day and
		/// see-all events are forwarded through this view's own events.
		/// </summary>
		public HomePlayNowTabItem tabPrefab;
		/// <summary>
		/// Yields child names "Tab0", "Tab1" and so on; the same string is used when naming a clone
		/// and when passing it to its Init, so the two must stay in step.
		/// </summary>
		private const string tabNameFormat = "Tab{0}";
		/// <summary>
		/// Prefab cloned three times for the VIP row.
		/// </summary>
		public HomeVIPPromoTab VIPTabPrefab;
		/// <summary>
		/// Scroller for the VIP row; ShowGui resets its timer and moves it back to index 0 each
		/// time the screen opens.
		/// </summary>
		public IOSLikeScroller VIPIOSLikeScroller;
        /// <summary>
        /// Overlay found by the name "Arrows"; ArrowsCG is its CanvasGroup and is faded by
        /// ArrowAnim.
        /// </summary>
        private UIElement ArrowsContainer;
        private CanvasGroup ArrowsCG;

        /// <summary>
        /// References for one scroll area; the VIP and battle structs follow the same
        /// container/content/bullets layout.
        /// </summary>
        private struct PlayNowArea
		{
			public UIContainer container;
			public UIContainer content;
			public UIContainer scrollBullets;
			public HomePlayNowTabItem[] tabs;
		}

		private struct VIPArea
		{
			public UIContainer container;
			public UIContainer content;
			public UIContainer scrollBullets;
			public HomeVIPPromoTab[] tabs;
		}

		private struct BattleArea
		{
			public UIContainer container;
			public UIContainer content;
			public UIContainer scrollBullets;
			public LatestInviteTab latestInvite;
			public ChallengeAFriendTab challengeTab;
			public ChallengeXTab challengeX;
		}

		/// <summary>
		/// First battle panel: shows either the newest game needing attention or, with none, a
		/// random-opponent prompt; only one of its three buttons is visible at a time.
		/// </summary>
		private struct LatestInviteTab
		{
			public UIContainer container;
			public UIImage profileImage;
			public UIButton acceptButton;
			public UIButton resultButton;
			public UIButton randomButton;
			public UITextbox TitleText;
			public UITextbox PlayNowText;
			/// <summary>
			/// Set by UpdateBattles to the featured game's id and passed out by the accept and
			/// result handlers; left unchanged when no active battle is found.
			/// </summary>
			public string GameID;
		}

		/// <summary>
		/// Second battle panel: a plain "challenge a friend" button, or accept/decline buttons when
		/// a friend request is waiting.
		/// </summary>
		private struct ChallengeAFriendTab
		{
			public UIContainer container;
			public UIContainer acceptDeclineArea;
			public UIButton Button;
			public UIButton acceptButton;
			public UIButton declineButton;
			public UITextbox TitleText;
			public UITextbox PlayNowText;
			/// <summary>
			/// Request id of the first pending friend request, sent with the accept or decline
			/// event.
			/// </summary>
			public string currentReqID;
		}
        
		/// <summary>
		/// Third battle panel: either proposes one friend to challenge or, with none suitable,
		/// offers an add-friends button.
		/// </summary>
		private struct ChallengeXTab
		{
			public UIContainer container;
			public UIContainer profilePanel;
			public UIImage profileImage;
			public UIButton challengeButton;
			public UIButton addfriendButton;
			public UITextbox TitleText;
			public UITextbox PlayNowText;
			/// <summary>
			/// Friend chosen by UpdateFriends; sent with EvChallengeFriendPressed.
			/// </summary>
			public string FriendID;
		}

		/// <summary>
		/// Struct fields; OnInit assigns them directly on these fields, so later methods see the
		/// filled values.
		/// </summary>
		private PlayNowArea playNow;
		private VIPArea VIP;
		public Texture2D RandomOpponent;
		private BattleArea battleArea;
		/// <summary>
		/// Last list given to UpdateBattles; null until then, and UpdateFriends selects no friend
		/// while it is null.
		/// </summary>
		private List<PlayerGame> playerGames;

		/// <summary>
		/// Outward events; each private handler below checks for null before raising, so having no
		/// subscriber is a no-op.
		/// </summary>
		public event Action EvSeeAllPacksButtonPressed;
		public event Action EvSOTDButtonPressed;
		public event Action<MusicBundle, bool, bool> EvPlayAllTabButtonPressed;
		public event Action EvVIPPromoPressed;
		public event Action EvFBTabPressed;
        public event Action<String> EvActiveBattleTabAcceptPressed;
        public event Action EvRandomButtonPressed;
        public event Action<String> EvResultButtonPressed;
		public event Action EvAddFriendButtonPressed;
		public event Action<String> EvChallengeFriendPressed; 
        public event Action EvChallengeAFriendButtonPressed;

        public event Action<String> EvAddFriendsTabAcceptPressed; 
		public event Action<String> EvAddFriendsTabDeclinePressed; 

		/// <summary>
		/// Looks up child containers by fixed names and builds each area in turn; a renamed child
		/// in the scene makes the lookup for that part fail.
		/// </summary>
		public override void OnInit()
		{
			// Initialise must run before any GetContainer or GetElement call on this container.
			container = GetComponent<UIContainer>();
			container.Initialise();

            // ArrowsCG is read in ShowGui, so the "Arrows" element needs a CanvasGroup component.
            this.ArrowsContainer = this.container.GetElement<UIElement>("Arrows");
            this.ArrowsCG = this.ArrowsContainer.GetComponent<CanvasGroup>();

			// Build PlayNow Area
			playNow.container = container.GetContainer("PlayNowArea");
			// Each area holds a "ScrollBarBullets" container and a "Tabs" container that receives
			// the cloned tabs.
			playNow.scrollBullets = playNow.container.GetContainer("ScrollBarBullets");
			playNow.content = playNow.container.GetContainer("Tabs");

			UIContainer playNowTabContainer = playNow.content;
			// Fixed size: UpdateGui writes indices 0 to 3 directly.
			playNow.tabs = new HomePlayNowTabItem[4];
			for (int i = 0; i < playNow.tabs.Length; i++)
			{
				// Cloning and wiring happen for all tabs first; the content container is
				// initialised only after every clone is parented under it.
				HomePlayNowTabItem tab = Instantiate(tabPrefab);
				tab.name = string.Format(tabNameFormat, i);
				tab.transform.SetParent(playNow.content.transform);
				// SetParent keeps the world transform by default, which can change local scale
				// under a scaled canvas; this puts the clone back to unit scale.
				tab.transform.localScale = Vector3.one;

				// Clones report presses to this view, which re-raises them as its own events.
				tab.EvPlayButtonPressed += OnPlayAllTabButtonPressed;
				tab.EvSOTDButtonPressed += OnSOTDButtonPressed;
				tab.EvSeeAllPacksButtonPressed += OnSeeAllButtonPressed;

				playNow.tabs[i] = tab;
			}
	
			// Runs after all clones exist as children, then each tab's Init gets this container
			// and the same "Tab{i}" name it was given above.
			playNowTabContainer.Initialise();
			for (int i = 0; i < playNow.tabs.Length; i++)
			{
				playNow.tabs[i].Init(playNowTabContainer, string.Format(tabNameFormat, i));
			}
			
			// Build VIP Area
			VIP.container = container.GetContainer("VIPArea");
			VIP.scrollBullets = VIP.container.GetContainer("ScrollBarBullets");
			VIP.content = VIP.container.GetContainer("Tabs");
			
			UIContainer vipTabContainer = VIP.content;
			// Fixed size: UpdateGui writes VIP indices 0 to 2.
			VIP.tabs = new HomeVIPPromoTab[3];
			for (int i = 0; i < VIP.tabs.Length; i++)
			{
				HomeVIPPromoTab tab = Instantiate(VIPTabPrefab);
				tab.name = string.Format(tabNameFormat, i);
				tab.transform.SetParent(VIP.content.transform);
				tab.transform.localScale = Vector3.one;
				
				tab.EvPlayButtonPressed += OnPlayAllTabButtonPressed;
				tab.EvPromoAdvertPressed += OnVIPPromoPressed;
				tab.EvFBButtonPressed += OnFBTabPressed;
				
				VIP.tabs[i] = tab;
			}
			
			// Same order as the play-now row: initialise the container, then Init each tab by
			// name.
			vipTabContainer.Initialise();
			for (int i = 0; i < VIP.tabs.Length; i++)
			{
				VIP.tabs[i].Init(vipTabContainer, string.Format(tabNameFormat, i));
			}

			// Build Battle Area
			battleArea.container = container.GetContainer("BattleArea");
			battleArea.scrollBullets = battleArea.container.GetContainer("ScrollBarBullets");
			battleArea.content = battleArea.container.GetContainer("Tabs");
			// The battle panels already exist in the scene and are only looked up, not cloned.
			battleArea.latestInvite.container = battleArea.content.GetContainer("LatestChallenge");
			UIContainer activeBattleContainer = battleArea.latestInvite.container;
			battleArea.latestInvite.PlayNowText = activeBattleContainer.GetElement<UITextbox>("PlayNowText");
			battleArea.latestInvite.TitleText = activeBattleContainer.GetElement<UITextbox>("TitleText");
			battleArea.latestInvite.profileImage = activeBattleContainer.GetElement<UIImage>("ProfileImage");
			battleArea.latestInvite.acceptButton = activeBattleContainer.GetElement<UIButton>("AcceptButton");
			// Accept and result both report latestInvite.GameID, so which one is visible decides
			// what the stored id means.
			battleArea.latestInvite.acceptButton.AddListener(delegate { OnActiveBattleTabAcceptPressed(); });
			battleArea.latestInvite.resultButton = activeBattleContainer.GetElement<UIButton>("ResultButton");
			battleArea.latestInvite.resultButton.AddListener(delegate { OnSeeResultPressed(); });
            // Random-opponent button raises its event directly, with no id.
            battleArea.latestInvite.randomButton = activeBattleContainer.GetElement<UIButton>("RandomButton");
            battleArea.latestInvite.randomButton.AddListener(delegate
            {
                if (EvRandomButtonPressed != null)
                    EvRandomButtonPressed.Invoke();
            });

            // The "challenge a friend" button raises its own event; the accept and decline buttons
            // below report currentReqID.
            battleArea.challengeTab.container = battleArea.content.GetContainer("ChallengeAFriend");
			UIContainer addFriendContainer = battleArea.challengeTab.container;
			battleArea.challengeTab.PlayNowText = addFriendContainer.GetElement<UITextbox>("PlayNowText");
			battleArea.challengeTab.TitleText = addFriendContainer.GetElement<UITextbox>("TitleText");
			battleArea.challengeTab.Button = addFriendContainer.GetElement<UIButton>("Button");
            battleArea.challengeTab.Button.AddListener(delegate {
                if (EvChallengeAFriendButtonPressed != null)
                    EvChallengeAFriendButtonPressed.Invoke();
            });
			// Accept and decline sit in a sub-container that UpdateAddFriendsTab shows or hides as
			// a group.
			battleArea.challengeTab.acceptDeclineArea = addFriendContainer.GetContainer("AcceptDeclineArea");
			battleArea.challengeTab.acceptButton = battleArea.challengeTab.acceptDeclineArea.GetElement<UIButton>("AcceptButton");
			battleArea.challengeTab.acceptButton.AddListener(OnAddFriendsAcceptPressed);
			battleArea.challengeTab.declineButton = battleArea.challengeTab.acceptDeclineArea.GetElement<UIButton>("DeclineButton");
			battleArea.challengeTab.declineButton.AddListener(OnAddFriendsDeclinePressed);
 
			// Third panel is found under the name "Challenge(X)".
			battleArea.challengeX.container = battleArea.content.GetContainer("Challenge(X)");
			UIContainer challengeMoozzoContainer = battleArea.challengeX.container;
			battleArea.challengeX.PlayNowText = challengeMoozzoContainer.GetElement<UITextbox>("PlayNowText");
			battleArea.challengeX.TitleText = challengeMoozzoContainer.GetElement<UITextbox>("TitleText");
			battleArea.challengeX.profilePanel = challengeMoozzoContainer.GetContainer("ProfilePanelBase");
			battleArea.challengeX.profileImage = battleArea.challengeX.profilePanel.GetElement<UIImage>("ProfileImage");
			battleArea.challengeX.challengeButton = challengeMoozzoContainer.GetElement<UIButton>("ChallengeButton");
			// Sends battleArea.challengeX.FriendID as it stands when pressed, that is, the friend
			// set by the last UpdateFriends run.
			battleArea.challengeX.challengeButton.AddListener(delegate
			                                                  {
				OnChallengeFriendButtonPressed();
			});

			battleArea.challengeX.addfriendButton = challengeMoozzoContainer.GetElement<UIButton>("AddFriendsButton");
			battleArea.challengeX.addfriendButton.AddListener(delegate
			                                                  {
				if (EvAddFriendButtonPressed != null)
					EvAddFriendButtonPressed.Invoke();
			});
		}

		/// <summary>
		/// param is not read here. Without a container (OnInit not yet run) it only activates the
		/// GameObject.
		/// </summary>
		public override void ShowGui (Dictionary<string, object> param = null)
		{
			if (this.container == null)
			{
				gameObject.SetActive(true);
				return;
			}

			// Order: show and play the base start-up animation, hide the arrows, reset the VIP
			// scroller, then start the arrow pulse.
			this.container.Show();
			this.DefaultStartUpAnim();

            // Arrows start fully transparent; ArrowAnim waits 4.5 s before the first fade-in.
            this.ArrowsCG.alpha = 0;
            // VIP row opens at its first tab each time.
            this.VIPIOSLikeScroller.ResetTimer();
            this.VIPIOSLikeScroller.MoveToTarget(0);
            // A new ArrowAnim coroutine starts on every ShowGui call.
            StartCoroutine(this.ArrowAnim());
		}
		
		/// <summary>
		/// Only plays the base close-down animation; arrow state and tab data stay as they were.
		/// </summary>
		public override void HideGui ()
		{
			DefaultCloseDownAnim();
		}
		
		/// <summary>
		/// Every key is optional and read with an "as" cast. Order matters: "Battles" is handled
		/// before "friends" so UpdateFriends sees the fresh playerGames list.
		/// </summary>
		public override void UpdateGui (Dictionary<string, object> param = null)
		{
			// The first two play-now tabs always get a null bundle; only the third argument tells
			// them apart.
			playNow.tabs[0].SetData(null, false, 1);
			playNow.tabs[1].SetData(null, false, 0);
			
			// Last-played bundle goes to tab 2 and last-bought to tab 3; if a key is missing, that
			// tab keeps its earlier data.
			if(param != null && param.ContainsKey("LastPlayedBundle"))
			{
				MusicBundle LastPlayedBundle = param["LastPlayedBundle"] as MusicBundle;
				playNow.tabs[2].SetData(LastPlayedBundle, true, 3);
			}
			
			if(param != null && param.ContainsKey("LastBoughtBundle"))
			{
				MusicBundle LastBoughtBundle = param["LastBoughtBundle"] as MusicBundle;
				playNow.tabs[3].SetData(LastBoughtBundle, true, 2);
			}
			
			// Needs an array of at least two bundles: bundles[0] fills VIP tab 0, tab 1 gets no
			// bundle, and bundles[1] fills tab 2.
			if(param != null && param.ContainsKey("bundles"))
			{
				MusicBundle[] bundles = param["bundles"] as MusicBundle[];
				// Second argument is whether the player profile reports that bundle as bought and
				// active.
				VIP.tabs[0].SetData(bundles[0], PlayerProfile.PlayerProfile.Instance.IsBoughtBundleActive(bundles[0].bundleId), 0);
				VIP.tabs[1].SetData(null, false, 1);
				VIP.tabs[2].SetData(bundles[1], PlayerProfile.PlayerProfile.Instance.IsBoughtBundleActive(bundles[1].bundleId), 2);
    
			}

			// Lists are handed to the Update* methods, which expect a non-null list.
			if (param != null && param.ContainsKey("Battles"))
			{
				List<PlayerGame> battles = param["Battles"] as List<PlayerGame>;
				UpdateBattles(battles);
			}

			// Only the first request in the list is shown; see UpdateAddFriendsTab.
			if (param != null && param.ContainsKey("friendInvites"))
			{
				List<FriendRequest> friendInvites = param["friendInvites"] as List<FriendRequest>;
				UpdateAddFriendsTab(friendInvites);
			}

			// A null friends list is skipped, so the third panel keeps its previous content.
			if (param != null && param.ContainsKey("friends"))
			{
				List<PlayerFriend> friends = param["friends"] as List<PlayerFriend>;
				if (friends != null)
				{
					UpdateFriends(friends);
				}
			}
		}
		
		/// <summary>
		/// Forwards play presses from both play-now and VIP tabs unchanged.
		/// </summary>
		private void OnPlayAllTabButtonPressed (MusicBundle bundle, bool Owned, bool featured)
		{
			if(EvPlayAllTabButtonPressed != null)
			{
				EvPlayAllTabButtonPressed(bundle, Owned, featured);
			}
		}
		
		private void OnVIPPromoPressed ()
		{
			if(EvVIPPromoPressed != null)
			{
				EvVIPPromoPressed();
			}
		}
			
		private void OnFBTabPressed ()
		{
			if(EvFBTabPressed != null)
			{
				EvFBTabPressed();
			}
		}
		
		private void OnSOTDButtonPressed ()
		{	
			if(EvSOTDButtonPressed != null)
			{
				EvSOTDButtonPressed();
			}
		}
		
		private void OnSeeAllButtonPressed ()
		{
			if(EvSeeAllPacksButtonPressed != null)
			{
				EvSeeAllPacksButtonPressed();
			}
		}
		
		/// <summary>
		/// Picks one friend for the third panel in two passes. Pass one tries online friends, pass
		/// two all friends. Friends with IsMoozzo set, or already in an active battle, are skipped.
		/// Example: A online but in an active battle, B offline: pass one skips A, pass two skips A
		/// and picks B. If none is picked the add-friends panel shows.
		/// </summary>
		public void UpdateFriends(List<PlayerFriend> friends)
		{
			bool found = false;
			// FindAll returns an empty list, not null, when nothing matches.
			List<PlayerFriend> OnlineFriends = friends.FindAll(f => f.online == true && !f.IsMoozzo);
			
			// Both passes need playerGames to be set; with it null, nothing is picked and the
			// add-friends panel shows.
			if (OnlineFriends != null && OnlineFriends.Count > 0)
			{
				int countOfFriendsOnline = OnlineFriends.Count;
				for (int i = 0; i < countOfFriendsOnline; i++)
				{
					if (playerGames != null)
					{
						// Skips a friend who is either player in any game whose IsActiveBattle is
						// true.
						if (playerGames.Contains(g => g.IsActiveBattle() && (g.playerOne.uid == OnlineFriends[i].UserId || g.playerTwo.uid == OnlineFriends[i].UserId)))
						{
							continue;
						}

						SetRecentPlayerForChallenge(OnlineFriends[i]);
						battleArea.challengeX.FriendID = OnlineFriends[i].UserId;
						found = true;
						break;
					}
				}
			}
			
			// Runs only if pass one picked no one; online friends skipped in pass one are checked
			// again here and skipped again for the same reason.
			if ((friends.Count > 0) && !found)
			{
				for (int i = 0; i < friends.Count; i++)
				{
					// IsMoozzo entries are skipped here too, so a list holding only those falls
					// through to the add-friends panel.
					if (!friends[i].IsMoozzo && playerGames != null)
					{
						if (playerGames.Contains(g => g.IsActiveBattle() && (g.playerOne.uid == friends[i].UserId || g.playerTwo.uid == friends[i].UserId)))
						{
							continue;
						}

						SetRecentPlayerForChallenge(friends[i]);
						battleArea.challengeX.FriendID = friends[i].UserId;
						found = true;
						break;
					}
				}
			}    
            
			// Should we show Add Some Friends
			if(!found)
			{
				SetAddFriendsPanel();
			}
		}
    
		/// <summary>
		/// Expects a non-null list. With requests, the main button is disabled and accept/decline
		/// shows for the first one; with none, the panel goes back to the default challenge text
		/// and button.
		/// </summary>
		public void UpdateAddFriendsTab(List<FriendRequest> friendRequests)
		{
			// Only friendRequests[0] is shown; later requests wait until the list is passed again
			// with that one gone.
			if(friendRequests.Count > 0)
			{
				battleArea.challengeTab.Button.Enabled = false;
				battleArea.challengeTab.acceptDeclineArea.Show();
				// The sender's display name fills the message text.
				PlayerData data = friendRequests[0].GetPlayerData();

				// With localisation on, keys and a FriendName token are used; otherwise fixed
				// English text is set.
				if (UILocalisation.Instance.Enabled)
				{
					battleArea.challengeTab.TitleText.SetLocalisationKey("mainmenu_challengetab2_friendreq_title");
					battleArea.challengeTab.TitleText.Localise();
					battleArea.challengeTab.PlayNowText.ResetLocalisationTokens();
					battleArea.challengeTab.PlayNowText.SetLocalisationToken(UILocalisation.TokenType.FriendName, data.displayName);
					battleArea.challengeTab.PlayNowText.SetLocalisationKey("mainmenu_challengetab2_friendreq_message");
					battleArea.challengeTab.PlayNowText.Localise();
				}
				else
				{
					battleArea.challengeTab.TitleText.SetText("Friend Request");
					battleArea.challengeTab.PlayNowText.SetText(string.Format("From {0}", data.displayName));
				}
				
				// Read by the accept and decline handlers.
				battleArea.challengeTab.currentReqID = friendRequests[0].requestId;
			}
			else
			{
				// Same result as SetDefaultChallengeTab, which also does not touch currentReqID.
				if (UILocalisation.Instance.Enabled)
				{
					battleArea.challengeTab.TitleText.SetLocalisationKey("mainmenu_challengetab2_challengefriend_title");
					battleArea.challengeTab.TitleText.Localise();
					battleArea.challengeTab.PlayNowText.ResetLocalisationTokens();
					battleArea.challengeTab.PlayNowText.SetLocalisationKey("mainmenu_challengetab2_challengefriend_message");
					battleArea.challengeTab.PlayNowText.Localise();
				}
				else
				{
					battleArea.challengeTab.TitleText.SetText("Challenge a Friend");
					battleArea.challengeTab.PlayNowText.SetText("to a Battle Now!");
				}

				battleArea.challengeTab.acceptDeclineArea.Hide();
				battleArea.challengeTab.Button.Enabled = true;
			}
		}

		/// <summary>
		/// Resets the second panel to the plain challenge state; currentReqID keeps its last value.
		/// </summary>
		public void SetDefaultChallengeTab()
		{
			battleArea.challengeTab.acceptDeclineArea.Hide();
			if (UILocalisation.Instance.Enabled)
			{
				battleArea.challengeTab.TitleText.SetLocalisationKey("mainmenu_challengetab2_challengefriend_title");
				battleArea.challengeTab.TitleText.Localise();
				battleArea.challengeTab.PlayNowText.ResetLocalisationTokens();
				battleArea.challengeTab.PlayNowText.SetLocalisationKey("mainmenu_challengetab2_challengefriend_message");
				battleArea.challengeTab.PlayNowText.Localise();
			}
			else
			{
				battleArea.challengeTab.TitleText.SetText("Challenge a Friend");
				battleArea.challengeTab.PlayNowText.SetText("to a Battle Now!");
			}

			battleArea.challengeTab.Button.Enabled = true;
		}
		
		/// <summary>
		/// Sends the request id stored by the last UpdateAddFriendsTab call.
		/// </summary>
		private void OnAddFriendsAcceptPressed()
		{        
			if (EvAddFriendsTabAcceptPressed != null)
			{
				EvAddFriendsTabAcceptPressed (battleArea.challengeTab.currentReqID);
			}
		}
		
		private void OnAddFriendsDeclinePressed()
		{        
			if (EvAddFriendsTabDeclinePressed != null)
			{	
				EvAddFriendsTabDeclinePressed (battleArea.challengeTab.currentReqID);
			}
		}
        
		/// <summary>
		/// Both latest-invite handlers send the id stored by UpdateBattles.
		/// </summary>
		private void OnActiveBattleTabAcceptPressed()
		{
			if (EvActiveBattleTabAcceptPressed != null)
				EvActiveBattleTabAcceptPressed.Invoke(battleArea.latestInvite.GameID);
		}
        
		private void OnSeeResultPressed()
		{
			if (EvResultButtonPressed != null)
				EvResultButtonPressed.Invoke(battleArea.latestInvite.GameID);
		}
        
		/// <summary>
		/// FriendID is empty until UpdateFriends has picked someone.
		/// </summary>
		private void OnChallengeFriendButtonPressed()
		{
			if (EvChallengeFriendPressed != null)
				EvChallengeFriendPressed.Invoke(battleArea.challengeX.FriendID);
		}

		/// <summary>
		/// Fills the latest-invite panel for the featured game; ActiveType values other than
		/// AcceptDecline and Result change nothing.
		/// </summary>
		private void SetupActiveBattleForType(PlayerGame game, PlayerGame.ActiveType type)
		{
			switch (type)
			{
				case PlayerGame.ActiveType.AcceptDecline:
				{
					// If the current user is playerOne, the opponent shown is playerTwo, otherwise
					// playerOne.
					bool userIsP1 = ServerConnection.Instance.GamesparkUserId == game.playerOne.uid;
					if (UILocalisation.Instance.Enabled)
					{
						battleArea.latestInvite.TitleText.SetLocalisationKey("mainmenu_challengetab1_challengewaiting_title");
						battleArea.latestInvite.TitleText.Localise();
						battleArea.latestInvite.PlayNowText.ResetLocalisationTokens();
						battleArea.latestInvite.PlayNowText.SetLocalisationToken(UILocalisation.TokenType.FriendName, userIsP1
	                                                                       ? game.playerTwo.displayName
	                                                                       : game.playerOne.displayName);
						battleArea.latestInvite.PlayNowText.SetLocalisationKey("mainmenu_challengetab1_challengewaiting_message");
						battleArea.latestInvite.PlayNowText.Localise();
					}
					else
					{
						battleArea.latestInvite.TitleText.SetText("Challenge Waiting");
						battleArea.latestInvite.PlayNowText.SetText(string.Format("Challenge {0} now!", userIsP1
	                                                                       ? game.playerTwo.displayName
	                                                                       : game.playerOne.displayName));
					}
					
					// The opponent's picture loads through the content provider into the image
					// callback, unless it is empty or the default picture's name, in which case
					// the default is set at once.
					PlayerData playerData = userIsP1 ? game.playerTwo : game.playerOne;
					if (!string.IsNullOrEmpty(playerData.profilePicture) && playerData.profilePicture != GUILinks.Instance.DefaultProfilePicture.name)
					{
						MELLENIAContentProvider.Instance.LoadPlayerIcon(playerData,
						                                           battleArea.latestInvite.profileImage.SetImageCallback);
					}
					else
					{
						battleArea.latestInvite.profileImage.SetImage(GUILinks.Instance.DefaultProfilePicture);
					}
					
					// AcceptDecline shows only the accept button; the Result case shows only the
					// result button.
					battleArea.latestInvite.randomButton.Hide ();
					battleArea.latestInvite.resultButton.Hide ();
					battleArea.latestInvite.acceptButton.Show ();
					break;
				}
				// Same steps as AcceptDecline, with result text keys and the result button.
				case PlayerGame.ActiveType.Result:
				{
					bool userIsP1 = ServerConnection.Instance.GamesparkUserId == game.playerOne.uid;
					if (UILocalisation.Instance.Enabled)
					{
						battleArea.latestInvite.TitleText.SetLocalisationKey("mainmenu_challengetab1_challengeresult_title");
						battleArea.latestInvite.TitleText.Localise();
						battleArea.latestInvite.PlayNowText.ResetLocalisationTokens();
						battleArea.latestInvite.PlayNowText.SetLocalisationToken(UILocalisation.TokenType.FriendName, userIsP1
	                                                                       ? game.playerTwo.displayName
	                                                                       : game.playerOne.displayName);
						battleArea.latestInvite.PlayNowText.SetLocalisationKey("mainmenu_challengetab1_challengeresult_message");
						battleArea.latestInvite.PlayNowText.Localise();
					}
					else
					{
						battleArea.latestInvite.TitleText.SetText("Challenge Result!");
						battleArea.latestInvite.PlayNowText.SetText(string.Format("From {0}", userIsP1
	                                                                       ? game.playerTwo.displayName
	                                                                       : game.playerOne.displayName));
					}
					
					PlayerData playerData = userIsP1 ? game.playerTwo : game.playerOne;
					if (!string.IsNullOrEmpty(playerData.profilePicture) && playerData.profilePicture != GUILinks.Instance.DefaultProfilePicture.name)
					{
						MELLENIAContentProvider.Instance.LoadPlayerIcon(playerData,
						                                           battleArea.latestInvite.profileImage.SetImageCallback);
					}
					else
					{
						battleArea.latestInvite.profileImage.SetImage(GUILinks.Instance.DefaultProfilePicture);
					}
					
					battleArea.latestInvite.randomButton.Hide ();
					battleArea.latestInvite.resultButton.Show ();
					battleArea.latestInvite.acceptButton.Hide ();
					break;
				}
			}
		}

		/// <summary>
		/// Fills the third panel for one friend: name in the title, picture loaded or default,
		/// challenge button shown and add-friend button hidden.
		/// </summary>
		private void SetRecentPlayerForChallenge(PlayerFriend friend)
		{
			if (UILocalisation.Instance.Enabled)
			{
				battleArea.challengeX.TitleText.ResetLocalisationTokens();
				battleArea.challengeX.TitleText.SetLocalisationToken(UILocalisation.TokenType.FriendName, friend.DisplayName);
				battleArea.challengeX.TitleText.SetLocalisationKey("mainmenu_challengetab3_availablefriend_title");
				battleArea.challengeX.TitleText.Localise();
				battleArea.challengeX.PlayNowText.SetLocalisationKey("mainmenu_challengetab3_availablefriend_message");
				battleArea.challengeX.PlayNowText.Localise();
			}
			else
			{
				battleArea.challengeX.TitleText.SetText(string.Format("{0} is Available", friend.DisplayName));
				battleArea.challengeX.PlayNowText.SetText("Send them a Challenge now!");
			}

			// Profile panel is shown here and hidden by SetAddFriendsPanel, so the two methods
			// fully switch the panel's layout.
			battleArea.challengeX.profilePanel.Show();
			// Same picture rule as the battle panel: load unless empty or the default picture's
			// name.
			if (!string.IsNullOrEmpty(friend.ProfilePicture) && friend.ProfilePicture != GUILinks.Instance.DefaultProfilePicture.name)
			{
				MELLENIAContentProvider.Instance.LoadPlayerIcon(friend.GetPlayerData(),
				                                           battleArea.challengeX.profileImage.SetImageCallback);
			}
			else
			{
				battleArea.challengeX.profileImage.SetImage(GUILinks.Instance.DefaultProfilePicture);
			}
			
			// Exactly one of the two buttons stays visible.
			battleArea.challengeX.challengeButton.Show ();
			battleArea.challengeX.addfriendButton.Hide ();
		}
        
		/// <summary>
		/// Fallback for the third panel when UpdateFriends picks no one.
		/// </summary>
		private void SetAddFriendsPanel ()
		{
			if (UILocalisation.Instance.Enabled)
			{
				battleArea.challengeX.TitleText.ResetLocalisationTokens();
				battleArea.challengeX.TitleText.SetLocalisationKey("mainmenu_challengetab3_nofriends_title");
				battleArea.challengeX.TitleText.Localise();
				battleArea.challengeX.PlayNowText.SetLocalisationKey("mainmenu_challengetab3_nofriends_message");
				battleArea.challengeX.PlayNowText.Localise();
			}
			else
			{
				battleArea.challengeX.TitleText.SetText(string.Format("No Friends available"));
				battleArea.challengeX.PlayNowText.SetText(string.Format("Add More Here!"));
			}
            
			// Reverses SetRecentPlayerForChallenge: picture hidden, add-friends shown, challenge
			// hidden.
			battleArea.challengeX.profilePanel.Hide();
			battleArea.challengeX.addfriendButton.Show ();
			battleArea.challengeX.challengeButton.Hide ();
		}

        /// <summary>
        /// Pulses the arrows three times after a delay: 4.5 s wait, fade to 1 over 0.8 s, fade to
        /// 0.2 over 1.5 s then hold 0.5 s (2 s total), and repeat. The last fade goes to 0, ending
        /// about 12.4 s after start.
        /// </summary>
        private IEnumerator ArrowAnim()
        {
            // ShowGui sets alpha to 0 first, so the arrows stay hidden during this wait.
            yield return new WaitForSeconds(4.5f);
            this.ArrowsCG.DOFade(1f,0.8f);
            yield return new WaitForSeconds(0.8f);
            // Each 2 s wait covers the 1.5 s tween plus a 0.5 s pause.
            this.ArrowsCG.DOFade(0.2f,1.5f);
            yield return new WaitForSeconds(2f);
            this.ArrowsCG.DOFade(1f,0.8f);
            yield return new WaitForSeconds(0.8f);
            this.ArrowsCG.DOFade(0.2f,1.5f);
            yield return new WaitForSeconds(2f);
            this.ArrowsCG.DOFade(1f,0.8f);
            yield return new WaitForSeconds(0.8f);
            // Final fade is not awaited; the coroutine ends while this tween runs.
            this.ArrowsCG.DOFade(0f,1.5f);
        }
		
		/// <summary>
		/// Sorts battles into those needing a result view or an accept/decline and features the
		/// newest one, Result first. Example: one Result game and two AcceptDecline games: the
		/// newest Result game is shown.
		/// </summary>
		public void UpdateBattles (List<PlayerGame> battles)
		{
			// Stored before sorting so UpdateFriends can check for active battles.
			playerGames = battles;

			// Only these two categories can be featured.
			Dictionary<PlayerGame.ActiveType, List<PlayerGame> > dict = new Dictionary<PlayerGame.ActiveType, List<PlayerGame> >();
			dict.Add (PlayerGame.ActiveType.AcceptDecline, new List<PlayerGame>());
			dict.Add (PlayerGame.ActiveType.Result, new List<PlayerGame>());
			
			List<PlayerGame> otherBattles = new List<PlayerGame>();
			
			for (int i = 0; i < battles.Count; i++ )
			{
				// Which states count depends on whether the current user issued the challenge.
				bool challengerIsMe = battles[i].challengeMasterId == ServerConnection.Instance.GamesparkUserId;
				
				// As challenger: both P2_RESULT states go to Result. States not listed in either
				// switch are dropped.
				if (challengerIsMe)
				{
                    switch (battles[i].customMatchState)
                    {
                        case "P2_RESULT_END": // both played
                            dict[PlayerGame.ActiveType.Result].Add(battles[i]);
                            break;
						
                        case "P2_RESULT_CONTINUE": // I can  Play
                            dict[PlayerGame.ActiveType.Result].Add(battles[i]);
                            break;

                        case "COMPLETE": // other stuff
                            otherBattles.Add(battles[i]);
                            break;
                    }
                }
				else
				{
                    // As the one challenged: only P1_ISSUED needs an accept/decline; the other
                    // listed states are not featured.
                    switch (battles[i].customMatchState)
                    {
                        case "P1_ISSUED":
                            dict[PlayerGame.ActiveType.AcceptDecline].Add(battles[i]);
                            break;

                        case "P2_RESULT_END": // may have played, but still need to play, but won't count
                            otherBattles.Add(battles[i]);
                            break;
						
                        case "P2_RESULT_CONTINUE": // can still play
                            otherBattles.Add(battles[i]);
                            break;

                        case "COMPLETE": // other stuff
                            otherBattles.Add(battles[i]);
                            break;
                    }
                }
            }
			
			// Newest first by CreatedAt, so index 0 is the most recent game in each list.
			dict[PlayerGame.ActiveType.Result] = dict[PlayerGame.ActiveType.Result].OrderByDescending(x => x.CreatedAt).ToList();
			dict[PlayerGame.ActiveType.AcceptDecline] = dict[PlayerGame.ActiveType.AcceptDecline].OrderByDescending(x => x.CreatedAt).ToList();

			// filter out any game shown in "Accept/Decline" with a "Result" pending
			for (int i = 0; i < dict[PlayerGame.ActiveType.AcceptDecline].Count; ++i)
			{
				// A game is dropped when its challenger is playerTwo of a pending Result game, so
				// the same opponent is not listed twice.
				PlayerGame adGame = dict[PlayerGame.ActiveType.AcceptDecline][i];
				// Checks whether any Result game matches this condition.
				if (dict[PlayerGame.ActiveType.Result].Contains(g => g.playerTwo.uid == adGame.challengeMasterId))
				{
					dict[PlayerGame.ActiveType.AcceptDecline].Remove(adGame);
				}
			}
			
			// Send to battle Area
			int countOfActivebattles = 0;
			// Sum of both lists after filtering; zero selects the random-opponent panel.
			countOfActivebattles += dict[PlayerGame.ActiveType.Result].Count;
			countOfActivebattles += dict[PlayerGame.ActiveType.AcceptDecline].Count;
			
			int maximumBattles = Mathf.Min(1, countOfActivebattles);
			
			// No active battle: random-opponent text and image, only the random button visible;
			// GameID is not changed.
			if (countOfActivebattles <= 0)
			{
				Debug.Log("HomeScreen - No Active Battles!!");

				if (UILocalisation.Instance.Enabled)
				{
					battleArea.latestInvite.TitleText.SetLocalisationKey("mainmenu_challengetab1_randomopponent_title");
					battleArea.latestInvite.TitleText.Localise();
					battleArea.latestInvite.PlayNowText.ResetLocalisationTokens();
					battleArea.latestInvite.PlayNowText.SetLocalisationKey("mainmenu_challengetab1_randomopponent_message");
					battleArea.latestInvite.PlayNowText.Localise();
				}
				else
				{
					battleArea.latestInvite.TitleText.SetText("No Challenges");
					battleArea.latestInvite.PlayNowText.SetText("Challenge Random Opponent!");
				}
				
				// RandomOpponent is the texture assigned on this component.
				battleArea.latestInvite.profileImage.SetImage(RandomOpponent);
				
				battleArea.latestInvite.randomButton.Show ();
				battleArea.latestInvite.resultButton.Hide ();
				battleArea.latestInvite.acceptButton.Hide ();
			}
			else
			{
				// Result takes priority over AcceptDecline, whatever their dates.
				if (dict[PlayerGame.ActiveType.Result].Count > 0)
				{
					PlayerGame game = dict[PlayerGame.ActiveType.Result][0];
					PlayerGame.ActiveType type = PlayerGame.ActiveType.Result;
					SetupActiveBattleForType(game, type);
					// Stored after the panel is filled, for the accept or result handler.
					battleArea.latestInvite.GameID = game.gameId;
				}
				else if(dict[PlayerGame.ActiveType.AcceptDecline].Count > 0)
				{
					PlayerGame game = dict[PlayerGame.ActiveType.AcceptDecline][0];
					PlayerGame.ActiveType type = PlayerGame.ActiveType.AcceptDecline;
					SetupActiveBattleForType(game, type);
					battleArea.latestInvite.GameID = game.gameId;
				}
			}
		}
	}
}
