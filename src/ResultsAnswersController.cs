/*
 * Runs the results review screen, where the player can preview the round's tracks, keep them in My
 * Music, follow store links and replay the level. On show, it may raise the level-up and rating
 * popups, then refreshes the top bar, requests leaderboard data and fills the view. Preview state
 * is shared with the MusicPlayer singleton: the end handler stays attached only while a preview
 * plays. Hiding the screen stops playback and unloads tracks unless a replay was just started.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using MELLENIA.BackendConnection;
using MELLENIA.Cache;
using MELLENIA.Analytics;
using MELLENIA.Callbacks;
using MELLENIA.GUI;
using MELLENIA.Gameplay;
using MELLENIA.LocalizationModule;
using MELLENIA.MusicPlayerModule;
using MELLENIA.PlayerProfile;
using MELLENIA.RateUs;
using MELLENIA.Utils;
using MELLENIA.DailyBonuses;


public class ResultsAnswersController : GuiBaseController
{   private GameplayResultsContainerData resultsData;
    /// <summary>
    /// Set when the tutorial OK button is pressed here and reset on each show; OnBackPressed reads
    /// it to choose between the daily bonus and PackStats.
    /// </summary>
    private bool tutorialFinishedHere;
    /// <summary>
    /// Set just before a replay starts so that the next OnGuiHidden keeps the loaded tracks; that
    /// hide clears it again.
    /// </summary>
    private bool replayButtonPressed;

    public ResultsAnswersController() : base() { }

    public override void OnInit()
    {
    }

    public override void OnGuiShown(Dictionary<string, object> param = null)
    {   if (param != null && param.ContainsKey("resultsData"))
        {
            resultsData = param["resultsData"] as GameplayResultsContainerData;

            // Rating is requested only after the tutorial is complete, on a 3-star result, and
            // when the profile says a request is due.
            bool checkRateUs = TutorialManager.Instance.IsTutorialComplete && resultsData.TotalStars == 3 && PlayerProfile.Instance.ShouldRequestRating;
            if (resultsData.LeveledUp)
            {   Dictionary<string, object> popupDict = new Dictionary<string, object>();
                popupDict.Add("XPCount", PlayerProfile.Instance.XP);
                // When a level-up popup is also due, the rating popup is handed to it as its
                // callback instead of being shown immediately.
                if (checkRateUs)
                {
                    popupDict.Add("callback", new SimpleCallback(MELLENIA.Utils.Singleton<RateUsModule>.Instance.ShowPopup));
                }
                GUISystem.Instance.ShowPopup("LevelUpPopup", popupDict);
            }
            else if (checkRateUs)
            { Singleton<RateUsModule>.Instance.ShowPopup();
            }

            UpdateGui(param);
        }
        
        // Cleared even when param has no resultsData, and after any UpdateGui call above.
        tutorialFinishedHere = false;
    }

    public override void OnGuiHidden()
    {
        // A track that is still playing is first passed to OnTrackEnded, which detaches the end
        // handler and resets the view's play state, and is then stopped.
        if (Singleton<MusicPlayer>.Instance.IsPlaying)
        {   OnTrackEnded(Singleton<MusicPlayer>.Instance.CurrentTrack.uniqueId);
            Singleton<MusicPlayer>.Instance.StopCurrentTrack();
        }

        if (replayButtonPressed == false)
        { Singleton<MusicPlayer>.Instance.UnloadTracks();
        }
        else { 
            // Fix to keep playing time rewind and only rewind once from fade, otherwise not fading
            replayButtonPressed = false;
        }
    }

    /// <summary>
    /// Reads the resultsData field rather than the dictionary, so the field must be assigned before
    /// this is called. Both leaderboard requests answer through UpdateTop3Data and
    /// OnMeLeaderboardLoaded, and each of those refreshes the view again under its own key.
    /// </summary>
    public override void UpdateGui(Dictionary<string, object> param = null)
    {   if (param != null && param.ContainsKey("resultsData"))
        {   Dictionary<string, object> pparam = new Dictionary<string, object>();
            pparam.Add("bundleId", resultsData.BundleId);
            GUISystem.Instance.UpdateView("Top", pparam);
            ServerConnection.Instance.LoadLeaderBoardData(0, 3, false, resultsData.BundleId, UpdateTop3Data, false);
            ServerConnection.Instance.LoadOnlyMeLeaderBoardData(resultsData.BundleId, OnMeLeaderboardLoaded);
            _view.UpdateGui(param);
        }
    }

    public override void SubscribeViewEvents()
    {  (_view as ResultsAnswersView).EvPlayButtonPressed += OnPlayButtonPressed;
        (_view as ResultsAnswersView).EvMyMusicButtonPressed += OnMyMusicButtonPressed;
        (_view as ResultsAnswersView).EvAmazonButtonPressed += OnAmazonButtonPressed;
        (_view as ResultsAnswersView).EvITunesButtonPressed += OnITunesButtonPressed;
        (_view as ResultsAnswersView).EvOnTutOkButtonPressed += OnTutOkButtonPressed;
    }

    public override void UnsubscribeViewEvents()
    {   (_view as ResultsAnswersView).EvPlayButtonPressed -= OnPlayButtonPressed;
        (_view as ResultsAnswersView).EvMyMusicButtonPressed -= OnMyMusicButtonPressed;
        (_view as ResultsAnswersView).EvAmazonButtonPressed -= OnAmazonButtonPressed;
        (_view as ResultsAnswersView).EvITunesButtonPressed -= OnITunesButtonPressed;
        (_view as ResultsAnswersView).EvOnTutOkButtonPressed -= OnTutOkButtonPressed;
    }

    private void OnTutOkButtonPressed()
    {
        TutorialManager.Instance.RunNextStep(true);
        Dictionary<string, object> pparam2 = new Dictionary<string, object>();
        pparam2.Add("resultsData", this.resultsData);
        // Re-runs UpdateGui with the stored results so the view redraws after the tutorial step;
        // the flag is then set for OnBackPressed.
        this.UpdateGui(pparam2);

        this.tutorialFinishedHere = true;
    }

    public override void OnBackPressed()
    {
        // When the flag is set, back clears it and opens DailyLoginView only if a daily bonus is
        // waiting; when it is not set, back goes to PackStats for the same bundle.
        if (this.tutorialFinishedHere)
        {
            this.tutorialFinishedHere = false;
            Singleton<DailyBonusesModule>.Instance.CheckBonus();

            DailBonusState result = Singleton<DailyBonusesModule>.Instance.CurrentState;
            if (result == DailBonusState.HaveBonus)
            {
                Dictionary<string, object> param = new Dictionary<string, object>();
                param.Add("bundleId", this.resultsData.BundleId);
                GUISystem.Instance.Navigate("DailyLoginView", param, true, false);

                return;
            }
        }
        else
        {
            Dictionary<string, object> param = new Dictionary<string, object>();
            param.Add("bundleId", this.resultsData.BundleId);
            GUISystem.Instance.NavigateAnim("PackStats", param, false, false);
        }
    }


    private void OnPlayButtonPressed(TrackData data)
    {
        // Check if another track is playing
        TrackData currentTrack = null;
        // Pressing the playing track again stops it, and pressing another track stops the current
        // one and starts the new one. For example, with track A playing, pressing A stops it and
        // starts nothing, while pressing B stops A and plays B.
        if (Singleton<MusicPlayer>.Instance.IsPlaying)
        {
            currentTrack = Singleton<MusicPlayer>.Instance.CurrentTrack;
            // The handler is detached first; OnTrackEnded then resets the view for the track being
            // stopped.
            Singleton<MusicPlayer>.Instance.EvTrackEnded -= OnTrackEnded;
            OnTrackEnded(currentTrack.uniqueId); // to let the controller know that the previous track is not playing anymore
            Singleton<MusicPlayer>.Instance.StopCurrentTrack();
        }

        // Play track if data doesn't correspond to the previous track
        if (currentTrack == null || currentTrack.uniqueId != data.uniqueId)
        {
            // Subscribing before PlayTrack makes the view reset when the new track ends on its
            // own.
            Singleton<MusicPlayer>.Instance.EvTrackEnded += OnTrackEnded;
            Singleton<MusicPlayer>.Instance.PlayTrack(data, false);
        }
    }

    private void OnTrackEnded(string key)
    {
        // Detaches itself, so each subscription handles one track end.
        Singleton<MusicPlayer>.Instance.EvTrackEnded -= OnTrackEnded;
        (_view as ResultsAnswersView).StopCurrentTrack();
    }

    private void OnMyMusicButtonPressed(TrackData data, int index)
    {
        Debug.LogFormat("My Music Button pressed for track '{0}'", data.name);

        if (!PlayerProfile.Instance.ExistsInMyMusic(data.uniqueId))
        {
            PlayerProfile.Instance.AddToMyMusic(data, resultsData.BundleId);
        }
        else
        {   PlayerProfile.Instance.RemoveFromMyMusic(data.uniqueId);
            // Removing a track from My Music also stops it if it is the track playing, keeping the
            // view and the player in step.
            if (Singleton<MusicPlayer>.Instance.IsPlaying && Singleton<MusicPlayer>.Instance.CurrentTrack == data)
            {
                (_view as ResultsAnswersView).StopCurrentTrack();
                Singleton<MusicPlayer>.Instance.StopCurrentTrack();
            }
        }
        (_view as ResultsAnswersView).SetLoveButtonColours(index);
    }

    private void OnAmazonButtonPressed(TrackData data)
    {
        Debug.LogFormat("Amazon Button pressed for track '{0}'", data.name);
        // Opens the track's Android download link through Application.OpenURL.
        Application.OpenURL(data.downloadLinkAndroid);
    }

    private void OnITunesButtonPressed(TrackData data)
    {
        Debug.LogFormat("iTunes Button pressed for track '{0}'", data.name);
        Dictionary<string, object> param = new Dictionary<string, object>();
        param.Add("trackData", data);
        GUISystem.Instance.ShowPopup("AppleMusicPopup", param);
    }

    private void OnReplayButtonPressed()
    {
        string bundleId = resultsData.BundleId;
        int level = resultsData.BundleLevel;

        Debug.LogFormat("Start playing bundle '{0}', level '{1}'.", bundleId, level);

        BoughtBundleData bundleData = PlayerProfile.Instance.GetBoughtBundleData(bundleId);
        MusicBundle bundle = MELLENIAContentProvider.Instance.GetBundle(bundleId);

        // All three conditions must hold: the bundle is in the profile, it is known to the content
        // provider, and it is active. Otherwise the replay logs an error and stops.
        if (!(bundleData != null && bundle != null && bundleData.isActive))
        {
            Debug.LogErrorFormat("Bundle data doesn't exist for ID: {0}", bundleId);
            return;
        }

        if (!PlayerProfile.Instance.HasEnoughEnergyToPlay(bundle))
        {
            Debug.LogFormat("Player doesn't have enough energy to play: {0}", bundleId);
            GUISystem.Instance.ShowPopup("NoEnergy");
            return;
        }

        // When offline, the level's quiz count decides whether enough tracks are cached; a level
        // outside 1 to 3 leaves the flag false, so level 4, for example, shows the offline
        // message.
        if (!Singleton<AppModes>.Instance.IsOnline)
        {
            bool haveTracksCached = false;
            switch (level)
            {
                case 1:
                    haveTracksCached = bundle.HaveChachedTracks(bundle.level1.quizCount);
                    break;

                case 2:
                    haveTracksCached = bundle.HaveChachedTracks(bundle.level2.quizCount);
                    break;

                case 3:
                    haveTracksCached = bundle.HaveChachedTracks(bundle.level3.quizCount);
                    break;
            }

            if (haveTracksCached == false)
            {
                Dictionary<string, object> messageParam = new Dictionary<string, object>();
                messageParam.Add("messageDescOnly", string.Format(Singleton<Localization>.Instance.Get("youAreOfflineNotAllTracksLoaded")));
                GUISystem.Instance.ShowView("Message", messageParam);

                return;
            }
        }

        // Builds a single-player panel for the loading screen with the profile's name, FbId and
        // picture, and zero discs and stars.
        GameplayPlayersPanelData data = new GameplayPlayersPanelData();
        data.isSingle = true;
        data.playerOneName = PlayerProfile.Instance.DisplayName;
        data.playerOneDiscs = 0;
        data.playerOneFB = PlayerProfile.Instance.FbId;
        data.playerOneProfilePicture = PlayerProfile.Instance.ProfilePicture;
        data.playerOneStars = 0;
        Dictionary<string, object> param1 = new Dictionary<string, object>();
        param1.Add("playerData", data);

        // The flag is set before StartGame and navigation so that the next OnGuiHidden skips
        // UnloadTracks.
        this.replayButtonPressed = true;
        Singleton<GameplayModule>.Instance.StartGame(bundle, level);
        GUISystem.Instance.Navigate("SoloLoading", param1, false, false); // don't unload tracks!
    }

    /// <summary>
    /// Listens on the shared Top view, so GetView("Top") must return a TopView whenever app events
    /// are subscribed or unsubscribed.
    /// </summary>
    public override void SubscribeAppEvents()
    {
        (GUISystem.Instance.GetView("Top") as TopView).EvReplayButtonPressed += OnReplayButtonPressed;
    }

    public override void UnsubscribeAppEvents()
    {
        (GUISystem.Instance.GetView("Top") as TopView).EvReplayButtonPressed -= OnReplayButtonPressed;
    }

    private void OnScoresPosted()
    {
    }

    private void UpdateTop3Data(System.Object sender, bool success, System.Object result)
    {
        // A failed load returns without touching the view.
        if (!success)
        {
            return;
        }

        // A result of any other type becomes null and is still passed to the view.
        List<LeaderboardEntry> entries = result as List<LeaderboardEntry>;

        Debug.Log("MyCharts - Top3 found!");

        Dictionary<string, object> paramTop = new Dictionary<string, object>();
        paramTop.Add("leaderData", entries);  
        this._view.UpdateGui(paramTop);
    }

    private void OnMeLeaderboardLoaded(System.Object sender, bool success, System.Object result)
    {
        if (!success)
        {
            return;
        }

        Debug.Log("MyCharts - PlayerData found!");

        Dictionary<string, object> paramTop = new Dictionary<string, object>();
        // The raw result is passed under playerData without a cast.
        paramTop.Add("playerData", result);
        this._view.UpdateGui(paramTop);
    }
}
