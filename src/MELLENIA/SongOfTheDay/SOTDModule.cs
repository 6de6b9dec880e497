/*
 * Runs a once-per-day, single-track quiz. Init reads the last played date and asks the server for
 * today's data. The reply decides IsSOTDActive and raises EvSongOfTheDayUpdated. ShowSOTDGame
 * builds a three-answer quiz from the bundle's tracks, wraps it in a one-quiz PlayerGame and opens
 * the loading screen. If the bundle's tracks are not loaded yet, it fetches them and tries again.
 * OnBuyPack, GiveReward and GetGame read the _game that GenerateGame last built, so they depend on
 * ShowSOTDGame having got that far.
 */
using System;
using System.Collections.Generic;
using MELLENIA.Analytics;
using MELLENIA.BackendConnection;
using MELLENIA.Cache;
using MELLENIA.Callbacks;
using MELLENIA.Gameplay;
using MELLENIA.GUI;
using MELLENIA.PlayerProfile;
using UnityEngine;

namespace MELLENIA.SongOfTheDay
{
    public class SOTDModule : Utils.Singleton<SOTDModule>
    {
        /// <summary>
        /// Holds the server reply, or null when the reply failed or was not an SOTDData;
        /// IsSOTDActive is true only when this is non-null.
        /// </summary>
        private SOTDData _data;
        /// <summary>
        /// Holds the date string of the last played Song of the Day, as read from the player
        /// profile; null means none was stored.
        /// </summary>
        private string _lastUsedDate;
        /// <summary>
        /// Stays null until GenerateGame succeeds; OnBuyPack and GiveReward dereference it without
        /// a check.
        /// </summary>
        private SOTDGame _game;
        private bool _waitConfig;

        public event Action EvSongOfTheDayUpdated;
        public bool IsSOTDActive { get; private set; }

        /// <summary>
        /// The stored date must be read before the server reply arrives, because
        /// OnSongOfTheDayReceived compares the two.
        /// </summary>
        public void Init()
        {
            ReadLocalDateString();
            GetDataFromBackend();
        }

        public SOTDData GetData()
        {
            return _data;
        }

        /// <summary>
        /// Deactivates the game for this session and saves today's server date, so the next Init
        /// with the same date stays inactive.
        /// </summary>
        public void OnGamePlayed()
        {
            IsSOTDActive = false;
            WriteLocalDateString();
        }

        public void ShowSOTDGame()
        {
            if (!IsSOTDActive)
            {
                Debug.LogWarning("[SOTD] Song of the Day is inactive!");
                return;
            }

            MusicBundle bundle = MELLENIAContentProvider.Instance.GetBundle(_data.bundleId);
            if (bundle == null)
            {
                Debug.LogWarningFormat("[SOTD] The bundle \"{0}\" don't found!", _data.bundleId);
                return;
            }

            // Tracks not loaded yet: the bundle content is requested, and OnConfigLoaded re-enters
            // ShowSOTDGame once it arrives.
            if (!bundle.HaveTracks)
            {
                WaitConfigLoad();
                return;
            }

            SOTDGame game = GenerateGame();
            if (game == null)
            {
                return;
            }

            // Builds a level 1 solo game holding exactly one quiz; QuizToReplace carries the same
            // answers and right index as that quiz.
            PlayerGame playerGame = new PlayerGame
            {
                NoNeedToCheck = true,
                bundleId = game.BundleId,
                isMultiplayer = false,
                level = 1,
                playerOne = new PlayerData
                {
                    displayName = PlayerProfile.PlayerProfile.Instance.DisplayName,
                    trackData = new List<PlayerTrackData> {new PlayerTrackData
                        {
                            answerTime = 0,
                            discsEarned = 0,
                            isPlayed = false
                        }
                    },
                    lastPlayedTrack = 0,
                    totalDiscs = 0,
                    totalStars = 0,
                    uid = ServerConnection.Instance.GamesparkUserId,
                    fbId = PlayerProfile.PlayerProfile.Instance.FbId,
                    profilePicture = PlayerProfile.PlayerProfile.Instance.ProfilePicture
                },
                Quizes = new List<GameQuiz> {
                    new GameQuiz
                    {
                        Answers = game.Quiz.Answers,
                        RightTrackIndex = game.Quiz.RightTrackIndex
                    }
                },
                QuizToReplace = new GameQuiz
                {
                    Answers = game.Quiz.Answers,
                    RightTrackIndex = game.Quiz.RightTrackIndex
                },
                isSOTD = true
            };

            Dictionary<string, object> parameters = new Dictionary<string, object>();

            GameplayPlayersPanelData playerPanelData = new GameplayPlayersPanelData();
            playerPanelData.isSingle = true;
            playerPanelData.playerOneName = PlayerProfile.PlayerProfile.Instance.DisplayName;
            playerPanelData.playerOneDiscs = 0;
            playerPanelData.playerOneFB = PlayerProfile.PlayerProfile.Instance.FbId;
            playerPanelData.playerOneProfilePicture = PlayerProfile.PlayerProfile.Instance.ProfilePicture;
            playerPanelData.playerOneStars = 0;

            parameters.Add("playerData", playerPanelData);
            parameters.Add("quizCount", 1f);

            // The game is handed to GameplayModule before navigating, so the loading screen finds
            // it already set up.
            GameplayModule.Instance.ContinueGame(playerGame, bundle);

            GUISystem.Instance.Navigate("SoloLoading", parameters, false, false);
        }

        /// <summary>
        /// Returns true only when coins were spent and the bundle unlocked. If the player has too
        /// few coins, for example 40 against a PackCost of 50, the popup is shown and false is
        /// returned. An already bought bundle is reactivated free of charge, and false is returned.
        /// </summary>
        public bool OnBuyPack()
        {
            if (PlayerProfile.PlayerProfile.Instance.Coins < _game.PackCost)
            {
                GUISystem.Instance.ShowPopup("NeedMoreCoinsPopup", null);
                return false;
            }

            var boughtBundle = PlayerProfile.PlayerProfile.Instance.BoughtMusicBundles.Find(bndl => bndl.bundleId == _game.BundleId);
            if (boughtBundle != null)
            {
                PlayerProfile.PlayerProfile.Instance.BoughtMusicBundles.Find(bndl => bndl.bundleId == _game.BundleId).isActive = true;
                return false;
            }

            MusicBundle bundle = MELLENIAContentProvider.Instance.GetBundle(_game.BundleId);
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add(EventParametersList.bundleId, bundle.bundleId);
            parameters.Add(EventParametersList.price, _game.PackCost);
            parameters.Add(EventParametersList.bundlesCount, PlayerProfile.PlayerProfile.Instance.PlayerHasBundles);
            parameters.Add(EventParametersList.offer, "song_of_the_day");
            // The unlock is tracked before coins are deducted, with the bundle count taken before
            // the new bundle is added.
            AnalyticsManager.Instance.TrackEvent(EventsList.unlock_bundle, parameters);

            PlayerProfile.PlayerProfile.Instance.ReduceCoins(_game.PackCost);
            PlayerProfile.PlayerProfile.Instance.UnlockBundleFree(bundle);

            return true;
        }

        public SOTDGame GetGame()
        {
            return _game;
        }

        public void GiveReward()
        {
            PlayerProfile.PlayerProfile.Instance.AdjustCoins(_game.GameReward, "song_of_the_day");
        }

        /// <summary>
        /// Any lookup failure clears IsSOTDActive and returns null, leaving _game as it was.
        /// </summary>
        private SOTDGame GenerateGame()
        {
            Debug.Log("GenerateGame \n" + JsonUtility.ToJson(_data));

            SOTDQuiz quiz = new SOTDQuiz();

            MusicBundle bundle = MELLENIAContentProvider.Instance.GetBundlesWithCategories().Find(b => b.bundleId == _data.bundleId);
            if (bundle == null)
            {
                Debug.LogError("GenerateGame: NO BUNDLE");
                IsSOTDActive = false;
                return null;
            }

            // Looks for the right track in the bundle's level-3 track list. It copies that track
            // with level 1 and zero offsets, so the bundle's own entry is left untouched.
            List<TrackData> tracks = bundle.GetTracksForLevel(3);
            TrackData rightTrack = tracks.Find(t => t.code == _data.trackId);
            if (rightTrack == null)
            {
                Debug.LogError("GenerateGame: NO TRACK");
                IsSOTDActive = false;
                return null;
            }

            rightTrack = new TrackData()
            {
                albumArtworkCode = rightTrack.albumArtworkCode,
                author = rightTrack.author,
                code = rightTrack.code,
                downloadLinkAndroid = rightTrack.downloadLinkAndroid,
                downloadLinkDefault = rightTrack.downloadLinkDefault,
                downloadLinkIos = rightTrack.downloadLinkIos,
                generatedOffset = 0,
                level = 1,
                mediaNetCode = rightTrack.mediaNetCode,
                name = rightTrack.name,
                offset = 0,
                playbackTime = rightTrack.playbackTime
            };

            // Wrong-answer candidates are the other tracks of that list plus the bundle's
            // dedicated wrong tracks.
            List<TrackData> wrongTracks = new List<TrackData>(tracks.FindAll(t => t.code != _data.trackId));
            wrongTracks.AddRange(bundle.wrongTracks);

            // The two wrong picks are kept distinct only when there are more than five candidates.
            // With five or fewer, both wrong answers can be the same track.
            int wrongIndex1 = UnityEngine.Random.Range(0, wrongTracks.Count);
            int wrongIndex2 = UnityEngine.Random.Range(0, wrongTracks.Count);

            if (wrongTracks.Count > 5)
            {
                while (wrongIndex2 == wrongIndex1)
                    wrongIndex2 = UnityEngine.Random.Range(0, wrongTracks.Count);
            }

            quiz.Answers = new List<TrackData>();
            // The right answer goes to slot 0, 1 or 2. The remaining slots take wrongIndex1 then
            // wrongIndex2 in order: with RightTrackIndex 1 the answers are [wrong1, right,
            // wrong2].
            quiz.RightTrackIndex = UnityEngine.Random.Range(0, 3);
            int wrongIndex = 1;

            for (int i = 0; i < 3; i++)
            {
                if (i == quiz.RightTrackIndex)
                {
                    quiz.Answers.Add(rightTrack);
                }
                else
                {
                    quiz.Answers.Add(wrongIndex == 1 ? wrongTracks[wrongIndex1] : wrongTracks[wrongIndex2]);
                    wrongIndex++;
                }
            }

            _game = new SOTDGame();
            _game.BundleId = bundle.bundleId;
            _game.GameReward = _data.reward;
            _game.PackCost = _data.packCost;
            _game.Quiz = quiz;

            return _game;
        }

        private void GetDataFromBackend()
        {
            ServerConnection.Instance.GetSongOfTheDayData(new ActionCallback(OnSongOfTheDayReceived));
        }

        private void OnSongOfTheDayReceived(bool success, object data)
        {
            _data = data as SOTDData;
            // Active when the request succeeded, data arrived, and no date is stored or the stored
            // date differs from the server's dateString.
            IsSOTDActive = success && _data != null && (_lastUsedDate == null || _lastUsedDate != _data.dateString);
            FireUpdateEvent();
        }

        private void ReadLocalDateString()
        {
            _lastUsedDate = PlayerProfile.PlayerProfile.Instance.GetLastSODTDate();
        }

        private void WriteLocalDateString()
        {
            // Assumes _data is non-null, which holds when called after a successful ShowSOTDGame.
            PlayerProfile.PlayerProfile.Instance.SetLastSODTDate(_data.dateString);
        }

        private void FireUpdateEvent()
        {
            if (EvSongOfTheDayUpdated != null)
                EvSongOfTheDayUpdated();
        }

        private void WaitConfigLoad()
        {
            _waitConfig = true;
            // OnConfigLoaded calls ShowSOTDGame again, which generates the game if the bundle now
            // has tracks.
            ServerConnection.Instance.GetMusicBundleContent(_data.bundleId, new SimpleCallback(OnConfigLoaded));
        }

        private void OnConfigLoaded()
        {
            ShowSOTDGame();
        }
    }
}
