/*
 * Runs the loading screen before a real-time PvP round. On show it takes the gameplay session
 * passed under "ctrl" and listens to its loading and round events, plus RTPVPModule's data-ready
 * event, and feeds player data and track-loading progress into the view. When the view's countdown
 * animation finishes or a round start arrives, it navigates to "RTGameView" with the session data.
 * Handlers attached in OnGuiShown are detached in OnGuiHidden, and both go through the same
 * rtGameplayModule.
 */
using System.Collections.Generic;
using UnityEngine;
using MELLENIA.LocalizationModule;
using MELLENIA.RTPVP;
using MELLENIA.Utils;
using MELLENIA.Gameplay;
using MELLENIA.GUI;
using MELLENIA.MusicPlayerModule;
using MELLENIA.PlayerProfile;

public class RTBattleLoadingController : GuiBaseController
{
    /// <summary>
    /// Gameplay session handed in under the "ctrl" key. Every subscription, player lookup and quiz
    /// count here goes through it, so it must be set before any handler runs.
    /// </summary>
    private RTPVPGameplay rtGameplayModule;

    public RTBattleLoadingController()
    {
    }

    public override void OnInit()
    {
    }

    public override void OnGuiShown(Dictionary<string, object> param = null)
    {
        // When the key is missing, no handlers are attached and the field keeps whatever an
        // earlier showing stored.
        if (param != null && param.ContainsKey("ctrl"))
        {
            rtGameplayModule = param["ctrl"] as RTPVPGameplay;
            // These handlers are added each time the screen is shown and are removed in
            // OnGuiHidden.
            rtGameplayModule.EvOnDataReceived += OnDataReceived;
            rtGameplayModule.EvOnTrackLoaded += OnTracksLoaded;
            rtGameplayModule.EvShowCountdown += OnShowCountdown;
            rtGameplayModule.EvStartRound += OnStartGame;
            Singleton<RTPVPModule>.Instance.DataInited += OnDataInited;
        }
    }

    public override void OnGuiHidden()
    {
        // Skipped only if no showing ever supplied "ctrl". Otherwise it detaches exactly the five
        // handlers added on show.
        if (rtGameplayModule != null)
        {
            rtGameplayModule.EvOnDataReceived -= OnDataReceived;
            rtGameplayModule.EvOnTrackLoaded -= OnTracksLoaded;
            rtGameplayModule.EvShowCountdown -= OnShowCountdown;
            rtGameplayModule.EvStartRound -= OnStartGame;
            Singleton<RTPVPModule>.Instance.DataInited -= OnDataInited;
        }
    }

    public override void UpdateGui(Dictionary<string, object> param = null)
    {
        if (_view != null)
        {
            _view.UpdateGui(param);
        }
    }

    public override void SubscribeViewEvents()
    {
        (_view as RTBattleLoadingView).Ev321AnimFinished += On321AnimFinished;
        (_view as RTBattleLoadingView).EvBackButtonPressed += OnBackButtonPressed;
    }

    public override void UnsubscribeViewEvents()
    {
        (_view as RTBattleLoadingView).Ev321AnimFinished -= On321AnimFinished;
        (_view as RTBattleLoadingView).EvBackButtonPressed -= OnBackButtonPressed;
    }

    public override void SubscribeAppEvents()
    {
    }

    public override void UnsubscribeAppEvents()
    {
    }

    private void OnDataInited(string bundleId, int bundleLevel)
    {
        // The bundle arguments are not used; the event only triggers a refresh of the players
        // panel.
        GameplayPlayersPanelData playerData = GetUpdatedPlayersData();
        Dictionary<string, object> dict = new Dictionary<string, object>();
        dict.Add("playerData", playerData);
        _view.UpdateGui(dict);
    }

    private void OnDataReceived()
    {
    }

    private void OnTracksLoaded(int loadedTracks, int totalTracks)
    {
        Debug.LogFormat("Track {0} loaded", loadedTracks);
        // Example: with 5 total tracks and 2 loaded, tracksLeft is 3 and drops to 2, so with 5
        // quizzes the view is told 3. Once every track is loaded, nothing is sent to the view.
        int tracksLeft = totalTracks - loadedTracks;

        if (tracksLeft > 0)
        {
            tracksLeft--;
            int quizzes = rtGameplayModule.GameData.quiz.Count;
            Debug.LogFormat("{0} tracks left to load", tracksLeft);
            (_view as RTBattleLoadingView).UpdateLoadingTracks(quizzes - tracksLeft);
        }
    }

    private void OnShowCountdown()
    {
    }

    private void OnStartGame(int round)
    {
        // Both routes to the game screen are detached first, so the navigation below runs once for
        // this round.
        rtGameplayModule.EvStartRound -= OnStartGame;
        (_view as RTBattleLoadingView).Ev321AnimFinished -= On321AnimFinished;
        On321AnimFinished(round);
    }

    private void On321AnimFinished(int? round = null)
    {
        Dictionary<string, object> dict = new Dictionary<string, object>();
        dict.Add("bundleRank", rtGameplayModule.CurrentMusicBundleLevel);
        dict.Add("playerData", GetUpdatedPlayersData());
        dict.Add("quizCount", rtGameplayModule.GameData.quiz.Count);
        dict.Add("ctrl", rtGameplayModule);
        // When no round is given, the key is left out of the navigation data.
        if (round != null)
        {
            dict.Add("rtGameRound", round.Value);
        }
        // Navigates to the game view with the session data, then asks that view to refresh with no
        // parameters.
        GUISystem.Instance.Navigate("RTGameView", dict, true, true);
        GUISystem.Instance.UpdateView("RTGameView", null);
    }

    private GameplayPlayersPanelData GetUpdatedPlayersData()
    {
        GameplayPlayersPanelData playerData = new GameplayPlayersPanelData();
        playerData.isSingle = false;

        // Without a local player, only isSingle is set and every name and score keeps its default.
        // With one, OtherPlayer is read as well.
        if (rtGameplayModule.LocalPlayer != null)
        {
            playerData.playerOneName = rtGameplayModule.LocalPlayer.displayName;
            playerData.playerOneFB = rtGameplayModule.LocalPlayer.fbId;
            playerData.playerOneUid = rtGameplayModule.LocalPlayer.uid;
            playerData.playerOneProfilePicture = rtGameplayModule.LocalPlayer.profilePicture;

            playerData.playerOneDiscs = rtGameplayModule.LocalPlayer.totalDiscs;
            playerData.playerOneStars = rtGameplayModule.LocalPlayer.totalStars;

            playerData.playerTwoName = rtGameplayModule.OtherPlayer.displayName;
            playerData.playerTwoIsMoozzo = rtGameplayModule.OtherPlayer.IsMoozzo;
            playerData.playerTwoFB = rtGameplayModule.OtherPlayer.fbId;
            playerData.playerTwoUid = rtGameplayModule.OtherPlayer.uid;
            playerData.playerTwoProfilePicture = rtGameplayModule.OtherPlayer.profilePicture;
            playerData.playerTwoDiscs = rtGameplayModule.OtherPlayer.totalDiscs;
            playerData.playerTwoStars = rtGameplayModule.OtherPlayer.totalStars;
        }

        return playerData;
    }

    private void OnBackButtonPressed()
    {
        // Leaving from loading drops the connection and the loaded tracks before showing the top
        // bar and animating back to "Home".
        rtGameplayModule.Disconnect();
        Singleton<MusicPlayer>.Instance.UnloadTracks();
        GUISystem.Instance.ShowView("Top", null);
        GUISystem.Instance.NavigateAnim("Home", null, false, false);
    }
}
