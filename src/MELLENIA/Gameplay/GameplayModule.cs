/*
 * Runs one quiz match from setup to results. The start, restart and continue entry points pick a
 * bundle and level, and if the bundle has no tracks yet they wait for its content from the server
 * before handing a PlayerGame to StartGameplay. StartGameplay picks which player record is local,
 * resumes at that player's last played track, preloads every quiz's right-answer track through the
 * music player and tries to play once every load has reported back. Each answer or timeout goes
 * through PlayerAnswered, which scores discs through the combo controller and fills the local
 * per-track data. A coroutine then advances with GoToNextTrack until the index passes the last
 * quiz and GameOver settles stars, XP, coins and server updates.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using MELLENIA.Utils;
using MELLENIA.MusicPlayerModule;
using MELLENIA.Cache;
using MELLENIA.Constants;
using MELLENIA.PlayerProfile;
using MELLENIA.GUI;
using MELLENIA.BackendConnection;
using MELLENIA.Callbacks;
using MELLENIA.Analytics;

namespace MELLENIA.Gameplay
{
    // Game modul loads game quiz content (which song to play, which variants of answers to show).
    // Also, counts and store amount of disks, of the current match
    // Current levels, etc.
    public class GameplayModule : Singleton<GameplayModule>
    {
		/// <summary>
		/// Raised from OnTrackLoaded with the number of tracks still waiting to load, and only
		/// while playback from the GUI is not enabled.
		/// </summary>
		public event Action<int> EvTrackLoaded;
		/// <summary>
		/// Raised by UpdateCurrentTrack after the answer list has been switched to the current
		/// quiz; it is not raised when the index has run past the last quiz, because GameOver runs
		/// instead.
		/// </summary>
		public event Action EvTrackUpdated;
		/// <summary>
		/// Raised when the music player reports a start for the track whose code matches the
		/// current right answer, unless the game has already ended.
		/// </summary>
		public event Action EvTrackStartsPlay;
		/// <summary>
		/// Raised inside GameOver after stars, XP, coins and the high-score flag are stored on the
		/// local player data, and before the leaderboard and challenge requests are sent.
		/// </summary>
		public event Action EvGameOver;
		public event Action EvGameplayCleared;
        /// <summary>
        /// Raised by OnConfigLoaded after the deferred start call has run, so a handler can already
        /// read the new CurrentGame; RestartGameAndShowGameplay depends on this.
        /// </summary>
        public event Action EvConfigLoaded;

        /// <summary>
        /// Builds the quiz sets for new games and checks saved games against their bundle.
        /// </summary>
        private PlayerGameGenerator _gameGenerator;
        private PlayerGame _currentGame;
        /// <summary>
        /// Created anew in each StartGameplay with the game's level; PlayerAnswered uses it to turn
        /// awardable discs into awarded discs and to read combo streaks.
        /// </summary>
        private ComboController _currentComboController;

        /// <summary>
        /// Index into the current game's quiz list. It equals Quizes.Count once the last quiz is
        /// done, and ReplayCurrentTrack can drop it to -1 for a moment before GoToNextTrack raises
        /// it again.
        /// </summary>
        private int _currentTrackIndex;
        /// <summary>
        /// Holds the bundle's wrong tracks plus the tracks of all three levels; it is rebuilt at
        /// each start and emptied in ClearData.
        /// </summary>
        private List<TrackData> _bundleAllItems;
        /// <summary>
        /// Answer options of the current quiz, refreshed by UpdateCurrentTrack and set to null in
        /// ClearData.
        /// </summary>
        private List<TrackData> _answers;
        private List<TrackData> _usedAnswers;
        /// <summary>
        /// Playback gate set from the GUI. PlayCurrentTrack starts music only while it is true, and
        /// StartGameplay and ClearData reset it to false.
        /// </summary>
        private bool _trackPlayingEnabled;
        /// <summary>
        /// Codes of the right-answer tracks that have not reported a load yet; OnTrackLoaded
        /// removes each reported key.
        /// </summary>
        private List<string> _tracksToLoad;

        public bool IsGameInProgress { get; private set; }
        public GameplayModulStates State { get; private set; }
        public int DiscsEarned { get; private set; }
        /// <summary>
        /// Sum of the opponent's discs on the tracks before the current index; StartGameplay,
        /// GoToNextTrack and the replay methods keep it in step as the index moves.
        /// </summary>
        public int OtherPlayerScores { get; private set; }
        public TrackData CurrentTrack
        {
            get
            {
                // Null before any game has started; otherwise it indexes the quiz list with the
                // current index, so it needs that index to be inside the list.
                return _currentGame != null ? _currentGame.Quizes[_currentTrackIndex].RightAnswer : null;
            }
        }
        public int CurrentTrackIndex
        {
            get { return _currentTrackIndex; }
        }
        public MusicBundleLevel CurrentMusicBundleLevel
        {
            get
            {
                // Needs a current game. Any level other than 1 or 2 falls through to level3, so
                // level 0 or 4 would also read level3.
                MusicBundle bundle = MELLENIAContentProvider.Instance.GetBundle(_currentGame.bundleId);
                if (_currentGame.level == 1)
                    return bundle.level1;
                else if (_currentGame.level == 2)
                    return bundle.level2;
                else
                    return bundle.level3;
            }
        }
        public List<TrackData> Answers
        {
            get { return _answers; }
        }
        public PlayerGame CurrentGame
        {
            get { return _currentGame; }
        }
        public ComboController CurrentComboController
        {
            get { return _currentComboController; }
        }
        public PlayerData LocalPlayerData { get; private set; }
        public PlayerData ChallengedPlayerData { get; private set; }
        public string OGPlayer { get { return CurrentGame.challengeMasterId; } }
        public int TracksToLoad
        {
            get
            {
                // Zero until the first LoadAllTracks call creates the list.
                return _tracksToLoad == null ? 0 : _tracksToLoad.Count;
            }
        }
        /// <summary>
        /// Answer time limit in seconds. It defaults to 10 and is replaced by the level's
        /// answerTime for levels 1 to 3.
        /// </summary>
        public float CurrentTrackDuration { get; private set; }
        /// <summary>
        /// Set in GameOver and cleared in StartGameplay; the load and start callbacks stop acting
        /// once it is true.
        /// </summary>
        public bool IsEnded { get; private set; }

        public List<int> WrongTrackIndexes
        {
            get
            {
                // Returns the 1-based positions of the options that are not the right one, while
                // RightTrackIndex is 0-based. With RightTrackIndex 1 the result is [1, 3]; a value
                // outside 0..2 gives all three positions.
                List<int> wrongIndexes = new List<int>();
                GameQuiz quiz = _currentGame.Quizes[_currentTrackIndex];
                if (quiz.RightTrackIndex != 0)
                {
                    wrongIndexes.Add(1);
                }

                if (quiz.RightTrackIndex != 1)
                {
                    wrongIndexes.Add(2);
                }

                if (quiz.RightTrackIndex != 2)
                {
                    wrongIndexes.Add(3);
                }

                return wrongIndexes;
            }
        }

        /// <summary>
        /// True from WaitConfigLoad until OnConfigLoaded runs.
        /// </summary>
        public bool WaitConfig { get; private set; }
        /// <summary>
        /// These fields hold the arguments of a start call that was deferred because its bundle had
        /// no tracks; OnConfigLoaded replays the call from them.
        /// </summary>
        PlayerGame _savedGame;
        MusicBundle _selectedBundle;
        int _selectedlevel;
        PlayerData _selectedPlayer;
        string _selectedPrevChallenge;

        private void WaitConfigLoad()
        {
            WaitConfig = true;
            // OnConfigLoaded is the completion callback, so the deferred start resumes only when
            // the server answers.
            ServerConnection.Instance.GetMusicBundleContent(_selectedBundle.bundleId, OnConfigLoaded);
        }

        public void OnConfigLoaded()
        {
            WaitConfig = false;
            // A pending saved game takes priority. It is cleared before ContinueGame runs, so a
            // second wait inside that call can store it again without it being replayed twice.
            if (_savedGame != null) {
                PlayerGame savedGame = _savedGame;
                _savedGame = null;
                ContinueGame(savedGame, _selectedBundle);
            }
            else if (_selectedPlayer == null) {
                StartGame(_selectedBundle, _selectedlevel);
            }
            else {
                StartMultiplayerGame(_selectedBundle, _selectedlevel, _selectedPlayer, _selectedPrevChallenge);
            }
            if (EvConfigLoaded != null) EvConfigLoaded();
        }

        public GameplayModule()
        {
            _gameGenerator = new PlayerGameGenerator();
            _answers = new List<TrackData>();
            _usedAnswers = new List<TrackData>();
            _bundleAllItems = new List<TrackData>();

            // The module listens for the lifetime of the instance; both handlers ignore reports
            // that arrive when no current track exists.
            MusicPlayer.Instance.EvTrackLoaded += OnTrackLoaded;
            MusicPlayer.Instance.EvTrackStarted += OnTrackStarted;
        }




        public void StartGame(MusicBundle bundle, int level)
        {
            // Without tracks the call is stored and replayed by OnConfigLoaded once the bundle
            // content arrives.
            if (!bundle.HaveTracks) {
                _selectedBundle = bundle;
                _selectedlevel = level;
                _selectedPlayer = null;
                WaitConfigLoad();
                return;
            }

            PlayerGame game = _gameGenerator.GenerateGame(bundle, level);

            _bundleAllItems = new List<TrackData>(bundle.wrongTracks);
            _bundleAllItems.AddRange(bundle.level1.tracks);
            _bundleAllItems.AddRange(bundle.level2.tracks);
            _bundleAllItems.AddRange(bundle.level3.tracks);



            // Any level outside 1 to 3 keeps the 10-second default.
            CurrentTrackDuration = 10;
            if (level == 1)
                CurrentTrackDuration = bundle.level1.answerTime;
            else if (level == 2)
                CurrentTrackDuration = bundle.level2.answerTime;
            else if (level == 3)
                CurrentTrackDuration = bundle.level3.answerTime;

            Dictionary<string, object> analyticsParameters = new Dictionary<string, object>();
            FillAnalyticsGameParameters(analyticsParameters, game);
            AnalyticsManager.Instance.TrackEvent(EventsList.gameplay_started, analyticsParameters);
            
            StartGameplay(game);
        }

        /// <summary>
        /// Same flow as StartGame, but the game is marked multiplayer and the local server user
        /// becomes the challenge master, so StartGameplay will treat playerOne as the local player.
        /// </summary>
        public void StartMultiplayerGame(MusicBundle bundle, int level, PlayerData otherPlayer, string prevChallenge = null)
        {
            // The previous challenge id is stored as well, so the deferred call passes it on
            // unchanged.
            if (!bundle.HaveTracks) {
                _selectedBundle = bundle;
                _selectedlevel = level;
                _selectedPlayer = otherPlayer;
                _selectedPrevChallenge = prevChallenge;
                WaitConfigLoad();
                return;
            }

            CurrentTrackDuration = 10;
            if (level == 1)
                CurrentTrackDuration = bundle.level1.answerTime;
            else if (level == 2)
                CurrentTrackDuration = bundle.level2.answerTime;
            else if (level == 3)
                CurrentTrackDuration = bundle.level3.answerTime;

            PlayerGame game = _gameGenerator.GenerateGame(bundle, level, otherPlayer, prevChallenge);
            game.isMultiplayer = true;
            game.challengeMasterId = ServerConnection.Instance.GamesparkUserId;



            _bundleAllItems = new List<TrackData>(bundle.wrongTracks);
            _bundleAllItems.AddRange(bundle.level1.tracks);
            _bundleAllItems.AddRange(bundle.level2.tracks);
            _bundleAllItems.AddRange(bundle.level3.tracks);
            
            Dictionary<string, object> analyticsParameters = new Dictionary<string, object>();
            FillAnalyticsGameParameters(analyticsParameters, game);
            AnalyticsManager.Instance.TrackEvent(EventsList.start_challenge, analyticsParameters);

            StartGameplay(game);
        }

        public void RestartCurrentGame()
        {
            Dictionary<string, object> analyticsParameters = new Dictionary<string, object>();
            FillAnalyticsGameParameters(analyticsParameters, _currentGame);
            AnalyticsManager.Instance.TrackEvent(EventsList.restart_challenge, analyticsParameters);

            // Only the opponent's name, id and picture are copied into a new PlayerData, so the
            // old game's scores are not carried over; the previous challenge id is not passed.
            if (_currentGame.isMultiplayer) {
                PlayerData playerData = new PlayerData();
                // The opponent is whichever of the two players does not match the profile's user
                // id.
                if(PlayerProfile.PlayerProfile.Instance.UserId == _currentGame.playerOne.uid) {
                    playerData.displayName = _currentGame.playerTwo.displayName;
                    playerData.uid = _currentGame.playerTwo.uid;
                    playerData.fbId = _currentGame.playerTwo.fbId;
                    playerData.profilePicture = _currentGame.playerTwo.profilePicture;
                } else {
                    playerData.displayName = _currentGame.playerOne.displayName;
                    playerData.uid = _currentGame.playerOne.uid;
                    playerData.fbId = _currentGame.playerOne.fbId;
                    playerData.profilePicture = _currentGame.playerOne.profilePicture;
                }


                StartMultiplayerGame(MELLENIAContentProvider.Instance.GetBundle(_currentGame.bundleId), _currentGame.level, playerData);
            } else {
                StartGame(MELLENIAContentProvider.Instance.GetBundle(_currentGame.bundleId), _currentGame.level);
            }
        }


        /// <summary>
        /// Restarts a multiplayer game against the other player of sourceGame and opens the game
        /// view with zeroed score panels. A null sourceGame does nothing.
        /// </summary>
        public void RestartGameAndShowGameplay(PlayerGame sourceGame)
        {
            if (sourceGame != null) {
                Dictionary<string, object> analyticsParameters = new Dictionary<string, object>();
                FillAnalyticsGameParameters(analyticsParameters, sourceGame);
                AnalyticsManager.Instance.TrackEvent(EventsList.restart_challenge, analyticsParameters);

                Dictionary<string, object> pars = new Dictionary<string, object>();
                GameplayPlayersPanelData gpData = new GameplayPlayersPanelData();


                // Here the opponent is chosen by comparing against the server user id, not the
                // profile's user id.
                PlayerData theOtherPlayer = sourceGame.playerOne.uid != ServerConnection.Instance.GamesparkUserId ? sourceGame.playerOne : sourceGame.playerTwo;
                gpData.isSingle = false;
                gpData.playerOneName = PlayerProfile.PlayerProfile.Instance.DisplayName;
                gpData.playerOneFB = PlayerProfile.PlayerProfile.Instance.FbId;
                gpData.playerOneUid = PlayerProfile.PlayerProfile.Instance.UserId;
                gpData.playerOneProfilePicture = PlayerProfile.PlayerProfile.Instance.ProfilePicture;
                gpData.playerOneDiscs = 0;
                gpData.playerOneStars = 0;

                gpData.playerTwoDiscs = 0;
                gpData.playerTwoStars = 0;
                gpData.playerTwoProfilePicture = theOtherPlayer.profilePicture;
                gpData.playerTwoName = theOtherPlayer.displayName;
                gpData.playerTwoIsMoozzo = theOtherPlayer.IsMoozzo;
                gpData.playerTwoFB = theOtherPlayer.fbId;

                pars.Add("playerData", gpData);

                PlayerData playerData = new PlayerData();
                playerData.displayName = theOtherPlayer.displayName;
                playerData.fbId = theOtherPlayer.fbId;
                playerData.trackData = new List<PlayerTrackData>();
                // Sized 16; this file writes indices 0 through 11.
                playerData.challengeValues = new int[16];
                playerData.uid = theOtherPlayer.uid;
                playerData.profilePicture = theOtherPlayer.profilePicture;

                StartMultiplayerGame(MELLENIAContentProvider.Instance.GetBundle(sourceGame.bundleId), sourceGame.level, playerData);

                // When the start was deferred, CurrentGame is not the new game yet, so quizCount
                // and navigation wait for EvConfigLoaded.
                if (WaitConfig) {
                    Action onConfigLoaded = null;
                    onConfigLoaded = () => {
                        // The handler unsubscribes itself first, so it runs for one config load
                        // only.
                        EvConfigLoaded -= onConfigLoaded;
                        pars.Add("quizCount", CurrentGame.Quizes.Count);
                        GUISystem.Instance.Navigate("GameView", pars, true, true);
                    };
                    EvConfigLoaded += onConfigLoaded;
                    return;
                }

                pars.Add("quizCount", CurrentGame.Quizes.Count);
                GUISystem.Instance.Navigate("GameView", pars, true, true);
            }
        }


        /// <summary>
        /// Resumes a saved game. If the bundle has no tracks the call is stored and replayed by
        /// OnConfigLoaded.
        /// </summary>
        public void ContinueGame(PlayerGame savedGame, MusicBundle bundle)
        {
            if (!bundle.HaveTracks) {
                _savedGame = savedGame;
                _selectedBundle = bundle;
                WaitConfigLoad();
                return;
            }

            _bundleAllItems = new List<TrackData>(bundle.wrongTracks);
            _bundleAllItems.AddRange(bundle.level1.tracks);
            _bundleAllItems.AddRange(bundle.level2.tracks);
            _bundleAllItems.AddRange(bundle.level3.tracks);

            // CheckGameValid may return a different instance, and the returned one is what gets
            // started.
            if(!savedGame.NoNeedToCheck)
                savedGame = _gameGenerator.CheckGameValid(savedGame, bundle);
            
            CurrentTrackDuration = 10;
            // The time limit comes from the saved game's level, not from a level argument.
            if (savedGame.level == 1)
                CurrentTrackDuration = bundle.level1.answerTime;
            else if (savedGame.level == 2)
                CurrentTrackDuration = bundle.level2.answerTime;
            else if (savedGame.level == 3)
                CurrentTrackDuration = bundle.level3.answerTime;

            StartGameplay(savedGame);
        }


        public bool ReplayCurrentTrack()
        {
	        // Stepping back one index and then calling GoToNextTrack replays the same quiz.
	        // GoToNextTrack adds the opponent's discs for the lower index again, so subtracting
	        // them here leaves OtherPlayerScores unchanged; with the opponent's trackData[1] at 5
	        // and the index at 2, it subtracts 5, adds 5 and returns to 2.
	        _currentTrackIndex--;
	        if (_currentGame.isMultiplayer && _currentTrackIndex >= 0 && ChallengedPlayerData.trackData.Count > _currentTrackIndex)
	            OtherPlayerScores -= ChallengedPlayerData.trackData[_currentTrackIndex].discsEarned;
            // PlayCurrentTrack skips a track already marked played, so a replay plays music only
            // when isPlayed is false.
            GoToNextTrack();

	        return true;
        }

		public bool ReplaceCurrentTrack()
		{
			// The replacement quiz goes in at the current index; the rest matches
			// ReplayCurrentTrack.
			_currentGame.Quizes[_currentTrackIndex] = _currentGame.QuizToReplace;

			_currentTrackIndex--;
			if (_currentGame.isMultiplayer && _currentTrackIndex >= 0 && ChallengedPlayerData.trackData.Count > _currentTrackIndex)
				OtherPlayerScores -= ChallengedPlayerData.trackData[_currentTrackIndex].discsEarned;
			GoToNextTrack();

			return true;
		}
        public void UpdateCurrentTrack()
        {
            // Running past the last quiz ends the match here rather than in GoToNextTrack.
            if (_currentTrackIndex >= _currentGame.Quizes.Count)
            {
                GameOver();
                return;
            }

            _answers = CurrentGame.Quizes[_currentTrackIndex].Answers;

            if(EvTrackUpdated != null)
                EvTrackUpdated();
        }

        /// <summary>
        /// Passing false pauses the current track. Passing true opens the gate and plays, unless
        /// startPlayTrack is false, in which case the gate opens and playback waits for a later
        /// PlayCurrentTrack.
        /// </summary>
        public void EnablePlaytrackFromGUI(bool val,bool startPlayTrack=true)
        {
            _trackPlayingEnabled = val;
            if (val)
            {
                if(startPlayTrack)
                PlayCurrentTrack();
            }
            else
            {
                MusicPlayer.Instance.PauseCurrentTrack();
            }
        }

        public void PlayCurrentTrack()
        {
            // A track already marked played is never started again.
            if (LocalPlayerData.trackData[_currentTrackIndex].isPlayed)
                return;

            if (!_trackPlayingEnabled)
            {
                // With the gate closed the state becomes suspended, unless it is none, which stays
                // unchanged.
                if (this.State != GameplayModulStates.none)
                    this.State = GameplayModulStates.suspended;
                return;
            }

            this.State = GameplayModulStates.playing;
            MusicPlayer.Instance.PlayTrack(this.CurrentTrack, true);
        }

        public void StopTrack()
        {
            MusicPlayer.Instance.StopCurrentTrack();
        }

        /// <summary>
        /// Scores one answer: pointsPercentage is the share of time left, and the result tells
        /// whether id matched the right answer. The per-track data is written in both cases, and a
        /// coroutine then advances to the next quiz.
        /// </summary>
        public bool PlayerAnswered(float pointsPercentage, string id,bool isAnswered)
        {
            MusicPlayer.Instance.FadeOutCurrentTrack();

            // Out-of-range input is clamped to 0..1 so that answerTime never exceeds the duration
            // and never goes negative.
            pointsPercentage = Mathf.Clamp01(pointsPercentage);

            bool correct = this.CurrentTrack.uniqueId == id;

            // The time taken to answer, in seconds. With pointsPercentage 0.25 and
            // a 10 s duration, this is (1 - 0.25) * 10 = 7.5.
            float answerTime = (1 - pointsPercentage) * CurrentTrackDuration;

            // Discs are rounded twice, first from the percentage and then after the level
            // multiplier. With DiscsCountPerQuestion at 10, 0.6 gives 6, and a 1.5 multiplier
            // gives 9 awardable discs, which the combo controller may then raise or lower.
            int awardableDiscs = Mathf.RoundToInt(pointsPercentage * AppConstants.Instance.DiscsCountPerQuestion);
            awardableDiscs = Mathf.RoundToInt(awardableDiscs * CurrentMusicBundleLevel.MultiplierValue);
            int awardedDiscs = CurrentComboController.CheckPoints(correct, answerTime, awardableDiscs);
            // Set from the combo result for wrong answers too, although a wrong answer stores zero
            // on the track.
            DiscsEarned = awardedDiscs;

            if (correct) {
                OnRightAnswer();
                _currentGame.correctAnswers.Add(id);

                // The total takes the combo-adjusted amount, while disksWithoutBonus keeps the
                // amount before the combo.
                LocalPlayerData.totalDiscs += awardedDiscs;
                LocalPlayerData.disksWithoutBonus += awardableDiscs;
                LocalPlayerData.trackData[_currentTrackIndex].discsEarned = awardedDiscs;
                LocalPlayerData.trackData[_currentTrackIndex].answerTime = answerTime;
                // A timeout passes false, so the track stays unmarked and PlayCurrentTrack could
                // still play it on a replay.
                LocalPlayerData.trackData[_currentTrackIndex].isPlayed = isAnswered;
                LocalPlayerData.lastPlayedTrack = CurrentTrackIndex;

                if (CurrentComboController.IsFastCombo) {
                    LocalPlayerData.challengeValues[11]++;
                }

                // Streak counters grow only when the row length is exactly 3, 5, 7 or 10, so a row
                // of 4 counts nothing.
                if (CurrentComboController.RowLength == 3) {
                    LocalPlayerData.challengeValues[8]++;
                }
                if (CurrentComboController.RowLength == 5) {
                    LocalPlayerData.challengeValues[9]++;
                }
                if (CurrentComboController.RowLength == 7) {
                    LocalPlayerData.challengeValues[10]++;
                }
                if (CurrentComboController.RowLength == 10) {
                    LocalPlayerData.challengeValues[7]++;
                }

                // Stars are recomputed after every right answer, so totalStars follows the running
                // disc total.
                CalculateStars();

                correct = true;
            } else {
                LocalPlayerData.trackData[_currentTrackIndex].discsEarned = 0;
                LocalPlayerData.trackData[_currentTrackIndex].answerTime = answerTime;
                LocalPlayerData.trackData[_currentTrackIndex].isPlayed = isAnswered;
                LocalPlayerData.lastPlayedTrack = CurrentTrackIndex;

                OnWrongAnswer();

                correct = false;
            }

            return correct;
        }

        /// <summary>
        /// When another quiz follows, the next quiz's right-answer track is passed to
        /// StopCurrentTrack; then the timeout is scored as an answer with zero percentage and id
        /// "-1".
        /// </summary>
        public void OnTimerEnded()
        {
            if (_currentTrackIndex + 1 < _currentGame.Quizes.Count) {
                MusicPlayer.Instance.StopCurrentTrack(_currentGame.Quizes[CurrentTrackIndex + 1].Answers[_currentGame.Quizes[CurrentTrackIndex +1].RightTrackIndex]);
            }
            else {
                MusicPlayer.Instance.StopCurrentTrack();
            }

            // With zero percentage the recorded answer time equals the full duration and no discs
            // are awardable.
            PlayerAnswered(0f, "-1", false);
        }

        /// <summary>
        /// Quits the match early. It reports the quit with the current index as the played count,
        /// stores the resume point for an unfinished game and then clears the module.
        /// </summary>
        public void EndGame()
        {
            MusicPlayer.Instance.StopCurrentTrack();
            Screen.sleepTimeout = SleepTimeout.SystemSetting;

            Dictionary<string, object> analyticsParameters = new Dictionary<string, object>();
            FillAnalyticsGameParameters(analyticsParameters, _currentGame);
            analyticsParameters.Add(EventParametersList.playedTracksCount, _currentTrackIndex);

            if (_currentGame.isMultiplayer) {
                // Solo games always report as master; multiplayer games report master only when
                // the local server user issued the challenge.
                analyticsParameters.Add(EventParametersList.isMaster, _currentGame.challengeMasterId == ServerConnection.Instance.GamesparkUserId);
            } else {
                analyticsParameters.Add(EventParametersList.isMaster, true);
            }
            AnalyticsManager.Instance.TrackEvent(EventsList.quit_challenge, analyticsParameters);


            if (!_currentGame.isFinished) {
                // While music plays, the current track counts as played with zero discs and the
                // full time, and the resume point moves past it. After an answer the resume point
                // also moves past it; in any other state the game resumes on the same track.
                if (this.State == GameplayModulStates.playing) {
                    LocalPlayerData.trackData[_currentTrackIndex].discsEarned = 0;
                    LocalPlayerData.trackData[_currentTrackIndex].answerTime = this.CurrentTrackDuration;
                    LocalPlayerData.trackData[_currentTrackIndex].isPlayed = true;
                    LocalPlayerData.lastPlayedTrack = CurrentTrackIndex + 1;
                } else if (this.State == GameplayModulStates.answered) {
                    LocalPlayerData.lastPlayedTrack = CurrentTrackIndex + 1;
                } else {
                    LocalPlayerData.lastPlayedTrack = CurrentTrackIndex;
                }
                // With 10 tracks, quitting while track index 9 is playing sets lastPlayedTrack to
                // 10 and the game counts as finished.
                _currentGame.isFinished = LocalPlayerData.lastPlayedTrack >= LocalPlayerData.trackData.Count;
            }

            // ClearData runs GameOver for an unfinished multiplayer game that has a challenge
            // instance id.
            ClearData();
        }


        public void OnGoToMainMenu()
        {
            ClearData();
        }

        void LoadAllTracks()
        {
            if (_tracksToLoad == null)
                _tracksToLoad = new List<string>();
            _tracksToLoad.Clear();

            // If two quizzes share a code, the list holds it twice and needs two load reports
            // before it empties.
            foreach (var quiz in _currentGame.Quizes) {
                _tracksToLoad.Add(quiz.RightAnswer.code);
            }

            this.State = GameplayModulStates.loading;
            MusicPlayer.Instance.LoadTracks(_currentGame.Quizes);
        }

        /// <summary>
        /// Counts track loads down. Once every load has reported back and the game has not ended,
        /// the state returns to intro and playback is tried.
        /// </summary>
        void OnTrackLoaded(string key)
        {
            // Temporal fix for music screens
            if (GUISystem.Instance.CurrentScreenId == "MyMusic" || GUISystem.Instance.CurrentScreenId == "FriendsMusic")
                return;

            Debug.Log("OnTrackLoaded" + key);
            // No current track means no game has started, so loads from other callers are ignored.
            if (CurrentTrack == null) {
                return;
            }
            // Removing a key that is not in the list leaves the list unchanged.
            _tracksToLoad.Remove(key);

            if (EvTrackLoaded != null && !_trackPlayingEnabled) EvTrackLoaded(_tracksToLoad.Count);

            if (_tracksToLoad.Count == 0 && !IsEnded) {
                this.State = GameplayModulStates.intro;
                PlayCurrentTrack();
            }
        }

        /// <summary>
        /// Forwards a start report only when it belongs to the current quiz's right-answer track.
        /// </summary>
        void OnTrackStarted(string key)
        {
            if (IsEnded) return;
            if (CurrentTrack == null) {
                return;
            }

            if (CurrentTrack.code == key && EvTrackStartsPlay != null) {
                EvTrackStartsPlay();
            }
        }


        /// <summary>
        /// Resets per-match state before the game is stored, then picks the local and opponent
        /// records, resumes at the local lastPlayedTrack, rebuilds the opponent's score up to that
        /// point, shows the first quiz and preloads all tracks.
        /// </summary>
        void StartGameplay(PlayerGame game)
        {
            GUISystem.Instance.HideView("Top");
            Dictionary<string, object> analyticsParameters = new Dictionary<string, object>();
            FillAnalyticsGameParameters(analyticsParameters, game);
            AnalyticsManager.Instance.TrackEvent(EventsList.gameplay_started, analyticsParameters);

            game.isFinished = false;
            _trackPlayingEnabled = false;
            IsGameInProgress = true;
            OtherPlayerScores = 0;
            _currentComboController = new ComboController(game.level);
            this.State = GameplayModulStates.intro;
            IsEnded = false;
            _currentGame = game;

            // The screen stays awake during play; EndGame restores the system setting.
            Screen.sleepTimeout = SleepTimeout.NeverSleep;

            if (_currentGame.isMultiplayer) {
                // The challenge master always plays as playerOne; everyone else plays as
                // playerTwo. In solo games ChallengedPlayerData keeps its earlier value.
                if (ServerConnection.Instance.GamesparkUserId == _currentGame.challengeMasterId) {
                    LocalPlayerData = _currentGame.playerOne;
                    ChallengedPlayerData = _currentGame.playerTwo;
                } else {
                    LocalPlayerData = _currentGame.playerTwo;
                    ChallengedPlayerData = _currentGame.playerOne;
                }
            } else {
                LocalPlayerData = _currentGame.playerOne;
            }

            _currentTrackIndex = LocalPlayerData.lastPlayedTrack;


            if (_currentGame.isMultiplayer) {
                // Sums the opponent's discs on the tracks already passed, bounded by the
                // opponent's track count; resuming at index 3 with opponent discs 4, 0, 6 gives
                // 10.
                for (int i = 0; i < _currentTrackIndex; i++) {
                    if(ChallengedPlayerData.trackData.Count > i)
                        OtherPlayerScores += ChallengedPlayerData.trackData[i].discsEarned;
                }
            }

            // If the resume index is already at or past the quiz count, this ends the game before
            // any track loads.
            UpdateCurrentTrack();

            LoadAllTracks();

            // Reduce player energy
            if (!PlayerProfile.PlayerProfile.Instance.Subscribed && !game.isSOTD && !TutorialManager.Instance.IsTutorialActive) {
                MusicBundle bundle = MELLENIAContentProvider.Instance.GetBundle(game.bundleId);

                if (bundle != null && bundle.energy > 0) {
                    Singleton<EnergyController>.Instance.ReduceEnergy(bundle.energy);
                }
            }
        }

        void OnRightAnswer()
        {
            CoroutineHelper.StartCorotine(RightAnswerEffects());
        }

        void OnWrongAnswer()
        {
            CoroutineHelper.StartCorotine(WrongAnswerEffects());
        }

        /// <summary>
        /// The state becomes answered at once, so an EndGame during the 3.5-second pause treats the
        /// track as finished. The extra frames let the fade stop before the track stops and the
        /// volume is restored.
        /// </summary>
        IEnumerator RightAnswerEffects()
        {
            this.State = GameplayModulStates.answered;

            // BEGIN: Play FX from Dicos and Music Run
            yield return new WaitForSeconds(3.5f);

            UnitySingleton<SoundEffectController>.Instance.StopCheersSFX();
            MusicPlayer.Instance.StopFadingOut();
            yield return null;
            MusicPlayer.Instance.StopCurrentTrack();
            MusicPlayer.Instance.SetVolume(1);
            yield return null;
            // END: Play FX
            GoToNextTrack();
        }

        /// <summary>
        /// Matches RightAnswerEffects except that it stops the boo sound instead of the cheers.
        /// </summary>
        IEnumerator WrongAnswerEffects()
        {
            this.State = GameplayModulStates.answered;

            // BEGIN: Play FX FX from Dicos and Music Run
            yield return new WaitForSeconds(3.5f);
            UnitySingleton<SoundEffectController>.Instance.StopBooSFX();
            MusicPlayer.Instance.StopFadingOut();
            yield return null;
            MusicPlayer.Instance.StopCurrentTrack();
            MusicPlayer.Instance.SetVolume(1);
            yield return null;
            // END: Play FX
            GoToNextTrack();
        }

        private void GoToNextTrack()
        {
            // The opponent's discs for the track just left are added before the index moves, which
            // keeps OtherPlayerScores equal to the sum over the passed tracks.
            if (_currentGame.isMultiplayer) {
                if (_currentTrackIndex >= 0 && ChallengedPlayerData.trackData.Count > _currentTrackIndex){
                     OtherPlayerScores += ChallengedPlayerData.trackData[_currentTrackIndex].discsEarned;
                }
            }

            _currentTrackIndex++;
            UpdateCurrentTrack();

            // Plays only while the index is still inside the list; past the end,
            // UpdateCurrentTrack has already run GameOver.
            if (_currentTrackIndex < _currentGame.Quizes.Count) {
                PlayCurrentTrack();
            }
        }
        /// <summary>
        /// Settles the match. It marks the game finished, computes stars and the average time,
        /// credits discs, updates challenge counters and server data unless the game is SOTD, then
        /// grants XP and coins, records stars and high score, and finishes or issues the
        /// multiplayer challenge.
        /// </summary>
        private void GameOver()
        {
            bool wasBought = false;

            _currentGame.isFinished = true;
            IsEnded = true;

            CalculateStars();
            CalculateAvgAnswerTime();

            Debug.Log("TOTAL DISKS " + LocalPlayerData.totalDiscs);
            PlayerProfile.PlayerProfile.Instance.AdjustDisks(LocalPlayerData.totalDiscs);
       
            
            if (!_currentGame.isSOTD)
            {
                switch (_currentGame.level)
                {
                    case 1:
                        // Indices 0 to 2 hold the stars for levels 1 to 3, index 3 holds the stars
                        // for any level, and a level outside 1 to 3 sets only index 3.
                        LocalPlayerData.challengeValues[0] = GetStarsForDiscsAmount(LocalPlayerData.totalDiscs);
                        break;
                    case 2:
                        LocalPlayerData.challengeValues[1] = GetStarsForDiscsAmount(LocalPlayerData.totalDiscs);
                        break;
                    case 3:
                        LocalPlayerData.challengeValues[2] = GetStarsForDiscsAmount(LocalPlayerData.totalDiscs);
                        break;
                }
                LocalPlayerData.challengeValues[3] = GetStarsForDiscsAmount(LocalPlayerData.totalDiscs);

                if(_currentGame.GetGameMode() == GameMode.Multiplayer)
                {
                    // In async multiplayer index 4 is set only when playerOne is the challenge
                    // master; in realtime mode it is always set.
                    if(_currentGame.playerOne.uid == _currentGame.challengeMasterId)
                    {
                        LocalPlayerData.challengeValues[4] = 1;
                    }
                }
                else if(_currentGame.GetGameMode() == GameMode.Realtime)
                {
                    LocalPlayerData.challengeValues[4] = 1;
                    if (LocalPlayerData == _currentGame.playerOne)
                    {
                        // Index 5 marks a realtime win and needs strictly more discs, so a tie
                        // sets nothing.
                        if (_currentGame.playerOne.totalDiscs > _currentGame.playerTwo.totalDiscs)
                        {
                            LocalPlayerData.challengeValues[5] = 1;
                        }
                    }
                    else
                    {
                        if (_currentGame.playerOne.totalDiscs < _currentGame.playerTwo.totalDiscs)
                        {
                            LocalPlayerData.challengeValues[5] = 1;
                        }
                    }
                }
                // Index 6 accumulates the right answers of this match onto its earlier value.
                LocalPlayerData.challengeValues[6] += _currentGame.correctAnswers.Count;
                ChallengesManager.Instance.ManageChallenges(LocalPlayerData.challengeValues, _currentGame.bundleId);
                
                PlayerProfile.PlayerProfile.Instance.SendCompletedTrackList(_currentGame.correctAnswers, _currentGame.level, _currentGame.bundleId);
                PlayerProfile.PlayerProfile.Instance.SendStarTotals(_currentGame.level, GetStarsForDiscsAmount(LocalPlayerData.totalDiscs), _currentGame.bundleId);
                PlayerProfile.PlayerProfile.Instance.SendChallengeData(LocalPlayerData, _currentGame.bundleId);
            }

            int earnedXP = XPManager.Instance.GetXPEarned(LocalPlayerData.totalDiscs, GetStarsForDiscsAmount(LocalPlayerData.totalDiscs), _currentGame.level);

            // XP from discs and stars is raised to at least 15 before challenge XP is added; 9
            // earned XP plus 5 from challenges gives 20.
            if (earnedXP < 15)
                earnedXP = 15;

            earnedXP += ChallengesManager.Instance.SendXPGainedFromChallenges();
            LocalPlayerData.earnedXP = earnedXP;
            // Level-up is checked only below level 200; from there on LeveledUP stays false.
            if (XPManager.Instance.GetLevel(PlayerProfile.PlayerProfile.Instance.XP) < 200)
            {
                LocalPlayerData.LeveledUP = XPManager.Instance.CheckIfLeveled(PlayerProfile.PlayerProfile.Instance.XP, earnedXP);
            }
            else
            {
                LocalPlayerData.LeveledUP = false;
            }
            PlayerProfile.PlayerProfile.Instance.AdjustXP(earnedXP, false);
            PlayerProfile.PlayerProfile.Instance.SendCompletedTrackList(_currentGame.correctAnswers, _currentGame.level, _currentGame.bundleId);
            PlayerProfile.PlayerProfile.Instance.SetLastPlayedBundleID(_currentGame.bundleId);



            // Coins are the disc total times the coin percentage, floored, with a minimum of 1; 37
            // discs at 0.1 give 3 coins, and 5 discs give 0, which rises to 1.
            int earnedCoins = Mathf.FloorToInt(LocalPlayerData.totalDiscs * AppConstants.Instance.GameCoinsPercentage);
            if (earnedCoins < 1)
            {
                earnedCoins = 1;
            }
            LocalPlayerData.earnedCoins = earnedCoins;
            PlayerProfile.PlayerProfile.Instance.AdjustCoins(earnedCoins, _currentGame.isMultiplayer ? "h2h" : "solo");

            // SetStars's result decides whether the bundle data is sent again.
            wasBought = PlayerProfile.PlayerProfile.Instance.SetStars(_currentGame.bundleId, _currentGame.level, LocalPlayerData.totalStars);

            // Outside async multiplayer the high-score flag is refreshed here; otherwise it keeps
            // whatever value the player data already held.
            if (_currentGame.GetGameMode() != GameMode.Multiplayer)
            {
                LocalPlayerData.isHighScore = PlayerProfile.PlayerProfile.Instance.SetHighScore(_currentGame.bundleId, _currentGame.level, LocalPlayerData.totalDiscs);
            }
            
            wasBought = wasBought || LocalPlayerData.isHighScore;

            Dictionary<string, object> analyticsParameters = new Dictionary<string, object>();
            FillAnalyticsGameParameters(analyticsParameters, _currentGame);
            AnalyticsManager.Instance.TrackEvent(EventsList.finished_challenge, analyticsParameters);

            if (EvGameOver != null) {
                EvGameOver();
            }
            if (_currentGame.GetGameMode() != GameMode.Multiplayer)
            {
                ServerConnection.Instance.PostLeaderBoardData(LocalPlayerData.totalDiscs, _currentGame.bundleId, OnLeaderBoardPosted);
            }

            // Only when playerOne is the challenge master. With an existing challenge instance the
            // scores are submitted; without one this is a new challenge, which closes the previous
            // one as continued, is issued as P1_ISSUED and adds the opponent to the rechallenge
            // list.
            if(_currentGame.playerOne.uid == _currentGame.challengeMasterId && _currentGame.isMultiplayer) {
                if (!string.IsNullOrEmpty(_currentGame.challengeInstanceId)) {
                    _currentGame.Finished();
                    ServerConnection.Instance.SetScoresOnChallenge(null, _currentGame);
                } else {
                    if (_currentGame.prevChallengeInstanceId != null) {
                        ServerConnection.Instance.SetChallengeCustomMatchState(_currentGame.prevChallengeInstanceId, "P2_RESULT_CONTINUE", null);
                        _currentGame.prevChallengeInstanceId = null;
                    }
                    _currentGame.challengeState = "P1_ISSUED";
                    ServerConnection.Instance.StartChallenge(null, _currentGame);
                    

                    // Rechallange list update
                    var friend = new PlayerFriend();
                    friend.DisplayName = _currentGame.playerTwo.displayName;
                    friend.FacebookId = _currentGame.playerTwo.fbId;
                    friend.ProfilePicture = _currentGame.playerTwo.profilePicture;
                    friend.TwitterId = _currentGame.playerTwo.twId;
                    friend.UserId = _currentGame.playerTwo.uid;
                    PlayerProfile.PlayerProfile.Instance.UpdateRechallengeList(friend);
                }
            }
            
            if (wasBought) {
                PlayerProfile.PlayerProfile.Instance.SendUpdateBoughtBundle(_currentGame.bundleId, null);
                PlayerProfile.PlayerProfile.Instance.SendUpdatePlayerData();
            }

            Dictionary<string, object> gameplayParameters = new Dictionary<string, object>();
            FillAnalyticsGameParameters(gameplayParameters, _currentGame);
            gameplayParameters.Add(EventParametersList.starsCount, LocalPlayerData.totalStars);
            AnalyticsManager.Instance.TrackEvent(EventsList.gameplay_ended, gameplayParameters);
        }
        /// <summary>
        /// Checks the bundle rank only when a game exists and this result was a high score.
        /// </summary>
        void OnLeaderBoardPosted(bool isSuccess, object result)
        {
            if (_currentGame != null && LocalPlayerData.isHighScore) {
                PlayerProfile.PlayerProfile.Instance.CheckBundlesHighestRank(_currentGame.bundleId);
            }
        }



        /// <summary>
        /// Adds the answer time of every track entry, played or not, and divides by the quiz count;
        /// times 2, 4 and 6 over 3 quizzes give 4. With zero quizzes the float division yields NaN
        /// or infinity instead of throwing.
        /// </summary>
        void CalculateAvgAnswerTime()
        {
            float totalAnswerTime = 0;
            foreach (var item in LocalPlayerData.trackData) {
                totalAnswerTime += item.answerTime;
            }

            LocalPlayerData.avgAnswerTime = totalAnswerTime / _currentGame.Quizes.Count;
        }


        void CalculateStars()
        {
            LocalPlayerData.totalStars = GetStarsForDiscsAmount(LocalPlayerData.totalDiscs);
        }

        /// <summary>
        /// Returns 0 when the current game's bundle cannot be found; otherwise the bundle converts
        /// discs to stars for the current game's level.
        /// </summary>
        public int GetStarsForDiscsAmount(int GetStarsForDiscsAmount)
        {
            MusicBundle bundle = MELLENIAContentProvider.Instance.GetBundle(_currentGame.bundleId);

            if (bundle == null)
                return 0;
            return bundle.CalculateStarsForDiscs(GetStarsForDiscsAmount, _currentGame.level);
        }

        /// <summary>
        /// Resets the in-progress flags and track lists but keeps the current game, so CurrentGame
        /// stays readable after the match. An unfinished multiplayer game with a challenge instance
        /// id is settled through GameOver first, so its scores are still submitted.
        /// </summary>
        void ClearData()
        {
            if (_currentGame != null) {
                if (_currentGame.isMultiplayer && !_currentGame.isFinished) {
                    if (!string.IsNullOrEmpty(_currentGame.challengeInstanceId)) {
                        GameOver();
                    }
                }
            }
            IsGameInProgress = false;
            _trackPlayingEnabled = false;
            _answers = null;

            _bundleAllItems.Clear();

            if (EvGameplayCleared != null) {
                EvGameplayCleared();
            }
        }

        /// <summary>
        /// Adds the multiplayer flag, bundle id and level. Dictionary.Add throws on a duplicate
        /// key, so callers must not add these keys themselves.
        /// </summary>
        void FillAnalyticsGameParameters(Dictionary<string, object> parameters, PlayerGame game)
        {
            parameters.Add(EventParametersList.isMultiplayer, game.isMultiplayer);
            parameters.Add(EventParametersList.bundleId, game.bundleId);
            parameters.Add(EventParametersList.bundleLevel, game.level);
        }
    }
}
