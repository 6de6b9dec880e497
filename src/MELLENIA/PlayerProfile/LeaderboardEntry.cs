/*
 * Holds one leaderboard row as plain fields and converts it to PlayerData. ToString leaves out
 * BundleId and ProfilePicture.
 */
using System;
using MELLENIA.Gameplay;

namespace MELLENIA.PlayerProfile
{
    public class LeaderboardEntry
    {
        public string City;
        public string Country;
        public string BundleId;
        public string FBId;
        public long Rank;
        public long Score;
        public string UserId;
        public string UserName;
        public string ProfilePicture;

        public LeaderboardEntry()
        {
        }

        public override string ToString()
        {
            return $"[LeaderboardEntry: City={City}, Country={Country}, FBId={FBId}, Rank={Rank}, Score={Score}, UserId={UserId}, UserName={UserName}]";
        }

        /// <summary>
        /// A leaderboard row carries no Twitter id, so twId is left empty.
        /// </summary>
        public PlayerData GetPlayerData()
        {
            PlayerData playerData = new PlayerData
            {
                displayName = UserName,
                fbId = FBId,
                twId = String.Empty,
                uid = UserId,
                profilePicture = ProfilePicture
            };

            return playerData;
        }
    }
}
