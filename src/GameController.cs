/*
 * Runs the in-game quiz screen: it reads the live game state from the GameplayModule singleton,
 * packs it into dictionaries for the GameView, and reacts to view events (answers, timer expiry,
 * navigation buttons, pause and resume) and gameplay events (track start, track update, game
 * over). View handlers are attached in SubscribeViewEvents and module and message handlers in
 * SubscribeAppEvents, each paired with an unsubscribe method that removes the same handlers. At
 * game over it builds a results payload and opens one of four result screens, chosen by solo,
 * song-of-the-day or which side of a battle the local player is on. Pausing halts the timer and
 * playback. Resuming either continues or, if the question was still open, ends it as a timeout.
 */
using MELLENIA.BackendConnection;
using MELLENIA.Cache;
using MELLENIA.Constants;
using MELLENIA.GUI;
using MELLENIA.Gameplay;
using MELLENIA.LocalizationModule;
using MELLENIA.MusicPlayerModule;
using MELLENIA.PlayerProfile;
using MELLENIA.SongOfTheDay;
using MELLENIA.Utils;
using System.Collections.Generic;
using UnityEngine;

public class GameController : GuiBaseController
{
    /// <summary>
    /// Set true when the pause menu opens and set false in both branches of Resume.
    /// </summary>
    private bool Paused;
    public GameController()
    {
    }

    public override void OnInit()
    {
    }

    public override void OnGuiShown(Dictionary<string, object> param = null)
    {
        // Pushes fresh quiz and player data to the view each time the screen is shown.
        UpdateGui();
    }

    public override void OnGuiHidden()
    {
    }

    /// <summary>
    /// The incoming param is ignored; the view always gets a new dictionary holding the keys
    /// "quizData" and "playerData".
    /// </summary>
    public override void UpdateGui(Dictionary<string, object> param = null)
    {
        Dictionary<string, object> result = new Dictionary<string, object>();
        GameplayPlayersPanelData updatedPlayersData = GetUpdatedPlayersData();

        GameplayQuizContainerData data = new GameplayQuizContainerData();
        data.answers = Singleton<GameplayModule>.Instance.Answers;
        data.currentTrack = Singleton<GameplayModule>.Instance.CurrentTrackIndex;
        // totalTracks is the quiz count of the current game, while currentTrack is the module's
        // index, so a ten-quiz game sends totalTracks 10 on every question.
        data.totalTracks = Singleton<GameplayModule>.Instance.CurrentGame.Quizes.Count;
        data.TrackDuration = Singleton<GameplayModule>.Instance.CurrentTrackDuration;
        data.StartDiscsCount = Singleton<AppConstants>.Instance.DiscsCountPerQuestion;
        data.debugRightTrackId = string.Empty;

        result.Add("quizData", data);
        result.Add("playerData", updatedPlayersData);


        // Both payloads go to the view in a single call, so the quiz container and players panel
        // refresh together.
        _view.UpdateGui(result);
    }

    /// <summary>
    /// Every handler casts _view to GameView, so this controller only works with a GameView; any
    /// other view type makes the cast null and the subscription throws.
    /// </summary>
    public override void SubscribeViewEvents()
    {
        (_view as GameView).EvButtonAnswerPressed += OnButtonAnswerPressed;
        (_view as GameView).EvTimerEnded += OnTimerEnded;
        (_view as GameView).EvButtonReplayPressed += OnReplayButton;
        (_view as GameView).EvButtonHomePressed += OnHomeButton;
        (_view as GameView).EvButtonChartsPressed += OnChartsButton;
        (_view as GameView).EvPauseGame += Pause;
        (_view as GameView).EvResumeGame += Resume;

    }

    /// <summary>
    /// Must remove exactly the handlers added in SubscribeViewEvents, otherwise the view keeps
    /// calling this controller after it is detached.
    /// </summary>
    public override void UnsubscribeViewEvents()
    {
        (_view as GameView).EvButtonAnswerPressed -= OnButtonAnswerPressed;
        (_view as GameView).EvTimerEnded -= OnTimerEnded;
        (_view as GameView).EvButtonReplayPressed -= OnReplayButton;
        (_view as GameView).EvButtonHomePressed -= OnHomeButton;
        (_view as GameView).EvButtonChartsPressed -= OnChartsButton;
        (_view as GameView).EvPauseGame -= Pause;
        (_view as GameView).EvResumeGame -= Resume;
    }

    private void OnButtonAnswerPressed(float pointPercentage, string answerId)
    {
        // GameplayModule decides correctness. A right answer shows the discs earned for this
        // question, the running total, the star-bar fraction and the combo controller; a wrong one
        // passes the current track's uniqueId to the view.
        if (Singleton<GameplayModule>.Instance.PlayerAnswered(pointPercentage, answerId, true))
        {
            (_view as GameView).OnRightAnswerTapped(Singleton<GameplayModule>.Instance.DiscsEarned, Singleton<GameplayModule>.Instance.LocalPlayerData.totalDiscs, GetStarsProgress(), Singleton<GameplayModule>.Instance.CurrentComboController);
        }
        else
        {
            (_view as GameView).OnWrongAnswerTapped(Singleton<GameplayModule>.Instance.CurrentTrack.uniqueId, true);
        }
    }

    private void OnTimerEnded()
    {
        // The module is told first so its state is settled before the view shows the miss; the
        // false flag is the only difference from a wrong tap.
        Singleton<GameplayModule>.Instance.OnTimerEnded();
        (_view as GameView).OnWrongAnswerTapped(Singleton<GameplayModule>.Instance.CurrentTrack.uniqueId, false);
    }

    private void OnReplayButton()
    {
        Debug.Log("Restart game... coming soon...");
    }

    private void OnHomeButton()
    {
        // Only games with a prevChallengeInstanceId report the "P2_RESULT_END" match state to the
        // server before leaving.
        if (Singleton<GameplayModule>.Instance.CurrentGame.prevChallengeInstanceId != null)
        {
            ServerConnection.Instance.SetChallengeCustomMatchState(
Singleton<GameplayModule>.Instance.CurrentGame.prevChallengeInstanceId,
"P2_RESULT_END",
null);
        }
        // Tracks are unloaded before going home, and the Top view is shown again.
        Singleton<MusicPlayer>.Instance.UnloadTracks(null);
        GUISystem.Instance.NavigateAnim("Home", null, true, true);
        GUISystem.Instance.ShowView("Top", null);
    }

    private void OnChartsButton()
    {
        // Charts open only when online; offline the player gets a localized message view instead.
        if (!Singleton<AppModes>.Instance.IsOnline)
        {
            Dictionary<string, object> param = new Dictionary<string, object>();
            param.Add("message", string.Format(Singleton<Localization>.Instance.Get("youAreOffline")));
            GUISystem.Instance.ShowView("Message", param);
        }
        else
        {
            Dictionary<string, object> param = new Dictionary<string, object>();
            // The charts screen receives the bundle of the game just played.
            param.Add("bundleId", Singleton<GameplayModule>.Instance.CurrentGame.bundleId);
            GUISystem.Instance.Navigate("MyCharts", param, false, false);
        }
    }

    public override void SubscribeAppEvents()
    {
        Singleton<GameplayModule>.Instance.EvTrackStartsPlay += OnTrackStartPlay;
        Singleton<GameplayModule>.Instance.EvTrackUpdated += OnTrackUpdated;
        Singleton<GameplayModule>.Instance.EvGameOver += OnGameOver;
        // Resume is also hooked to the message view's OK button, so dismissing that message
        // resumes the game.
        NewMessageView.EvOkButtonPressed += Resume;
    }

    public override void UnsubscribeAppEvents()
    {
        Singleton<GameplayModule>.Instance.EvTrackStartsPlay -= OnTrackStartPlay;
        Singleton<GameplayModule>.Instance.EvTrackUpdated -= OnTrackUpdated;
        Singleton<GameplayModule>.Instance.EvGameOver -= OnGameOver;
        NewMessageView.EvOkButtonPressed -= Resume;
    }

    private void OnTrackStartPlay()
    {
        Debug.Log("Track Started Playing");
        UpdateGui();
        // The track-start visuals and countdown run only once the tutorial is past the welcome
        // popup or complete; before that the view is only refreshed.
        if (TutorialManager.Instance.IsAfterNextStep(TutorialStep.WelcomePopup) || TutorialManager.Instance.IsTutorialComplete)
        {
            (_view as GameView).OnTrackStartPlay();
            (_view as GameView).StartTimer(Singleton<GameplayModule>.Instance.CurrentTrackDuration);
        }
    }

    private void OnTrackUpdated()
    {
        Debug.Log("Track Updated");
        UpdateGui();
        (_view as GameView).OnTrackUpdated(Singleton<GameplayModule>.Instance.CurrentTrackIndex);
    }

    private void OnGameOver()
    {
        Debug.Log("Game over!");

        // The players panel is updated with the final scores before leaving, and the Top view is
        // restored.
        GameplayPlayersPanelData updatedPlayersData = GetUpdatedPlayersData();
        Dictionary<string, object> param = new Dictionary<string, object>();
        param.Add("playerData", updatedPlayersData);
        _view.UpdateGui(param);
        GUISystem.Instance.ShowView("Top", null);

        GameplayResultsContainerData updatedData = new GameplayResultsContainerData
        {
            BundleId = Singleton<GameplayModule>.Instance.CurrentGame.bundleId,
            BundleLevel = Singleton<GameplayModule>.Instance.CurrentGame.level,
            TotalDiscs = Singleton<GameplayModule>.Instance.LocalPlayerData.totalDiscs,
            ComboDiscs = Singleton<GameplayModule>.Instance.LocalPlayerData.ComboDisks,
            TotalStars = Singleton<GameplayModule>.Instance.LocalPlayerData.totalStars,
            Coins = Singleton<GameplayModule>.Instance.LocalPlayerData.earnedCoins,
            XP = Singleton<GameplayModule>.Instance.LocalPlayerData.earnedXP,
            LeveledUp = Singleton<GameplayModule>.Instance.LocalPlayerData.LeveledUP,
            NewChartPosition = false,
            NewHighScore = Singleton<GameplayModule>.Instance.LocalPlayerData.isHighScore
        };

        // param is reused, so it is cleared first; the solo screens then get only "resultsData",
        // and the battle branches add "playerData" back themselves.
        param.Clear();
        param.Add("resultsData", updatedData);

        if (updatedPlayersData.isSingle)
        {
            // Solo games split into song-of-the-day, which also notifies SOTDModule, and regular
            // solo results.
            if (Singleton<GameplayModule>.Instance.CurrentGame.isSOTD)
            {
                Singleton<SOTDModule>.Instance.OnGamePlayed();
                GUISystem.Instance.Navigate("SOTDResults", param, true, true);
            }
            else
            {
                GUISystem.Instance.Navigate("PostGameSolo", param, true, true);
            }
        }
        else if (Singleton<GameplayModule>.Instance.OGPlayer == PlayerProfile.Instance.UserId)
        {
            param.Add("playerData", updatedPlayersData);
            GUISystem.Instance.Navigate("PostBattleSend", param, true, true);
        }
        else
        {
            param.Add("playerData", updatedPlayersData);
            param.Add("friendsChallenge", Singleton<GameplayModule>.Instance.CurrentGame.challengeInstanceId);
            GUISystem.Instance.Navigate("PostBattleReceive", param, true, true);
        }
    }

    /// <summary>
    /// Returns a 0 to 1 fill fraction where the bar is full at starValue3 / 0.75. For starValue3 =
    /// 300 the cap is 400, so 100 discs give 0.25, 300 discs give 0.75 and 400 or more give 1.
    /// </summary>
    private float GetStarsProgress()
    {
        MusicBundle bundle = MELLENIAContentProvider.Instance.GetBundle(Singleton<GameplayModule>.Instance.CurrentGame.bundleId);
        MusicBundleLevel currentLevel = Singleton<GameplayModule>.Instance.CurrentMusicBundleLevel;
        int discs = Singleton<GameplayModule>.Instance.LocalPlayerData.totalDiscs;
        if (discs < currentLevel.starValue3 / 0.75f)
        {
            return (float)discs / (currentLevel.starValue3 / 0.75f);
        }
        else
        {
            return 1;
        }
    }

    /// <summary>
    /// Builds the players panel from LocalPlayerData and, in multiplayer, ChallengedPlayerData plus
    /// the module's opponent score.
    /// </summary>
    private GameplayPlayersPanelData GetUpdatedPlayersData()
    {
        GameplayPlayersPanelData gameplayPanelData = new GameplayPlayersPanelData();
        // isSingle is the inverse of isMultiplayer and selects which player-two fields get filled.
        gameplayPanelData.isSingle = !Singleton<GameplayModule>.Instance.CurrentGame.isMultiplayer;
        if (gameplayPanelData.isSingle)
        {
            gameplayPanelData.playerOneUid = Singleton<GameplayModule>.Instance.LocalPlayerData.uid;
            gameplayPanelData.playerOneName = Singleton<GameplayModule>.Instance.LocalPlayerData.displayName;
            gameplayPanelData.playerOneDiscs = Singleton<GameplayModule>.Instance.LocalPlayerData.totalDiscs;
            gameplayPanelData.playerOneFB = Singleton<GameplayModule>.Instance.LocalPlayerData.fbId;
            gameplayPanelData.playerOneStars = Singleton<GameplayModule>.Instance.LocalPlayerData.totalStars;
            gameplayPanelData.playerOneComboPoints = Singleton<GameplayModule>.Instance.LocalPlayerData.ComboDisks;
            gameplayPanelData.playerOneProfilePicture = PlayerProfile.Instance.ProfilePicture;

            // In solo only player two's name, Moozzo flag and discs are blanked; its uid, FB id,
            // stars and picture keep their defaults.
            gameplayPanelData.playerTwoName = string.Empty;
            gameplayPanelData.playerTwoIsMoozzo = false;
            gameplayPanelData.playerTwoDiscs = 0;
        }
        else
        {
            gameplayPanelData.playerOneUid = Singleton<GameplayModule>.Instance.LocalPlayerData.uid;
            gameplayPanelData.playerOneName = Singleton<GameplayModule>.Instance.LocalPlayerData.displayName;
            gameplayPanelData.playerOneDiscs = Singleton<GameplayModule>.Instance.LocalPlayerData.totalDiscs;
            gameplayPanelData.playerOneFB = Singleton<GameplayModule>.Instance.LocalPlayerData.fbId;
            gameplayPanelData.playerOneStars = Singleton<GameplayModule>.Instance.LocalPlayerData.totalStars;
            gameplayPanelData.playerOneComboPoints = Singleton<GameplayModule>.Instance.LocalPlayerData.ComboDisks;
            gameplayPanelData.playerOneProfilePicture = PlayerProfile.Instance.ProfilePicture;

            gameplayPanelData.playerTwoUid = Singleton<GameplayModule>.Instance.ChallengedPlayerData.uid;
            gameplayPanelData.playerTwoName = Singleton<GameplayModule>.Instance.ChallengedPlayerData.displayName;
            gameplayPanelData.playerTwoIsMoozzo = Singleton<GameplayModule>.Instance.ChallengedPlayerData.IsMoozzo;
            gameplayPanelData.playerTwoDiscs = Singleton<GameplayModule>.Instance.OtherPlayerScores;
            // Opponent stars are derived from the opponent's disc score by the module rather than
            // read from player data.
            gameplayPanelData.playerTwoStars = Singleton<GameplayModule>.Instance.GetStarsForDiscsAmount(gameplayPanelData.playerTwoDiscs);
            gameplayPanelData.playerTwoFB = Singleton<GameplayModule>.Instance.ChallengedPlayerData.fbId;
            gameplayPanelData.playerTwoProfilePicture = Singleton<GameplayModule>.Instance.ChallengedPlayerData.profilePicture;
        }
        // The answered-questions list is filled only in solo games; multiplayer sends an empty
        // list.
        gameplayPanelData.playerOneAnsweredQuestions = new List<bool>();
        if (!Singleton<GameplayModule>.Instance.CurrentGame.isMultiplayer)
        {
            List<PlayerTrackData> trackData = Singleton<GameplayModule>.Instance.CurrentGame.playerOne.trackData;
            if (trackData != null)
            {
                for (int i = 0; i < trackData.Count; i++)
                {
                    // Stops at the first unplayed track, so the list covers only the played
                    // prefix. Played disc counts 5, 0, 3 followed by an unplayed track give true,
                    // false, true.
                    if (!trackData[i].isPlayed) break;
                    gameplayPanelData.playerOneAnsweredQuestions.Add(trackData[i].discsEarned > 0);
                }
            }
        }

        return gameplayPanelData;
    }

    private void OnApplicationFocus(bool hasFocus)
    {
        // Pauses automatically when focus is lost during an unfinished game on GameView; the null
        // check comes before IsEnded is read.
        if (GUISystem.Instance.CurrentScreenId == "GameView" &&
            Singleton<GameplayModule>.Instance != null &&
            !Singleton<GameplayModule>.Instance.IsEnded &&
            !hasFocus)
        {
            Pause();
        }
    }

    public void Pause()
    {
        // When the view reports it cannot pause, nothing changes, including Paused.
        if ((_view as GameView).CanPause)
        {
            Paused = true;
            (_view as GameView).ShowPauseMenu();
            (_view as GameView).StopTimer();
            // Playback stops together with the timer so the music does not keep running behind the
            // pause menu.
            Singleton<GameplayModule>.Instance.EnablePlaytrackFromGUI(false, true);
            (_view as GameView).resetColours();
        }
    }

    void Resume()
    {
        (_view as GameView).HidePauseMenu();
        // Plain resume happens when the question is already answered, the tutorial is waiting on
        // StartPlayingMusic, or no time is left. CeilToInt means 0.3 seconds remaining still
        // counts as 1, so only zero or less time counts as none left.
        if ((_view as GameView).Answered ||
            TutorialManager.Instance.IsNextStep(TutorialStep.StartPlayingMusic) ||
            Mathf.CeilToInt((_view as GameView).currentTimeRemaining) == 0)
        {
            (_view as GameView).Answered = false;
            Paused = false;
            Singleton<GameplayModule>.Instance.EnablePlaytrackFromGUI(true, true);
        }
        else
        {
            // Otherwise the question was still open when paused, so it is closed as a timeout: the
            // buttons are disabled, the timer stops and OnTimerEnded records a miss.
            Paused = false;
            (_view as GameView).Answered = false;
            Singleton<GameplayModule>.Instance.EnablePlaytrackFromGUI(true, true);
            (_view as GameView).DisableAnswerButtons();
            (_view as GameView).StopTimer();
            OnTimerEnded();
        }
    }
}
