/*
 * Drives the gameplay screen: it passes the view's answer, timer and navigation events to the
 * shared GameplayModule singleton and pushes module state back into the view. Module events set
 * the flow. A config load starts a loading check, and each track load advances the loading bar.
 * Once no tracks are left, playback is enabled. Track start and track update events refresh the
 * quiz and players panels, and game over sends a final players snapshot followed by the results
 * data. UpdateGui and OnGameOver share GetUpdatedPlayersData, so the players panel is built the
 * same way in both. Every view call casts _view to NewGameplayView, so the attached view must be
 * of that type.
 */
using MELLENIA.Cache;
using MELLENIA.Constants;
using MELLENIA.Gameplay;
using MELLENIA.GUI;
using MELLENIA.Utils;
using System.Collections.Generic;
using UnityEngine;

public class NewGameplayController : GuiBaseController
{
    public NewGameplayController()
    {
    }

    public override void OnInit()
    {
    }

    public override void OnGuiShown(Dictionary<string, object> param = null)
    {
    }

    public override void OnGuiHidden()
    {
    }

    /// <summary>
    /// The incoming param is ignored. Both panels are rebuilt from the module's current state on
    /// every call and sent together under the keys "quizData" and "playerData".
    /// </summary>
    public override void UpdateGui(Dictionary<string, object> param = null)
    {
        Dictionary<string, object> updatedData = new Dictionary<string, object>();

        GameplayPlayersPanelData updatedPlayerData = GetUpdatedPlayersData();

        GameplayQuizContainerData updatedQuizData = new GameplayQuizContainerData();
        updatedQuizData.answers = Singleton<GameplayModule>.Instance.Answers;
        updatedQuizData.currentTrack = Singleton<GameplayModule>.Instance.CurrentTrackIndex;
        updatedQuizData.totalTracks = Singleton<GameplayModule>.Instance.CurrentGame.Quizes.Count;
        updatedQuizData.TrackDuration = Singleton<GameplayModule>.Instance.CurrentTrackDuration;
        // The starting disc count per question comes from the app constants, not from the module,
        // so it is the same for every track.
        updatedQuizData.StartDiscsCount = Singleton<AppConstants>.Instance.DiscsCountPerQuestion;
        // The debug field is always sent empty from here.
        updatedQuizData.debugRightTrackId = string.Empty;

        updatedData.Add("quizData", updatedQuizData);
        updatedData.Add("playerData", updatedPlayerData);

        _view.UpdateGui(updatedData);
    }

    /// <summary>
    /// Each handler added here has a matching removal in UnsubscribeViewEvents. The two lists must
    /// stay in step, or a handler stays attached to the view after the controller lets go of it.
    /// </summary>
    public override void SubscribeViewEvents()
    {
        (_view as NewGameplayView).EvButtonAnswerPressed += OnButtonAnswerPressed;
        (_view as NewGameplayView).EvTimerEnded += OnTimerEnded;
        (_view as NewGameplayView).EvButtonReplayPressed += OnReplayButton;
        (_view as NewGameplayView).EvButtonHomePressed += OnHomeButton;
        (_view as NewGameplayView).EvButtonChartsPressed += OnChartsButton;
    }

    public override void UnsubscribeViewEvents()
    {
        (_view as NewGameplayView).EvButtonAnswerPressed -= OnButtonAnswerPressed;
        (_view as NewGameplayView).EvTimerEnded -= OnTimerEnded;
        (_view as NewGameplayView).EvButtonReplayPressed -= OnReplayButton;
        (_view as NewGameplayView).EvButtonHomePressed -= OnHomeButton;
        (_view as NewGameplayView).EvButtonChartsPressed -= OnChartsButton;
    }

    /// <summary>
    /// The module judges the answer and returns whether it was right. On a right answer the view
    /// gets the discs earned for this question, the running total, the star progress from
    /// GetStarsProgress (0 to 1) and the combo controller. On a wrong answer the view gets the
    /// current track id with the flag true, which tells a tapped miss apart from the timeout path
    /// in OnTimerEnded, where the flag is false.
    /// </summary>
    private void OnButtonAnswerPressed(float pointPercentage, string answerId)
    {
        bool isRight = Singleton<GameplayModule>.Instance.PlayerAnswered(pointPercentage, answerId, true);
        if (isRight)
        {
            (_view as NewGameplayView).OnRightAnswerTapped(
                Singleton<GameplayModule>.Instance.DiscsEarned,
                Singleton<GameplayModule>.Instance.LocalPlayerData.totalDiscs,
                GetStarsProgress(),
                Singleton<GameplayModule>.Instance.CurrentComboController);
        }
        else
        {
            (_view as NewGameplayView).OnWrongAnswerTapped(Singleton<GameplayModule>.Instance.CurrentTrack.uniqueId, true);
        }
    }

    private void OnTimerEnded()
    {
        // The module is told first, so its state for the timed-out track is settled before the
        // view marks that track as a miss with the flag false.
        Singleton<GameplayModule>.Instance.OnTimerEnded();
        (_view as NewGameplayView).OnWrongAnswerTapped(Singleton<GameplayModule>.Instance.CurrentTrack.uniqueId, false);
    }

    private void OnReplayButton()
    {
        Debug.Log("Restart game... coming soon...");
    }

    private void OnHomeButton()
    {
        // This uses Navigate rather than the NavigateAnim call used for the charts screen.
        GUISystem.Instance.Navigate("PackSelect", null, false, false);
    }

    private void OnChartsButton()
    {
        // When offline, a Message view shows the localized "youAreOffline" text and the charts
        // screen is not opened.
        if(!Singleton<AppModes>.Instance.IsOnline)
        {
            Dictionary<string, object> message = new Dictionary<string, object>();
            message.Add("message", string.Format(Singleton<MELLENIA.LocalizationModule.Localization>.Instance.Get("youAreOffline")));
            GUISystem.Instance.ShowView("Message", message);
            return;
        }

        Dictionary<string, object> updatedData = new Dictionary<string, object>();
        // The charts screen is opened for the bundle of the game being played.
        updatedData.Add("bundleId", Singleton<GameplayModule>.Instance.CurrentGame.bundleId);
        GUISystem.Instance.NavigateAnim("MyCharts", updatedData, false, false);
    }

    /// <summary>
    /// Each handler here has a matching removal in UnsubscribeAppEvents. The module is a singleton,
    /// so any handler left attached keeps being called after the screen is gone.
    /// </summary>
    public override void SubscribeAppEvents()
    {
        Singleton<GameplayModule>.Instance.EvConfigLoaded += UpdateGameData;
        Singleton<GameplayModule>.Instance.EvTrackLoaded += OnTrackLoaded;
        Singleton<GameplayModule>.Instance.EvTrackStartsPlay += OnTrackStartPlay;
        Singleton<GameplayModule>.Instance.EvTrackUpdated += OnTrackUpdated;
        Singleton<GameplayModule>.Instance.EvGameOver += OnGameOver;
    }

    public override void UnsubscribeAppEvents()
    {
        Singleton<GameplayModule>.Instance.EvConfigLoaded -= UpdateGameData;
        Singleton<GameplayModule>.Instance.EvTrackLoaded -= OnTrackLoaded;
        Singleton<GameplayModule>.Instance.EvTrackStartsPlay -= OnTrackStartPlay;
        Singleton<GameplayModule>.Instance.EvTrackUpdated -= OnTrackUpdated;
        Singleton<GameplayModule>.Instance.EvGameOver -= OnGameOver;
    }

    /// <summary>
    /// Runs when the config is loaded. While the module still waits for config it does nothing.
    /// Otherwise it reuses OnTrackLoaded with the pending track count, so the loading bar catches
    /// up, or playback is enabled at once if that count is zero.
    /// </summary>
    private void UpdateGameData()
    {
        Debug.Log("Update Game Data");
        if (Singleton<GameplayModule>.Instance.WaitConfig)
            return;

        OnTrackLoaded(Singleton<GameplayModule>.Instance.TracksToLoad);
    }

    /// <summary>
    /// A positive count means tracks are still loading, so only the progress bar moves. A count of
    /// zero or less hides the loading UI and asks the module to enable playback.
    /// </summary>
    private void OnTrackLoaded(int tracksLeft)
    {
        Debug.LogFormat("Track {0} loaded", tracksLeft);

        if (tracksLeft > 0)
        {
            // The reported count includes the track just finished, so it is reduced by one before
            // working out progress. For example, with 10 quizzes and tracksLeft 3, it becomes 2
            // and the view is told 8 tracks are loaded.
            tracksLeft -= 1;
            int currentQuestionCount = Singleton<GameplayModule>.Instance.CurrentGame.Quizes.Count;
            int currentLoadedTracks = currentQuestionCount - tracksLeft;

            Debug.LogFormat("{0} tracks left to load", tracksLeft);
            (_view as NewGameplayView).UpdateLoadingTracks(currentLoadedTracks);
        }
        else
        {
            (_view as NewGameplayView).HideLoadingTracks();
            Singleton<GameplayModule>.Instance.EnablePlaytrackFromGUI(true, true);
        }
    }

    /// <summary>
    /// UpdateGui runs first so the view holds the new track index and duration before the start
    /// animation and the timer begin. The timer uses the same CurrentTrackDuration that was just
    /// sent in the quiz data.
    /// </summary>
    private void OnTrackStartPlay()
    {
        Debug.Log("Track Started Playing");
        UpdateGui();
        (_view as NewGameplayView).OnTrackStartPlay();
        (_view as NewGameplayView).StartTimer(Singleton<GameplayModule>.Instance.CurrentTrackDuration);
    }

    /// <summary>
    /// This refreshes both panels and then hands the view the new track index.
    /// </summary>
    private void OnTrackUpdated()
    {
        Debug.Log("Track Updated");
        UpdateGui();
        (_view as NewGameplayView).OnTrackUpdated(Singleton<GameplayModule>.Instance.CurrentTrackIndex);
    }

    private void OnGameOver()
    {
        Debug.Log("Game over!");

        // Only playerData is sent here, so the players panel shows final scores while the quiz
        // panel keeps its last state.
        GameplayPlayersPanelData updatedPlayerData = GetUpdatedPlayersData();
        Dictionary<string, object> updatedData = new Dictionary<string, object>();
        updatedData.Add("playerData", updatedPlayerData);
        _view.UpdateGui(updatedData);

        // The results come from the local player's totals and the current game's bundle.
        // NewChartPosition is always false from this controller.
        GameplayResultsContainerData result = new GameplayResultsContainerData()
        {
            BundleId = Singleton<GameplayModule>.Instance.CurrentGame.bundleId,
            BundleLevel = Singleton<GameplayModule>.Instance.CurrentGame.level,
            TotalDiscs = Singleton<GameplayModule>.Instance.LocalPlayerData.totalDiscs,
            ComboDiscs = Singleton<GameplayModule>.Instance.LocalPlayerData.ComboDisks,
            TotalStars = Singleton<GameplayModule>.Instance.LocalPlayerData.totalStars,
            Coins = Singleton<GameplayModule>.Instance.LocalPlayerData.earnedCoins,
            NewChartPosition = false,
            NewHighScore = Singleton<GameplayModule>.Instance.LocalPlayerData.isHighScore
        };

        (_view as NewGameplayView).ShowGameOver(result);
    }

    /// <summary>
    /// Returns progress toward the third star threshold as discs / starValue3, capped at 1. For
    /// example, 45 discs against a starValue3 of 60 gives 0.75, and 60 or more gives 1. It returns
    /// 0 if the bundle lookup or the current bundle level is null. A starValue3 of 0 returns 1 for
    /// any non-negative total, so no division by zero happens.
    /// </summary>
    private float GetStarsProgress()
    {
        // The fetched bundle is used only as an existence check; the thresholds come from the
        // module's current bundle level.
        MusicBundle bundle = MELLENIAContentProvider.Instance.GetBundle(Singleton<GameplayModule>.Instance.CurrentGame.bundleId);
        if (bundle == null)
            return 0f;

        MusicBundleLevel starLevel = Singleton<GameplayModule>.Instance.CurrentMusicBundleLevel;
        if (starLevel == null)
            return 0f;

        int myDiscs = Singleton<GameplayModule>.Instance.LocalPlayerData.totalDiscs;
        if (myDiscs < starLevel.starValue3)
        {
            return ((float)myDiscs / (float)starLevel.starValue3);
        }

        return 1f;
    }

    /// <summary>
    /// Player one is always the local player. In single play, player two's name, Moozzo flag and
    /// discs are blanked, and their other fields keep their defaults. In multiplayer, player two's
    /// profile comes from ChallengedPlayerData, but their discs come from OtherPlayerScores and
    /// their stars are worked out from those discs.
    /// </summary>
    private GameplayPlayersPanelData GetUpdatedPlayersData()
    {
        GameplayPlayersPanelData updatedPlayerData = new GameplayPlayersPanelData();

        updatedPlayerData.isSingle = !Singleton<GameplayModule>.Instance.CurrentGame.isMultiplayer;

        if (updatedPlayerData.isSingle)
        {
            updatedPlayerData.playerOneName = Singleton<GameplayModule>.Instance.LocalPlayerData.displayName;
            updatedPlayerData.playerOneDiscs = Singleton<GameplayModule>.Instance.LocalPlayerData.totalDiscs;
            updatedPlayerData.playerOneFB = Singleton<GameplayModule>.Instance.LocalPlayerData.fbId;
            updatedPlayerData.playerOneStars = Singleton<GameplayModule>.Instance.LocalPlayerData.totalStars;
            updatedPlayerData.playerOneComboPoints = Singleton<GameplayModule>.Instance.LocalPlayerData.ComboDisks;
            updatedPlayerData.playerOneProfilePicture = MELLENIA.PlayerProfile.PlayerProfile.Instance.ProfilePicture;

            updatedPlayerData.playerTwoName = string.Empty;
            updatedPlayerData.playerTwoIsMoozzo = false;
            updatedPlayerData.playerTwoDiscs = 0;
        }
        else
        {
            updatedPlayerData.playerOneName = Singleton<GameplayModule>.Instance.LocalPlayerData.displayName;
            updatedPlayerData.playerOneDiscs = Singleton<GameplayModule>.Instance.LocalPlayerData.totalDiscs;
            updatedPlayerData.playerOneFB = Singleton<GameplayModule>.Instance.LocalPlayerData.fbId;
            updatedPlayerData.playerOneStars = Singleton<GameplayModule>.Instance.LocalPlayerData.totalStars;
            updatedPlayerData.playerOneComboPoints = Singleton<GameplayModule>.Instance.LocalPlayerData.ComboDisks;
            updatedPlayerData.playerOneProfilePicture = MELLENIA.PlayerProfile.PlayerProfile.Instance.ProfilePicture;


            updatedPlayerData.playerTwoName = Singleton<GameplayModule>.Instance.ChallengedPlayerData.displayName;
            updatedPlayerData.playerTwoIsMoozzo = Singleton<GameplayModule>.Instance.ChallengedPlayerData.IsMoozzo;
            updatedPlayerData.playerTwoDiscs = Singleton<GameplayModule>.Instance.OtherPlayerScores;
            updatedPlayerData.playerTwoStars = Singleton<GameplayModule>.Instance.GetStarsForDiscsAmount(updatedPlayerData.playerTwoDiscs);
            updatedPlayerData.playerTwoFB = Singleton<GameplayModule>.Instance.ChallengedPlayerData.fbId;
            updatedPlayerData.playerTwoProfilePicture = Singleton<GameplayModule>.Instance.ChallengedPlayerData.profilePicture;
        }

        // The answered-questions list is only filled for single play; in multiplayer it stays
        // empty.
        updatedPlayerData.playerOneAnsweredQuestions = new List<bool>();

        if (!Singleton<GameplayModule>.Instance.CurrentGame.isMultiplayer)
        {
            List<PlayerTrackData> playerTracks = Singleton<GameplayModule>.Instance.CurrentGame.playerOne.trackData;
            if (playerTracks != null)
            {
                // The walk stops at the first unplayed track, so the list holds one entry per
                // played track, in order. Each entry is true when that track earned discs. For
                // example, played tracks with 5, 0 and 3 discs followed by an unplayed one give
                // [true, false, true].
                for (int i = 0; i < playerTracks.Count; i++)
                {
                    if (playerTracks[i].isPlayed == false)
                        break;

                    updatedPlayerData.playerOneAnsweredQuestions.Add(playerTracks[i].discsEarned > 0);
                }
            }
        }
        return updatedPlayerData;
    }
}
