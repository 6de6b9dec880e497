/*
 * Keeps the signed-in player's profile in memory as a singleton built on first use: coins, discs,
 * XP, energy, bought bundles with progress per level, friends, the rechallenge list, saved tracks,
 * tutorial state and subscription state. Init copies a PlayerProfileData into these properties,
 * repairs the display name and picture, fills in bundle entries, settles energy and raises
 * EvProfileUpdated. Most changes then follow the same order: update the value in memory, send a
 * delta or a full record through ServerConnection, copy it into the PlayerProfileData, save it
 * with SaveProfileJson, and raise a static event. Energy refills in a coroutine driven by
 * EnergyRestoreStamp, and the rechallenge list is also saved to a JSON file.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MELLENIA.BackendConnection;
using MELLENIA.Cache;
using MELLENIA.Constants;
using MELLENIA.GUI;
using MELLENIA.Gameplay;
using MELLENIA.LocalizationModule;
using MELLENIA.RTPVP;
using MELLENIA.SingleAccountLogin;
using MELLENIA.Utils;
using MELLENIA.Callbacks;
using MELLENIA.Analytics;
using MELLENIA.Social;

using UnityEngine;
using Newtonsoft.Json;
using System.IO;
using System.Text.RegularExpressions;
using GooglePlayGames;

namespace MELLENIA.PlayerProfile
{
	public class PlayerProfile
	{
        /// <summary>
        /// None means the locale has not been worked out yet. GetAppleMusicLocale sets it once.
        /// </summary>
        public enum AppleMusicLocale
        {
            None,
            US,
            UK
        }

		private static PlayerProfile _instance;

		/// <summary>
		/// These events are static, so subscriptions stay in place after ResetProfile drops the
		/// instance.
		/// </summary>
		public static event Action EvProfileUpdated;
		public static event Action EvChallengesUpdated;
		public static event Action EvFriendsUpdated;
		public static event Action EvProfilePictureUpdated;
		public static event Action EvRechallengeListUpdated;
		public static event Action<int> EvEnergyChanged;
		public static event Action EvFacebookLinkChanged;
		public static event Action EvSubscriptionStateChanged;

        /// <summary>
        /// Sets the window around _subscriptionExpiryDate: checking starts 60 seconds before
        /// expiry, and both the checking and Subscribed keep going for 30 seconds after it.
        /// </summary>
        private float timeBeforeEndToCheckSubStatus = 60f;  //1 minutes
        private float timeAfterEndToCheckSubStatus = 30f;   //30 seconds


		private List<PlayerFriend> _friends;
		private List<BoughtBundleData> _boughtMusicBundles;
		private List<PlayerTrack> _myMusicTracks;
		/// <summary>
		/// Games keyed by the name of a state, such as PlayerGame.GameState.RUNNING.ToString().
		/// SetChallenges merges new data into this map.
		/// </summary>
		private Dictionary<string, List<PlayerGame>> _challenges;
		private PlayerProfileData _playerProfileData;

		/// <summary>
		/// Set by the first Init. After that, Init only accepts data flagged isRealProfile, and
		/// NotifyMusicBundlesChanged does nothing before it is set.
		/// </summary>
		private bool _isInited;

		/// <summary>
		/// Built on first access with Inited false, and holds no data until Init runs. ResetProfile
		/// clears the reference, so the next access builds a new profile.
		/// </summary>
		public static PlayerProfile Instance
		{
			get
			{
                if (_instance == null)
				{
					Debug.Log ("<color=white> CREATE PROFILE INSTANCE</color>");
					_instance = new PlayerProfile ();
					_instance.Inited = false;
				}
                return _instance;
			}
		}

		/// <summary>
		/// Counts active bundles that are bought, or every active bundle while the player is
		/// subscribed. Gives 0 if the list is null.
		/// </summary>
		public int PlayerHasBundles {
			get {
				if (BoughtMusicBundles == null)
					return 0;
				return BoughtMusicBundles.Count(b => b.isActive && (b.isBought || Subscribed));
			}
		}

		public PlayerData GetPlayerData()
		{
			PlayerData pd = new PlayerData
			                {
					displayName = DisplayName,
					fbId = FbId,
					twId = TwId,
					uid = UserId,
					profilePicture = ProfilePicture
			};

			return pd;
		}

		public int EnergyValue { get; set; }
		public DateTime EnergyRestoreStamp {get; private set; }

        public bool Inited
        {
            get;
            private set;
        }

        public string City
        {
            get;
            private set;
        }

        public string Country
        {
            get;
            private set;
        }

        public string FbId { get; private set; }

        public string TwId { get; private set; }

        /// <summary>
        /// True only when every level down to the client data's UserId exists.
        /// </summary>
        public bool HasClientData
        {
            get
            {
                return _playerProfileData != null && _playerProfileData.scriptData != null
                    && _playerProfileData.scriptData.GetClientData() != null
                    && _playerProfileData.scriptData.GetClientData().UserId != null;
            }
        }

        public bool FacebookLoginRewardReceived
        {
            get
            {
                if (_playerProfileData == null || _playerProfileData.scriptData == null || _playerProfileData.scriptData.GetClientData() == null)
                {
                    return false;
                }
                return _playerProfileData.scriptData.GetClientData().FacebookLoginRewardReceived;
            }
            // Does nothing while there is no client data. Otherwise it sets the flag to true in
            // the client data and sends the full player data.
            set
            {
                if (_playerProfileData == null || _playerProfileData.scriptData == null || _playerProfileData.scriptData.GetClientData() == null)
                {
                    return;
                }
                _playerProfileData.scriptData.GetClientData().FacebookLoginRewardReceived = true;
                SendUpdatePlayerData();
            }
        }

        public string DisplayName { get; private set; }
       
        public string ProfilePicture { get; private set; }
 
        public List<PlayerTrack> MyMusicTracks
        {
            get
            {
				// Creates an empty list on the first read when none is set, so callers can add to
				// it directly.
				return _myMusicTracks ?? (_myMusicTracks = new List<PlayerTrack>());
            }
            set
            {
                _myMusicTracks = value;
            }
        }

        public PlayerProfileStatisctics Statisctics
        {
            get;
            private set;
        }

        public int Discs
        {
            get;
            private set;
        }

        public int Coins
        {
            get;
            private set;
        }

        public int XP
        {
            get;
            set;
        }

        public TutorialData TutorialData
        {
            get;
            private set;
        }

        public PushNotificationSettings PushNoteSettings
        {
            get;
            private set;
        }

        public DateTime LastRequestedRating
        {
            get;
            private set;
        }

        /// <summary>
        /// True if no rating request has been recorded, or if 7 days or more have passed since the
        /// last one. A request on day 0 makes this true again from day 7.
        /// </summary>
        public bool ShouldRequestRating
        {
            get
            {
                if (LastRequestedRating == default(DateTime))
                        return true;

                DateTime weekLater = LastRequestedRating + TimeSpan.FromDays(7d);
                return DateTime.UtcNow >= weekLater;
            }
        }

        public string LastPlayedBundleID
        {
            get;
            private set;
        }

        public string LastBoughtBundleID
        {
            get;
            private set;
        }

        /// <summary>
        /// Adds up the three level star counts of each active bought bundle that is also an allowed
        /// bundle, so a bundle with 3, 2 and 1 stars adds 6. Gives 0 when there is no allowed list.
        /// </summary>
        public int Stars
        {
            get
            {
                List<MusicBundle> musicBundles = MELLENIAContentProvider.Instance.GetAllowedBundlesList();
                if (musicBundles == null)
                    return 0;
                
                var bundles = BoughtMusicBundles;
                bundles = bundles.FindAll( b1 => musicBundles.Exists( b2 => b2.bundleId.Equals (b1.bundleId)));
                
                int stars = 0;
                foreach (BoughtBundleData item in bundles)
                {
                    if (item.isActive)
                    {
                        stars += item.starsLevel1;
                        stars += item.starsLevel2;
                        stars += item.starsLevel3;
                    }
                }
                return stars;
            }
        }

        public List<BoughtBundleData> BoughtMusicBundles
        {
            get
            {
                return _boughtMusicBundles;
            }
        }

	    /// <summary>
	    /// Keeps only the bought entries whose bundleId appears in the content provider's allowed
	    /// list.
	    /// </summary>
	    public List<BoughtBundleData> AllowedBoughtBundles
	    {
		    get
		    {
			    List<MusicBundle> allowedBundles = MELLENIAContentProvider.Instance.GetAllowedBundlesList();
			    return BoughtMusicBundles.FindAll(b => allowedBundles.Exists(bb => bb.bundleId == b.bundleId));
		    }
	    }

	    public string UserId { get; private set; }

        public List<object> VirtualGoods
        {
            get;
            private set;
        }

        public List<PlayerFriend> Friends
        {
            get
            {
                return _friends;
            }
        }

        public bool FollowedTwitter
        {
            get;
            private set;
        }

        public bool LikedFacebook
        {
            get;
            private set;
        }

        public List<PlayerFriend> RechallengeList { get; private set; }

        /// <summary>
        /// True when the client data says so, or when the PlayerPrefs key that Init writes exists.
        /// </summary>
        public bool TutorialPackReceived { get { return _playerProfileData.scriptData.GetClientData().TutorialPackReceived || PlayerPrefs.HasKey("tutorialPackReceived"); } }

        public List<FriendRequest> FriendsRequests { get; set; }

		protected AppleMusicLocale appleMusicLocale;
		protected string appleMusicPlaylistUUID;

		/// <summary>
		/// Worked out once from Country: a European ISO code gives UK, any other gives US. Later
		/// calls return the stored value.
		/// </summary>
		public AppleMusicLocale GetAppleMusicLocale()
		{
			if (appleMusicLocale == AppleMusicLocale.None) {
				UnityEngine.Debug.LogFormat("Current region ISO code: {0}", Instance.Country);
				bool useUKLangs = Localization.Instance.IsISOEuropeanCountry (Instance.Country);
				appleMusicLocale = useUKLangs ? AppleMusicLocale.UK : AppleMusicLocale.US;
			}

			return appleMusicLocale;
		}

        public bool PushNotificationsSetup
        {
            get;
            private set;
        }

        protected DateTime _subscriptionExpiryDate;
        /// <summary>
        /// False while no expiry is set, which is the case after every Init. Otherwise true until
        /// 30 seconds after the expiry: with an expiry at E it reads true up to E plus 30 seconds.
        /// </summary>
        public bool Subscribed
        {
            get
            {
                if (_subscriptionExpiryDate == DateTime.MinValue)
                {
                    return false;
                }

                return DateTime.UtcNow < _subscriptionExpiryDate + TimeSpan.FromSeconds(timeAfterEndToCheckSubStatus);
            }
        }

        /// <summary>
        /// True only from 60 seconds before the expiry (excluded) up to 30 seconds after it
        /// (included). With an expiry at E, that is the window after E minus 60 s through E plus 30
        /// s.
        /// </summary>
        public bool ShouldCheckSubscription
        {
            get
            {
                if (_subscriptionExpiryDate == DateTime.MinValue)
                {
                    return false;
                }

                DateTime timeToStartCheck = _subscriptionExpiryDate - TimeSpan.FromSeconds(timeBeforeEndToCheckSubStatus);
                DateTime timeToFinisCheck = _subscriptionExpiryDate + TimeSpan.FromSeconds(timeAfterEndToCheckSubStatus);
                DateTime now = DateTime.UtcNow;
                return now > timeToStartCheck && now <= timeToFinisCheck;
            }
        }

        /// <summary>
        /// When not subscribed, shows the subscription-ended message unless any of the listed game
        /// views is visible. It uses localisation keys when localisation is on and literal texts
        /// when it is off. When subscribed it shows the subscriber popup instead.
        /// </summary>
        public void ShowSubscriptionPopup()
        {
            if (!Subscribed)
            {
                if (GUISystem.Instance.IsViewVisible("Gameplay") ||
                    GUISystem.Instance.IsViewVisible("RTGameView") ||
                    GUISystem.Instance.IsViewVisible("SoloLoading") ||
                    GUISystem.Instance.IsViewVisible("BattleLoading") ||
                    GUISystem.Instance.IsViewVisible("RTBattleLoading") ||
                    GUISystem.Instance.IsViewVisible("PostGameSolo") ||
                    GUISystem.Instance.IsViewVisible("PostBattleReceive") ||
                    GUISystem.Instance.IsViewVisible("PostBattleSend"))
                {
                    return;
                }

                var messageData = new Dictionary<string, object>();
                if (Utils.UnitySingleton<UILocalisation>.Instance.Enabled)
                {
                    messageData.Add("TitleLocalisationKey", "messagespopup_subscriptionended_title");
                    messageData.Add("MessageLocalisationKey", "messagespopup_subscriptionended_message");
                }
                else
                {
                    messageData.Add( "TitleLocalisationKey", "Subscription ended!" );
                    messageData.Add( "MessageLocalisationKey", "Your weekly subscription to Beat the Intro has expired!" );
                }

                GUISystem.Instance.ShowPopup("NewMessage", messageData);
            }
            else
            {
                GUISystem.Instance.ShowPopup("SubscriberMessagePopup");
            }
        }

        /// <summary>
        /// Repeat calls are ignored unless the data is a real profile. The order of steps matters:
        /// bought bundles are set before HandleMusicBundles adds the allowed ones, progress lists
        /// are filled afterwards, and energy is restored before the difference from the previous
        /// Init is applied.
        /// </summary>
        public void Init(PlayerProfileData data)
		{
            if (_isInited && !data.isRealProfile)
            {
                return;
            }
            _isInited = true;
			_playerProfileData = data;
			Inited = true;

			FbId = data.FbId;
			TwId = data.TwId;

			City = data.city;
            // The client data's own bundle list is used when it has at least one entry, otherwise
            // the script data list. The same choice later decides whether the migration coroutine
            // runs.
            var isClientData = data.scriptData.GetClientData() != null && data.scriptData.GetClientData().myBundles != null && data.scriptData.GetClientData().myBundles.Count > 0;
            _boughtMusicBundles = isClientData ? data.scriptData.GetClientData().myBundles : data.scriptData.bundles;

            HandleMusicBundles(MELLENIAContentProvider.Instance.GetAllowedBundlesList());

			if (City == null)
				City = "-";
            
			Country = data.country;
			if (Country == null)
				Country = "-";

            DisplayName = data.displayName;
            // A name that matches the default pattern is replaced by the platform name if there is
            // one. An empty name takes the platform name, or a generated one if that is empty too.
            // Only a changed name is written back and sent to the server.
            string confirmedDisplayName = DisplayName;
            if (!string.IsNullOrEmpty(confirmedDisplayName))
            {
                if (IsDefaultDisplayName(confirmedDisplayName))
                {
                    string platformDisplayName = GetPlatformDisplayName();
                    if (!string.IsNullOrEmpty(platformDisplayName))
                    {
                        confirmedDisplayName = platformDisplayName;
                    }
                }
            }
            else
            {
                confirmedDisplayName = GetPlatformDisplayName();
                if (string.IsNullOrEmpty(confirmedDisplayName))
                {
                    confirmedDisplayName = GenerateDefaultDisplayName();
                }
            }
            
            if (confirmedDisplayName != DisplayName)
            {
                DisplayName = confirmedDisplayName;
                _playerProfileData.displayName = DisplayName;
                ServerConnection.Instance.SendUpdatePlayerName(DisplayName);
            }

            ProfilePicture = data.scriptData.GetClientData() .ProfilePicture;

            string confirmedProfilePicture = ProfilePicture;
            // An empty picture becomes "FB" when a Facebook id exists, and UpdateProfilePicture
            // uses that marker to load the Facebook icon. Only a changed value is sent.
            if (string.IsNullOrEmpty(confirmedProfilePicture))
            {
                confirmedProfilePicture = string.IsNullOrEmpty(FbId) ? string.Empty : "FB";
            }

            if (confirmedProfilePicture != ProfilePicture)
            {
                ProfilePicture = confirmedProfilePicture;
                ServerConnection.Instance.SendProfilePicture (ProfilePicture);
            }
                
			LikedFacebook = data.scriptData.GetClientData ().LikedFB;
            Discs = data.GetDisks();
            Coins = data.GetCoins();
            XP = data.GetXP();

            LastPlayedBundleID = data.scriptData.GetClientData().LastPlayedBundleID;
            LastBoughtBundleID = data.scriptData.GetClientData().LastBoughtBundleID;

            CheckPlayerBundles();

            // This is the same list already stored in _boughtMusicBundles, so each entry is found
            // as itself. The pass therefore turns null track lists into empty lists and a null
            // challengeValues into 16 zeros.
            var boughtBundles = isClientData ? data.scriptData.GetClientData().myBundles : data.scriptData.bundles;
            if (boughtBundles != null)
            {
                foreach (var myBundle in boughtBundles)
                {
                    var _boughtBundleData = _boughtMusicBundles.Find(d => d.bundleId == myBundle.bundleId);
                    if (_boughtBundleData != null)
                    {
                        _boughtBundleData.tracksAnsweredLevel1 = myBundle.tracksAnsweredLevel1 ?? new List<string>();
                        _boughtBundleData.tracksAnsweredLevel2 = myBundle.tracksAnsweredLevel2 ?? new List<string>();
                        _boughtBundleData.tracksAnsweredLevel3 = myBundle.tracksAnsweredLevel3 ?? new List<string>();
                        _boughtBundleData.challengeValues = myBundle.challengeValues ?? new int[16];
                    }
                }
            }
            UserId = data.userId;
			VirtualGoods = data.virtualGoods; // to know if we have bought something else


            MyMusicTracks = data.scriptData.GetClientData ().myMusicTracks;
            Statisctics = data.scriptData.GetClientData ().statisctics;
            // Missing statistics and tutorial data are created and written back into the client
            // data, so later code can use them without null checks.
            if (Statisctics == null)
            {
                Statisctics = new PlayerProfileStatisctics();
                data.scriptData.GetClientData().statisctics = Statisctics;
            }
            TutorialData = data.scriptData.GetClientData().TutorialData;
            if (TutorialData == null)
            {
                TutorialData = new TutorialData();
                data.scriptData.GetClientData().TutorialData = TutorialData;
            }

            PushNoteSettings = data.scriptData.GetPushNoteSettings();
            SendUpdatePlayerPushNoteSettings();

            // A positive value is Unix seconds and becomes the time of the last rating request. 0
            // keeps the default, which makes ShouldRequestRating true.
            int timeSeconds = PlayerProfileExtensions.GetClientData(_playerProfileData.scriptData).lastRequestedRating;
            if (timeSeconds > 0 && timeSeconds != default(Int32))
            {
                LastRequestedRating = Converter.DateTimeFormSecondsUnix(PlayerProfileExtensions.GetClientData(_playerProfileData.scriptData).lastRequestedRating);
            }
            else
            {
                LastRequestedRating = default(DateTime);
            }

			// make sure Moozzo is there
			_friends = new List<PlayerFriend>{PlayerFriend.Moozzo};

            // startCount is the energy held before this Init, which is 0 on the first call.
            // Example: the previous Init left 8, the player then spent 3, and the server again
            // reports 8. EndOfflineCalculations computes 5 minus 8, reduces energy by 3 to 5, and
            // then _startOnlineCount is reset to the new value.
            int startCount = EnergyValue;
			InitRestoreEnergy (data.scriptData.GetEnergy ());
            EndOfflineCalculations(startCount);
            InitOfflineEnergyCalculations();

			appleMusicPlaylistUUID = string.Empty;

		    // Only when bundle progress came from the client data is it sent to the backend one
		    // bundle at a time, followed by the full player data.
		    if (isClientData)
		    {
		        CoroutineHelper.StartCorotine(HACK_MigrateBoughtBundleData());
		        SendUpdatePlayerData();
		    }

			SaveProfileJson();
			if (PlayerProfileExtensions.GetClientData(_playerProfileData.scriptData).TutorialPackReceived)
			{
				PlayerPrefs.SetInt ("tutorialPackReceived", 1);
			}
            // After every Init the subscription is unknown until SetSubscriptionState is called.
            _subscriptionExpiryDate = DateTime.MinValue;
            // The locally saved list is loaded first, and then the backend list is requested.
            LoadLocalRechallengeList();
            ServerConnection.Instance.LoadRechallengeList();
			AccountLogin.Instance.TryUpdatePlayerInfo ();
			FireEvent ();
		}

	    string HACK_migratingBundleId = null;
	    /// <summary>
	    /// Sends one bundle at a time. HACK_migratingBundleId names the bundle being sent, and the
	    /// loop waits frame by frame until OnBundleDataMigrated clears it, whether or not the send
	    /// succeeded. After the last bundle the full player data is sent.
	    /// </summary>
	    IEnumerator HACK_MigrateBoughtBundleData()
	    {
	        for (int i = 0; i < _boughtMusicBundles.Count; i++)
	        {
	            HACK_migratingBundleId = _boughtMusicBundles[i].bundleId;
	            SendUpdateBoughtBundle(HACK_migratingBundleId, OnBundleDataMigrated);
	            while (HACK_migratingBundleId != null)
	            {
	                yield return null;
	            }
	        }

	        SendUpdatePlayerData();
	    }

        void OnBundleDataMigrated(bool success, object data)
	    {
	        if (success)
	        {
	            Debug.LogFormat("Bundle '{0}' data has been successfully migrated from client data...", HACK_migratingBundleId);
	        }
	        else
	        {
	            Debug.LogErrorFormat("Bundle '{0}' data has failed to migrate from client data!", HACK_migratingBundleId);
	        }

	        HACK_migratingBundleId = null;
	    }

        /// <summary>
        /// Adds an entry for each allowed bundle that is not listed yet, marked bought only for a
        /// default bundle. An existing unbought entry is marked bought when its bundle has become a
        /// default one. Entries are never removed, and a null input does nothing.
        /// </summary>
        private void HandleMusicBundles(IEnumerable<MusicBundle> bundles)
        {
            if (bundles == null)
                return;
            
            foreach (var bundle in bundles)
            {
                if (MELLENIAContentProvider.Instance.IsAllowedBundle(bundle.bundleId))
                {
                    var bundleData = _boughtMusicBundles.Find(x => x.bundleId == bundle.bundleId);
                    if (bundleData == null)
                    {
                        bundleData = new BoughtBundleData
                        {
                            bundleId = bundle.bundleId,
                            activeDue = 0,
                            isActive = true,
                            isBought = bundle.isDefault
                        };
                        
                        _boughtMusicBundles.Add(bundleData);
                    }
                    else if (!bundleData.isBought && bundle.isDefault)
                    {
                        bundleData.isBought = true;
                    }
                }
            }
        }

        public void NotifyMusicBundlesChanged(IEnumerable<MusicBundle> bundles)
        {
            if (!_isInited)
                return;

            HandleMusicBundles(bundles);
            FireEvent();
        }

        /// <summary>
        /// A case-insensitive match of "Player" followed by optional whitespace and digits anywhere
        /// in the string. Because the match is not anchored, both "player 12" and "MyPlayer7" count
        /// as default names.
        /// </summary>
        public static bool IsDefaultDisplayName(string value)
        {
            var re = new Regex(DefaultRegexPattern, RegexOptions.IgnoreCase | RegexOptions.Singleline);
            return re.IsMatch(value);
        }

        private const string DefaultDisplayNamePrefix = "Player";
        private const string DefaultRegexPattern = "Player\\s*\\d+";
        public static string GenerateDefaultDisplayName()
        {
            // Random.Range with integers excludes the upper bound, so the result runs from Player1
            // to Player998.
            return DefaultDisplayNamePrefix + UnityEngine.Random.Range(1, 999);
        }

        /// <summary>
        /// Uses the Facebook name when logged in to Facebook and the name is not empty, otherwise
        /// the Play Games name.
        /// </summary>
        public static string GetPlatformDisplayName()
        {
            if (SocialProvider.Instance.IsLoggedInFacebook)
            {
                string fbuName = SocialProvider.Instance.FbUserName;
                if (!string.IsNullOrEmpty(fbuName))
                {
                    return fbuName;
                }
            }

            return PlayGamesPlatform.Instance.GetUserDisplayName();
        }

        /// <summary>
        /// Drops both singletons, so the next access to Instance returns a new profile that has not
        /// been initialised.
        /// </summary>
        public void ResetProfile()
        {
			EnergyController.Instance.ResetInstance();
			_instance = null;
        }


        /// <summary>
        /// Reads the file that SetRechallengeList and UpdateRechallengeList write. A read or parse
        /// error is logged rather than thrown.
        /// </summary>
        public void LoadLocalRechallengeList()
        {
            if (File.Exists(Application.persistentDataPath + "/recallenge.json"))
            {
                try
                {
                    string localSavedRechallengeList = File.ReadAllText(Application.persistentDataPath + "/recallenge.json");
                    RechallengeList list = JsonUtility.FromJson<RechallengeList>(localSavedRechallengeList);
                    SetRechallengeList(list.list, false);
                }
                catch (Exception e)
                {
                    Debug.Log(e);
                }
                finally
                {
                    SetRechallengeList(new List<PlayerFriend>(), false);
                }
            }
            else
            {
                SetRechallengeList(new List<PlayerFriend>(), false);
            }
        }

        /// <summary>
        /// A backend list replaces the current one outright: null becomes an empty list, blank
        /// names are filled with generated ones, and the file is not written. A local list is
        /// merged instead: it is adopted when there is no current list, otherwise users are added
        /// by UserId or updated. The merged list is then saved to the file.
        /// </summary>
        public void SetRechallengeList(List<PlayerFriend> newList, bool fromBackend)
        {
            if (fromBackend)
            {
                if (newList == null)
                {
                    RechallengeList = new List<PlayerFriend>();
                }
                else
                {
                    RechallengeList = newList;
                }

                foreach (PlayerFriend rfrn in RechallengeList)
                {
                    if (string.IsNullOrEmpty(rfrn.DisplayName))
                    {
                        rfrn.DisplayName = PlayerProfile.GenerateDefaultDisplayName();
                    }
                }

                if (EvRechallengeListUpdated != null )
                    EvRechallengeListUpdated();

            }
            else
            {
                if (newList == null)
                {
                    return;
                }

                // When the current list is empty the incoming list is adopted as is. The loop
                // below then matches each user against itself and only fills in blank names.
                if (RechallengeList == null || RechallengeList.Count == 0)
                {
                    RechallengeList = newList;
                }

                // An empty incoming list stops here, without raising the event or writing the
                // file.
                if (newList.Count == 0)
                {
                    return;
                }

                foreach (PlayerFriend user in newList)
                {
                    if (!RechallengeList.Exists(u => u.UserId == user.UserId))
                    {
                        RechallengeList.Add(user);
	                }
                    else
                    {
                        PlayerFriend localFriend = RechallengeList.Find(u => u.UserId == user.UserId);
                        localFriend.DisplayName = user.DisplayName;
                        if(string.IsNullOrEmpty(localFriend.DisplayName))
                        {
                            localFriend.DisplayName = PlayerProfile.GenerateDefaultDisplayName();
                        }
                        // Keeps the larger count, so a local value of 4 and an incoming 2 stay 4.
                        localFriend.GamesPlayed = Mathf.Max(localFriend.GamesPlayed, user.GamesPlayed);
                    }
                }

                if (EvRechallengeListUpdated != null)
                    EvRechallengeListUpdated();

                RechallengeList listToSave = new RechallengeList();
                listToSave.list = RechallengeList;

                string innerLocalSavedRechallengeList = JsonUtility.ToJson(listToSave);
                File.WriteAllText(Application.persistentDataPath + "/recallenge.json", innerLocalSavedRechallengeList);
            }

        }

        /// <summary>
        /// A known friend gets GamesPlayed raised by one; a new friend is added with 1. The list is
        /// saved to the file on every call, and it must already exist, as it does after Init.
        /// </summary>
        public void UpdateRechallengeList(PlayerFriend data)
        {
            var rlfriend = RechallengeList.Find (item=> item.UserId == data.UserId);

            if (rlfriend != null) {
                rlfriend.GamesPlayed++;
            } else {
                data.GamesPlayed = 1;
                RechallengeList.Add (data);
            }
                
            if (EvRechallengeListUpdated != null)
                EvRechallengeListUpdated();

            RechallengeList listToSave = new RechallengeList();
            listToSave.list = RechallengeList;

            string innerLocalSavedRechallengeList = JsonUtility.ToJson(listToSave);
            File.WriteAllText(Application.persistentDataPath + "/recallenge.json", innerLocalSavedRechallengeList);
        }

        /// <summary>
        /// Counts of 0 or less are ignored. Adding discs sends a request to the server, while
        /// ReduceDisks only changes the local value and raises the event.
        /// </summary>
        public void AdjustDisks(int count)
        {
            if (count <= 0)
                return;
			Discs += count;
			SendUpdateDiscsReq (count);
            FireEvent();
        }

		public void ReduceDisks(int count)
		{
			if (count <= 0)
				return;
			Discs -= count;
            FireEvent();
		}

        /// <summary>
        /// Counts of 0 or less are ignored. Coins go up in memory, the positive delta is sent,
        /// listeners are told, and the profile data and local file are updated. The gain is also
        /// tracked for analytics together with its source.
        /// </summary>
        public void AdjustCoins(int count, string sourceForAnalytics)
        {
            if (count <= 0)
                return;
            Coins += count;
            SendUpdateCoinsReq(count);
            FireEvent();
            _playerProfileData.SetCoins(Coins);
            SaveProfileJson();

			Dictionary<string, object> parameters = new Dictionary<string, object>();
			parameters.Add (EventParametersList.count, count);
			parameters.Add (EventParametersList.source, sourceForAnalytics);
			AnalyticsManager.Instance.TrackEvent (EventsList.add_coins, parameters);
        }

        /// <summary>
        /// The amount is passed as a negative delta, which SendUpdateCoinsReq turns back into a
        /// reduce request. The value is not clamped here, so callers check the balance first, as
        /// BuyBundle and EnergyController do.
        /// </summary>
        public void ReduceCoins(int count)
        {
            if (count <= 0)
                return;
            Coins -= count;
            SendUpdateCoinsReq(-count);
            FireEvent();
            _playerProfileData.SetCoins(Coins);
            SaveProfileJson();
        }

        /// <summary>
        /// The level-up popup is shown before XP changes, with the new total, and only below level
        /// 200, when CheckforLevel is set and XPManager reports that the gain crosses a level.
        /// </summary>
        public void AdjustXP(int count, bool CheckforLevel = true)
        {
            if (count <= 0)
                return;

            if (XPManager.Instance.GetLevel(XP) < 200 && CheckforLevel && XPManager.Instance.CheckIfLeveled(XP, count))
            {
                    Dictionary<string, object> data = new Dictionary<string, object>();
                    data.Add("XPCount", XP + count);
                    GUISystem.Instance.ShowPopup("LevelUpPopup", data);
            }
            XP += count;
            SendUpdateXPReq(count);
            FireEvent();
            _playerProfileData.SetXP(XP);
            SaveProfileJson();
        }

        /// <summary>
        /// Updates the value in memory and in the profile data and saves locally. Nothing is sent
        /// to the server here.
        /// </summary>
        public void SetLastPlayedBundleID(string bundleID)
        {
            LastPlayedBundleID = bundleID;
            _playerProfileData.SetLastBundleID(bundleID);
            
            SaveProfileJson();
        }

        public void SetLastBoughtBundleID(string bundleID)
        {
            LastBoughtBundleID = bundleID;
            _playerProfileData.SetLastBoughtBundleID(bundleID);
            SaveProfileJson();
        }

        /// <summary>
        /// The event and the popup fire only when Subscribed actually changes: for example, going
        /// from no expiry to a future one, or to one more than 30 seconds in the past.
        /// </summary>
        public void SetSubscriptionState(DateTime expiryDate)
        {
            bool prevState = Subscribed;

            _subscriptionExpiryDate = expiryDate;

            bool currentState = Subscribed;
            if (prevState != currentState)
            {
                FireEvSubscriptionStateChanged();

                ShowSubscriptionPopup();
            }
        }

        public void FireEvSubscriptionStateChanged()
        {
            string subStateString = Subscribed ? "Active" : "Inactive";
            Debug.LogFormat("Subscription state changed to: {0}", subStateString);
            if (EvSubscriptionStateChanged != null)
                EvSubscriptionStateChanged();
        }

		public void UpdateLastRequestedRatingToNow()
        {
            LastRequestedRating = DateTime.UtcNow;
            SendUpdatePlayerData();
        }

		/// <summary>
		/// Marks the bundle active. A bundle that is not listed yet is added, registered on the
		/// server, its content requested and its tracks queued for background download. Neither
		/// path sets isBought.
		/// </summary>
		public void UnlockBundleFree(MusicBundle bundle)
		{
			if (_boughtMusicBundles.Exists (bndl => bndl.bundleId == bundle.bundleId)) {
				_boughtMusicBundles.Find (bndl => bndl.bundleId == bundle.bundleId).isActive = true;
                SendUpdateBoughtBundle(bundle.bundleId);

                FireEvent();
			} else {
				_boughtMusicBundles.Add (new BoughtBundleData(bundle));
				_boughtMusicBundles.Find (bndl => bndl.bundleId == bundle.bundleId).isActive = true;

				ServerConnection.Instance.AddMusicBundle (bundle.bundleId);
				ServerConnection.Instance.GetMusicBundleContent (bundle.bundleId, null);

                SendUpdateBoughtBundle(bundle.bundleId);
                FireEvent();
	            MELLENIAContentProvider.Instance.AddToBackgroundTracksQueue(bundle);
			}
		}

        /// <summary>
        /// Without forceBuy, the price is checked against the player's coins. An already bought
        /// bundle is only reactivated and returns false without charging. Otherwise coins are
        /// reduced, the bundle is added or marked bought, and the purchase is sent along with a
        /// content request and a background download. forceBuy skips both the price check and the
        /// bought check.
        /// </summary>
        public bool BuyBundle(MusicBundle bundle, bool forceBuy=false)
        {
			if (!forceBuy)
			{
				int price = bundle.price;

				// discountDueDate is stored as Unix seconds.
				DateTime discountDueDate = Converter.DateTimeFormSecondsUnix(bundle.discountDueDate);

				// The discount applies only while it is positive and not yet due: a price of 100
				// with a discount of 60 that ends later costs 60.
				if (bundle.discountPrice > 0 && discountDueDate > System.DateTime.UtcNow)
				{
					price = bundle.discountPrice;
				}

				if (Coins < price)
				{
					GUISystem.Instance.HideTopmostPopup();
					GUISystem.Instance.ShowPopup("NeedMoreCoinsPopup");
					return false;
				}

				// This early return happens before any coins are taken.
				if (_boughtMusicBundles.Exists(bndl => bndl.bundleId == bundle.bundleId) && 
					_boughtMusicBundles.Find(bndl => bndl.bundleId == bundle.bundleId).isBought)
				{
					_boughtMusicBundles.Find(bndl => bndl.bundleId == bundle.bundleId).isActive = true;
                    SendUpdateBoughtBundle(bundle.bundleId);
                    return false;
				}

				Dictionary<string, object> parameters = new Dictionary<string, object>();
				parameters.Add(EventParametersList.bundleId, bundle.bundleId);
				parameters.Add(EventParametersList.price, price);
				parameters.Add(EventParametersList.bundlesCount, PlayerHasBundles);
				parameters.Add(EventParametersList.offer, "none");
                AnalyticsManager.Instance.TrackEvent (EventsList.unlock_bundle, parameters);

				ReduceCoins(price);
			}

			// A forced purchase of a bundle that is not listed yet creates an active, bought entry
			// with no expiry.
			if (!_boughtMusicBundles.Exists(x => x.bundleId == bundle.bundleId))
			{
				BoughtBundleData data = new BoughtBundleData(bundle);
				data.isBought = true;
				data.activeDue = 0;
				data.isActive = true;
				_boughtMusicBundles.Add(data);
			}
			else
			{
				_boughtMusicBundles.Find(bndl => bndl.bundleId == bundle.bundleId).isBought = true;
			}

			ServerConnection.Instance.BuyBundleRequest (bundle.bundleId);
			ServerConnection.Instance.GetMusicBundleContent (bundle.bundleId, null);

            SendUpdateBoughtBundle(bundle.bundleId);
            FireEvent();
			MELLENIAContentProvider.Instance.AddToBackgroundTracksQueue(bundle);
            return true;
        }

		/// <summary>
		/// Adds the bundle if it is missing, marks it active, sends it and returns the entry from
		/// the list.
		/// </summary>
		public BoughtBundleData AddBoughtBundle(MusicBundle bundle)
		{
			if (!_boughtMusicBundles.Exists(bndl => bndl.bundleId == bundle.bundleId)) {
				_boughtMusicBundles.Add (new BoughtBundleData(bundle));
			}

			_boughtMusicBundles.Find (bndl => bndl.bundleId == bundle.bundleId).isActive = true;

            SendUpdateBoughtBundle(bundle.bundleId);
            return _boughtMusicBundles.Find(bndl => bndl.bundleId == bundle.bundleId) ;
        }

		/// <summary>
		/// While subscribed, any allowed bundle counts whether bought or not. Otherwise only a
		/// bought entry counts, whether active or not.
		/// </summary>
		public bool IsBoughtBundleActive(string bundleId)
		{
			if (Subscribed)
			{
				return MELLENIAContentProvider.Instance.IsAllowedBundle(bundleId);
			}

			for (int i = 0, count = BoughtMusicBundles.Count; i < count; i++)
			{
				if (BoughtMusicBundles[i].bundleId == bundleId && BoughtMusicBundles[i].isBought)
				{
					return true;
				}
			}
			return false;
		}

        /// <summary>
        /// Returns the listed entry when there is one. Failing that, while subscribed, an allowed
        /// and known bundle is added through AddBoughtBundle, which also sends it. Otherwise
        /// returns null.
        /// </summary>
        public BoughtBundleData GetBoughtBundleData(string bundleId)
        {
            for (int i = 0, count = BoughtMusicBundles.Count; i < count; i++)
            {
                if (BoughtMusicBundles[i].bundleId == bundleId)
                {
                    return BoughtMusicBundles[i];
                }
            }

            if (Subscribed)
            {
                if (MELLENIAContentProvider.Instance.IsAllowedBundle(bundleId))
                {
                    MusicBundle bundle = MELLENIAContentProvider.Instance.GetBundle(bundleId);
                    if (bundle != null && !string.IsNullOrEmpty(bundle.bundleId))
                    {
                        return AddBoughtBundle(MELLENIAContentProvider.Instance.GetBundle(bundleId));
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Only a bundle that counts as active contributes stars, so an unbought bundle gives 0 for
        /// a player who is not subscribed.
        /// </summary>
        public int GetStarCountForBundle(string bundleId)
        {
            if (IsBoughtBundleActive(bundleId))
            {
                BoughtBundleData data = GetBoughtBundleData(bundleId);
                return data.starsLevel1 + data.starsLevel2 + data.starsLevel3;
            }
            return 0;
        }

        /// <summary>
        /// Divides the stars earned by nine for each allowed bundle: 4 bundles allow 36 stars, so
        /// 18 earned gives 0.5.
        /// </summary>
        public float GetBundleProgress()
        {
            int numOfBundles = MELLENIAContentProvider.Instance.GetNumOfAllowedBundles();
            int maxStars = numOfBundles * 9;
            return (float)Stars / (float)maxStars;
        }

		/// <summary>
		/// Set while EvProfileUpdated runs. A listener that changes the profile during the event
		/// does not raise it a second time; the nested call is only logged.
		/// </summary>
		private bool _firing;
        private void FireEvent()
        {
            if (_firing)
            {
                Debug.Log("RECALL EVT FROM ITSELF");
                return;
            }
            _firing = true;
            if (EvProfileUpdated != null)
                EvProfileUpdated();
            _firing = false;
        }

        /// <summary>
        /// Reads the entry through GetBoughtBundleData, which may add one for a subscriber. Without
        /// a callback the result is only logged.
        /// </summary>
        public void SendUpdateBoughtBundle(string bundleId, ActionCallback callback = null)
        {
            BoughtBundleData data = GetBoughtBundleData(bundleId);
            ServerConnection.Instance.SendBoughtBundleData(data, callback ?? new ActionCallback(OnBundleDataSent));
        }

	    void OnBundleDataSent(bool success, object data)
	    {
            Debug.LogFormat("Bundle data has{0} been sent", (success?string.Empty:"n't"));
	    }

        /// <summary>
        /// Does nothing until NewEntryPoint reports that the game has loaded. It builds a complete
        /// ClientData from the current values and the script data, stores it in the profile data,
        /// sends it and saves locally.
        /// </summary>
        public void SendUpdatePlayerData()
        {
			if (!NewEntryPoint.Instance.GameLoaded) {
				return;
			}


            ClientData cd = new ClientData();
			cd.myMusicTracks = MyMusicTracks;
            cd.statisctics = Statisctics;
			cd.DisplayName = DisplayName;
			cd.ProfilePicture = ProfilePicture;
			cd.LikedFB = LikedFacebook;
            cd.TutorialPackReceived = _playerProfileData.scriptData.GetClientData().TutorialPackReceived;
            cd.FacebookLoginRewardReceived = _playerProfileData.scriptData.GetClientData().FacebookLoginRewardReceived;
            cd.LastSOTDDate = _playerProfileData.scriptData.GetClientData().LastSOTDDate;
            cd.Fbid = FbId;
			cd.UserId = UserId;
            cd.UserName = _playerProfileData.scriptData.userName;
            cd.TutorialData = _playerProfileData.scriptData.GetClientData().TutorialData;
            cd.lastRequestedRating = Converter.SecondsFromDateUnix(LastRequestedRating);
            cd.LastPlayedBundleID = _playerProfileData.lastPlayedBundleID;
            cd.LastBoughtBundleID = _playerProfileData.lastBoughtBundleID;
            cd.appleMusicPlaylistUUID = string.Empty;
            cd.XP = _playerProfileData.GetXP();
            cd.pushNotificationsSetup = PushNotificationsSetup;

            PlayerProfileExtensions.SetClientData(_playerProfileData.scriptData, cd);
            ServerConnection.Instance.SendProfileData(cd);
            // The H2H diff counters are zeroed once they have been sent, so each send carries only
            // the games played since the one before.
            Statisctics.totalH2HGamesCountDiff = 0;
            Statisctics.totalH2HWonGamesCountDiff = 0;
            Statisctics.totalH2HLostGamesCountDiff = 0;

            SaveProfileJson();
        }

        public void SendUpdatePlayerPushNoteSettings()
        {
            PlayerProfileExtensions.SetPushNoteSettings(_playerProfileData.scriptData, PushNoteSettings);
            ServerConnection.Instance.SendPushNoteSettings (PushNoteSettings);

            SaveProfileJson();
        }

        public void SaveProfileJson()
        {
			MELLENIAContentProvider.Instance.SaveProfile(_playerProfileData);
        }

        /// <summary>
        /// The sign picks between adding and reducing, and the reduce request gets the size of the
        /// delta, so -30 becomes a reduce of 30.
        /// </summary>
        void SendUpdateCoinsReq(int delta)
        {
            if (delta > 0)
            {
                ServerConnection.Instance.SendAddCoinsRequest(delta);
            }
            else
            {
                ServerConnection.Instance.SendReduceCoinsRequest(-delta);
            }
        }

        /// <summary>
        /// Only gains are sent; a delta of 0 or less sends nothing.
        /// </summary>
        void SendUpdateXPReq(int delta)
        {
            if (delta > 0)
            {
                ServerConnection.Instance.SendXPRequest(delta);
            }
        }

        void SendUpdateDiscsReq(int delta)
        {
			if (delta > 0)
			{
				ServerConnection.Instance.SendAddDiscsRequest(delta);
			}
        }


        #region challenges

        /// <summary>
        /// Merges by key: states present in data replace their lists, and other states keep theirs.
        /// </summary>
        public void SetChallenges(Dictionary<string, List<PlayerGame>> data)
        {   
            if (_challenges == null)
                _challenges = new Dictionary<string, List<PlayerGame>>();

            foreach (var key in data.Keys)
            {
                if (!_challenges.ContainsKey(key))
                    _challenges.Add(key, data[key]);
                else
                    _challenges[key] = (data[key]);
            }

            if (EvChallengesUpdated != null)
                EvChallengesUpdated();
        }


        /// <summary>
        /// Counts running and received games that this user has not skipped and did not start. Once
        /// challenges are set, both state keys must be present in the map.
        /// </summary>
        public int GetActiveChallengesCount()
        {
            if (_challenges == null)
                return 0;

            int count = 0;

            // First filter: leave out games whose skippedUids contain this user.
            List<PlayerGame> running = _challenges[PlayerGame.GameState.RUNNING.ToString()].FindAll(game=> game.skippedUids == null ||  !game.skippedUids.Contains(ServerConnection.Instance.GamesparkUserId) );
            running = running.FindAll(ch => ch.challengeMasterId != MELLENIA.BackendConnection.ServerConnection.Instance.GamesparkUserId);
            count += running != null ? running.Count : 0;

            List<PlayerGame> received = _challenges[PlayerGame.GameState.RECEIVED.ToString()].FindAll(game=> game.skippedUids == null ||  
                !game.skippedUids.Contains(ServerConnection.Instance.GamesparkUserId));
            received = received.FindAll(ch => ch.challengeMasterId != MELLENIA.BackendConnection.ServerConnection.Instance.GamesparkUserId);
            count += received != null ? received.Count : 0;

            return count;
        }

        /// <summary>
        /// Returns a new empty list when there are no challenges or the state is unknown. Otherwise
        /// returns a filtered copy without the games this user skipped.
        /// </summary>
        public List<PlayerGame> GetChallenges(string state)
        {
            if (_challenges == null)
                return new List<PlayerGame>();
			
            if (!_challenges.ContainsKey(state))
                return new List<PlayerGame>();
            
            return _challenges[state].FindAll(game=> game.skippedUids == null ||  !game.skippedUids.Contains(ServerConnection.Instance.GamesparkUserId) );
        }
        #endregion

		#region friends
		/// <summary>
		/// Moozzo is left out of online friends.
		/// </summary>
		public List<PlayerFriend> GetOnlineFriends()
		{
			return Friends.Where(x => x.online && !x.IsMoozzo).ToList();
		}

        /// <summary>
        /// Online friends come first. OrderByDescending is a stable sort, so friends keep their
        /// original order within each group.
        /// </summary>
        public List<PlayerFriend> GetFriendsOnlineBeforeOffline()
        {
            return Friends.OrderByDescending(x => x.online).ToList();
        }
        #endregion

		/// <summary>
		/// A null list is treated as empty, and listeners are told through EvFriendsUpdated.
		/// </summary>
		public void UpdatePlayerFriends(List<PlayerFriend> friendlist)
		{
			// Moozzo is put first when missing, so the friend list is never empty.
			_friends = friendlist ?? new List<PlayerFriend>();

			// make sure Moozzo is there
			if (!_friends.Exists(x => x.IsMoozzo))
				_friends.Insert(0, PlayerFriend.Moozzo);

            FireUpdateFriendsRequests();

		}

        public void FireUpdateFriendsRequests()
        {
            if (EvFriendsUpdated != null)
                EvFriendsUpdated();
        }

        /// <summary>
        /// Removes by UserId and logs when nothing matched. The server request is sent in either
        /// case.
        /// </summary>
        public void RemoveFromFriends(string userId)
        {
            int numRemoved = Friends.RemoveAll(f => f.UserId == userId);
            if (numRemoved <= 0)
            {
                Debug.LogErrorFormat("[RemoveFromFriends] Unknown friend id: {0}", userId);
            }

            ServerConnection.Instance.RemoveFromFriendsRequest(userId);

            FireUpdateFriendsRequests();
        }

        /// <summary>
        /// Goes through GetOnlineFriends, so the Moozzo entry never counts as online.
        /// </summary>
        public bool IsFriendOnline(string id)
        {
            var friends = GetOnlineFriends();
            for (int i = 0; i < friends.Count; i++)
            {
                if (friends [i].UserId == id)
                    return true;
            }

            return false;
        }


        /// <summary>
        /// Adds a new entry without checking for duplicates, so callers check ExistsInMyMusic
        /// first. Raises the profile event and sends the full player data.
        /// </summary>
        public void AddToMyMusic(TrackData track, string bundleId)
        {
            MyMusicTracks.Add(new PlayerTrack
            {
                uniqueId = track.uniqueId,
                code = track.code,
                isFavorite = false,
                bundleId = bundleId
            });
            FireEvent();
            SendUpdatePlayerData();
        }

        public void AddToMyMusic(PlayerTrack playerTrack)
        {
            MyMusicTracks.Add(playerTrack);
            FireEvent();
            SendUpdatePlayerData();
        }






        public bool ExistsInMyMusic(string uniqueId)
        {
            for (int i = 0; i < MyMusicTracks.Count; i++)
            {
                if (MyMusicTracks[i].uniqueId == uniqueId)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Matches a track's code against the game track's shortCode, not its uniqueId.
        /// </summary>
        public bool ExistsInMyMusic(RTPVPGameTrack track)
        {
            for (int i = 0; i < MyMusicTracks.Count; i++)
            {
                if (MyMusicTracks[i].code == track.shortCode)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Removes only the first match, then raises the event and sends once.
        /// </summary>
        public void RemoveFromMyMusic(string uniqueId)
        {
            for (int i = 0; i < MyMusicTracks.Count; i++)
            {
                if (MyMusicTracks[i].uniqueId == uniqueId)
                {
                    var track = MyMusicTracks[i];
                    MyMusicTracks.Remove(track);
                    FireEvent();
                    SendUpdatePlayerData();
                    return;
                }
            }
        }


        /// <summary>
        /// In order: public info is updated, the full player data is sent and saved, the picture is
        /// sent, and then listeners are told.
        /// </summary>
        public void SetProfilePicture(string profilePicture)
        {
            ProfilePicture = profilePicture;

			AccountLogin.Instance.UpdatePublicPlayerInfo ();
            // save locally
            SendUpdatePlayerData();
            // save in database
            ServerConnection.Instance.SendProfilePicture (profilePicture);
            if (EvProfilePictureUpdated != null)
                EvProfilePictureUpdated();
        }


        /// <summary>
        /// The first time, it shows the success message, sets the flag, tells listeners, adds the
        /// reward coins and goes to the profile view. Later calls only show the failure message.
        /// </summary>
        public void SetFacebookLiked()
        {
            if (!LikedFacebook)
            {
				Dictionary<string, object> data = new Dictionary<string, object>();
				data.Add("messageDescOnly", string.Format(Localization.Instance.Get("facebookLikeSucceed")));
				GUISystem.Instance.ShowView("Message", data);
                LikedFacebook = true;
                if (EvFacebookLinkChanged != null)
                    EvFacebookLinkChanged();

                AdjustCoins(AppConstants.Instance.FBGameGroupLikedReward, "social");
				GUISystem.Instance.Navigate("NewProfile", null, false, false);
            }
            else
            {
				Dictionary<string, object> data = new Dictionary<string, object>();
				data.Add("messageDescOnly", string.Format(Localization.Instance.Get("facebookLikeFailed")));
				GUISystem.Instance.ShowView("Message", data);
            }
        }

        /// <summary>
        /// Works like SetFacebookLiked, but raises no event and does not navigate. FollowedTwitter
        /// is not set from profile data in Init.
        /// </summary>
        public void SetTwitterFollowed()
        {
            if (!FollowedTwitter)
            {
				Dictionary<string, object> data = new Dictionary<string, object>();
				data.Add("messageDescOnly", string.Format(Localization.Instance.Get("twitterFollowSucceed")));
				GUISystem.Instance.ShowView("Message", data);
                FollowedTwitter = true;

                AdjustCoins(AppConstants.Instance.TWGameGroupFollowedReward, "social");
                SendUpdatePlayerData();
            }
            else
            {
				Dictionary<string, object> data = new Dictionary<string, object>();
				data.Add("messageDescOnly", string.Format(Localization.Instance.Get("twitterFollowFailed")));
				GUISystem.Instance.ShowView("Message", data);
            }
        }

        // returns Bool.. indication of new highScore / stars.
        public bool SetStars(string bundle, int level, int stars)
        {
            // Keeps the best star count per level. Levels other than 1 to 3 and unknown bundles
            // change nothing and return false. Nothing is sent to the server here.
            bool isNewBest = false;

            var _boughtBundleData = _boughtMusicBundles.Find(b => b.bundleId == bundle);
           
            if (_boughtBundleData == null)
            {
                return isNewBest;
            }
			switch (level)
			{
				case 1:
					if (_boughtBundleData.starsLevel1 < stars)
					{
						_boughtBundleData.starsLevel1 = stars;
                        FireEvent();
						isNewBest = true; // we got new star
					}
					break;
				case 2:
					if (_boughtBundleData.starsLevel2 < stars)
					{
						_boughtBundleData.starsLevel2 = stars;
                        FireEvent();
						isNewBest = true;
					}
					break;
				case 3:
					if (_boughtBundleData.starsLevel3 < stars)
					{
						_boughtBundleData.starsLevel3 = stars;
                        FireEvent();
						isNewBest = true;
					}
					break;
			}

            return isNewBest;
        }

        /// <summary>
        /// Keeps the best disc count per level in the same way. For any listed bundle, the overall
        /// highest score in Statisctics is also raised when beaten, even for a level outside 1 to
        /// 3.
        /// </summary>
        public bool SetHighScore(string bundle, int level, int discs)
        {
            bool isNewBest = false;

            var _boughtBundleData = _boughtMusicBundles.Find(b => b.bundleId == bundle);

            if (_boughtBundleData == null)
            {
                return false;
            }
            switch (level)
            {
                case 1:
                    if (_boughtBundleData.highScoreLevel1 < discs)
                    {
                        _boughtBundleData.highScoreLevel1 = discs;
                        isNewBest = true;
                       FireEvent();
                    }
                    break;
                case 2:
                    if (_boughtBundleData.highScoreLevel2 < discs)
                    {
                        _boughtBundleData.highScoreLevel2 = discs;
                        isNewBest = true;
                        FireEvent();
                    }
                    break;
                case 3:
                    if (_boughtBundleData.highScoreLevel3 < discs)
                    {
                        _boughtBundleData.highScoreLevel3 = discs;
                        isNewBest = true;
                        FireEvent();
                    }
                    break;
            }
            if (Statisctics.highestScore < discs)
            {
                Statisctics.highestScore = discs;
                Statisctics.highestScoreBundleID = _boughtBundleData.bundleId;
            }

            return isNewBest;
        }

        public int GetHighestScore()
        {
            return Statisctics.highestScore;
        }

        public string GetLastPlayedBundleID()
        {
            return LastPlayedBundleID;
        }

        public string GetLastBoughtBundleID()
        {
            return LastBoughtBundleID;
        }

        public string GetHighestScoreBundleID()
        {
            return Statisctics.highestScoreBundleID;
        }

        /// <summary>
        /// The name is stored in memory and in the profile data, sent with a callback that
        /// refreshes the top view, and then the full player data is sent.
        /// </summary>
        public void UpdateDisplayName(string displayName)
        {
            DisplayName = displayName;
            _playerProfileData.displayName = DisplayName;
            ServerConnection.Instance.SendUpdatePlayerName(DisplayName, UpdatePlayerNameResponse);
            SendUpdatePlayerData();
            FireEvent();
        }

        void UpdatePlayerNameResponse()
        {
            GUISystem.Instance.UpdateView("Top");
        }

        /// <summary>
        /// The result is handled by OnBundleRankLoaded, which updates the stored rank.
        /// </summary>
        public void CheckBundlesHighestRank( string bundleId )
        {
            ServerConnection.Instance.LoadOnlyMeLeaderBoardData(bundleId, OnBundleRankLoaded);
        }

        public void CheckBundlesHighestRank(string bundleId, ResultCallback callback)
        {
            ServerConnection.Instance.LoadOnlyMeLeaderBoardData(bundleId, callback);
        }

        /// <summary>
        /// Finds this user's row by id. highesRank is only raised when the loaded rank is larger,
        /// but the bundle is sent whenever it is listed.
        /// </summary>
        protected void OnBundleRankLoaded(object sender, bool isSuccess, object result)
        {
            List<LeaderboardEntry> list = (List<LeaderboardEntry>)result;

            LeaderboardEntry me = list.Find(le => le.UserId == ServerConnection.Instance.GamesparkUserId);

            if (me != null)
            {
                var _boughtBundleData = _boughtMusicBundles.Find(bmb => bmb.bundleId == me.BundleId);
                if (_boughtBundleData != null)
                {
                    if (_boughtBundleData.highesRank < me.Rank)
                    {
                        _boughtBundleData.highesRank = me.Rank;
                    }
                    SendUpdateBoughtBundle(me.BundleId);
                }
            }
        }

        /// <summary>
        /// Both the totals and the diff counters go up; the diffs go out with the next
        /// SendUpdatePlayerData. Bundle win and loss counts change only for a listed bundle, but
        /// the bundle is sent in any case.
        /// </summary>
        public void OnGameFinished(bool isWon, string bundleId)
        {
            Statisctics.totalH2HGamesCountDiff++;
            Statisctics.totalH2HGamesCount++;
            if (isWon)
            {
                Statisctics.totalH2HWonGamesCountDiff++;
                Statisctics.totalH2HWonGamesCount++;
            }
            else
            {
                Statisctics.totalH2HLostGamesCountDiff++;
                Statisctics.totalH2HLostGamesCount++;
            }

            var _boughtBundleData = _boughtMusicBundles.Find(b => b.bundleId == bundleId);
            if (_boughtBundleData != null)
            {
                if (isWon)
                {
                    _boughtBundleData.wonGamesCount++;
                }
                else
                {
                    _boughtBundleData.lostGamesCount++;
                }
            }

            SendUpdateBoughtBundle(bundleId);
        }

        /// <summary>
        /// Deletes cached track and artwork files that belong only to disallowed bundles. Tracks of
        /// every disallowed bundle are collected, tracks that also appear in any allowed bundle are
        /// taken out again, and the rest are deleted. A track in disallowed bundle A that is also
        /// in allowed bundle B is kept.
        /// </summary>
        protected void CheckPlayerBundles()
        {
            Dictionary<string, TrackData> songsToRemove = new Dictionary<string, TrackData>();

            foreach (var item in BoughtMusicBundles)
            {
                var _musicBundle = MELLENIAContentProvider.Instance.GetBundle(item.bundleId);
                if (_musicBundle == null)
                    continue;
                
                if (!_musicBundle.isAllowed)
                {
                    AddTracksToRemove(songsToRemove, _musicBundle);
                }
            }
            
            // This second pass has to follow the first so that sharing is decided against every
            // disallowed bundle at once.
            foreach (var item in BoughtMusicBundles)
            {
                var _musicBundle = MELLENIAContentProvider.Instance.GetBundle(item.bundleId);
                if (_musicBundle == null)
                    continue;
                
                
                if (_musicBundle.isAllowed)
                {
                    RemoveTracksFromToRemove(songsToRemove, _musicBundle);
                }

            }

            foreach (TrackData item in songsToRemove.Values)
            {
				MELLENIAContentProvider.Instance.Delete(item.code);
				MELLENIAContentProvider.Instance.Delete(item.albumArtworkCode);
            }
        }

        protected void AddTracksToRemove( Dictionary<string, TrackData> songsToRemove, MusicBundle musicBundle)
        {
            AddTracksToRemove( songsToRemove ,musicBundle.level1.tracks );
            AddTracksToRemove( songsToRemove ,musicBundle.level2.tracks );
            AddTracksToRemove( songsToRemove ,musicBundle.level3.tracks );
        }

        /// <summary>
        /// Keyed by track code, so a track shared by several bundles is collected only once.
        /// </summary>
        protected void AddTracksToRemove( Dictionary<string, TrackData> songsToRemove, List<TrackData> tracks)
        {
            for (int i = 0; i < tracks.Count; i++)
            {
                if (!songsToRemove.ContainsKey(tracks[i].code))
                {
                    songsToRemove.Add(tracks[i].code , tracks[i]);
                }
            }
        }

        protected void RemoveTracksFromToRemove( Dictionary<string, TrackData> songsToRemove, MusicBundle musicBundle)
        {
            RemoveTracksFromToRemove( songsToRemove ,musicBundle.level1.tracks );
            RemoveTracksFromToRemove( songsToRemove ,musicBundle.level2.tracks );
            RemoveTracksFromToRemove( songsToRemove ,musicBundle.level3.tracks );
        }

        protected void RemoveTracksFromToRemove( Dictionary<string, TrackData> songsToRemove, List<TrackData> tracks)
        {
            for (int i = 0; i < tracks.Count; i++)
            {
                if (songsToRemove.ContainsKey(tracks[i].code))
                {
                    songsToRemove.Remove(tracks[i].code);
                }
            }
        }




        /// <summary>
        /// Each tutorial setter changes one field and sends the full player data.
        /// </summary>
        public void SetTutorialVersion(int version)
		{
			TutorialData.TutorialVersion = version;
            SendUpdatePlayerData();
        }

		public void SetTutorialCheckpointComplete(bool completed)
		{
			TutorialData.TutorialCheckPointReached = completed;
            SendUpdatePlayerData();
		}

		public void SetTutorialBundle(string bundleID)
		{
			TutorialData.ChosenBundle = bundleID;
            SendUpdatePlayerData();
		}

		public void SetTutorialCompleted(bool completed)
		{
			TutorialData.TutorialCompleted = completed;
            SendUpdatePlayerData();
		}
        /// <summary>
        /// Adds the stars to the slot for the level (0, 1 or 2) and, for every level, to slots 3
        /// and 12. Three stars on level 2 add 3 to slots 1, 3 and 12; an unknown level still adds
        /// to 3 and 12.
        /// </summary>
        public void SendStarTotals(int level, int stars, string bundleID)
        {
            var boughtBundleData = _boughtMusicBundles.Find(b => b.bundleId == bundleID);
            if (boughtBundleData != null)
            {
                switch (level)
                {
                    case 1: boughtBundleData.challengeValues[0] += stars; break;
                    case 2: boughtBundleData.challengeValues[1] += stars; break;
                    case 3: boughtBundleData.challengeValues[2] += stars; break;
                }
                boughtBundleData.challengeValues[3] += stars;
				boughtBundleData.challengeValues[12] += stars;
                SendUpdateBoughtBundle(bundleID);
            }
        }

        /// <summary>
        /// Into a non-empty list only codes that are not already there are added; into an empty
        /// list every code is appended as given. An unknown level changes nothing, but the bundle
        /// is still sent.
        /// </summary>
        public void SendCompletedTrackList(List<string> tracks, int level, string bundleID)
        {
            var boughtBundleData = _boughtMusicBundles.Find(b => b.bundleId == bundleID);
            if (boughtBundleData != null)
            {
                switch (level)
                {
                    case 1:
                        if (boughtBundleData.tracksAnsweredLevel1.Count > 0 && tracks.Count > 0)
                        {
                            for (int i = 0; i < tracks.Count; i++)
                            {
                                if (!boughtBundleData.tracksAnsweredLevel1.Contains(t => t == tracks[i]))
                                {
                                    boughtBundleData.tracksAnsweredLevel1.Add(tracks[i]);
                                }
                            }
                        }
                        else
                        {
                            for (int i = 0; i < tracks.Count; i++)
                            {
                                boughtBundleData.tracksAnsweredLevel1.Add(tracks[i]);
                            }
                        }

                        break;

                    case 2:
                        if (boughtBundleData.tracksAnsweredLevel2.Count > 0 && tracks.Count > 0)
                        {
                            for (int i = 0; i < tracks.Count; i++)
                            {
                                if (!boughtBundleData.tracksAnsweredLevel2.Contains(t => t == tracks[i]))
                                {
                                    boughtBundleData.tracksAnsweredLevel2.Add(tracks[i]);
                                }
                            }
                        }
                        else
                        {
                            for (int i = 0; i < tracks.Count; i++)
                            {
                                boughtBundleData.tracksAnsweredLevel2.Add(tracks[i]);
                            }
                        }

                        break;
                    case 3:
                        if (boughtBundleData.tracksAnsweredLevel3.Count > 0 && tracks.Count > 0)
                        {
                            for (int i = 0; i < tracks.Count; i++)
                            {
                                if (!boughtBundleData.tracksAnsweredLevel3.Contains(t => t == tracks[i]))
                                {
                                    boughtBundleData.tracksAnsweredLevel3.Add(tracks[i]);
                                }
                            }
                        }
                        else
                        {
                            for (int i = 0; i < tracks.Count; i++)
                            {
                                boughtBundleData.tracksAnsweredLevel3.Add(tracks[i]);
                            }
                        }

                        break;
                }

                SendUpdateBoughtBundle(bundleID);
            }
        }

        /// <summary>
        /// Adds slots 4 to 11 of the local data one for one, and also adds local slots 5, 6 and 7
        /// into slots 13, 14 and 15.
        /// </summary>
        public void SendChallengeData(PlayerData localData, string bundleID)
        {
            var boughtBundleData = _boughtMusicBundles.Find(b => b.bundleId == bundleID);
            if (boughtBundleData != null)
            {
                boughtBundleData.challengeValues[4] += localData.challengeValues[4];
                boughtBundleData.challengeValues[5] += localData.challengeValues[5];
                boughtBundleData.challengeValues[6] += localData.challengeValues[6];
                boughtBundleData.challengeValues[7] += localData.challengeValues[7];
                boughtBundleData.challengeValues[8] += localData.challengeValues[8];
                boughtBundleData.challengeValues[9] += localData.challengeValues[9];
                boughtBundleData.challengeValues[10] += localData.challengeValues[10];
                boughtBundleData.challengeValues[11] += localData.challengeValues[11];

				boughtBundleData.challengeValues[13] += localData.challengeValues[5];
				boughtBundleData.challengeValues[14] += localData.challengeValues[6];
				boughtBundleData.challengeValues[15] += localData.challengeValues[7];

                SendUpdateBoughtBundle(bundleID);
            }
        }

        /// <summary>
        /// Overwrites the totals with the given values, zeroes the diffs, then sends the full
        /// player data.
        /// </summary>
        public void SetGameStatistics(int total, int won, int lost)
        {
            Statisctics.totalH2HGamesCountDiff = 0;
            Statisctics.totalH2HGamesCount = total;
            Statisctics.totalH2HWonGamesCountDiff = 0;
            Statisctics.totalH2HWonGamesCount = won;
            Statisctics.totalH2HLostGamesCountDiff = 0;
            Statisctics.totalH2HLostGamesCount = lost;

            SendUpdatePlayerData();
        }

		/// <summary>
		/// Activates every listed bundle and sets activeDue to the expiry as Unix seconds; an
		/// expiry one day after the epoch gives 86400. Nothing is sent or saved here.
		/// </summary>
		public void UnlockContent(DateTime _expirationDate)
		{
			foreach(var item in BoughtMusicBundles)
			{
				item.isActive = true;

				TimeSpan timeSpan = _expirationDate - new DateTime(1970, 1, 1, 0, 0, 0);
				item.activeDue = (int)timeSpan.TotalSeconds;
			}
		}

        /// <summary>
        /// An empty picture defaults to "profile_pic". "FB" loads the Facebook icon for FbId; any
        /// other value is loaded as a texture by that name.
        /// </summary>
        public void UpdateProfilePicture(AssetLoadingCallback<Texture2D> callback)
        {
            if (string.IsNullOrEmpty(ProfilePicture))
            {
                ProfilePicture = "profile_pic";
            }

            if (ProfilePicture == "FB")
            {
                MELLENIAContentProvider.Instance.LoadPlayerIcon(FbId, callback);
            }
            else
            {
				MELLENIAContentProvider.Instance.LoadTexture(ProfilePicture, callback);
            }
        }

        public int GetLevel()
        {
            return XPManager.Instance.GetLevel(XP);
        }

	    public void SetLastSODTDate(string dateString)
	    {
	        _playerProfileData.scriptData.GetClientData().LastSOTDDate = dateString;
            SendUpdatePlayerData();
	    }

	    public string GetLastSODTDate()
	    {
	        return _playerProfileData.scriptData.GetClientData().LastSOTDDate;
        }

        /// <summary>
        /// With no server data, energy starts at 10 with no stamp. Otherwise the points earned
        /// offline are credited up to the maximum. Example: maximum 5, value 2, stamp 700 seconds
        /// ago, 300-second interval gives floor(700/300)+1 = 3 points, which fills to 5 and clears
        /// the stamp. A stamp still in the future gives 0 points and is kept.
        /// </summary>
        void InitRestoreEnergy(EnergyData energy)
        {
            if (energy == null)
            {
                EnergyValue = 10;
                EnergyRestoreStamp = new DateTime();
            }
            else
            {
                EnergyValue = energy.energyValue;

            if (EnergyValue >= AppConstants.Instance.EnergyMaxValue)
                {
                    EnergyRestoreStamp = new DateTime();
                }
                else
                {
                    DateTime nextEnergyGain = new DateTime(1970, 1, 1, 0, 0, 0).AddSeconds(energy.nextRegenerationTime);

                    double deltaSeconds = (DateTime.UtcNow - nextEnergyGain).TotalSeconds;
                    // The stamp is when the first point came due, so one point is added on top of
                    // the whole intervals past it, as RestoreEnergy does.
                    int energyPoints = (int)Math.Floor(deltaSeconds / AppConstants.Instance.EnergyRestoreDeltaTime) + 1;
                    int clampedEnergyPoints = Math.Min(energyPoints, AppConstants.Instance.EnergyMaxValue - EnergyValue);
                    if (clampedEnergyPoints > 0)
                    {
                        EnergyValue += clampedEnergyPoints;
                        if (EnergyValue >= AppConstants.Instance.EnergyMaxValue)
                        {
                            EnergyRestoreStamp = default(DateTime);
                        }
                        else
                        {
                            // After crediting n offline points, the next gain is n intervals
                            // after the first stamp. Example: stamp T, 300 s intervals, 2 points
                            // credited gives T+600.
                            EnergyRestoreStamp = nextEnergyGain.AddSeconds(AppConstants.Instance.EnergyRestoreDeltaTime * clampedEnergyPoints);
                        }
                    }
                    else
                    {
                        EnergyRestoreStamp = nextEnergyGain;
                    }
                }
            }

            // Only a remaining stamp means a refill is due, so only then is the coroutine started.
            if (EnergyRestoreStamp != default(DateTime))
            {
                TryStartEnergyRegeneration();
            }
        }

        /// <summary>
        /// Deltas of 0 or less are ignored. The refill clock starts only when no stamp exists and
        /// the value drops below the maximum, with the stamp set one interval from now. The value
        /// is floored at 0, and listeners receive the negative delta.
        /// </summary>
        public void ReduceEnergy(int delta)
        {
            if (delta <= 0)
            {
                return;
            }
            
            EnergyValue -= delta;
            if (EnergyRestoreStamp == default(DateTime) && EnergyValue < AppConstants.Instance.EnergyMaxValue)
            {
                EnergyRestoreStamp = System.DateTime.UtcNow.AddSeconds(AppConstants.Instance.EnergyRestoreDeltaTime);
                TryStartEnergyRegeneration();
            }

            EnergyValue = (EnergyValue < 0) ? 0 : EnergyValue;

            OnEnergyChanged(-delta);
        }

        /// <summary>
        /// The value may go above the maximum, for example from a bought pack. Reaching the maximum
        /// clears the stamp, which makes RestoreEnergy stop.
        /// </summary>
        public void AdjustEnergy(int delta)
        {
            if (delta <= 0)
            {
                return;
            }
            
            EnergyValue += delta;
            if (EnergyRestoreStamp != default(DateTime) && EnergyValue >= AppConstants.Instance.EnergyMaxValue)
            {
                EnergyRestoreStamp = default(DateTime);
            }
            
            EnergyValue = (EnergyValue < 0) ? 0 : EnergyValue;

            OnEnergyChanged(delta);
        }

        /// <summary>
        /// Raises EvEnergyChanged, then builds EnergyData with the stamp in Unix seconds. The data
        /// is sent only when online, but it is always stored in the script data and saved locally.
        /// </summary>
        void OnEnergyChanged(int delta)
        {
            if (EvEnergyChanged != null)
            {
                EvEnergyChanged(delta);
            }

            int unixTimeStamp = (int)(EnergyRestoreStamp - new DateTime(1970, 1, 1, 0, 0, 0)).TotalSeconds;
            EnergyData data = new EnergyData
            {
                energyValue = EnergyValue,
                nextRegenerationTime = unixTimeStamp
            };

            if (AppModes.Instance.IsOnline)
            {
				ServerConnection.Instance.SendEnergyUpdate(data);
            }

            PlayerProfileExtensions.SetEnergy(_playerProfileData.scriptData, data);
            SaveProfileJson();
        }

        /// <summary>
        /// Non-null while the refill coroutine runs, so TryStartEnergyRegeneration starts at most
        /// one. RestoreEnergy clears it when it ends.
        /// </summary>
        Coroutine _energyRegenProcess = null;

        /// <summary>
        /// Checks every 0.5 seconds until the stamp has passed. It then credits one point plus one
        /// for each whole interval beyond the stamp, and keeps the leftover seconds so the next
        /// stamp stays on schedule. With a 300-second interval and 450 seconds past: 1 whole
        /// interval, 150 left over, 2 points, next stamp in 150 seconds.
        /// </summary>
        IEnumerator RestoreEnergy()
        {
            while (true)
            {
                if (EnergyValue >= AppConstants.Instance.EnergyMaxValue)
                {
                    _energyRegenProcess = null;
                    yield break;
                }
                
                if (System.DateTime.UtcNow < EnergyRestoreStamp)
                {
                    yield return new WaitForSeconds(0.5f);
                    continue;
                }

                double deltaSeconds = (System.DateTime.UtcNow - EnergyRestoreStamp).TotalSeconds;
                int energyPoints = (int)System.Math.Floor(deltaSeconds / AppConstants.Instance.EnergyRestoreDeltaTime);
                double secondsPassed = deltaSeconds - energyPoints * AppConstants.Instance.EnergyRestoreDeltaTime;

                energyPoints++;

                UnityEngine.Debug.Log("deltaSeconds  " + deltaSeconds);
                UnityEngine.Debug.Log("AppConstants.Instance.EnergyRestoreDeltaTime  " + AppConstants.Instance.EnergyRestoreDeltaTime);
                UnityEngine.Debug.Log("energyPoints  " + energyPoints);
                UnityEngine.Debug.Log("secondsPassed  " + secondsPassed);
                UnityEngine.Debug.Log("AppConstants.Instance.EnergyMaxValue  " + AppConstants.Instance.EnergyMaxValue);
                UnityEngine.Debug.Log("EnergyValue  " + EnergyValue);
                // The stamp is set before AdjustEnergy so that the data OnEnergyChanged sends
                // carries the new time. Near the maximum, only the room left is added.
                if (EnergyValue + energyPoints < AppConstants.Instance.EnergyMaxValue)
                {
                    EnergyRestoreStamp = System.DateTime.UtcNow.AddSeconds(AppConstants.Instance.EnergyRestoreDeltaTime - secondsPassed);
                }
                else
                {
                    EnergyRestoreStamp = default(DateTime);
                }
                UnityEngine.Debug.Log("EnergyRestoreStamp  " + EnergyRestoreStamp);
                if (EnergyValue + energyPoints < AppConstants.Instance.EnergyMaxValue)
                {
                    AdjustEnergy(energyPoints);
                }
                else
                {
                    AdjustEnergy(AppConstants.Instance.EnergyMaxValue - EnergyValue);
                }
            }
        }

        public void TryStartEnergyRegeneration()
        {
            if (_energyRegenProcess == null)
            {
                _energyRegenProcess = CoroutineHelper.StartCorotine(RestoreEnergy());
            }
        }

        /// <summary>
        /// A subscriber can always play; anyone else needs at least the bundle's energy cost.
        /// </summary>
        public bool HasEnoughEnergyToPlay(MusicBundle bundle)
        {
			return (Subscribed || (EnergyValue >= bundle.energy));
        }

        /// <summary>
        /// The energy value at the end of the previous Init, which EndOfflineCalculations compares
        /// with the value before the next one.
        /// </summary>
        private int _startOnlineCount = 0;

        void InitOfflineEnergyCalculations()
        {
            _startOnlineCount = EnergyValue;
        }

        /// <summary>
        /// A positive difference adds energy and a negative one reduces it. A difference of 0 still
        /// raises EvEnergyChanged(0) so listeners refresh.
        /// </summary>
        void EndOfflineCalculations(int lastValue)
        {
            int delta = lastValue - _startOnlineCount;
            if (delta > 0)
            {
                AdjustEnergy(delta);
            }
            else
            {
                if (delta < 0)
                {
                    ReduceEnergy(-delta);
                }
                else
                {
                    if (EvEnergyChanged != null)
                    {
                        EvEnergyChanged(0);
                    }
                }
            }
        }

        /// <summary>
        /// Pays the Facebook login reward once. The client data flag guards it and is sent with the
        /// full player data.
        /// </summary>
        public void CheckLoginRewards()
        {
            if (SocialProvider.Instance.IsLoggedInFacebook &&
                !_playerProfileData.scriptData.GetClientData().FacebookLoginRewardReceived)
            {
                AdjustCoins(AppConstants.Instance.LoginFacebookReward, "social");
                _playerProfileData.scriptData.GetClientData().FacebookLoginRewardReceived = true;
                SendUpdatePlayerData();
            }
        }
        
        /// <summary>
        /// Only the first call changes the flag and sends the player data.
        /// </summary>
        public void SetupPushNotesIfNotSetup()
        {
            if (!PushNotificationsSetup)
            {
                PushNotificationsSetup = true;
                SendUpdatePlayerData();
            }
        }

        /// <summary>
        /// Marks notifications as set up and switches all four settings to the value of activate,
        /// then sends both the settings and the player data.
        /// </summary>
        public void OnPushNotificationsSetup(bool activate)
        {
            PushNotificationsSetup = true;
            PushNoteSettings.songOfTheDay = PushNoteSettings.newSongPacks = PushNoteSettings.challengeReceived = PushNoteSettings.friendRequestReceived = activate;
            SendUpdatePlayerPushNoteSettings();
            SendUpdatePlayerData();
        }
    }

}
