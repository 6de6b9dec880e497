/*
 * Runs the screen for a real-time two-player music quiz, turning events from an RTPVPGameplay
 * module into view updates and music playback. OnGuiShown takes the module from the "ctrl"
 * parameter and subscribes to its round-start, round-end and game-end events. Each round start
 * builds the answer list and plays one track, and MusicPlayer's track-start event then starts the
 * view's timer. Answers go to the module, and their results come back through the round-end event.
 * A deadline, pushed forward at each expected event, lets Update show a bad-connection warning
 * when the next event is late; game end awards XP and opens the results screen.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using MELLENIA.RTPVP;
using MELLENIA.Constants;
using MELLENIA.Cache;
using MELLENIA.PlayerProfile;
using MELLENIA.SingleAccountLogin;
using MELLENIA.MusicPlayerModule;
using MELLENIA.Utils;
using MELLENIA.GUI;
using MELLENIA.LocalizationModule;

public class RTGameController : GuiBaseController
{
    private bool paused = false;
    private bool answered = false;

    /// <summary>
    /// Supplied through the "ctrl" entry in OnGuiShown. Nearly every other method dereferences it,
    /// so it must be set before a round starts or the player panel is refreshed.
    /// </summary>
    private RTPVPGameplay rtGameplayModule;

    /// <summary>
    /// Deadline in Time.timeSinceLevelLoad seconds. Example: SetNextActionAt(1f) at time 10.0 gives
    /// 11.0, and Update warns once the clock passes 11.0.
    /// </summary>
    private float nextExpectedActionTime;
    /// <summary>
    /// Turns the overdue check in Update on or off. It is set on show and cleared at game end so
    /// the warning cannot appear over the results.
    /// </summary>
    private bool checkingNextAction;
    /// <summary>
    /// True from round end until the next round start; while set, answer presses are ignored.
    /// </summary>
    private bool timerEnded = false;
	//-------------------------------------------------------------------------
	public RTGameController(){}

	//-------------------------------------------------------------------------
	public override void OnInit()
	{
    }

    //-------------------------------------------------------------------------
    public override void OnGuiShown(Dictionary<string, object> param = null)
    {
        if (param != null)
        {
            if (param.ContainsKey("ctrl"))
            {
                rtGameplayModule = param["ctrl"] as RTPVPGameplay;

                // The module's events drive the round flow: start goes to OnStartRound, end goes
                // to OnEndRound, game end goes to OnEndGame.
                rtGameplayModule.EvStartRound += OnStartRound;
                rtGameplayModule.EvEndRound += OnEndRound;
                rtGameplayModule.EvEndGame += OnEndGame;
            }
        }

        // Arms the watchdog: the first module event is expected within one second of the screen
        // showing, otherwise the bad-connection warning appears.
        checkingNextAction = true;
        SetNextActionAt(1f);

        // Needs rtGameplayModule to be set, because GetUpdatedPlayersData reads it without a null
        // check.
        UpdateGui();

        if (param != null)
        {
            // A round already under way when the screen opens is replayed through OnStartRound so
            // the view catches up. The value must be a boxed int for the cast to succeed.
            if (param.ContainsKey("rtGameRound"))
            {
                OnStartRound((int)param["rtGameRound"]);
            }
        }
    }

    //-------------------------------------------------------------------------
    public override void OnGuiHidden()
    {
        // Hiding the screen ends the game through the RTPVPModule singleton and stops the music,
        // whatever state the round is in.
        Singleton<RTPVPModule>.Instance.EndGame();

        Singleton<MusicPlayer>.Instance.StopCurrentTrack();
    }

    //-------------------------------------------------------------------------
    public override void UpdateGui(Dictionary<string, object> param = null)
    {
        // The incoming param is ignored; the view always gets a freshly built "playerData" entry.
        var newParams = new Dictionary<string, object>();

        GameplayPlayersPanelData playersData = GetUpdatedPlayersData();

        newParams.Add("playerData", playersData);

        _view.UpdateGui(newParams);
    }

    //-------------------------------------------------------------------------
    public override void SubscribeViewEvents()
    {
        (_view as RTGameView).EvButtonAnswerPressed += OnButtonAnswerPressed;
        (_view as RTGameView).EvTimerEnded += OnTimerEnded;
        (_view as RTGameView).EvButtonReplayPressed += OnReplayButton;
        (_view as RTGameView).EvButtonHomePressed += OnHomeButton;
        (_view as RTGameView).EvButtonChartsPressed += OnChartsButton;
    }

    //-------------------------------------------------------------------------
    public override void UnsubscribeViewEvents()
    {
        (_view as RTGameView).EvButtonAnswerPressed -= OnButtonAnswerPressed;
        (_view as RTGameView).EvTimerEnded -= OnTimerEnded;
        (_view as RTGameView).EvButtonReplayPressed -= OnReplayButton;
        (_view as RTGameView).EvButtonHomePressed -= OnHomeButton;
        (_view as RTGameView).EvButtonChartsPressed -= OnChartsButton;
    }

    //-------------------------------------------------------------------------
    private void OnButtonAnswerPressed(int index)
    {
        // Presses after the round has ended are dropped, so a late tap cannot reach the module.
        if (timerEnded)
            return;

        answered = true;

        // The answer index is only forwarded; scoring is reported back later through EvEndRound
        // and OnEndRound.
        rtGameplayModule.OnPlayerAnswered(index);
    }

    //-------------------------------------------------------------------------
    private void OnTimerEnded()
    {
        if (paused)
            return;
    }

    //-------------------------------------------------------------------------
    private void OnReplayButton()
    {
        Debug.Log("Restart game... coming soon...");
    }

    //-------------------------------------------------------------------------
    private void OnHomeButton()
    {
        GUISystem.Instance.Navigate("Home");
    }

    //-------------------------------------------------------------------------
    private void OnChartsButton()
    {
        // When offline, a localized message popup is shown and the screen stays put.
        if (!Singleton<AppModes>.Instance.IsOnline)
        {
            Dictionary<string, object> messagePopupParams = new Dictionary<string, object>();
            messagePopupParams.Add("message", string.Format(Singleton<Localization>.Instance.Get("youAreOffline")));
            GUISystem.Instance.ShowView("Message", messagePopupParams);
            return;
        }

        var newParams = new Dictionary<string, object>();

        GUISystem.Instance.Navigate("MyCharts", newParams);
    }

    //-------------------------------------------------------------------------
    public override void SubscribeAppEvents()
    {
        // Ties the answer timer to the moment audio actually starts (OnTrackStartPlay), not to the
        // moment the round data arrives.
        Singleton<MusicPlayer>.Instance.EvTrackStarted += OnTrackStartPlay;
    }

    //-------------------------------------------------------------------------
    public override void UnsubscribeAppEvents()
    {
        Singleton<MusicPlayer>.Instance.EvTrackStarted -= OnTrackStartPlay;
    }

    //-------------------------------------------------------------------------
    private void OnStartRound(int round)
    {
        Debug.LogFormat("RTGameController - OnStartRound({0})", round);

        // Re-opens answering for the new round.
        timerEnded = false;

        var quizData = new GameplayQuizContainerData();

        quizData.answers = new List<TrackData>();

        // Precondition: the game data must hold a quiz whose round matches; otherwise Find returns
        // null and quiz.tracks throws.
        RTPVPGameQuiz quiz = rtGameplayModule.GameData.quiz.Find(q => q.round == round);

        // The round number is also used as the index into downloadableCodes, so a code must exist
        // for every round that is played.
        string downloadableCode = rtGameplayModule.GameData.downloadableCodes[round];

        TrackData downloadableTrack = null;

        foreach (var tr in quiz.tracks)
        {
            // playbackTime is the round duration rounded down. Example: duration 12.7 gives 12.
            TrackData td = new TrackData()
            {
                author = tr.author,
                name = tr.name,
                code = tr.shortCode,
                albumArtworkCode = tr.albumArtworkCode,
                offset = tr.offset,
                playbackTime = Mathf.FloorToInt(rtGameplayModule.GameData.duration)
            };

            // The answer whose shortCode equals the round's code becomes the track that plays. If
            // none matches, downloadableTrack stays null when it is passed to PlayTrack.
            if (tr.shortCode == downloadableCode)
            {
                downloadableTrack = td;
            }

            quizData.answers.Add(td);
        }

        // The round number doubles as the track position shown to the player.
        quizData.currentTrack = round;
        quizData.totalTracks = rtGameplayModule.GameData.quiz.Count;
        quizData.TrackDuration = rtGameplayModule.GameData.duration;
        quizData.StartDiscsCount = Singleton<AppConstants>.Instance.DiscsCountPerQuestion;

        // Refreshes the player panel and tells the view which track index is now current.
        OnTrackUpdated(round);

        // For these two bundle ids, the author is blanked on the first three answers. This assumes
        // each quiz for them has at least three tracks.
        if (rtGameplayModule.GameData.bundleId == "25_abba" || rtGameplayModule.GameData.bundleId == "20_iron_maiden")
        {
            quizData.answers[0].author = string.Empty;
            quizData.answers[1].author = string.Empty;
            quizData.answers[2].author = string.Empty;
        }
            
        var newParams = new Dictionary<string, object>();
        newParams.Add("quizData", quizData);

        _view.UpdateGui(newParams);
        
        // OnEndRound fades the previous track out, so the fade is cancelled and the volume
        // restored to full before the new track plays; otherwise the new track could start quiet.
        Singleton<MusicPlayer>.Instance.StopFadingOut();
        Singleton<MusicPlayer>.Instance.SetVolume(1f);
        Singleton<MusicPlayer>.Instance.PlayTrack(downloadableTrack, true);

        // The next event (round end) is expected within the round duration plus one second.
        // Example: duration 15 gives a 16-second deadline.
        SetNextActionAt(rtGameplayModule.GameData.duration + 1);

        UpdateGui();
    }

    //-------------------------------------------------------------------------
    private void OnEndRound(RTPVPRoundResult result, int totalScore)
    {
        // The cast to object lets the score and the "null" text share one type in the conditional.
        Debug.LogFormat("RTGameController - OnEndRound({0}, {1})", result != null ? (object)result.score : "null", totalScore);

        timerEnded = true;

        // The fade started here is cancelled by the next OnStartRound.
        Singleton<MusicPlayer>.Instance.FadeOutCurrentTrack();

        // A null result is treated as no answer given, a score of 0 as a wrong answer, and any
        // other score as a right answer, which also shows the star progress and the local combo.
        if (result == null)
        {
            (_view as RTGameView).OnWrongAnswerTapped(false);
        }
        else if (result.score == 0)
        {
            (_view as RTGameView).OnWrongAnswerTapped(true);
        }
        else
        {
            (_view as RTGameView).OnRightAnswerTapped(result.score, totalScore, GetStarsProgress(), rtGameplayModule.ComboControllerLocal);
        }

        // The next round start is expected within five seconds of this round's end.
        SetNextActionAt(5);
    }

    //-------------------------------------------------------------------------
    private void OnEndGame()
    {
        Debug.Log("RTGameController - OnEndGame()");

        // The results are built from the module's player and game data before the connection is
        // dropped.
        OnGameOver();
        rtGameplayModule.Disconnect();

        // Stops the overdue check and removes any warning, so the results screen is not covered.
        checkingNextAction = false;
        (_view as RTGameView).HideBadConnection();
    }

    //-------------------------------------------------------------------------
    private void SetNextActionAt(float dt)
    {
        // Each expected event both moves the deadline and clears a warning that may already be
        // showing.
        nextExpectedActionTime = Time.timeSinceLevelLoad + dt;

        (_view as RTGameView).HideBadConnection();
    }

	//-------------------------------------------------------------------------
	public void Update()
	{
		// Nothing is checked while the screen is hidden or after game end.
		if(!IsViewShown) return;

        if (!checkingNextAction)
            return;

        // While the deadline has passed, ShowBadConnection is called again on every Update call
        // until SetNextActionAt moves the deadline.
        if (nextExpectedActionTime < Time.timeSinceLevelLoad)
        {
            (_view as RTGameView).ShowBadConnection();
        }
	}

    //-------------------------------------------------------------------------
    private void OnTrackStartPlay(string key)
    {
        // The key is only logged. Any track start refreshes the panel and starts the view's timer
        // for the full round duration.
        Debug.LogFormat("RTGameController - OnTrackStartPlay({0})", key);

        UpdateGui();
        (_view as RTGameView).OnTrackStartPlay();
        (_view as RTGameView).StartTimer(rtGameplayModule.GameData.duration);
    }

    //-------------------------------------------------------------------------
    private void OnTrackUpdated(int index)
    {
        Debug.LogFormat("RTGameController - OnTrackUpdated({0})", index);

        UpdateGui();
        (_view as RTGameView).OnTrackUpdated(index);
    }

    //-------------------------------------------------------------------------
    private void OnGameOver()
    {
        // Refreshes the player panel one last time before the results are shown.
        Debug.Log("Game over!");

        GameplayPlayersPanelData playersData = GetUpdatedPlayersData();

        var newParams = new Dictionary<string, object>();

        newParams.Add("playerData", playersData);

        _view.UpdateGui(newParams);

        GUISystem.Instance.ShowView("Top");

        // Earned XP has a floor of 15. Example: if GetXPEarned returns 9, the player is still
        // given 15.
        int xpAmount = XPManager.Instance.GetXPEarned(rtGameplayModule.LocalPlayer.totalDiscs, rtGameplayModule.LocalPlayer.totalStars, rtGameplayModule.GameData.bundleLevel);

        if (xpAmount < 15)
        {
            xpAmount = 15;
        }

        PlayerProfile.Instance.AdjustXP(xpAmount, false);

        // NewChartPosition is always false on this path.
        GameplayResultsContainerData resultsData = new GameplayResultsContainerData()
        {
            BundleId = rtGameplayModule.GameData.bundleId,
            BundleLevel = rtGameplayModule.GameData.bundleLevel,
            TotalDiscs = rtGameplayModule.LocalPlayer.totalDiscs,
            ComboDiscs = rtGameplayModule.LocalPlayer.ComboDisks,
            TotalStars = rtGameplayModule.LocalPlayer.totalStars,
            Coins = rtGameplayModule.GetWonCoins(),
            XP = xpAmount,
            NewChartPosition = false,
            NewHighScore = rtGameplayModule.LocalPlayer.isHighScore,
        };

        // Cleared so "playerData" can be added again; Add throws on a key that already exists.
        newParams.Clear();
        newParams.Add("resultsData", resultsData);
        newParams.Add("playerData", playersData);

        // The local is declared without new, so it is a struct. Every field has to be assigned
        // below before it can be stored, and a field left out would stop the code compiling.
        RTBattleResultsContent player1Res;

        player1Res.bundleID = rtGameplayModule.GameData.bundleId;
        player1Res.questions = rtGameplayModule.GameData.quiz;
        player1Res.downloadableCodes = rtGameplayModule.GameData.downloadableCodes;
        player1Res.localPlayer = rtGameplayModule.LocalPlayer;
        player1Res.otherPlayer = rtGameplayModule.OtherPlayer;
        player1Res.Star1Val = rtGameplayModule.CurrentMusicBundleLevel.starValue1;
        player1Res.Star2Val = rtGameplayModule.CurrentMusicBundleLevel.starValue2;
        player1Res.Star3Val = rtGameplayModule.CurrentMusicBundleLevel.starValue3;

        newParams.Add("rtBattleResultsContent", player1Res);
        newParams.Add("isRealtime", true);

        GUISystem.Instance.NavigateAnim("PostBattleReceive", newParams, true, true);
        
    }

    //-------------------------------------------------------------------------
    private float GetStarsProgress()
    {
        // Progress counts toward a target of starValue3 / 0.75 and is capped at 1. Example:
        // starValue3 30 gives a target of 40, so 20 discs give 0.5 and 45 discs give 1. A
        // starValue3 of 0 returns 1 for any non-negative disc count.
        MusicBundle bundle = MELLENIAContentProvider.Instance.GetBundle(rtGameplayModule.GameData.bundleId);

        MusicBundleLevel level = rtGameplayModule.CurrentMusicBundleLevel;

        int currentDiscs = rtGameplayModule.LocalPlayer.totalDiscs;

        if (currentDiscs < level.starValue3 / 0.75f)
        {
            return currentDiscs / (level.starValue3 / 0.75f);
        }

        return 1;
    }

    //-------------------------------------------------------------------------
    private GameplayPlayersPanelData GetUpdatedPlayersData()
    {
        // Only LocalPlayer is null-checked. When it is set, OtherPlayer must be set too; when it
        // is null, the panel keeps its default values apart from isSingle.
        GameplayPlayersPanelData panelData = new GameplayPlayersPanelData();

        panelData.isSingle = false;        

        if (rtGameplayModule.LocalPlayer != null)
        {
            panelData.playerOneName = rtGameplayModule.LocalPlayer.displayName;
            panelData.playerOneFB = rtGameplayModule.LocalPlayer.fbId;
            panelData.playerOneUid = rtGameplayModule.LocalPlayer.uid;
            panelData.playerOneProfilePicture = rtGameplayModule.LocalPlayer.profilePicture;
            panelData.playerOneDiscs = rtGameplayModule.LocalPlayer.totalDiscs;
            panelData.playerOneStars = rtGameplayModule.LocalPlayer.totalStars;

            panelData.playerTwoName = rtGameplayModule.OtherPlayer.displayName;
            panelData.playerTwoIsMoozzo = rtGameplayModule.OtherPlayer.IsMoozzo;
            panelData.playerTwoFB = rtGameplayModule.OtherPlayer.fbId;
            panelData.playerTwoUid = rtGameplayModule.OtherPlayer.uid;
            panelData.playerTwoProfilePicture = rtGameplayModule.OtherPlayer.profilePicture;
            panelData.playerTwoDiscs = rtGameplayModule.OtherPlayer.totalDiscs;
            panelData.playerTwoStars = rtGameplayModule.OtherPlayer.totalStars;
        }

        return panelData;
    }
}
