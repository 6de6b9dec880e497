/*
 * Serializable shapes for the player profile as stored locally and exchanged with the backend: the
 * top-level PlayerProfileData, its script data with client data, statistics, tutorial and
 * notification settings, friends, tracks, challenges and progress per bundle. Most types are plain
 * fields with no behaviour. PlayerFriend provides a shared built-in friend entry, several types
 * convert themselves to PlayerData, and BoughtBundleData converts to and from GameSparks data.
 * PlayerProfile.Init reads these types, and SendUpdatePlayerData writes ClientData back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MELLENIA.Constants;
using MELLENIA.Gameplay;
using MELLENIA.Utils;
using Jalrarex;
using GameSparks.Api.Messages;
using GameSparks.Core;
using UnityEngine;
using UnityEngine.UI;
using MELLENIA.Cache;

namespace MELLENIA.PlayerProfile
{
    [System.Serializable]
    public class PlayerProfileData
    {
        /// <summary>
        /// PlayerProfile.Init checks this: once a profile is set, only data with this flag can
        /// replace it.
        /// </summary>
        public bool isRealProfile;
        public int currency1;
        public int currency2;
        public Currencies currencies;

        [System.Serializable]
        public struct Currencies
        {
            public int xp;
        }

        public string profilePicture;
        public string displayName;
        public PlayerProfileScriptData scriptData;
        public string userId;

        public List<object> virtualGoods;

        public string FbId;
        public string TwId;

        public string city;
        public string country;
        public string lastPlayedBundleID;
        public string lastBoughtBundleID;
    }

    [Serializable]
    public class PushNotificationSettings
    {
        public bool songOfTheDay;
        public bool challengeReceived;
        public bool newSongPacks;
        public bool friendRequestReceived;
    }

    [Serializable]
    public class PlayerProfileScriptData
    {
        public const string ClientDataKey = "clientData";

        public List<BoughtBundleData> bundles;
        public ClientData clientData;
        public EnergyData energy;
        public string languageKey;
        public string pwd;
        public string userName;
        public PushNotificationSettings pushNoteSettings;
    }

    [Serializable]
    public class PlayerProfileStatisctics
    {
        public int highestScore = 0;
        public string highestScoreBundleID;
        public int totalH2HGamesCount = 0;
        /// <summary>
        /// Each Diff counter counts games since the last SendUpdatePlayerData, which zeroes it
        /// after sending; the matching total keeps growing.
        /// </summary>
        public int totalH2HGamesCountDiff = 0;
        public int totalH2HWonGamesCount = 0;
        public int totalH2HWonGamesCountDiff = 0;
        public int totalH2HLostGamesCount = 0;
        public int totalH2HLostGamesCountDiff = 0;
    }

    [Serializable]
    public class TutorialData
    {
        public int TutorialVersion = 0;

        // it means that completed tutorial level was saved to server
        public bool TutorialCheckPointReached = false;

        public string ChosenBundle;

        // means that tutorial was skipped by user or completed
        public bool TutorialCompleted = false;
    }

    [Serializable]
    public class ClientData
    {
        //THIS PART CONTAINS DATA THAT SHOULD PERSIST BETWEEN APP SESSIONS
        public List<PlayerTrack> myMusicTracks;
        /// <summary>
        /// When this list is non-empty, PlayerProfile.Init uses it instead of the bundles in the
        /// script data.
        /// </summary>
        public List<BoughtBundleData> myBundles;
        public PlayerProfileStatisctics statisctics;
        public string DisplayName;
        public string ProfilePicture;
        public bool LikedFB;
        public bool TutorialPackReceived = false;
        public bool FacebookLoginRewardReceived = false;
        public string LastSOTDDate;
        public string UserName;
        public string UserId;
        public string Fbid;
        public int XP;
        public TutorialData TutorialData;
        /// <summary>
        /// Unix seconds. 0 means no rating request has been recorded.
        /// </summary>
        public int lastRequestedRating = 0;
        public string LastPlayedBundleID;
        public string LastBoughtBundleID;
        //Session cleared data below:
        public string appleMusicPlaylistUUID;
        public bool pushNotificationsSetup = false;

        public PlayerData GetPlayerData()
        {
            PlayerData playerData = new PlayerData
            {
                displayName = DisplayName,
                fbId = Fbid,
                twId = String.Empty,
                uid = UserId,
                profilePicture = ProfilePicture
            };

            return playerData;
        }
    }

    [Serializable]
    public class OtherPlayerResponseData
    {
        public List<BoughtBundleData> bundles;
        public ClientData profile;
    }

    [Serializable]
    public class PlayerFriend
    {
        public string DisplayName;
        public string FacebookId;
        public string TwitterId;
        public string UserId;
        public string ProfilePicture;
        public int GamesPlayed;
        public string country;
        public bool removable;
        public bool online;
        public int XP;
        
        /// <summary>
        /// Built on first access and shared afterwards, so every caller gets the same object and a
        /// change made through one reference is seen through all of them.
        /// </summary>
        static PlayerFriend _moozzo = null;
        public static PlayerFriend Moozzo
        {
            get
            {
                if (_moozzo == null)
                {
                    var data = PlayerData.Moozzo;
                    _moozzo = new PlayerFriend
                    {
                        UserId = data.uid, 
                        FacebookId = data.fbId, 
                        TwitterId = data.twId, 
                        DisplayName = data.displayName, 
                        ProfilePicture = data.profilePicture,
                        online = false,
                        country = null,
                        GamesPlayed = 0,
                        removable = false,
                        XP = 360062
                    };
                }

                return _moozzo;
            }
        }

        /// <summary>
        /// Decided by PlayerData.IsMoozzoUid on UserId rather than by object identity, so a copy
        /// received from the backend also counts.
        /// </summary>
        public bool IsMoozzo { get { return PlayerData.IsMoozzoUid(this.UserId); } }

        public PlayerData GetPlayerData()
        {
            PlayerData playerData = new PlayerData
            {
                displayName = DisplayName,
                fbId = FacebookId,
                twId = TwitterId,
                uid = UserId,
                profilePicture = ProfilePicture
            };

            return playerData;
        }

        /// <summary>
        /// Only the name, id and picture are filled in. online stays false, GamesPlayed stays 0 and
        /// removable stays false.
        /// </summary>
        public static PlayerFriend FromFbUser(MELLENIA.Social.FbUser fbUser)
        {
            var friend = new PlayerFriend
            {
                DisplayName = fbUser.name,
                FacebookId = fbUser.id,
                ProfilePicture = fbUser.PictureUrl
            };

            return friend;
        }
    }

    [Serializable]
    public class FoundFriend
    {
        public string uid;
        public string displayName;
        public string fbId;
        public string userName;
        public string avatar;

        public PlayerData GetPlayerData()
        {
            PlayerData playerData = new PlayerData
            {
                displayName = displayName,
                fbId = fbId,
                uid = uid,
                profilePicture = avatar
            };

            return playerData;
        }
    }

    [Serializable]
    public class PlayerLevelData
    {
        public int level;
        public int xp;
    }

    [Serializable]
    public class PlayerTrack
    {
        public string uniqueId;
        public string code;
        public bool isFavorite;
        public string bundleId;
    }

    [Serializable]
    public class Challenge
    {
        public string challengeID;

        public int difficulty;

        public int type;

        public string title;
        public ChallengeMedal bronzeMedal;
        public ChallengeMedal silverMedal;
        public ChallengeMedal goldMedal;
    }
    [Serializable]
    public class ChallengeMedal
    {
        public string description;

        public int target;

        public int reward;
    }

    [Serializable]
    public class BoughtBundleData
    {
        public string bundleId;
        public bool isActive;
        public bool isBought;
        public int activeDue;
        public int starsLevel1;
        public int starsLevel2;
        public int starsLevel3;
        public int highScoreLevel1;
        public int highScoreLevel2;
        public int highScoreLevel3;
        public long highesRank;
        public int wonGamesCount;
        public int lostGamesCount;
        public List<string> tracksAnsweredLevel1;
        public List<string> tracksAnsweredLevel2;
        public List<string> tracksAnsweredLevel3;
        /// <summary>
        /// Sixteen slots filled by PlayerProfile: SendStarTotals adds to slots 0 to 3 and 12, and
        /// SendChallengeData adds to slots 4 to 11 and 13 to 15.
        /// </summary>
        public int[] challengeValues;

        /// <summary>
        /// Starts with empty lists and a zeroed array of 16, so PlayerProfile can add to them
        /// without null checks.
        /// </summary>
        public BoughtBundleData()
        {
            tracksAnsweredLevel1 = new List<string>();
            tracksAnsweredLevel2 = new List<string>();
            tracksAnsweredLevel3 = new List<string>();
            challengeValues = new int[16];
        }

        public BoughtBundleData(MusicBundle bundle)
            : this()
        {
            bundleId = bundle.bundleId;
        }

        /// <summary>
        /// Missing keys fall back to zero, false or empty values. This constructor does not chain
        /// to this(), and challengeValues is not read, so it starts at 16 zeros.
        /// </summary>
        public BoughtBundleData(GSData data)
        {
            bundleId = data.GetString("bundleId") ?? string.Empty;
            isActive = data.GetBoolean("isActive") ?? false;
            isBought = data.GetBoolean("isBought") ?? false;
            activeDue = data.GetInt("activeDue") ?? 0;
            starsLevel1 = data.GetInt("starsLevel1") ?? 0;
            starsLevel2 = data.GetInt("starsLevel2") ?? 0;
            starsLevel3 = data.GetInt("starsLevel3") ?? 0;
            highScoreLevel1 = data.GetInt("highScoreLevel1") ?? 0;
            highScoreLevel2 = data.GetInt("highScoreLevel2") ?? 0;
            highScoreLevel3 = data.GetInt("highScoreLevel3") ?? 0;
            highesRank = data.GetNumber("highesRank") ?? 0;
            wonGamesCount = data.GetInt("wonGamesCount") ?? 0;
            lostGamesCount = data.GetInt("lostGamesCount") ?? 0;
            tracksAnsweredLevel1 = data.GetStringList("tracksAnsweredLevel1") ?? new List<string>();
            tracksAnsweredLevel2 = data.GetStringList("tracksAnsweredLevel2") ?? new List<string>();
            tracksAnsweredLevel3 = data.GetStringList("tracksAnsweredLevel3") ?? new List<string>();
            challengeValues = new int[16];
        }

        /// <summary>
        /// activeDue is in Unix seconds, and 0 or less means no expiry, given as DateTime.MaxValue.
        /// A value of 3600 gives one hour after the epoch.
        /// </summary>
        public DateTime ExpirationDate { get { return activeDue > 0 ? new DateTime(1970, 1, 1, 0, 0, 0).AddSeconds(activeDue) : DateTime.MaxValue; } }

        /// <summary>
        /// Writes every field under the same keys the GSData constructor reads, plus
        /// challengeValues, which that constructor does not read back.
        /// </summary>
        public GSRequestData ToGSRequestData()
        {
            GSRequestData requestData = new GSRequestData();

            requestData = requestData.AddString("bundleId", bundleId)
                      .AddBoolean("isActive", isActive)
                      .AddBoolean("isBought", isBought)
                      .AddNumber("activeDue", activeDue)
                      .AddNumber("starsLevel1", starsLevel1)
                      .AddNumber("starsLevel2", starsLevel2)
                      .AddNumber("starsLevel3", starsLevel3)
                      .AddNumber("highScoreLevel1", highScoreLevel1)
                      .AddNumber("highScoreLevel2", highScoreLevel2)
                      .AddNumber("highScoreLevel3", highScoreLevel3)
                      .AddNumber("highesRank", highesRank)
                      .AddNumber("wonGamesCount", wonGamesCount)
                      .AddNumber("lostGamesCount", lostGamesCount)
                      .AddStringList("tracksAnsweredLevel1", tracksAnsweredLevel1)
                      .AddStringList("tracksAnsweredLevel2", tracksAnsweredLevel2)
                      .AddStringList("tracksAnsweredLevel3", tracksAnsweredLevel3)
                      .AddNumberList("challengeValues", challengeValues.ToList())
                      ;

            return requestData;
        }

        /// <summary>
        /// Any level other than 1, 2 or 3 gives null.
        /// </summary>
        public List<string> GetTracksAnsweredForLevel(int level)
        {
            switch (level)
            {
                case 1: return tracksAnsweredLevel1;
                case 2: return tracksAnsweredLevel2;
                case 3: return tracksAnsweredLevel3;
            }

            return null;
        }
    }
}
