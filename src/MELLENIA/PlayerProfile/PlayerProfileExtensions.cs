/*
 * Adds chaining helpers over profile data objects, plus two serializable records used for friend
 * features. Coins map to currency1, disks to currency2 and XP to currencies.xp, so callers use
 * game terms without knowing the backing field names. Each setter changes the passed object in
 * place and returns that same instance, so calls can be chained, e.g.
 * data.SetCoins(10).SetDisks(2). FriendRequest converts into PlayerData for code that expects a
 * player record.
 */
using System;
using System.Collections.Generic;
using GameSparks.Api.Requests;
using UnityEngine;

using Facebook.MiniJSON;
using MELLENIA.BackendConnection;
using MELLENIA.Callbacks;
using MELLENIA.Utils;
using MELLENIA.GUI;
using MELLENIA.Gameplay;
using MELLENIA.Analytics;
using GameSparks.Core;
using GameSparks.RT;

namespace MELLENIA.PlayerProfile
{
    [Serializable]
    public class RechallengeList
    {
        /// <summary>
        /// Serializable wrapper, so the friend list can be stored or parsed as a single object with
        /// one list field.
        /// </summary>
        public List<PlayerFriend> list;
    }
    
    [Serializable]
    public class FriendRequest
    {
        public string uid;
        public string displayName;
        public string fbId;
        public string profilePicture;
        public string requestId;

        /// <summary>
        /// Builds a PlayerData from the request's fields. twId is set empty and requestId is not
        /// carried over, so keep the request id separately if it is needed later.
        /// </summary>
        public PlayerData GetPlayerData()
        {
            return new PlayerData()
            {
                displayName = displayName,
                fbId = fbId,
                twId = string.Empty,
                uid = uid,
                profilePicture = profilePicture
            };
        }

    }
    
    public static class PlayerProfileExtensions
    {
        public static int GetCoins(this PlayerProfileData data)
        {
            return data.currency1;
        }
        
        public static PlayerProfileData SetCoins(this PlayerProfileData data, int value)
        {
            // Writes straight into the passed object without making a copy, so every holder of
            // this reference sees the new coin count.
            data.currency1 = value;
            return data;
        }

        public static int GetXP(this PlayerProfileData data)
        {
            return data.currencies.xp;
        }
        
        public static PlayerProfileData SetXP(this PlayerProfileData data, int value)
        {
            // Reaches through currencies, which must be non-null or this line throws
            // NullReferenceException.
            data.currencies.xp = value;
            return data;
        }

        public static PlayerProfileData SetLastBundleID(this PlayerProfileData data, string bundleID)
        {
            data.lastPlayedBundleID = bundleID;
            return data;
        }
        public static PlayerProfileData SetLastBoughtBundleID(this PlayerProfileData data, string bundleID)
        {
            data.lastBoughtBundleID = bundleID;
            return data;
        }

        public static int GetDisks(this PlayerProfileData data)
        {
            return data.currency2;
        }

        public static PlayerProfileData SetDisks(this PlayerProfileData data, int value)
        {
            data.currency2 = value;
            return data;
        }

        /// <summary>
        /// Energy, client data and push settings live on the script data object rather than on the
        /// profile data, so these helpers extend a different type.
        /// </summary>
        public static EnergyData GetEnergy(this PlayerProfileScriptData data)
        {
            return data.energy;
        }

        public static PlayerProfileScriptData SetEnergy(this PlayerProfileScriptData data, EnergyData value)
        {
            data.energy = value;
            return data;
        } 

        public static string GetLastBundleID(this PlayerProfileData data)
        {
            return data.lastPlayedBundleID;
        }

        public static string GetLastBoughtBundleID(this PlayerProfileData data)
        {
            return data.lastBoughtBundleID;
        }

        public static ClientData GetClientData(this PlayerProfileScriptData data)
        {
            return data.clientData;
        }

        public static PlayerProfileScriptData SetClientData(this PlayerProfileScriptData data, ClientData value)
        {
            data.clientData = value;
            return data;
        }

        public static PushNotificationSettings GetPushNoteSettings(this PlayerProfileScriptData data)
        {
            return data.pushNoteSettings;
        }

        public static PlayerProfileScriptData SetPushNoteSettings(this PlayerProfileScriptData data, PushNotificationSettings pushNotes)
        {
            data.pushNoteSettings = pushNotes;
            return data;
        }
    }
}
