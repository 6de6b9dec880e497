/*
 * Drives a tabbed battle screen with five tabs: friend requests plus friends, friends to
 * challenge, active battles, battle history and online friends. OnInit must run first. It binds
 * every tab's containers by child name, builds fixed-size arrays of row slots, and wires each
 * row's buttons to handlers that read the slot's stored id or PlayerData at press time and raise
 * the matching public event. UpdateGui takes a parameter dictionary and routes the friend, request
 * and game lists to UpdateAddFriendsTab, UpdateFriends and UpdateBattles. Those methods fill slots
 * from index 0, show them and hide every unused slot. Rows are never created or destroyed after
 * OnInit; only their contents and visibility change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using MELLENIA.GUI;
using MELLENIA.Gameplay;
using MELLENIA.PlayerProfile;
using MELLENIA.Cache;
using MELLENIA.Utils;
using TMPro;

public class BattleCarouselView : GuiBaseView
{
	#region Events

	/// <summary>
	/// The events raised in this class come from button listeners and their handlers, and every
	/// raise is guarded by a null check, so with no subscriber a press does nothing. The
	/// string-typed events carry a player uid, a friend request id or a game id, depending on the
	/// tab.
	/// </summary>
	public event System.Action EvAddFriendsButtonPressed;
	public event System.Action EvAddFriendsTabSeeMorePressed;
	public event System.Action<string> EvAddFriendsTabAcceptPressed;
	public event System.Action<string> EvAddFriendsTabDeclinePressed;
	public event System.Action<string> EvAddFriendProfileButtonPressed;

	public event System.Action EvBattleTabRandomPressed;
	public event System.Action EvBattleTabSeeMorePressed;
	public event System.Action<string> EvBattleTabBattleButtonPressed;
	/// <summary>
	/// Unlike the battle-button events, the profile events hand over the row's whole PlayerData
	/// rather than just its uid.
	/// </summary>
	public event System.Action<PlayerData> EvBattleTabProfileButtonPressed;

	public event System.Action EvActiveBattleTabSeeMorePressed;
	public event System.Action<string> EvActiveBattleTabAcceptPressed;
	public event System.Action<string> EvActiveBattleTabDeclinePressed;
	public event System.Action<string> EvActiveBattleTabPlayResultPressed;
	public event System.Action<string> EvActiveBattleTabRechallengePressed;
	public event System.Action<string> EvActiveBattleTabEndPressed;
	public event System.Action<string> EvActiveBattleTabDeclineAcknowledgePressed;

	public event System.Action EvBattleHistoryTabSeeMorePressed;

	public event System.Action EvLiveBattleTabRefreshPressed;
	public event System.Action EvLiveBattleTabSeeMorePressed;
	public event System.Action<string> EvLiveBattleTabBattleButtonPressed;
	public event System.Action<PlayerData> EvLiveBattleTabProfileButtonPressed;

	public event System.Action EvPlaySoloButtonPressed;

	#endregion

	#region Layout

	/// <summary>
	/// Found among the children at the end of OnInit; UpdateGui uses it to move the carousel when
	/// the "BattleCarouselTarget" key is given.
	/// </summary>
	IOSLikeScroller iosLikeScroller;

	/// <summary>
	/// Slot counts per tab. OnInit looks up this many numbered children (Friend1 to Friend50,
	/// ActiveBattle1 to ActiveBattle50, HistoryOBJ1 to HistoryOBJ20, and Friend1 to Friend20 on the
	/// live tab). The update methods show at most this many rows and drop the rest of a longer
	/// list.
	/// </summary>
	const int MaxNumOfElements = 50;
	const int MaxNumOfHistoryElements = 20;
	const int MaxNumOfLiveElements = 20;
	/// <summary>
	/// Number of PlayerGame.ActiveType values handled in UpdateBattles, which casts 0 to 4 to the
	/// enum. The five types it names must fall in that range, or the dictionary lookups there would
	/// throw KeyNotFoundException.
	/// </summary>
	const int NumOfActiveTypes = 5;

	/// <summary>
	/// Holds the root "BattleView" container and the "Tabs" container that OnInit searches for each
	/// tab.
	/// </summary>
	struct BattleView
	{
		public UIContainer container;

		public UIContainer TabsContainer;
	}
	UIContainer addfriendcont;
	UIButton AddFriendButton;
	BattleView battleView;
	/// <summary>
	/// Anchored position of the Tabs container, captured once in OnInit.
	/// </summary>
	Vector2 BattleTabScrollDefaultScroll;

	UIContainer TutParticles;
	/// <summary>
	/// Resting position of the add-friends list, captured in OnInit and written back on every
	/// UpdateGui; the other DefaultScroll fields work the same way for their own lists.
	/// </summary>
	public Vector2 AddFriendDefaultScroll;
	/// <summary>
	/// Slot data for the add-friends tab; friends has MaxNumOfElements entries, with request rows
	/// first and friend rows after them.
	/// </summary>
	public struct AddFriendArea
	{
		public UIContainer container;

		public UIContainer friendsCont;

		public UIContainer AddFriendCont;
		public UIButton AddFriendButton;

		public UIButton seeMoreButton;	//Don't use this one.

		public AddFriendItem[] friends;
	}

	public struct AddFriendItem
	{ 
		public UIContainer container;

		public UIContainer starsContainer;
		public UIContainer acceptDeclineArea;
		
		public UIImage profilePic;
		public UITextbox username;
		public UITextbox starNumber;

		public UIButton profileButton;
		public UIButton acceptButton;
		public UIButton declineButton;

		/// <summary>
		/// Player shown in this slot; OnAddFriendsProfilePressed reads its uid.
		/// </summary>
		public PlayerData data;

		/// <summary>
		/// Id of the friend request shown in this slot, passed to the accept and decline events;
		/// the friend branch of UpdateAddFriendsTab sets it to null for ordinary friends.
		/// </summary>
		public string requestId;
	}
	AddFriendArea AddFriendTab;

	/// <summary>
	/// Slot data for the battle tab; Friends holds MaxNumOfElements rows filled by UpdateFriends.
	/// </summary>
	public struct BattleArea
	{
		public UIContainer container;

		public UIContainer battlesContainer;

		public UIContainer randomOpponentContainer;
		public UIButton randomOpponentButton;

		public UIButton seeMoreButton;	//Don't use this one.

		public BattleAreaItems[] Friends;
	}

	/// <summary>
	/// One row of a friend list with a battle button. The battle and live tabs share this layout,
	/// and data is the player whose uid the battle event reports.
	/// </summary>
	public struct BattleAreaItems
	{
		public UIContainer container;

		public UIContainer starCont;

		public UIImage profilePic;
		public UITextbox username;
		public UITextbox starNumber;

		public UIButton battleButton;

		public PlayerData data;
	}

	BattleArea BattleTab;
	public Vector2 BattleTabDefaultScroll;

	/// <summary>
	/// Slot data for the active battles tab; NoActiveBattlesText is shown instead of
	/// ActivebattlesContainer when there is nothing to list.
	/// </summary>
	public struct ActiveBattleArea
	{
		public UIContainer container;
		public UIContainer ActivebattlesContainer;

		public UITextbox NoActiveBattlesText;

		public UIButton seeMoreButton;	//Don't use this one.

		public ActiveBattleAreaItem[] ActiveBattles;
	}

	/// <summary>
	/// One active-battle row; SetupActiveBattleForType shows exactly one of its five action areas,
	/// chosen by type.
	/// </summary>
	public struct ActiveBattleAreaItem
	{
		public UIContainer container;

		public UIContainer starsContainer;
		public UIContainer acceptDeclineArea;
		public UIContainer rechallengeEndArea;
		public UIContainer declineAcknowledgeArea;

		public UIImage profilePic;
		public UITextbox username;
		public UITextbox starNumber;
		public UITextbox waitingOnResponseArea;

		public UIButton resultsReceivedButton;

		public UIButton acceptButton;
		public UIButton declineButton;

		public UIButton rechallengeButton;
		public UIButton endButton;
		
		public UIButton declineAcknowledgeButton;

		/// <summary>
		/// Written by UpdateBattles together with type; every button handler of this row raises its
		/// event with this id.
		/// </summary>
		public string GameID;
		public PlayerGame.ActiveType type;
	}

	ActiveBattleArea ActiveBattlesTab;
	public Vector2 ActiveBattleDefaultScroll;

	public struct BattleHistoryArea
	{
		public UIContainer container;
		public UIContainer BHContainer;
		public UITextbox NoBattleHistory;

		public UIButton seeMoreButton;	//Don't use this one.

		public BattleHistoryResult[] BattleResults;
	}

	/// <summary>
	/// One history row. The Won, Lost and Drew texts are toggled so only the matching one shows,
	/// and Player and Opponent hold the two sides.
	/// </summary>
	public struct BattleHistoryResult
	{
		public UIContainer container;

		public UITextbox TimePackText;
		public UITextbox WonText;
		public UITextbox LostText;
		public UITextbox DrewText;

		public PlayerArea Player;
		public PlayerArea Opponent;
	}
	BattleHistoryArea BattleHistoryTab;
	public Vector2 BattleHistoryDefaultScroll;

	/// <summary>
	/// Slot data for the live tab: online friends only, MaxNumOfLiveElements rows, with
	/// NoFriendsOnlineText shown instead when none are online.
	/// </summary>
	public struct LiveBattleArea
	{
		public UIContainer container;
		public UIContainer battlesContainer;

		public UIContainer randomOpponentContainer;

		public UIButton refreshButton;

		public UIButton seeMoreButton;  //Don't use this one.

		public UITextbox NoFriendsOnlineText;
		public BattleAreaItems[] Friends;
	}
	LiveBattleArea LiveBattleTab;
	public Vector2 LiveBattleDefaultScroll;

	public struct PlayerArea
	{
		public UIContainer container;
		public UIImage ProfileImage;
		public UITextbox Name;
		public UITextbox Score;
	}

	#endregion

	/// <summary>
	/// Anchored y of the BattleView container, captured once in OnInit.
	/// </summary>
	float DefaultBattleViewPosY;

	/// <summary>
	/// Binds every field to the scene hierarchy by child name and wires all button listeners. The
	/// update methods and handlers index the arrays built here, so this must run before any of
	/// them.
	/// </summary>
	public override void OnInit()
	{
		this.container = this.GetComponent<UIContainer> ();
		this.container.Initialise ();


		battleView.container = this.container.GetContainer("BattleView");
		DefaultBattleViewPosY = battleView.container.GetComponent<RectTransform> ().anchoredPosition.y;
		UIContainer parent;
		UIContainer temp_container;


		// temp_container and parent are reused as scratch variables; parent points at the list
		// whose rows are about to be looked up.
		battleView.TabsContainer = temp_container = battleView.container.GetContainer("Tabs");
		parent = temp_container;
		BattleTabScrollDefaultScroll = (parent.GetComponent<RectTransform> ().anchoredPosition);
		
		//ADD FRIEND TAB
		{
			//--------------------
			AddFriendTab.container = parent.GetContainer("AddFriendsTab");
			AddFriendTab.friendsCont = temp_container = AddFriendTab.container.GetContainer("FriendsContainer");
			parent = temp_container;
			// The list's position as laid out, restored by UpdateGui after each update.
			AddFriendDefaultScroll = (parent.GetComponent<RectTransform> ().anchoredPosition);

			AddFriendTab.AddFriendCont = AddFriendTab.container.GetContainer("AddFriends");
			AddFriendTab.AddFriendButton = AddFriendTab.AddFriendCont.GetElement<UIButton>("AddFriendButton");
			// Raises the event directly; unlike the row buttons, this button has no slot and needs
			// no index.
			AddFriendTab.AddFriendButton.AddListener(() => {
				if (this.EvAddFriendsButtonPressed != null)
				{
					this.EvAddFriendsButtonPressed();
				}});

			AddFriendTab.friends = new AddFriendItem[MaxNumOfElements];
			for(int i = 0; i < AddFriendTab.friends.Length; i++)
			{
				// Copying i is required. The lambdas below capture this per-iteration variable,
				// whereas capturing i would give every listener the final loop value (50) and
				// index out of range.
				int index = i;
				// AddFriendItem is a struct, so item is a copy. Its fields are filled here and the
				// copy is written back at the end of the loop body; without that the array would
				// keep empty entries.
				AddFriendItem item = AddFriendTab.friends[i];
				// Child names are 1-based while the array is 0-based: slot 0 maps to "Friend1" and
				// slot 49 to "Friend50".
				item.container = temp_container = parent.GetContainer(string.Format("Friend{0}", (i + 1)));
				UIContainer target = temp_container;

				item.starsContainer = target.GetContainer("Stars");

				item.starNumber	= item.starsContainer.GetElement<UITextbox> ("StarNumber");

				item.acceptDeclineArea = target.GetContainer ("AcceptDeclineArea");
				item.acceptButton = item.acceptDeclineArea.GetElement<UIButton>("AcceptButton");
				// Handlers receive only the slot index and read the request id or player from the
				// slot at press time, so they report what the last update placed in that row.
				item.acceptButton.AddListener(() => { OnAddFriendsAcceptPressed(index); });

				item.declineButton = item.acceptDeclineArea.GetElement<UIButton>("DeclineButton");
				item.declineButton.AddListener(() => { OnAddFriendsDeclinePressed(index); });

				item.profileButton = target.GetElement<UIButton>("ProfileButton");
				item.profileButton.AddListener(() => { OnAddFriendsProfilePressed(index); });
				item.profilePic = target.GetElement<UIImage>("FriendProfilePic");
				item.username = target.GetElement<UITextbox>("FriendName");
				AddFriendTab.friends[i] = item;
			}
			//--------------------
		}

		BattleTab.container = battleView.TabsContainer.GetContainer("BattleTab");
		temp_container = BattleTab.container;
		//BATTLES TAB
		{
			// BattlesContainer is the parent of the Friend rows; the RandomOpponent container is
			// looked up from the tab itself, not from this list.
			BattleTab.battlesContainer = temp_container = temp_container.GetContainer("BattlesContainer");
			parent = temp_container;
			BattleTabDefaultScroll = (parent.GetComponent<RectTransform> ().anchoredPosition);

			BattleTab.randomOpponentContainer = BattleTab.container.GetContainer("RandomOpponent");
			BattleTab.randomOpponentButton = BattleTab.randomOpponentContainer.GetElement<UIButton>("RandomOpponentButton");
			BattleTab.randomOpponentButton.AddListener(() => {
				if (this.EvBattleTabRandomPressed != null)
				{
					this.EvBattleTabRandomPressed();
				}});

			BattleTab.Friends = new BattleAreaItems[MaxNumOfElements];
			for(int i = 0; i < BattleTab.Friends.Length; i++)
			{
				int index = i;
				BattleAreaItems item = BattleTab.Friends[i];
				item.container = temp_container = parent.GetContainer(string.Format("Friend{0}", (i + 1)));
				UIContainer target = temp_container;
				item.profilePic = target.GetElement<UIImage>("FriendProfilePic");
				item.username = target.GetElement<UITextbox>("FriendName");

				item.starCont = target.GetContainer("Stars");

				item.starNumber = item.starCont.GetElement<UITextbox>("StarNumber");

				item.battleButton = temp_container.GetElement<UIButton> ("BattleButton");
				// The event is checked here and again inside OnBattleTabBattlePressed; with no
				// subscriber the press is ignored.
				item.battleButton.AddListener(() => { if (this.EvBattleTabBattleButtonPressed != null) { OnBattleTabBattlePressed(index); } });
				
				BattleTab.Friends[i] = item;
			}
		}

		ActiveBattlesTab.container = battleView.TabsContainer.GetContainer("ActiveBattlesTab");
		//ACTIVE BATTLES TAB
		{
			// Rows for this tab are named ActiveBattle1 to ActiveBattle50 under
			// "CurrentGamesContent".
			ActiveBattlesTab.ActivebattlesContainer = temp_container = ActiveBattlesTab.container.GetContainer("CurrentGamesContent");
			parent = temp_container;

			ActiveBattleDefaultScroll = (parent.GetComponent<RectTransform> ().anchoredPosition);

			ActiveBattlesTab.NoActiveBattlesText = ActiveBattlesTab.container.GetElement<UITextbox>("NoActiveBattlesText");

			ActiveBattlesTab.ActiveBattles = new ActiveBattleAreaItem[MaxNumOfElements];
			for(int i = 0; i < ActiveBattlesTab.ActiveBattles.Length; i++)
			{
				int index = i;
				ActiveBattleAreaItem item = ActiveBattlesTab.ActiveBattles[i];
				item.container = temp_container = parent.GetContainer(string.Format("ActiveBattle{0}", (i + 1)));
				UIContainer target = temp_container;

				item.starsContainer	= target.GetContainer("Stars");

				item.starNumber		= item.starsContainer.GetElement<UITextbox> ("StarNumber");
				// The waiting text is looked up directly as a textbox on the row, unlike the other
				// action areas, which are containers.
				item.waitingOnResponseArea = target.GetElement<UITextbox> ("WaitingOnResponseArea");

				item.acceptDeclineArea = target.GetContainer ("AcceptDeclineArea");
				item.acceptButton = item.acceptDeclineArea.GetElement<UIButton>("AcceptButton");
				item.acceptButton.AddListener(() => { OnActiveBattleTabAcceptPressed(index); });
				item.declineButton = item.acceptDeclineArea.GetElement<UIButton>("DeclineButton");
				item.declineButton.AddListener(() => { OnActiveBattleTabDeclinePressed(index); });

				// "ResultReceivedArea" is itself the button; pressing it raises the play-result
				// event and hides the row.
				item.resultsReceivedButton = target.GetElement<UIButton>("ResultReceivedArea");
				item.resultsReceivedButton.AddListener(() => { OnActiveBattleTabSeeResultPressed(index); });

				item.profilePic = target.GetElement<UIImage>("FriendProfilePic");

				item.username = target.GetElement<UITextbox>("FriendName");

				item.rechallengeEndArea = target.GetContainer ("RechallengeEndArea");
				item.rechallengeButton = item.rechallengeEndArea.GetElement<UIButton>("RechallengeButton");
				item.rechallengeButton.AddListener(() => { OnActiveBattleTabRechallengePressed(index); });
				item.endButton = item.rechallengeEndArea.GetElement<UIButton>("EndButton");
				item.endButton.AddListener(() => { OnActiveBattleTabEndPressed(index); });

				item.declineAcknowledgeArea = target.GetContainer ("AcknowledgeDecline");
				item.declineAcknowledgeButton = item.declineAcknowledgeArea.GetElement<UIButton>("AcknowledgeButton");
				item.declineAcknowledgeButton.AddListener(() => { OnActiveBattleTabDeclineAcknowledgePressed(index); });

				ActiveBattlesTab.ActiveBattles[i] = item;
			}

			// Until UpdateBattles runs, the tab shows its empty-state text with the list hidden;
			// the history tab below starts the same way.
			ActiveBattlesTab.NoActiveBattlesText.Show();
			ActiveBattlesTab.ActivebattlesContainer.Hide();
		}

		BattleHistoryTab.container = battleView.TabsContainer.GetContainer("BattleHistoryTab");
		//BATTLE HISTORY TAB
		{
			BattleHistoryTab.BHContainer = temp_container = BattleHistoryTab.container.GetContainer("BattleHistoryContent");
			parent = temp_container;

			BattleHistoryDefaultScroll = (parent.GetComponent<RectTransform> ().anchoredPosition);

			BattleHistoryTab.NoBattleHistory = BattleHistoryTab.container.GetElement<UITextbox>("NoBattleHistoryText");

			// History has only MaxNumOfHistoryElements (20) rows and no buttons, so no index
			// capture is needed.
			BattleHistoryTab.BattleResults = new BattleHistoryResult[MaxNumOfHistoryElements];
			for(int i = 0; i < BattleHistoryTab.BattleResults.Length; i++)
			{
				BattleHistoryResult item = BattleHistoryTab.BattleResults[i];
				item.container = temp_container = parent.GetContainer(string.Format("HistoryOBJ{0}", (i + 1)));
				UIContainer target = temp_container;

				item.WonText = target.GetElement<UITextbox>("WonText");
				item.DrewText = target.GetElement<UITextbox>("DrewText");
				item.LostText = target.GetElement<UITextbox>("LostText");
				item.TimePackText = target.GetElement<UITextbox>("TimePackName");

				// Player and Opponent are two child containers with the same inner names, so the
				// same three lookups fill both PlayerArea values.
				item.Player.container = temp_container = target.GetContainer("Player");
				UIContainer target2 = temp_container;
				item.Player.Name = target2.GetElement<UITextbox>("PlayerName");
				item.Player.Score = target2.GetElement<UITextbox>("PlayerScore");
				item.Player.ProfileImage = target2.GetElement<UIImage>("ProfileImage");

				item.Opponent.container = temp_container = target.GetContainer("Opponent");
				UIContainer target3 = temp_container;
				item.Opponent.Name = target3.GetElement<UITextbox>("PlayerName");
				item.Opponent.Score = target3.GetElement<UITextbox>("PlayerScore");
				item.Opponent.ProfileImage = target3.GetElement<UIImage>("ProfileImage");

				BattleHistoryTab.BattleResults[i] = item;
			}

			BattleHistoryTab.NoBattleHistory.Show();
			BattleHistoryTab.BHContainer.Hide();
		}

		LiveBattleTab.container = battleView.TabsContainer.GetContainer("LiveBattlesTab");
		temp_container = LiveBattleTab.container;
		//LIVE BATTLES TAB
		{
			// The live tab's list is also named "FriendsContainer", but it is looked up under
			// LiveBattlesTab, so it is a different object from the add-friends list.
			LiveBattleTab.battlesContainer = temp_container = temp_container.GetContainer("FriendsContainer");
			parent = temp_container;
			LiveBattleDefaultScroll = (parent.GetComponent<RectTransform> ().anchoredPosition);

			LiveBattleTab.refreshButton = LiveBattleTab.container.GetElement<UIButton>("RefreshButton");
			LiveBattleTab.refreshButton.AddListener(() => {
				if (this.EvLiveBattleTabRefreshPressed != null)
				{
					this.EvLiveBattleTabRefreshPressed();
				}});

			LiveBattleTab.NoFriendsOnlineText = LiveBattleTab.container.GetElement<UITextbox>("NoFriendsOnlineText");

			// Same row layout as the battle tab, but with only MaxNumOfLiveElements (20) slots.
			LiveBattleTab.Friends = new BattleAreaItems[MaxNumOfLiveElements];
			for(int i = 0; i < LiveBattleTab.Friends.Length; i++)
			{
				int index = i;
				BattleAreaItems item = LiveBattleTab.Friends[i];
				item.container = temp_container = parent.GetContainer(string.Format("Friend{0}", (i + 1)));
				UIContainer target = temp_container;
				item.profilePic = target.GetElement<UIImage>("FriendProfilePic");
				item.username = target.GetElement<UITextbox>("FriendName");

				item.starCont = target.GetContainer("Stars");

				item.starNumber = item.starCont.GetElement<UITextbox>("StarNumber");

				item.battleButton = temp_container.GetElement<UIButton> ("BattleButton");
				// Same double null check as the battle tab; the handler reports the row's
				// data.uid.
				item.battleButton.AddListener(() => { if (this.EvLiveBattleTabBattleButtonPressed != null) { OnLiveBattleTabBattlePressed(index); } });

				LiveBattleTab.Friends[i] = item;
			}
		}

		// Looked up last, after all tab containers are bound.
		this.iosLikeScroller = GetComponentInChildren<IOSLikeScroller>();
	}

	/// <summary>
	/// If OnInit never set the container, this activates the GameObject and skips the start-up
	/// animation. Otherwise the container is shown and then animated. param is not used here.
	/// </summary>
	public override void ShowGui(Dictionary<string, object> param = null)
	{
		if(this.container == null)
		{
			this.gameObject.SetActive(true);
			return;
		}
		this.container.Show();

		DefaultStartUpAnim();
	}

	/// <summary>
	/// Only runs the close-down animation; the container is not hidden directly here.
	/// </summary>
	public override void HideGui()
	{
		DefaultCloseDownAnim();
	}

	/// <summary>
	/// Reads optional keys from param. Each update runs only when its key is present, and a null
	/// param skips all of them. Whatever was passed, all five lists are then put back at their
	/// captured positions.
	/// </summary>
	public override void UpdateGui(Dictionary<string, object> param = null)
	{
		if(param != null && param.ContainsKey("BattleCarouselTarget"))
		{
			// The value is unboxed straight to int, so it must be stored as a boxed int; another
			// numeric type would throw InvalidCastException.
			this.iosLikeScroller.MoveToTarget((int)param["BattleCarouselTarget"]);
		}

		// The add-friends tab needs both lists, so it is refreshed only when "friends" and
		// "friendInvites" are both present. The as casts give null for a value of any other type,
		// and the update methods need non-null lists.
		if (param != null && param.ContainsKey ("friends") && param.ContainsKey ("friendInvites")) {
			List<PlayerFriend> friends = param ["friends"] as List<PlayerFriend>;
			List<FriendRequest> requests = param ["friendInvites"] as List<FriendRequest>;
			this.UpdateAddFriendsTab (requests, friends);
		}

		// "friends" alone also refreshes the battle and live tabs, so a call with both keys
		// updates three tabs. Both methods sort the same list in place.
		if (param != null && param.ContainsKey ("friends")) {
			List<PlayerFriend> friends = param ["friends"] as List<PlayerFriend>;
			this.UpdateFriends (friends);
		}
		if (param != null && param.ContainsKey ("Battles")) {
			List<PlayerGame> battles = param["Battles"] as List<PlayerGame>;
			this.UpdateBattles(battles);
		}

		// Runs on every call, even with a null param, snapping each list back to the position
		// recorded in OnInit.
		AddFriendTab.friendsCont.GetComponent<RectTransform>().anchoredPosition = AddFriendDefaultScroll;
		BattleTab.battlesContainer.GetComponent<RectTransform>().anchoredPosition = BattleTabDefaultScroll;
		ActiveBattlesTab.ActivebattlesContainer.GetComponent<RectTransform>().anchoredPosition = ActiveBattleDefaultScroll;
		BattleHistoryTab.BHContainer.GetComponent<RectTransform>().anchoredPosition = BattleHistoryDefaultScroll;
		LiveBattleTab.battlesContainer.GetComponent<RectTransform>().anchoredPosition = LiveBattleDefaultScroll;
	}

	#region Add Friends Tab

	/// <summary>
	/// index is the slot bound in OnInit; the request id is read from that slot when the button is
	/// pressed.
	/// </summary>
	private void OnAddFriendsAcceptPressed(int index)
	{
		if (this.EvAddFriendsTabAcceptPressed != null)
		{
			this.EvAddFriendsTabAcceptPressed(this.AddFriendTab.friends[index].requestId);
		}
	}

	private void OnAddFriendsDeclinePressed(int index)
	{
		if (this.EvAddFriendsTabDeclinePressed != null)
		{
			this.EvAddFriendsTabDeclinePressed(this.AddFriendTab.friends[index].requestId);
		}
	}

	/// <summary>
	/// Sends the uid of the player stored in the slot, not the request id.
	/// </summary>
	private void OnAddFriendsProfilePressed(int index)
	{
		if (this.EvAddFriendProfileButtonPressed != null)
		{
			this.EvAddFriendProfileButtonPressed(this.AddFriendTab.friends[index].data.uid);
		}
	}

	#endregion

	#region Battle Tab

	/// <summary>
	/// Same pattern as the battle handler below, but passes the slot's whole PlayerData.
	/// </summary>
	private void OnBattleTabProfilePressed(int index)
	{
		if (this.EvBattleTabProfileButtonPressed != null)
		{
			this.EvBattleTabProfileButtonPressed(this.BattleTab.Friends[index].data);
		}
	}

	private void OnBattleTabBattlePressed(int index)
	{
		if (this.EvBattleTabBattleButtonPressed != null)
		{
			this.EvBattleTabBattleButtonPressed(this.BattleTab.Friends[index].data.uid);
		}
	}

	#endregion

	#region Active Battle Tab

	private void OnActiveBattleTabAcceptPressed(int index)
	{
		if (this.EvActiveBattleTabAcceptPressed != null)
		{
			this.EvActiveBattleTabAcceptPressed(this.ActiveBattlesTab.ActiveBattles[index].GameID);
		}
	}

	/// <summary>
	/// The row is hidden only when someone listens; with no subscriber the press changes nothing.
	/// The same holds for the see-result and decline-acknowledge handlers.
	/// </summary>
	private void OnActiveBattleTabDeclinePressed(int index)
	{
		if (this.EvActiveBattleTabDeclinePressed != null)
		{
			this.EvActiveBattleTabDeclinePressed(this.ActiveBattlesTab.ActiveBattles[index].GameID);
			this.ActiveBattlesTab.ActiveBattles[index].container.Hide();
		}
	}

	private void OnActiveBattleTabSeeResultPressed(int index)
	{
		if (this.EvActiveBattleTabPlayResultPressed != null)
		{
			this.EvActiveBattleTabPlayResultPressed(this.ActiveBattlesTab.ActiveBattles[index].GameID);
			this.ActiveBattlesTab.ActiveBattles[index].container.Hide();
		}
	}

	/// <summary>
	/// Unlike decline, rechallenge and end leave the row visible; the next UpdateBattles decides
	/// what it shows.
	/// </summary>
	private void OnActiveBattleTabRechallengePressed(int index)
	{
		if (this.EvActiveBattleTabRechallengePressed != null)
		{
			this.EvActiveBattleTabRechallengePressed(this.ActiveBattlesTab.ActiveBattles[index].GameID);
		}
	}

	private void OnActiveBattleTabEndPressed(int index)
	{
		if (this.EvActiveBattleTabEndPressed != null)
		{
			this.EvActiveBattleTabEndPressed(this.ActiveBattlesTab.ActiveBattles[index].GameID);
		}
	}

	private void OnActiveBattleTabDeclineAcknowledgePressed(int index)
	{
		if (this.EvActiveBattleTabDeclineAcknowledgePressed != null)
		{
			this.EvActiveBattleTabDeclineAcknowledgePressed(this.ActiveBattlesTab.ActiveBattles[index].GameID);
			this.ActiveBattlesTab.ActiveBattles[index].container.Hide();
		}
	}

	#endregion

	#region Live Battle Tab

	private void OnLiveBattleTabProfilePressed(int index)
	{
		if (this.EvLiveBattleTabProfileButtonPressed != null)
		{
			this.EvLiveBattleTabProfileButtonPressed(this.LiveBattleTab.Friends[index].data);
		}
	}

	private void OnLiveBattleTabBattlePressed(int index)
	{
		if (this.EvLiveBattleTabBattleButtonPressed != null)
		{
			this.EvLiveBattleTabBattleButtonPressed(this.LiveBattleTab.Friends[index].data.uid);
		}
	}

	#endregion

	/// <summary>
	/// Fills the add-friends tab in two runs over one slot counter i: friend requests first, then
	/// friends by games played, capped together at MaxNumOfElements, then hides the rest. Both
	/// lists must be non-null because their Count is read directly, and friends is sorted in place.
	/// With 3 requests and 60 friends, slots 0–2 are requests, slots 3–49 hold the top 47 friends,
	/// and none are hidden.
	/// </summary>
	public void UpdateAddFriendsTab(List<FriendRequest> friendRequests, List<PlayerFriend> friends)
	{
		int reqAmount = Mathf.Min (MaxNumOfElements, friendRequests.Count);
		int i = 0;

		// Request rows show accept and decline and disable the profile button, so only the request
		// buttons act.
		for (int j = 0; j < reqAmount; j++) {
			PlayerData data = friendRequests[j].GetPlayerData();
			
			AddFriendTab.friends[i].data = data;
			AddFriendTab.friends[i].requestId = friendRequests[j].requestId;
			AddFriendTab.friends[i].username.SetText(data.displayName);
			// The star text shows a level derived from total XP by XPManager, not a star count.
			AddFriendTab.friends[i].starNumber.SetText(XPManager.Instance.GetLevel(data.totalXP).ToString());

			// A custom picture is loaded asynchronously into the image through its callback. A
			// null or empty name, or one equal to the default sprite's name, shows the default
			// sprite at once. Every tab uses the same test.
			if (data.profilePicture != null
				&& data.profilePicture != string.Empty
				&& data.profilePicture != GUILinks.Instance.DefaultProfilePicture.name)
			{
				MELLENIAContentProvider.Instance.LoadPlayerIcon(data, AddFriendTab.friends[i].profilePic.SetImageCallback);
			}
			else
			{
				AddFriendTab.friends[i].profilePic.SetImage(GUILinks.Instance.DefaultProfilePicture);
			}

			AddFriendTab.friends[i].acceptDeclineArea.Show();
			AddFriendTab.friends[i].profileButton.Enabled = false;

			AddFriendTab.friends[i].container.Show();
			i++;
		}

		List<PlayerFriend> recentFriends = friends;


		// Comparing y to x sorts by GamesPlayed descending: counts 5, 12 and 0 become 12, 5, 0.
		recentFriends.Sort((PlayerFriend x, PlayerFriend y) => { return y.GamesPlayed.CompareTo(x.GamesPlayed); });


		// Friends only get the slots left after requests; with 50 or more requests this is 0 and
		// the loop below does not run.
		int profileAmount = Mathf.Min (MaxNumOfElements - reqAmount, recentFriends.Count);

		for (int j = 0; j < profileAmount; j++) {

			PlayerData data = recentFriends[j].GetPlayerData();
			// This player gets a fixed name, plus the icon and XP from the static Moozzo objects,
			// instead of its own data.
			if (data.IsMoozzo) {
				AddFriendTab.friends[i].username.SetText ("Moozzo");
				MELLENIAContentProvider.Instance.LoadPlayerIcon (PlayerData.Moozzo, AddFriendTab.friends [i].profilePic.SetImageCallback);
				AddFriendTab.friends[i].starNumber.SetText (XPManager.Instance.GetLevel (PlayerFriend.Moozzo.XP).ToString());
				AddFriendTab.friends[i].data = data;
			}
			else {
				AddFriendTab.friends[i].data = data;
				AddFriendTab.friends[i].requestId = null;
				AddFriendTab.friends[i].username.SetText (data.displayName);
				AddFriendTab.friends[i].starNumber.SetText (XPManager.Instance.GetLevel (recentFriends [j].XP).ToString());
				if (data.profilePicture != null
					&& data.profilePicture != string.Empty
					&& data.profilePicture != GUILinks.Instance.DefaultProfilePicture.name) {
					MELLENIAContentProvider.Instance.LoadPlayerIcon (data, AddFriendTab.friends [i].profilePic.SetImageCallback);
				} else {
					AddFriendTab.friends [i].profilePic.SetImage(GUILinks.Instance.DefaultProfilePicture);
				}
			}

			// Friend rows swap the controls: accept and decline are hidden and the profile button
			// is enabled, since the slot may have held a request on the previous update.
			AddFriendTab.friends[i].acceptDeclineArea.Hide();
			AddFriendTab.friends[i].profileButton.Enabled = true;

			AddFriendTab.friends[i].container.Show();
			i++;
		}

		// i is now the count of filled slots, so every slot from there to the end is hidden; with
		// both lists empty, all 50 are.
		for(int j = i; j < MaxNumOfElements; j++)
		{
			AddFriendTab.friends[j].container.Hide();
		}
	}

	/// <summary>
	/// Refreshes the battle tab with all friends, most games played first, then the live tab with
	/// those that are online. friends is sorted in place, so the live tab sees the same order.
	/// </summary>
	public void UpdateFriends(List<PlayerFriend> friends)
	{
		List<PlayerFriend> recentFriends = friends;
		recentFriends.Sort((PlayerFriend x, PlayerFriend y) => { return y.GamesPlayed.CompareTo(x.GamesPlayed); });
		// Friends beyond MaxNumOfElements (50) are not shown; slots from numOfFriends on are
		// hidden below.
		int numOfFriends = Mathf.Min (MaxNumOfElements, recentFriends.Count);

		for (int i = 0; i < numOfFriends; i++) {
			// This player is shown with the static Moozzo name, icon and XP, while its data still
			// comes from the list entry, so the battle button sends its uid.
			if (recentFriends[i].IsMoozzo) {
					BattleTab.Friends[i].username.SetText ("Moozzo");
					MELLENIAContentProvider.Instance.LoadPlayerIcon (PlayerData.Moozzo, BattleTab.Friends [i].profilePic.SetImageCallback);
					BattleTab.Friends[i].starNumber.SetText (XPManager.Instance.GetLevel (PlayerFriend.Moozzo.XP).ToString());
					BattleTab.Friends[i].data = recentFriends [i].GetPlayerData();
				} else {
					BattleTab.Friends[i].username.SetText(recentFriends[i].DisplayName);
					BattleTab.Friends[i].data = recentFriends[i].GetPlayerData();
					BattleTab.Friends[i].starNumber.SetText (XPManager.Instance.GetLevel (recentFriends[i].XP).ToString());
					
					if (recentFriends[i].ProfilePicture != null
						&& recentFriends[i].ProfilePicture != string.Empty
					&& recentFriends[i].ProfilePicture != GUILinks.Instance.DefaultProfilePicture.name) {
					MELLENIAContentProvider.Instance.LoadPlayerIcon (recentFriends [i].GetPlayerData(), BattleTab.Friends [i].profilePic.SetImageCallback);
				} else {
					BattleTab.Friends[i].profilePic.SetImage(GUILinks.Instance.DefaultProfilePicture);
				}
			}

			BattleTab.Friends[i].container.Show();
		}

		// Clears rows left over from a longer earlier list.
		for(int i = numOfFriends; i < MaxNumOfElements; i++)
		{
			BattleTab.Friends[i].container.Hide();
		}

		//Update Live Battles
		List<PlayerFriend> liveFriends = friends.FindAll((PlayerFriend f) => { return f.online && !f.IsMoozzo; });
		// Online friends are those with online set, excluding Moozzo. With none, the empty-state
		// text replaces the list and no live row is touched.
		if (liveFriends != null && liveFriends.Count > 0) {
			LiveBattleTab.battlesContainer.Show ();
			LiveBattleTab.NoFriendsOnlineText.Hide ();

			// Capped at 20 rows. For example, 25 online friends fill slots 0–19, and the five with
			// the fewest games played are dropped.
			int liveFriendsAmount = Mathf.Min (MaxNumOfLiveElements, liveFriends.Count);
			for (int i = 0; i < liveFriendsAmount; i++) {
				if (liveFriends [i].IsMoozzo) {
					LiveBattleTab.Friends [i].username.SetText ("Moozzo");
					MELLENIAContentProvider.Instance.LoadPlayerIcon (PlayerData.Moozzo, LiveBattleTab.Friends [i].profilePic.SetImageCallback);
					LiveBattleTab.Friends [i].starNumber.SetText (XPManager.Instance.GetLevel (PlayerFriend.Moozzo.XP).ToString ());
					LiveBattleTab.Friends [i].data = liveFriends [i].GetPlayerData ();
				} else {
					LiveBattleTab.Friends [i].username.SetText (liveFriends [i].DisplayName);
					LiveBattleTab.Friends [i].data = liveFriends [i].GetPlayerData ();
					LiveBattleTab.Friends [i].starNumber.SetText (XPManager.Instance.GetLevel (liveFriends [i].XP).ToString ());

					if (liveFriends [i].ProfilePicture != null
						&& liveFriends [i].ProfilePicture != string.Empty 
					    && liveFriends[i].ProfilePicture != GUILinks.Instance.DefaultProfilePicture.name) {
						MELLENIAContentProvider.Instance.LoadPlayerIcon (liveFriends [i].GetPlayerData (), LiveBattleTab.Friends [i].profilePic.SetImageCallback);
					} else {
						LiveBattleTab.Friends [i].profilePic.SetImage (GUILinks.Instance.DefaultProfilePicture);
					}
				}

				LiveBattleTab.Friends [i].container.Show ();
			}

			for (int i = liveFriendsAmount; i < MaxNumOfLiveElements; i++) {
				LiveBattleTab.Friends [i].container.Hide ();
			}
		} else {
			LiveBattleTab.battlesContainer.Hide ();
			LiveBattleTab.NoFriendsOnlineText.Show ();
		}
	}

	/// <summary>
	/// Sorts every game into one of five active lists or the history list, based on whether the
	/// current user issued the challenge and on customMatchState. It then fills the active rows
	/// type by type, followed by the history rows. Games whose state matches no case, and declined
	/// ones, go into neither; battles must be non-null.
	/// </summary>
	public void UpdateBattles(List<PlayerGame> battles)
	{
		Dictionary<PlayerGame.ActiveType, List<PlayerGame>> activeBattles = new Dictionary<PlayerGame.ActiveType, List<PlayerGame>>();
		//for enum
		for(int i = 0; i < NumOfActiveTypes; i++)
		{
			// Creates one empty list per type value 0–4, so every type looked up below already has
			// a list.
			activeBattles.Add((PlayerGame.ActiveType)i, new List<PlayerGame>());
		}
		List<PlayerGame> historyBattles = new List<PlayerGame>();

		for(int i = 0; i < battles.Count; i++)
		{
			// The challenger side is decided by comparing challengeMasterId with the logged-in
			// user id from ServerConnection.
			bool iAmChallenger = battles[i].challengeMasterId == MELLENIA.BackendConnection.ServerConnection.Instance.GamesparkUserId;
			if(iAmChallenger)
			{
				switch(battles[i].customMatchState)
				{
				// As challenger, a challenge still waiting on the other side, or already played by
				// it, is shown as Issued.
				case "P1_ISSUED": 	
				case "P2_PLAYED": 	
																	activeBattles[PlayerGame.ActiveType.Issued].Add(battles[i]);
				break;
				// The other side declined, so the challenger gets a row to acknowledge it.
				case "P2_DECLINE":	
																	activeBattles[PlayerGame.ActiveType.DeclineAcknowledge].Add(battles[i]);
																	break;
				// A result is ready for the challenger, whether the match ended or continues.
				case "P2_RESULT_END":
				case "P2_RESULT_CONTINUE":
																	activeBattles[PlayerGame.ActiveType.Result].Add(battles[i]);
					break;
				case "DECLINED":						//No need to display a declined battle
																	break;
				// On the challenger side, only COMPLETE games go into history.
				case "COMPLETE": 
																	historyBattles.Add(battles[i]);
																	break;
				}
			}
			else
			{
				switch(battles[i].customMatchState)
				{
					// As the challenged player, a new challenge needs an accept or decline.
					case "P1_ISSUED": 	activeBattles[PlayerGame.ActiveType.AcceptDecline].Add(battles[i]);
					break;
					// After playing, the challenged player can rechallenge or end.
					case "P2_PLAYED": 	activeBattles[PlayerGame.ActiveType.RechallengeEnd].Add(battles[i]);
					break;
					case "P2_DECLINE":					//No need to display a declined battle (to the challenge master)
																		break;
					// For the challenged player, results and completed games are history.
					case "P2_RESULT_END":	
																		historyBattles.Add(battles[i]);
																		break;
					case "P2_RESULT_CONTINUE":	historyBattles.Add(battles[i]);
																			break;
					case "DECLINED":						//No need to display a declined battle
																		break;
					case "COMPLETE": 
																		historyBattles.Add(battles[i]);
																		break;
				}
			}
		}
		for(int i = 0; i < NumOfActiveTypes; i++)
		{
			// Orders each type newest first by CreatedAt.
			activeBattles[(PlayerGame.ActiveType)i] = activeBattles[(PlayerGame.ActiveType)i].OrderByDescending(x => x.CreatedAt).ToList();
		}
		//Ends if an end has been requested already
		for(int i = 0; i < activeBattles[PlayerGame.ActiveType.AcceptDecline].Count; i++)
		{
			// adGame is captured before the check so that exactly this game is removed.
			PlayerGame adGame = activeBattles[PlayerGame.ActiveType.AcceptDecline][i];

			// Drops an incoming challenge when a Result game exists whose playerTwo is that
			// challenge's challenger; the match is tested by the Contains overload that takes a
			// predicate.
			if(activeBattles[PlayerGame.ActiveType.Result].Contains(g => g.playerTwo.uid == adGame.challengeMasterId))
			{
				activeBattles[PlayerGame.ActiveType.AcceptDecline].Remove(adGame);
				// Removing shifts later items down one place, so the index is stepped back to
				// re-check the item now at i.
				i--;
			}
		}

		int activeBattlesCount = 0;
		for(int i = 0; i < NumOfActiveTypes; i++)
		{
			activeBattlesCount += activeBattles[(PlayerGame.ActiveType)i].Count;
		}
		// Total rows to show, capped at 50.
		int amountSupported = Mathf.Min(MaxNumOfElements, activeBattlesCount);

		if(activeBattlesCount <= 0)
		{
			ActiveBattlesTab.NoActiveBattlesText.Show();
			ActiveBattlesTab.ActivebattlesContainer.Hide();
		}
		else
		{
			ActiveBattlesTab.NoActiveBattlesText.Hide();
			ActiveBattlesTab.ActivebattlesContainer.Show();
			// acIndex is the next free row. totalContainerAmount is the running row total after
			// each type, clamped so it never passes amountSupported.
			int acIndex = 0;
			int totalContainerAmount = 0;
			for(int i = 0; i < NumOfActiveTypes; i++)
			{
				PlayerGame.ActiveType currType = (PlayerGame.ActiveType)i;

				int currAmountOfContainers = activeBattles[currType].Count;
				totalContainerAmount += currAmountOfContainers;
				// Example with amountSupported 50: a first type with 30 games fills rows 0–29. A
				// second type with 30 brings the total to 60, clamped to 50, so rows 30–49 get
				// only its first 20 games and the loop then breaks. Types are taken in ascending
				// enum value.
				totalContainerAmount = Mathf.Clamp(totalContainerAmount, 0, amountSupported);


				// j indexes into the current type's list while acIndex runs over the shared rows.
				int j = 0;
				for(; acIndex < totalContainerAmount; acIndex++)
				{
					PlayerGame game = activeBattles[currType][j];
					// Sets which action area shows and the opponent's name and picture. GameID and
					// type are then stored on the array element so the button handlers can read
					// them.
					SetupActiveBattleForType(ActiveBattlesTab.ActiveBattles[acIndex], game, currType);

					ActiveBattlesTab.ActiveBattles[acIndex].GameID = game.gameId;
					ActiveBattlesTab.ActiveBattles[acIndex].type = currType;
					ActiveBattlesTab.ActiveBattles[acIndex].container.Show();
					j++;
				}

				if(totalContainerAmount == amountSupported)
				{
					//If we've counted the amount of active containers, ignore the rest.
					break;
				}
			}


			// After the loop, totalContainerAmount equals amountSupported, so rows from there up
			// are hidden.
			for(int i = totalContainerAmount; i < MaxNumOfElements; i++)
			{
				ActiveBattlesTab.ActiveBattles[i].container.Hide();
			}

			// Counts the shown rows per type for a warning-level log message; it does not affect
			// the display.
			int[] p = new int[NumOfActiveTypes];
			for(int i = 0; i < amountSupported; i++)
			{
				p[(int)ActiveBattlesTab.ActiveBattles[i].type]++;
			}

			string debug = "Battle types:\n";
			for(int i = 0; i < NumOfActiveTypes; i++)
			{
				debug += string.Format("{0}: {1}\n", System.Enum.GetName(typeof(PlayerGame.ActiveType), i), p[i]);
			}
			Debug.LogWarning(debug);
		}

		//History updates
		if(historyBattles.Count <= 0)
		{
			BattleHistoryTab.NoBattleHistory.Show();
			BattleHistoryTab.BHContainer.Hide();
		}
		else
		{
			BattleHistoryTab.NoBattleHistory.Hide();
			BattleHistoryTab.BHContainer.Show();

			// History rows follow the incoming order of battles, not CreatedAt, and stop at 20.
			int historyAmount = Mathf.Min(MaxNumOfHistoryElements, historyBattles.Count);
			for(int i = 0; i < historyAmount; i++)
			{
				// Writes the game's time and bundle text into the row's TimePackText.
				historyBattles[i].SetTextboxToTimeAndBundle(BattleHistoryTab.BattleResults[i].TimePackText, false);

				// Sides here are decided by playerOne's uid, not by challengeMasterId.
				bool iAmPlayerOne = (MELLENIA.BackendConnection.ServerConnection.Instance.GamesparkUserId == historyBattles[i].playerOne.uid);

				// Won, lost or drew is judged from my side, and the Player and Opponent columns
				// below show me and the other player.
				PlayerData me = iAmPlayerOne ? historyBattles[i].playerOne : historyBattles[i].playerTwo;
				PlayerData other = iAmPlayerOne ? historyBattles[i].playerTwo : historyBattles[i].playerOne;
				// Exactly one of the three texts is shown: 12 discs against 9 shows Won, 9 against
				// 12 shows Lost, and 10 against 10 shows Drew.
				int playerDiscs = iAmPlayerOne ? historyBattles[i].playerOne.totalDiscs : historyBattles[i].playerTwo.totalDiscs;
				int opponentDiscs = iAmPlayerOne ? historyBattles[i].playerTwo.totalDiscs : historyBattles[i].playerOne.totalDiscs;
				BattleHistoryTab.BattleResults[i].WonText.ShowHide(playerDiscs > opponentDiscs);
				BattleHistoryTab.BattleResults[i].LostText.ShowHide(opponentDiscs > playerDiscs);
				BattleHistoryTab.BattleResults[i].DrewText.ShowHide(playerDiscs == opponentDiscs);

				// The score columns show each side's totalDiscs.
				BattleHistoryTab.BattleResults[i].Player.Name.SetText(me.displayName);
				BattleHistoryTab.BattleResults[i].Player.Score.SetText(me.totalDiscs.ToString());
				if(!string.IsNullOrEmpty(me.profilePicture) 
				   && me.profilePicture != GUILinks.Instance.DefaultProfilePicture.name)
				{
					MELLENIAContentProvider.Instance.LoadPlayerIcon(me, BattleHistoryTab.BattleResults[i].Player.ProfileImage.SetImageCallback);
				}
				else
				{
					BattleHistoryTab.BattleResults[i].Player.ProfileImage.SetImage(GUILinks.Instance.DefaultProfilePicture);
				}

				BattleHistoryTab.BattleResults[i].Opponent.Name.SetText(other.displayName);
				BattleHistoryTab.BattleResults[i].Opponent.Score.SetText(other.totalDiscs.ToString());
				if(!string.IsNullOrEmpty(other.profilePicture)
				   && other.profilePicture != GUILinks.Instance.DefaultProfilePicture.name)
				{
					MELLENIAContentProvider.Instance.LoadPlayerIcon(other, BattleHistoryTab.BattleResults[i].Opponent.ProfileImage.SetImageCallback);
				}
				else
				{
					BattleHistoryTab.BattleResults[i].Opponent.ProfileImage.SetImage(GUILinks.Instance.DefaultProfilePicture);
				}

				BattleHistoryTab.BattleResults[i].container.Show();
			}

			// Hides rows beyond the current history count.
			for(int i = historyAmount; i < MaxNumOfHistoryElements; i++)
			{
				BattleHistoryTab.BattleResults[i].container.Hide();
			}
		}
	}

	/// <summary>
	/// Prepares one active row for its type. It toggles the five areas so only the one for type
	/// shows, hides the star number, and shows the other player's name and picture. Only the UI
	/// objects the item refers to are changed; the caller sets GameID and type.
	/// </summary>
	private void SetupActiveBattleForType(ActiveBattleAreaItem item, PlayerGame game, PlayerGame.ActiveType type)
	{
		item.resultsReceivedButton.ShowHide(type == PlayerGame.ActiveType.Result);
		item.rechallengeEndArea.ShowHide(type == PlayerGame.ActiveType.RechallengeEnd);
		item.acceptDeclineArea.ShowHide(type == PlayerGame.ActiveType.AcceptDecline);
		item.declineAcknowledgeArea.ShowHide(type == PlayerGame.ActiveType.DeclineAcknowledge);
		item.waitingOnResponseArea.ShowHide(type == PlayerGame.ActiveType.Issued);


		// The current user counts as challenger when it is playerOne, and the row then shows
		// playerTwo; otherwise it shows playerOne.
		bool iAmChallenger = MELLENIA.BackendConnection.ServerConnection.Instance.GamesparkUserId == game.playerOne.uid;

		item.username.SetText(iAmChallenger ? game.playerTwo.displayName : game.playerOne.displayName);

		item.starNumber.Hide();

		PlayerData playerData = iAmChallenger ? game.playerTwo : game.playerOne;
		if(!string.IsNullOrEmpty(playerData.profilePicture)
		   && playerData.profilePicture != GUILinks.Instance.DefaultProfilePicture.name)
		{
			MELLENIAContentProvider.Instance.LoadPlayerIcon(playerData, item.profilePic.SetImageCallback);
		}
		else
		{
			item.profilePic.SetImage(GUILinks.Instance.DefaultProfilePicture);
		}

	}
}
