/*
 * Runs the results screen after a battle. On show it resets music volume and picks up the played
 * bundle, the results and the player data from the navigation parameters, then may open a level-up
 * popup and a rating prompt. The view's buttons preview tracks through the shared MusicPlayer,
 * toggle tracks in My Music and open store links or popups. The top bar's replay button restarts
 * the same bundle and level. The replayButtonPressed flag links replay to OnGuiHidden, which
 * otherwise stops playback and unloads the tracks.
 */
using System.Collections.Generic;
using UnityEngine;
using MELLENIA.Cache;
using MELLENIA.GUI;
using MELLENIA.LocalizationModule;
using MELLENIA.RateUs;
using MELLENIA.RTPVP;
using MELLENIA.MusicPlayerModule;
using MELLENIA.Gameplay;
using MELLENIA.Callbacks;
using MELLENIA.PlayerProfile;
using MELLENIA.Utils;

public class RTBattleResultsController : GuiBaseController
{
    /// <summary>
    /// Set together in OnGuiShown, only when both "resultsData" and "playerData" are present;
    /// otherwise earlier values stay. The replay, My Music and iTunes handlers read them.
    /// </summary>
    private GameplayResultsContainerData resultsData;
    private GameplayPlayersPanelData currentPlayerData;
    /// <summary>
    /// Bundle resolved from the "rtBattleResultsContent" entry. The play, My Music and Amazon
    /// handlers look tracks up in it by short code.
    /// </summary>
    private MusicBundle bundle;
    /// <summary>
    /// Set just before replay navigation and cleared on the next hide, so that one hide keeps the
    /// tracks loaded for the new game.
    /// </summary>
    private bool replayButtonPressed;

    public RTBattleResultsController()
    {
    }

    public override void OnInit()
    {
    }

    public override void OnGuiShown(Dictionary<string, object> param = null)
    {
        Singleton<MusicPlayer>.Instance.SetVolume(1);
        if (param != null && param.ContainsKey("rtBattleResultsContent"))
        {
            RTBattleResultsContent data = (RTBattleResultsContent)param["rtBattleResultsContent"];
            bundle = MELLENIAContentProvider.Instance.GetBundle(data.bundleID);
        }
        if (param != null && param.ContainsKey("resultsData") && param.ContainsKey("playerData"))
        {
            currentPlayerData = param["playerData"] as GameplayPlayersPanelData;
            resultsData = param["resultsData"] as GameplayResultsContainerData;
        }
        // Rating is offered only after the tutorial, on a three-star result, and when the profile
        // asks for it. This reads resultsData, so this or an earlier showing must have set it.
        bool rateUsAvaliable = TutorialManager.Instance.IsTutorialComplete && resultsData.TotalStars == 3 && PlayerProfile.Instance.ShouldRequestRating;
        if (resultsData.LeveledUp)
        {
            Dictionary<string, object> dict = new Dictionary<string, object>();
            dict.Add("XPCount", PlayerProfile.Instance.XP);
            // On a level-up, the rating popup is handed to the level-up popup as its callback
            // rather than being opened here.
            if (rateUsAvaliable)
            {
                dict.Add("callback", new SimpleCallback(Singleton<RateUsModule>.Instance.ShowPopup));
            }
            GUISystem.Instance.ShowPopup("LevelUpPopup", dict);
        }
        else if (rateUsAvaliable)
        {
            Singleton<RateUsModule>.Instance.ShowPopup();
        }
        // UpdateGui forwards to the view only when both result keys are present.
        UpdateGui(param);
    }

    public override void OnGuiHidden()
    {
        if (Singleton<MusicPlayer>.Instance.IsPlaying)
        {
            // Calling OnTrackEnded here detaches its handler and resets the view's play state
            // before the track is stopped.
            OnTrackEnded(Singleton<MusicPlayer>.Instance.CurrentTrack.uniqueId);
            Singleton<MusicPlayer>.Instance.StopCurrentTrack();
        }
        if (!replayButtonPressed)
        {
            Singleton<MusicPlayer>.Instance.UnloadTracks();
        }
        else
        {
            replayButtonPressed = false;
        }
    }

    public override void UpdateGui(Dictionary<string, object> param = null)
    {
        if (param != null && param.ContainsKey("resultsData") && param.ContainsKey("playerData"))
        {
            _view.UpdateGui(param);
        }
    }

    public override void SubscribeViewEvents()
    {
        (_view as RTBattleResultsView).EvBuyPackButtonPressed += OnBuyButtonPressed;
        (_view as RTBattleResultsView).EvPlayButtonPressed += OnPlayButtonPressed;
        (_view as RTBattleResultsView).EvMyMusicButtonPressed += OnMyMusicButtonPressed;
        (_view as RTBattleResultsView).EvAmazonButtonPressed += OnAmazonButtonPressed;
        (_view as RTBattleResultsView).EvITunesButtonPressed += OnITunesButtonPressed;
    }

    public override void UnsubscribeViewEvents()
    {
        (_view as RTBattleResultsView).EvBuyPackButtonPressed -= OnBuyButtonPressed;
        (_view as RTBattleResultsView).EvPlayButtonPressed -= OnPlayButtonPressed;
        (_view as RTBattleResultsView).EvMyMusicButtonPressed -= OnMyMusicButtonPressed;
        (_view as RTBattleResultsView).EvAmazonButtonPressed -= OnAmazonButtonPressed;
        (_view as RTBattleResultsView).EvITunesButtonPressed -= OnITunesButtonPressed;
    }

    public override void SubscribeAppEvents()
    {
        TopView topView = GUISystem.Instance.GetView("Top") as TopView;
        topView.EvReplayButtonPressed += OnReplayButtonPressed;
    }

    public override void UnsubscribeAppEvents()
    {
        TopView topView = GUISystem.Instance.GetView("Top") as TopView;
        topView.EvReplayButtonPressed -= OnReplayButtonPressed;
    }

    private void OnPlayButtonPressed(RTPVPGameTrack data)
    {
        TrackData currentTrack = null;
        // Play acts as a toggle. A running track is always stopped first, and a new track starts
        // only if it differs from the one that was playing, so pressing play on the current track
        // just stops it.
        if (Singleton<MusicPlayer>.Instance.IsPlaying)
        {
            currentTrack = Singleton<MusicPlayer>.Instance.CurrentTrack;
            Singleton<MusicPlayer>.Instance.EvTrackEnded -= OnTrackEnded;
            OnTrackEnded(currentTrack.uniqueId);
            Singleton<MusicPlayer>.Instance.StopCurrentTrack();
        }

        if (currentTrack == null || currentTrack.code != data.shortCode)
        {
            // The end handler is attached for each playback and removes itself, so the view's play
            // state resets when the preview ends.
            Singleton<MusicPlayer>.Instance.EvTrackEnded += OnTrackEnded;
            Singleton<MusicPlayer>.Instance.PlayTrack(bundle.GetTrack(data.shortCode), false);
        }
    }

    private void OnTrackEnded(string key)
    {
        Singleton<MusicPlayer>.Instance.EvTrackEnded -= OnTrackEnded;
        (_view as RTBattleResultsView).StopCurrentTrack();
    }

    private void OnMyMusicButtonPressed(RTPVPGameTrack data, int index)
    {
        Debug.LogFormat("My Music Button pressed for track '{0}'", data.name);
        // Toggles membership: it adds the track with the results' bundle id, or removes it by the
        // track's uniqueId.
        if (!PlayerProfile.Instance.ExistsInMyMusic(data))
        {
            PlayerProfile.Instance.AddToMyMusic(bundle.GetTrack(data.shortCode), resultsData.BundleId);
        }
        else
        {
            PlayerProfile.Instance.RemoveFromMyMusic(bundle.GetTrack(data.shortCode).uniqueId);
            // Removing the track that is previewing also stops it in both the view and the player.
            if (Singleton<MusicPlayer>.Instance.IsPlaying && Singleton<MusicPlayer>.Instance.CurrentTrack.code == data.shortCode)
            {
                (_view as RTBattleResultsView).StopCurrentTrack();
                Singleton<MusicPlayer>.Instance.StopCurrentTrack();
            }
        }
        (_view as RTBattleResultsView).SetLoveButtonColours(index);
    }

    private void OnAmazonButtonPressed(RTPVPGameTrack data)
    {
        Debug.LogFormat("Amazon Button pressed for track '{0}'", data.name);
        // Opens the Android download link stored on the bundle's track.
        Application.OpenURL(bundle.GetTrack(data.shortCode).downloadLinkAndroid);
    }

    private void OnSpotifyButtonPressed(RTPVPGameTrack data)
    {
        Debug.LogFormat("Spotify Button pressed for track '{0}'", data.name);
    }

    private void OnITunesButtonPressed(RTPVPGameTrack data)
    {
        Debug.LogFormat("iTunes Button pressed for track '{0}'", data.name);
        Dictionary<string, object> dict = new Dictionary<string, object>();
        // This local lookup by resultsData.BundleId shadows the bundle field.
        MusicBundle bundle = MELLENIAContentProvider.Instance.GetBundle(resultsData.BundleId);
        TrackData track = bundle.GetTrack(data.shortCode);
        dict.Add("trackData", track);
        GUISystem.Instance.ShowPopup("AppleMusicPopup", dict);
    }

    private void OnReplayButtonPressed()
    {
        string currentBundleId = resultsData.BundleId;
        int currentBundleLevel = resultsData.BundleLevel;

        Debug.LogFormat("Start playing bundle '{0}', level '{1}'.", currentBundleId, currentBundleLevel);

        BoughtBundleData bundleData = PlayerProfile.Instance.GetBoughtBundleData(currentBundleId);
        MusicBundle musicBundle = MELLENIAContentProvider.Instance.GetBundle(currentBundleId);

        // Replay needs the bundle to be bought, active and present in content; otherwise it logs
        // and stays on this screen.
        if (bundleData == null || musicBundle == null || !bundleData.isActive)
        {
            Debug.LogErrorFormat("Bundle data doesn't exist for ID: {0}", currentBundleId);
            return;
        }

        if (!PlayerProfile.Instance.HasEnoughEnergyToPlay(musicBundle))
        {
            Debug.LogFormat("Player doesn't have enough energy to play: {0}", currentBundleId);
            GUISystem.Instance.ShowPopup("NoEnergy", null);
            return;
        }

        if (!Singleton<AppModes>.Instance.IsOnline)
        {
            bool isBundleCached = false;
            // Offline, replay goes ahead only if tracks for that level's quiz count are cached. A
            // level other than 1, 2 or 3 leaves isBundleCached false and shows the offline
            // message.
            switch (currentBundleLevel)
            {
                case 1:
                    isBundleCached = musicBundle.HaveChachedTracks(musicBundle.level1.quizCount);
                    break;
                case 2:
                    isBundleCached = musicBundle.HaveChachedTracks(musicBundle.level2.quizCount);
                    break;
                case 3:
                    isBundleCached = musicBundle.HaveChachedTracks(musicBundle.level3.quizCount);
                    break;
            }
            if (!isBundleCached)
            {
                Dictionary<string, object> errorDict = new Dictionary<string, object>();
                errorDict.Add("messageDescOnly", string.Format(Singleton<Localization>.Instance.Get("youAreOfflineNotAllTracksLoaded")));
                GUISystem.Instance.ShowView("Message", errorDict);
                return;
            }
        }

        GameplayPlayersPanelData playerData = new GameplayPlayersPanelData();
        // A missing player-two name marks the replay as single player. The new panel starts both
        // sides at zero discs and stars and takes player one from the local profile.
        playerData.isSingle = currentPlayerData.playerTwoName == null;
        playerData.playerOneName = PlayerProfile.Instance.DisplayName;
        playerData.playerOneDiscs = 0;
        playerData.playerOneFB = PlayerProfile.Instance.FbId;
        playerData.playerOneProfilePicture = PlayerProfile.Instance.ProfilePicture;
        playerData.playerOneStars = 0;
        playerData.playerTwoDiscs = 0;
        playerData.playerTwoStars = 0;
        playerData.playerTwoName = currentPlayerData.playerTwoName;
        playerData.playerTwoIsMoozzo = currentPlayerData.playerTwoIsMoozzo;
        playerData.playerTwoFB = currentPlayerData.playerTwoFB;
        playerData.playerTwoProfilePicture = currentPlayerData.playerTwoProfilePicture;

        Dictionary<string, object> dict = new Dictionary<string, object>();
        dict.Add("playerData", playerData);

        // Set before navigating so the hide that follows skips UnloadTracks for the game being
        // started.
        replayButtonPressed = true;

        // The game is started before navigating to "BattleLoading" with the rebuilt panel.
        // Opponent data comes from the previous panel's GetPlayerTwoData.
        Singleton<GameplayModule>.Instance.StartMultiplayerGame(musicBundle, currentBundleLevel, currentPlayerData.GetPlayerTwoData());
        GUISystem.Instance.Navigate("BattleLoading", dict, false, false);
    }

    private void OnBuyButtonPressed(string bundleID)
    {
        Debug.Log("Loading BattleResults");
        Dictionary<string, object> dict = new Dictionary<string, object>();
        dict.Add("bundle", bundleID);
        // Shows the locked-pack popup for the bundle id passed by the view.
        GUISystem.Instance.ShowPopup("LockedPackPopup", dict);
    }
}
