/*
 * Profile screen view for the local player. OnInit resolves nested containers and elements by name
 * and builds a hidden pool of 128 playlist items under the unlocked-packs list. It binds ten
 * buttons to handlers, and each handler raises the matching Ev...Pressed event only when that
 * event has subscribers. UpdateGui takes a ProfileData under "data" and an id under "uid", fills
 * the name, high score, games won and stars, and prints the id as three groups of four characters
 * after a localized label. On every call it also shows the battle button only while received
 * challenges exist, and ShowGui and HideGui just toggle the GameObject.
 */
using System;
using System.Collections.Generic;
using MELLENIA.Cache;
using MELLENIA.LocalizationModule;
using MELLENIA.PlayerProfile;
using MELLENIA.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MELLENIA.GUI
{
	public class ActualPlayerProfileView : GuiBaseView
	{
		/// <summary>
		/// OnInit uses the literal 128 for both loops and the array size, not this constant, so
		/// changing the constant alone has no effect.
		/// </summary>
		private const int MaxNumOfPacksUnlocked = 128;

		public event Action EvButtonMyProfilePressed;

		public event Action EvButtonFriendsPressed;

		public event Action EvButtonEditNamePressed;

		public event Action EvButtonAddIDPressed;

		public event Action EvButtonChartPressed;

		public event Action EvButtonBattlePressed;

		public event Action EvButtonFaceBookPressed;

		public event Action EvButtonSignOutInPressed;

		public event Action EvButtonMyMusicPressed;

		public event Action EvButtonBackPressed;

		/// <summary>
		/// Groups the unlocked-packs area, the list container inside it, and the pre-built item
		/// pool that lives in that list.
		/// </summary>
		private struct PacksUnlocked
		{
			public UIContainer containerPacklist;
			public UIContainer containerPacklistArea;
			public PlaylistItem[] playlistItems;
		}

		public class ProfileData
		{
			public bool HasEmail;
			public bool LoggedInFB;
			public int TotalDiscs;
			public int TotalGames;
			public int WonGames;
			public int HighestScorePossible;
			public int HighestScore;
			public string Nickname;
			public string ProfilePicture;
			public string fbID;
			public List<BoughtBundleData> BoughtMusicBundles;
			public List<MusicBundle> MusicBundles;
			public int TotalStars;
			public float TotalProgress;
			public int CoinsCount;
			public int EnergyCount;
		}

		public PlaylistItem PlaylistPrefab;

		public UIButton buttonMyProfile;

		public UIButton buttonFriends;

		public UIButton buttonEditName;

		public UIButton buttonAddID;

		public UIButton buttonChart;

		public UIButton buttonBattle;

		public UIButton buttonFaceBook;

		public UIButton buttonSignOutIn;

		public UIButton buttonMyMusic;

		public UIButton buttonBack;

		private PacksUnlocked packsUnlocked;

		public UIImage FriendPanelInsert;

		public UIImage OnlineTick;

		public UITextbox TextName;

		public UITextbox TextStarsNum;

		public UITextbox TextIDNumber;

		public UITextbox TextGamesWon;

		public UITextbox TextHighScore;

		public UIContainer containerPlayer;

		public UIContainer containerPlayerStar;

		public UIContainer containerStats;

		public UIContainer containerStat1;

		public UIContainer containerStat2;

		public UIContainer containerStat5;

		[Header("Profile Picture")]
		public RawImage ProfilePicture;

		public GameObject ProfilePictureCarousel;

		public GameObject itemPrefab;

		public Transform ProfilePicturesRoot;

		public RectTransform profilePicturesContainer;

		private List<ProfilePictureItem> _pictureItems;

		private ProfilePictureItem _fbPicture;

		private string _currentProfilePicture;

		/// <summary>
		/// This is a public delegate field rather than an event, so any holder can replace or
		/// invoke it directly.
		/// </summary>
		public Action<string> EvChangePicture;

		private List<ProfileBundlesItem> _bundlesItems;

		public override void OnInit()
		{
			base.container = base.GetComponent<UIContainer>();
			base.container.Initialise();
			// Lookups follow the hierarchy: STAR-1 is searched inside PLAYER-AREA, and the three
			// STAT containers and PACKS-UNLOCKED inside STAT-AREA, so each parent must be resolved
			// first.
			containerPlayer = base.container.GetContainer("PLAYER-AREA");
			containerPlayerStar = containerPlayer.GetContainer("STAR-1");
			containerStats = base.container.GetContainer("STAT-AREA");
			containerStat1 = containerStats.GetContainer("STAT 1");
			containerStat2 = containerStats.GetContainer("STAT 2");
			containerStat5 = containerStats.GetContainer("STAT 5");
			packsUnlocked.containerPacklistArea = containerStats.GetContainer("PACKS-UNLOCKED");
			packsUnlocked.containerPacklist = packsUnlocked.containerPacklistArea.GetContainer("PLAYLIST-PACKS-UNLOCKED");
			// The pool is created once at init so later code can show or hide items instead of
			// instantiating them.
			packsUnlocked.playlistItems = new PlaylistItem[128];
			for (int i = 0; i < 128; i++)
			{
				PlaylistItem playlistItem = UnityEngine.Object.Instantiate(PlaylistPrefab);
				// Reparenting through transform.parent keeps world scale, so local scale is reset
				// to one to match the list's own scale.
				playlistItem.transform.parent = packsUnlocked.containerPacklist.transform;
				playlistItem.transform.localScale = Vector3.one;
				packsUnlocked.playlistItems[i] = playlistItem;
			}
			// Items are parented first, then the list container is initialised, then each item is
			// initialised against it and hidden, so the whole pool starts invisible.
			packsUnlocked.containerPacklist.Initialise();
			for (int j = 0; j < 128; j++)
			{
				packsUnlocked.playlistItems[j].Init(packsUnlocked.containerPacklist);
				packsUnlocked.playlistItems[j].Hide();
			}
			buttonMyProfile = containerPlayer.GetElement<UIButton>("MY-PROFILE-BUTTON");
			buttonFriends = containerPlayer.GetElement<UIButton>("FRIENDS-BUTTON");
			buttonEditName = containerPlayer.GetElement<UIButton>("EDITNAME-BUTTON");
			buttonAddID = containerPlayer.GetElement<UIButton>("ADDID-BUTTON");
			buttonChart = base.container.GetElement<UIButton>("CHART-BUT");
			buttonBattle = base.container.GetElement<UIButton>("BATTLE-BUT");
			buttonFaceBook = base.container.GetElement<UIButton>("FACEBOOK-BUT");
			buttonSignOutIn = base.container.GetElement<UIButton>("SIGN-OUT-IN-BUT");
			// The My Music button is looked up inside STAT 5, not in the root container.
			buttonMyMusic = containerStat5.GetElement<UIButton>("STAT-4-BUT-PLAY");
			buttonBack = base.container.GetElement<UIButton>("BACK-BUTTON");
			FriendPanelInsert = containerPlayer.GetElement<UIImage>("FRIEND-PANEL-INSERT");
			OnlineTick = containerPlayer.GetElement<UIImage>("ONLINE-TICK");
			TextName = containerPlayer.GetElement<UITextbox>("Text-NAME");
			TextStarsNum = containerPlayerStar.GetElement<UITextbox>("TEXT-STARS-NUM");
			TextIDNumber = containerPlayer.GetElement<UITextbox>("Text-ID-NUMBER");
			TextGamesWon = containerStat1.GetElement<UITextbox>("TEXT-GAMES-WON-NUM");
			TextHighScore = containerStat2.GetElement<UITextbox>("TEXT-HIGHEST-SCORE-NUM");
			buttonMyProfile.AddListener(OnMyProfileButtonTapped);
			buttonFriends.AddListener(OnFriendsButtonTapped);
			buttonEditName.AddListener(OnEditNameButtonTapped);
			buttonAddID.AddListener(OnAddIDButtonTapped);
			buttonChart.AddListener(OnChartButtonTapped);
			buttonBattle.AddListener(OnBattleButtonTapped);
			buttonFaceBook.AddListener(OnFaceBookButtonTapped);
			buttonMyMusic.AddListener(OnMyMusicButtonTapped);
			buttonSignOutIn.AddListener(OnSignOutInButtonTapped);
			buttonBack.AddListener(OnBackButtonTapped);
		}

		/// <summary>
		/// Each handler checks for subscribers first, because raising an event with none attached
		/// would throw NullReferenceException.
		/// </summary>
		private void OnBackButtonTapped()
		{
			if (this.EvButtonBackPressed != null)
			{
				this.EvButtonBackPressed();
			}
		}

		private void OnMyMusicButtonTapped()
		{
			if (this.EvButtonMyMusicPressed != null)
			{
				this.EvButtonMyMusicPressed();
			}
		}

		private void OnSignOutInButtonTapped()
		{
			if (this.EvButtonSignOutInPressed != null)
			{
				this.EvButtonSignOutInPressed();
			}
		}

		private void OnBattleButtonTapped()
		{
			if (this.EvButtonBattlePressed != null)
			{
				this.EvButtonBattlePressed();
			}
		}

		private void OnFaceBookButtonTapped()
		{
			if (this.EvButtonFaceBookPressed != null)
			{
				this.EvButtonFaceBookPressed();
			}
		}

		private void OnChartButtonTapped()
		{
			if (this.EvButtonChartPressed != null)
			{
				this.EvButtonChartPressed();
			}
		}

		private void OnAddIDButtonTapped()
		{
			if (this.EvButtonAddIDPressed != null)
			{
				this.EvButtonAddIDPressed();
			}
		}

		private void OnEditNameButtonTapped()
		{
			if (this.EvButtonEditNamePressed != null)
			{
				this.EvButtonEditNamePressed();
			}
		}

		private void OnFriendsButtonTapped()
		{
			if (this.EvButtonFriendsPressed != null)
			{
				this.EvButtonFriendsPressed();
			}
		}

		private void OnMyProfileButtonTapped()
		{
			if (this.EvButtonMyProfilePressed != null)
			{
				this.EvButtonMyProfilePressed();
			}
		}

		/// <summary>
		/// Ignores the container's Show and Hide and toggles the GameObject directly.
		/// </summary>
		public override void ShowGui(Dictionary<string, object> param = null)
		{
			base.gameObject.SetActive(true);
		}

		public override void HideGui()
		{
			base.gameObject.SetActive(false);
		}

		public override void UpdateGui(Dictionary<string, object> param = null)
		{
			// Created lazily on the first UpdateGui call.
			if (_bundlesItems == null)
			{
				_bundlesItems = new List<ProfileBundlesItem>();
			}
			if (param != null && param.ContainsKey("data"))
			{
				ProfileData profileData = (ProfileData)param["data"];
				TextName.SetText(profileData.Nickname);
				TextHighScore.SetText(profileData.HighestScore.ToString());
				TextGamesWon.SetText($"{profileData.WonGames}");
				TextStarsNum.SetText($"{profileData.TotalStars}");
				// Counts allowed bundles that have an active entry in the player profile's bought
				// list, not in ProfileData.BoughtMusicBundles; for example, three allowed bundles
				// with two bought, one of them inactive, gives 1.
				int num = 0;
				foreach (MusicBundle allowedBundles in MELLENIAContentProvider.Instance.GetAllowedBundlesList())
				{
					// The lambda captures this per-iteration local, and Find runs it immediately
					// against each bought entry.
					MusicBundle mdata = allowedBundles;
					if (MELLENIA.PlayerProfile.PlayerProfile.Instance.BoughtMusicBundles.Find((BoughtBundleData val) => val.bundleId == mdata.bundleId && val.isActive) != null)
					{
						num++;
					}
				}
				// "uid" is read without a ContainsKey check, so it must come with "data", and its
				// string needs at least 12 characters or Substring throws. For example,
				// "ABCDEFGHIJKLMN" shows the label and then "ABCD EFGH IJKL", and the characters
				// past the twelfth are dropped.
				string text = param["uid"].ToString();
				string text2 = Singleton<Localization>.Instance.Get("myId") + " ";
				text2 = text2 + text.Substring(0, 4) + " ";
				text2 = text2 + text.Substring(4, 4) + " ";
				text2 += text.Substring(8, 4);
				TextIDNumber.SetText(text2);
			}
			// This runs even when param is null, so every UpdateGui refreshes the battle button:
			// it shows for one or more received challenges and hides at zero.
			int count = MELLENIA.PlayerProfile.PlayerProfile.Instance.GetChallenges("RECEIVED").Count;
			buttonBattle.ShowHide(count != 0);
		}
	}
}
