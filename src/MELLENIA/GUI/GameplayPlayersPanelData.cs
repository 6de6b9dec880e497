/*
 * Data used to refresh the two player tiles on the gameplay screen: for each player an id, name,
 * fbId, discs, stars, picture and XP, plus a combo count and a per-question answer list for player
 * one. GetPlayerOneData and GetPlayerTwoData pack one player's fields into a new gameplay
 * PlayerData.
 */
using UnityEngine;
using System.Collections.Generic;
using MELLENIA.GUI;
using MELLENIA.Gameplay;
using MELLENIA.Cache;
using System;
using MELLENIA.PlayerProfile;
using TMPro;

namespace MELLENIA.GUI
{
    /// <summary>
    /// Gui data to refresh players tiles in the gameplay screen. 
    /// </summary>
    [System.Serializable]
    public class GameplayPlayersPanelData
    {
        public bool isSingle;

        public string playerOneUid;
        public string playerOneName;
        public string playerOneFB;
        public int playerOneDiscs;
        public int playerOneStars;
        public string playerOneProfilePicture;
        public int playerOneComboPoints;
        public int playerOneXP;

        public string playerTwoUid;
        public string playerTwoName;
        public string playerTwoFB;
        public int playerTwoDiscs;
        public int playerTwoStars;
        public string playerTwoProfilePicture;
        public bool playerTwoIsMoozzo;
        public int playerTwoXP;

        public List<bool> playerOneAnsweredQuestions;

        /// <summary>
        /// Gets the player one discs without bonus.
        /// </summary>
        /// <value>The player one discs without bonus.</value>
        public int playerOneDiscsWithoutBonus
        {
            // Assumes combo points are counted inside playerOneDiscs; for example, 25 discs with 5
            // combo points gives 20. Player two has no combo field, so there is no matching
            // property for it.
            get { return playerOneDiscs - playerOneComboPoints; }
        }

        public MELLENIA.Gameplay.PlayerData GetPlayerOneData()
        {
            // Each call builds a new object, so edits to it never reach this data, and twId is
            // always empty.
            return new MELLENIA.Gameplay.PlayerData()
            {
                displayName = playerOneName,
                fbId = playerOneFB,
                twId = string.Empty,
                uid = playerOneUid,
                profilePicture = playerOneProfilePicture,
                totalXP = playerOneXP
            };        
        }

        public MELLENIA.Gameplay.PlayerData GetPlayerTwoData()
        {
            return new MELLENIA.Gameplay.PlayerData()
            {
                displayName = playerTwoName,
                fbId = playerTwoFB,
                twId = string.Empty,
                uid = playerTwoUid,
                profilePicture = playerTwoProfilePicture,
                totalXP = playerTwoXP
            };     
        }
    }
}
