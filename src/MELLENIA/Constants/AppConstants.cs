/*
 * Receives the app's remote settings and exposes them as fields on a singleton. The serializable
 * classes mirror the response shape: a request id with scriptData.settings inside. Init copies
 * settings field by field into AppConstants, converting some types and renaming many fields on the
 * way. After the copy, IsInited turns true and EvAppConstantsInited fires once per Init call.
 * Fields with initializers hold their defaults only until Init runs; a few, such as the quest
 * amount and the profile text limits, are never touched by Init.
 */
using UnityEngine;
using MELLENIA.Utils;
using MELLENIA.Callbacks;
using System;

namespace MELLENIA.Constants
{
	/// <summary>
	/// Top-level response object; Init is passed its scriptData, not this object.
	/// </summary>
	[Serializable]
	public class AppContantsData
	{
		public int requestId;
		public AppContantScriptsData scriptData;
	}

	[Serializable]
	public class AppContantScriptsData
	{
		/// <summary>
		/// Init reads every value through this reference, so a null settings throws before IsInited
		/// is set.
		/// </summary>
		public OptimizedContantScriptsData settings;
	}

	[Serializable]
	public class OptimizedContantScriptsData
	{
		//PostPrice
		public int fbPostPriceKey;
		public int twPostPriceKey;
		//Achievements
		public int circleAnimationSpeedFactor;
		public int circleAnimationMaxAngleDifference;
		//Advertisement
		public int advertisementSwitchTime;
		public int minAdvertisementShowTime;
		//Challenges
		public int ChallengesTimeDelay;
		public int maxCacheSize;
		public int gamesInMyGames;
		public int disksPerQuestion;
        public int challengesCount;
		public int leaderBoardRequestUsersCount;
		public int nudgeDeltaTime;
		/// <summary>
		/// The only settings field with an initializer; it keeps this value only when
		/// deserialization leaves the field untouched.
		/// </summary>
		public int cacheLifetime =  86400; 
		public string FBInviteURL;
		public string FBInviteImage;
		public float gameCoinsPercentage;
		public string applink_ios;
		public string applink_google;
		public string applink_amazon;
		public string FBPostImage;
		public string FBGameGroupID;
		public string FBpostScoreImage;
		public string FBGameGroupLink;
		public string FBPostBaseURL;
		public int TWGameGroupFollowedReward;
		public int FBGameGroupLikedReward;
		public int VideoRewardCoins;		
		public int ComboRightMinCount;
		public float ComboRightFactor;
		public int ComboFastMinCount;
		public float ComboFastFactor;
		public int ComboFastAnswerTime;
        public int EnergyMaxValue;
		public int EnergyRestoreDeltaTime;
		public int LittleEnergyCount;
		public int LargeEnergyCount;
		public int LittleEnergyPrice;
		public int VideoEnergyCount;
		public int LargeEnergyPrice;
		public int QuestsReward;
		public string GUISkinShortCodeIOS;
		public string GUISkinShortCodeAndroid;
		public int LoginFacebookReward;
		public int LoginMailReward;
		public string AboutGameLink;
		/// <summary>
		/// Copied into CanShowAndroidAdBaners; the Key suffix is not part of the target name.
		/// </summary>
		public bool CanShowAndroidAdBanersKey;
        public int RewardedVideoTimeout;
		public bool CanShowNetworkErrors;
        public int popRemoveWrongAnswerLargeCount;
        public int popRemoveWrongAnswerLargePrice;
        public int popRemoveWrongAnswerLittleCount;
        public int popRemoveWrongAnswerLittlePrice;
        public int popReplaceCurrentLargeCount;
        public int popReplaceCurrentLargePrice;
        public int popReplaceCurrentLittleCount;
        public int popReplaceCurrentLittlePrice;
        public int popReplayTrackLargeCount;
        public int popReplayTrackLargePrice;
        public int popReplayTrackLittleCount;
        public int popReplayTrackLittlePrice;
        public string internalAdsImageURL;
        public string internalAdsTransitionURL;
        public string musicKitDeveloperToken;
        public string musicKitAffiliateToken;
        public string musicKitCampaignToken;
	}

	/// <summary>
	/// Singleton whose public fields are read by the rest of the app; most start at zero or null
	/// until Init.
	/// </summary>
	public class AppConstants : Singleton<AppConstants>
	{
        public bool IsInited { get; private set; }

        /// <summary>
        /// Fires at the end of each Init; subscribers added later miss it and should check
        /// IsInited.
        /// </summary>
        public event SimpleCallback EvAppConstantsInited;

        public bool CanShowAndroidAdBaners;

        public int EnergyMaxValue;
		public int EnergyRestoreDeltaTime;

		public int ChallengesTimeDelay;
		public string AboutGameLink;
		public bool CanShowErrors;

		/// <summary>
		/// Defaults from here on apply only before Init. Init replaces each mapped one, so a value
		/// missing from the response arrives as 0, false or null and overwrites the default.
		/// </summary>
		public int VideoRewardCoins  = 100;
		public int LoginFacebookReward  = 150;
		public int LoginMailReward  = 50;
        public int RewardedVideoTimeout = 3600;

		#region Bundles
		public int GamesInMyGames;
		public int CacheLifetime;
		public int MaxCacheSize;
		public string FBPostBaseURL ;

		private int _discsCountPerQuestion;
		/// <summary>
		/// Init writes the backing field directly, bypassing this setter.
		/// </summary>
		public int DiscsCountPerQuestion
		{
			get { return _discsCountPerQuestion; }
			set { _discsCountPerQuestion = value; }
		}

		/// <summary>
		/// Stored as a long here, filled from an int setting.
		/// </summary>
		public long ChallengesCount;
		public int LeaderBoardsEntryCount;

		public int NudgeDeltaTime;
		#endregion

		#region Economics
		/// <summary>
		/// Init always sets this to false; no setting feeds it.
		/// </summary>
		public bool IsSandboxPurchases;
		public float GameCoinsPercentage;
		public int TWPostPrice;
		public int VideoEnergyCount;

		public int LittleEnergyCount;
		public int LargeEnergyCount;

		public int LittleEnergyPrice;
		public int LargeEnergyPrice;
		public int FBPostPrice;

		#endregion

		public string FBInviteURL ;
		public string FBInviteImage ;
		public string FBPostImage;
		public string FBGameGroupID;
		public string FBpostScoreImage;
		public string FBGameGroupLink;
		public string AppLink_google;
		public string AppLink_ios;
		public string AppLink_amazon;

        public int RemoveWrongAnswerLargeCount;
        public int RemoveWrongAnswerLargePrice;
        public int RemoveWrongAnswerLittleCount;
        public int RemoveWrongAnswerLittlePrice;
        public int ReplaceCurrentLargeCount;
        public int ReplaceCurrentLargePrice;
        public int ReplaceCurrentLittleCount;
        public int ReplaceCurrentLittlePrice;
        public int ReplayTrackLargeCount;
        public int ReplayTrackLargePrice;
        public int ReplayTrackLittleCount;
        public int ReplayTrackLittlePrice;
        public string InternalAdsImageURL;
        public string InternalAdsTransitionURL;
        public string MusicKitDeveloperToken;
        public string MusicKitAffiliateToken;
        public string MusicKitCampaignToken;

        // Achievements
        public float CircleAnimationSpeedFactor = 0.2f;
		public float CircleAnimationMaxAngleDifference = 90;

		// Advertisements
		public float AdvertisementSwitchTime = 30;
		public float MinAdvertisementShowTime = 4;

		//Combo
		public int ComboRightMinCount = 3;
		public float ComboRightFactor = 0.01f;
		public int ComboFastMinCount = 3;
		public float ComboFastFactor = 0.02f;
		public float ComboFastAnswerTime = 2f;

		//Quests
		public int QuestsAmount = 3;
		public int QuestsReward = 10;

		//Error views
		public int FBGameGroupLikedReward = 50;

		//EditProfile
		public int MaxSymbolsCountForDisplayName = 16;
		public int MinSymbolsCountForDisplayName = 3;
		public int MaxSymbolsCountForPassword = 32;
		public int MinSymbolsCountForPassword = 6;
		public int MaxSymbolsCountForEmail = 100;
		public int MaxSymbolsCountForConfirmationCode = 100;

		public string GUISkinShortCodeIOS = "guiSkin_default_ios";
		/// <summary>
		/// Filled from settings.GUISkinShortCodeAndroid in Init.
		/// </summary>
		public string GUISkinShortCodeIAndroid = "guiSkin_default_android";


		public int TWGameGroupFollowedReward = 50;

		/// <summary>
		/// Call with the scriptData of the settings response. It can be called again; each call
		/// recopies all values and fires the event again.
		/// </summary>
		public void Init(AppContantScriptsData data)
		{
			// Reset on every Init, whatever it held before.
			IsSandboxPurchases = false;
			// A null or empty URL from the server falls back to the fixed URL below.
			FBPostBaseURL = data.settings.FBPostBaseURL;
			if (string.IsNullOrEmpty(FBPostBaseURL))
			{
				FBPostBaseURL = "http://www.stars-host.example/starsGet.php";
			}

            // The pop settings map to fields without the pop prefix.
            RemoveWrongAnswerLargeCount = data.settings.popRemoveWrongAnswerLargeCount;
            RemoveWrongAnswerLargePrice = data.settings.popRemoveWrongAnswerLargePrice;
            RemoveWrongAnswerLittleCount = data.settings.popRemoveWrongAnswerLittleCount;
            RemoveWrongAnswerLittlePrice = data.settings.popRemoveWrongAnswerLittlePrice;
            ReplaceCurrentLargeCount = data.settings.popReplaceCurrentLargeCount;
            ReplaceCurrentLargePrice = data.settings.popReplaceCurrentLargePrice;
            ReplaceCurrentLittleCount = data.settings.popReplaceCurrentLittleCount;
            ReplaceCurrentLittlePrice = data.settings.popReplaceCurrentLittlePrice;
            ReplayTrackLargeCount = data.settings.popReplayTrackLargeCount;
            ReplayTrackLargePrice = data.settings.popReplayTrackLargePrice;
            ReplayTrackLittleCount = data.settings.popReplayTrackLittleCount;
            ReplayTrackLittlePrice = data.settings.popReplayTrackLittlePrice;

			ChallengesTimeDelay = data.settings.ChallengesTimeDelay;
			// The settings name CanShowNetworkErrors lands in CanShowErrors.
			CanShowErrors = data.settings.CanShowNetworkErrors;
			CacheLifetime = data.settings.cacheLifetime;
			MaxCacheSize = data.settings.maxCacheSize;
			GamesInMyGames = data.settings.gamesInMyGames;
			_discsCountPerQuestion = data.settings.disksPerQuestion;
            // Widened from int to long.
            ChallengesCount = data.settings.challengesCount;
			LeaderBoardsEntryCount = data.settings.leaderBoardRequestUsersCount;
			NudgeDeltaTime = data.settings.nudgeDeltaTime;
			
			TWGameGroupFollowedReward = data.settings.TWGameGroupFollowedReward;
			FBGameGroupLikedReward = data.settings.FBGameGroupLikedReward;
			
			// fbPostPriceKey and twPostPriceKey become FBPostPrice and TWPostPrice.
			FBPostPrice = data.settings.fbPostPriceKey;
			TWPostPrice = data.settings.twPostPriceKey;
			GameCoinsPercentage = data.settings.gameCoinsPercentage;
			FBInviteURL = data.settings.FBInviteURL;
			AppLink_ios = data.settings.applink_ios;
			AppLink_google = data.settings.applink_google;
			AppLink_amazon = data.settings.applink_amazon;
			FBInviteImage = data.settings.FBInviteImage;
			FBPostImage = data.settings.FBPostImage;
			FBGameGroupID = data.settings.FBGameGroupID;
			FBpostScoreImage = data.settings.FBpostScoreImage;
			FBGameGroupLink = data.settings.FBGameGroupLink;
			VideoRewardCoins = data.settings.VideoRewardCoins;
			CircleAnimationSpeedFactor = data.settings.circleAnimationSpeedFactor;
			CircleAnimationMaxAngleDifference = data.settings.circleAnimationMaxAngleDifference;
			// advertisementSwitchTime and minAdvertisementShowTime arrive as ints, so the 30 and 4
			// defaults can only be replaced by whole numbers.
			AdvertisementSwitchTime = data.settings.advertisementSwitchTime;
			MinAdvertisementShowTime = data.settings.minAdvertisementShowTime;
			ComboRightFactor = data.settings.ComboRightFactor;
			ComboRightMinCount = data.settings.ComboRightMinCount;
			ComboFastFactor = data.settings.ComboFastFactor;
			ComboFastMinCount = data.settings.ComboFastMinCount;
			// ComboFastAnswerTime is a float here but an int in settings; for example, 2 arrives
			// as 2.0f.
			ComboFastAnswerTime = data.settings.ComboFastAnswerTime;
			EnergyMaxValue = data.settings.EnergyMaxValue;
			EnergyRestoreDeltaTime = data.settings.EnergyRestoreDeltaTime;
			VideoEnergyCount = data.settings.VideoEnergyCount;
			LittleEnergyCount = data.settings.LittleEnergyCount;
			LargeEnergyCount = data.settings.LargeEnergyCount;
			LittleEnergyPrice = data.settings.LittleEnergyPrice;
			LargeEnergyPrice = data.settings.LargeEnergyPrice;
			QuestsReward = data.settings.QuestsReward;
			GUISkinShortCodeIOS = data.settings.GUISkinShortCodeIOS;
			GUISkinShortCodeIAndroid = data.settings.GUISkinShortCodeAndroid;
			LoginFacebookReward = data.settings.LoginFacebookReward;
			LoginMailReward = data.settings.LoginMailReward;
			AboutGameLink = data.settings.AboutGameLink;
			CanShowAndroidAdBaners = data.settings.CanShowAndroidAdBanersKey;
            RewardedVideoTimeout = data.settings.RewardedVideoTimeout;
            InternalAdsImageURL = data.settings.internalAdsImageURL;
            InternalAdsTransitionURL = data.settings.internalAdsTransitionURL;
            MusicKitDeveloperToken = data.settings.musicKitDeveloperToken;
            MusicKitAffiliateToken = data.settings.musicKitAffiliateToken;
            MusicKitCampaignToken = data.settings.musicKitCampaignToken;

            // Runs only after every copy succeeds; an exception from a null data or settings ends
            // Init before IsInited is set.
            OnInited();
		}

        private void OnInited()
        {
            IsInited = true;
            // Copying the delegate to a local before the null check means a subscriber removed in
            // between can't leave the call on a null reference.
            SimpleCallback callback = EvAppConstantsInited;
            if (callback != null)
            {
                callback();
            }
        }
	}
}
