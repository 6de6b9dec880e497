/*
 * Drives the stats screen for one pack, which comes between pack selection and the start of a
 * game. On show it sends the view the bundle and the solo or battle mode. It also asks for the
 * player's own leaderboard entry and, in battle, the opponent's profile. Both answers come back
 * through callbacks that fill in state afterwards. The rank callback combines rank and score with
 * the won and lost counts from the player's bought bundles into PackStats. Play runs checks in a
 * fixed order, then builds the players panel and starts a solo, multiplayer or realtime game.
 */
using System;
using System.Collections.Generic;
using MELLENIA.Advertisement;
using MELLENIA.Analytics;
using MELLENIA.BackendConnection;
using MELLENIA.Cache;
using MELLENIA.Callbacks;
using MELLENIA.GUI;
using MELLENIA.PlayerProfile;
using MELLENIA.Utils;
using MELLENIA.Gameplay;
using MELLENIA.LocalizationModule;
using MELLENIA.RTPVP;
using UnityEngine;
using GameSparks.Core;

public class PackStatsController : GuiBaseController
{
    /// <summary>
    /// All fields are display strings that go to the view as they are. SongsMastered is never set
    /// here, so it stays null.
    /// </summary>
    public struct PackStats
    {
        public string ChartPosition;
        public string HighScore;
        public string BattlesPlayed;
        public string BattlesWon;
        public string WinRatio;
        public string SongsMastered;
    }

    /// <summary>
    /// Reset on each show and filled later by OnRankLoaded, so values from an earlier pack never
    /// show.
    /// </summary>
    private PackStats packStats;

    /// <summary>
    /// Set to true as soon as an opponent id arrives, and set to false again if loading that
    /// profile fails.
    /// </summary>
    private bool battle;

    private string prevChallengeInstanceId;

    private bool isNextChallenge;

    private bool isRTBattle;

    /// <summary>
    /// Filled only by SetOtherPlayerData. Play tests it for null to choose between a solo game and
    /// a game with the opponent.
    /// </summary>
    private PlayerData otherPlayer;
    /// <summary>
    /// Set only when the show parameters contain "bundleId". Otherwise it keeps the previous value,
    /// which Play and OnRankLoaded then use.
    /// </summary>
    private string bundleId;

    public override void OnInit()
    {

    }

    public override void UpdateGui(Dictionary<string, object> param = null)
    {
    }

    public override void SubscribeViewEvents()
    {
        (_view as PackStatsView).EvPlayButtonPressed += OnPlayButtonPressed;
        (_view as PackStatsView).EvHighestScoreButtonPressed += OnLeaderboardButtonPressed;
        (_view as PackStatsView).EvChallengePressed += OnChallengePressed;
    }

    public override void UnsubscribeViewEvents()
    {
        (_view as PackStatsView).EvPlayButtonPressed -= OnPlayButtonPressed;
        (_view as PackStatsView).EvHighestScoreButtonPressed -= OnLeaderboardButtonPressed;
        (_view as PackStatsView).EvChallengePressed -= OnChallengePressed;

    }

    public override void SubscribeAppEvents()
    {
    }

    public override void UnsubscribeAppEvents()
    {
    }

    private void OnFacebookLoginChanged()
    {
        UpdateGui();
    }

    public override void OnGuiShown(Dictionary<string, object> param = null)
    {
        // A fresh struct sets every stat to null before the asynchronous rank request is sent.
        packStats = new PackStats();

        Dictionary<string, object> data = new Dictionary<string, object>();
        if (param != null && param.ContainsKey("bundleId"))
        {
            bundleId = param["bundleId"] as string;
            MusicBundle bundle = MELLENIAContentProvider.Instance.GetBundle(bundleId);

            data.Add("bundle", bundle);
            // The request is made with bundle.bundleId taken from the content provider's bundle.
            // OnRankLoaded later looks up the stored bundleId field.
            ServerConnection.Instance.LoadOnlyMeLeaderBoardData(bundle.bundleId, OnRankLoaded);
        }

        if (param != null && param.ContainsKey("otherPlayer"))
        {
            string profileId = param["otherPlayer"] as string;

            // The opponent profile loads asynchronously. Until SetOtherPlayerData runs,
            // otherPlayer is null and Play does nothing.
            otherPlayer = null;
            ServerConnection.Instance.GetOtherPlayerProfile(profileId, SetOtherPlayerData);
            // Battle mode starts before the profile arrives. Until it does, Play returns early.
            battle = true;

            if (param.ContainsKey("isNextChallenge"))
            {
                isNextChallenge = true;
                // As on the pack select screen, "isNextChallenge" needs a "friendsChallenge"
                // entry, or the indexer throws.
                prevChallengeInstanceId = param["friendsChallenge"] as string;
            }
            else
            {
                isNextChallenge = false;
                prevChallengeInstanceId = null;
            }
            if (param.ContainsKey("isRealtime"))
            {
                isRTBattle = true;
            }
            else
            {
                isRTBattle = false;
            }

            // The mode is told by the key name: "BattleMode" or "SoloMode". The value is just the
            // battle flag.
            data.Add("BattleMode", battle);
        }
        else
        {
            otherPlayer = null;
            battle = false;
            isNextChallenge = false;
            prevChallengeInstanceId = null;
            isRTBattle = false;
            data.Add("SoloMode", battle);

        }
        // The view gets the bundle and mode first. The stats come in a second update once the
        // leaderboard call answers.
        _view.UpdateGui(data);

    }

    public override void OnGuiHidden()
    {

    }


    protected void OnRankLoaded(object sender, bool isSuccess, object result)
    {
        // If the request fails, the method returns with no update, so the view never gets stats
        // for this showing.
        if (!isSuccess)
        {
            return;
        }

        Dictionary<string, object> data = new Dictionary<string, object>();
        List<LeaderboardEntry> leaderboardData = result as List<LeaderboardEntry>;

        // An empty or unusable result still sends placeholders, such as "N/A" for rank and zero
        // battles, so the stats area is always filled.
        if (leaderboardData == null || leaderboardData.Count <= 0)
        {
            packStats.ChartPosition = "N/A";
            packStats.HighScore = "N/A";
            packStats.BattlesWon = "0";
            packStats.BattlesPlayed = "0";
            packStats.WinRatio = "N/A";

            data.Add("BundleStats", packStats);
            _view.UpdateGui(data);
            return;
        }

        // The won and lost counts come from the profile's bought bundle with a matching id. If
        // none matches, BattlesWon, BattlesPlayed and WinRatio stay null.
        List<BoughtBundleData> minePacks = PlayerProfile.Instance.BoughtMusicBundles;

        for (int i = 0; i < minePacks.Count; i++)
        {
            if (minePacks[i].bundleId == bundleId)
            {
                int bundleWonGames = minePacks[i].wonGamesCount;
                int bundleLostGames = minePacks[i].lostGamesCount;
                int battlesPlayed = bundleWonGames + bundleLostGames;

                packStats.BattlesWon = bundleWonGames.ToString();
                packStats.BattlesPlayed = battlesPlayed.ToString();

                if (battlesPlayed > 0)
                {
                    // The ratio is rounded down to a whole percent. With 2 won and 1 lost, 3 are
                    // played, 2/3*100 is 66.67, and the result is "66%".
                    packStats.WinRatio = string.Format("{0}%", Mathf.Floor((float)bundleWonGames / (float)battlesPlayed * 100).ToString());
                }
                else
                {
                    packStats.WinRatio = "N/A";
                }

                break;
            }
        }

        // The first entry is taken as the player's own, since the request loads only that player's
        // leaderboard data.
        packStats.ChartPosition = leaderboardData[0].Rank.ToString();
        packStats.HighScore = leaderboardData[0].Score.ToString();

        data.Add("BundleStats", packStats);
        _view.UpdateGui(data);
    }

    private void OnLeaderboardButtonPressed(string BundleID)
    {

        Dictionary<string, object> data = new Dictionary<string, object>();
        data.Add("bundleId", BundleID);
        GUISystem.Instance.NavigateAnim("MyCharts", data, false, false);
    }

    private void OnPlayButtonPressed(int buttonIndex)
    {      
        // Presses are ignored while the opponent profile is still loading. After a failed load,
        // battle is false, so the press goes on as a solo game.
        if (battle && otherPlayer == null) return;

        // The online check applies only to realtime battles against an opponent that is not
        // IsMoozzo. Other opponents are not checked.
        if(otherPlayer != null && !otherPlayer.IsMoozzo && isRTBattle && !PlayerProfile.Instance.IsFriendOnline(otherPlayer.uid))
        {
            Dictionary<string, object> data = new Dictionary<string, object>();
            if (UnitySingleton<UILocalisation>.Instance.Enabled)
            {
                data.Add("TitleLocalisationKey", "messagespopup_playeroffline_title");
                // With localisation on, the name goes in as a message token next to the
                // localisation keys. With it off, finished English text is put under the same key
                // names.
                data.Add(GUIParams.MessageDescriptionTokens[1], otherPlayer.displayName);
                data.Add("MessageLocalisationKey", "messagespopup_playeroffline_message");
            }
            else
            {
                data.Add("TitleLocalisationKey", "Player Offline");
                data.Add("MessageLocalisationKey", string.Format("Player '{0}' has gone offline, cannot perform Live battle!",otherPlayer.displayName));
            }
            data.Add("Warning", true);     
            GUISystem.Instance.ShowPopup("NewMessage", data);
            return;
        }

        // The view sends a zero-based button index, so button 0 starts level 1.
        int level = buttonIndex + 1;

        Debug.LogFormat("Start playing bundle '{0}', level '{1}'.", bundleId, level);

        // The last played id is saved before any of the checks below, so it changes even when play
        // is then blocked.
        PlayerProfile.Instance.SetLastPlayedBundleID(bundleId);

        BoughtBundleData boughtBundle = PlayerProfile.Instance.GetBoughtBundleData(bundleId);
        MusicBundle bundle = MELLENIAContentProvider.Instance.GetBundle(bundleId);

        // The bundle must be bought, active and known to the content provider. Otherwise nothing
        // starts.
        if (boughtBundle == null || bundle == null || !boughtBundle.isActive)
        {
            Debug.LogErrorFormat("Bundle data doesn't exist for ID: {0}", bundleId);
            return;
        }

        // The energy check is skipped while the tutorial runs, so a tutorial game can start with
        // no energy.
        if (!TutorialManager.Instance.IsTutorialActive && !PlayerProfile.Instance.HasEnoughEnergyToPlay(bundle))
        {
            Debug.LogFormat("Player doesn't have enough energy to play: {0}", bundleId);
            GUISystem.Instance.ShowPopup("NoEnergy", null);
            return;
        }

        // Offline play needs every track for the level in the cache. Only levels 1 to 3 are
        // handled, so any other level stays blocked offline.
        if (!Singleton<AppModes>.Instance.IsOnline)
        {
            bool haveAllCachedTracks = false;

            switch (level)
            {
                case 1: haveAllCachedTracks = bundle.HaveChachedTracks(bundle.level1.quizCount); break;
                case 2: haveAllCachedTracks = bundle.HaveChachedTracks(bundle.level2.quizCount); break;
                case 3: haveAllCachedTracks = bundle.HaveChachedTracks(bundle.level3.quizCount); break;
            }

            if (!haveAllCachedTracks)
            {
                Dictionary<string, object> data = new Dictionary<string, object>()
                {
                    { "message", string.Format(Singleton<Localization>.Instance.Get("youAreOfflineNotAllTracksLoaded")) }
                };

                GUISystem.Instance.ShowView("Message", data);
                return;
            }
        }

        GameplayPlayersPanelData playerData = new GameplayPlayersPanelData();
        // Discs and stars start at zero for both sides. The panel is single-player exactly when no
        // opponent is loaded.
        playerData.isSingle = otherPlayer == null;
        playerData.playerOneUid = PlayerProfile.Instance.UserId;
        playerData.playerOneName = PlayerProfile.Instance.DisplayName;
        playerData.playerOneDiscs = 0;
        playerData.playerOneFB = PlayerProfile.Instance.FbId;
        playerData.playerOneProfilePicture = PlayerProfile.Instance.ProfilePicture;
        playerData.playerOneStars = 0;
        if (otherPlayer != null)
        {
            playerData.playerTwoUid = otherPlayer.uid;
            playerData.playerTwoDiscs = 0;
            playerData.playerTwoStars = 0;
            playerData.playerTwoName = otherPlayer.displayName;
            playerData.playerTwoIsMoozzo = otherPlayer.IsMoozzo;
            playerData.playerTwoFB = otherPlayer.fbId;
            playerData.playerTwoProfilePicture = otherPlayer.profilePicture;
        }

        Dictionary<string, object> dataPlayer = new Dictionary<string, object>();
        dataPlayer.Add("playerData", playerData);

        if (otherPlayer == null)
        {
            // A solo game is started before the loading screen is shown, and the screen gets only
            // the panel data.
            Singleton<GameplayModule>.Instance.StartGame(bundle, level);
            GUISystem.Instance.Navigate("SoloLoading", dataPlayer, false, false);
        }
        else
        {
            // A realtime game against an opponent that is not IsMoozzo is generated here and
            // handed to the RTPVP module, with no navigation from this controller.
            if(!otherPlayer.IsMoozzo && isRTBattle)
            {
                PlayerGameGenerator gameGenerator = new PlayerGameGenerator();
                PlayerGame game = gameGenerator.GenerateGame(bundle, level, otherPlayer, null);

                Singleton<RTPVPModule>.Instance.StartGame(otherPlayer.uid, game);

                return;
            }
            else
            {
                // prevChallengeInstanceId is null unless this is a rematch, so only a rematch
                // links the new game to the earlier challenge.
                Singleton<GameplayModule>.Instance.StartMultiplayerGame(bundle, level, otherPlayer, prevChallengeInstanceId);
                GUISystem.Instance.Navigate("BattleLoading", dataPlayer, false, false);
            }
        }
    }

    private void OnOnlinePlayerDataReceived(bool isSuccess, object loadedData)
    {
        ClientData data = loadedData as ClientData;
        PlayerData playerdata = new PlayerData();
        playerdata.displayName = data.DisplayName;
        playerdata.fbId = data.Fbid;
        playerdata.profilePicture = data.ProfilePicture;
        playerdata.uid = data.UserId;
    }

    private void SetOtherPlayerData(bool success, object data)
    {
        if (!success)
        {
            // A failed load clears both the opponent and the battle flag, so the screen falls back
            // to solo play.
            otherPlayer = null; battle = false; return;
        }

        OtherPlayerResponseData response = data as OtherPlayerResponseData;
        // On success, the result is taken as OtherPlayerResponseData and its profile is turned
        // into the PlayerData that Play uses.
        otherPlayer = response.profile.GetPlayerData();
    }

    private void OnChallengePressed(ChallengeType type , string bundleID)
    {
        Dictionary<string, object> data = new Dictionary<string, object>();
        data.Add("Challenge" , type);
        data.Add("bundleId" , bundleID);
        // The chosen challenge type and the pack id go on to the challenge screen.
        GUISystem.Instance.NavigateAnim("ChallengeScreen",data, false, false);
    }
}
