/*
 * Builds and repairs three-answer music quizzes for one bundle and difficulty level. GenerateGame
 * first draws one right-answer track per quiz. It then builds each quiz with GenerateQuiz, which
 * places that track at a random slot and fills the other two slots from GenerateWrongTrack.
 * CheckGameValid takes a saved game, fills in or regenerates malformed quizzes, refreshes right
 * answers from the current bundle and replaces repeated right answers. Between calls the instance
 * keeps per-bundle histories of used right answers and a shrinking pool of wrong candidates, so
 * picks vary across games.
 */
using System.Collections.Generic;
using MELLENIA.BackendConnection;
using MELLENIA.Cache;
using MELLENIA.PlayerProfile;
using GameSparks.Core;
using UnityEngine;

namespace MELLENIA.Gameplay
{
    public class PlayerGameGenerator
    {
        /// <summary>
        /// Extra copies added to the draw list in GenerateRightTrack for each track the player has
        /// not answered yet. With 2, such a track is three times as likely as an answered one.
        /// </summary>
        private int _extraWeight = 2;
        
        /// <summary>
        /// Right answers used so far, keyed by bundle id and then by level. The map persists across
        /// games, so right answers rotate through a level before repeating, and it is reset when a
        /// level runs out.
        /// </summary>
        private Dictionary<string, Dictionary<int, List<string>>> _usedRightAnswers;
        /// <summary>
        /// Per-bundle pool of wrong-answer candidates. GenerateWrongTrack takes picks out of it and
        /// refills it only when it is empty. GenerateRightTrack also removes its picks from it.
        /// </summary>
        private Dictionary<string, List<TrackData>> _leftWrongAnswers;
        /// <summary>
        /// Ids of every answer placed in any quiz of the game being built. GenerateGame clears it
        /// at its start, and CheckGameValid does not clear it.
        /// </summary>
        private List<string> _inCurrentGameItems;
        /// <summary>
        /// Ids of this game's right answers, which are kept out of wrong-answer picks.
        /// </summary>
        private List<string> _inCurrentGameRightItems;
        /// <summary>
        /// Ids already placed in the quiz being built, so one quiz does not repeat a track.
        /// </summary>
        private List<string> _quizBatch;

        public PlayerGameGenerator()
        {
            _usedRightAnswers = new Dictionary<string, Dictionary<int, List<string>>>();
            _leftWrongAnswers = new Dictionary<string, List<TrackData>>();
            _inCurrentGameItems = new List<string>();
            _inCurrentGameRightItems = new List<string>();
            _quizBatch = new List<string>();
        }

        /// <summary>
        /// Returns a new game with playerOne filled from the local profile, plus playerTwo when a
        /// challenge target is given. The game id is the current tick count as a string.
        /// </summary>
        public PlayerGame GenerateGame(MusicBundle bundle, int level, PlayerData toChallenge = null, string prevChallenge = null)
        {
            PlayerGame playerGame = new PlayerGame
                                    {
                                        gameId = System.DateTime.Now.Ticks.ToString(),
                                        bundleId = bundle.bundleId,
                                        challengeInstanceId = null,
                                        isFinished = false,
                                        level = level,

                                        playerOne = new PlayerData
                                                    {
                                                        displayName = PlayerProfile.PlayerProfile.Instance.DisplayName,
                                                        trackData = new List<PlayerTrackData>(),
                                                        challengeValues = new int[16],
                                                        lastPlayedTrack = 0,
                                                        totalDiscs = 0,
                                                        totalStars = 0,
                                                        uid = ServerConnection.Instance.GamesparkUserId,
                                                        fbId = PlayerProfile.PlayerProfile.Instance.FbId,
                                                        profilePicture = PlayerProfile.PlayerProfile.Instance.ProfilePicture
                                                    },
                                        correctAnswers = new List<string>(),
                                        playerTwo = toChallenge
                                    };

            // The opponent object passed in is changed in place: its per-track progress and totals
            // are reset.
            if (playerGame.playerTwo != null)
            {
                playerGame.playerTwo.trackData = new List<PlayerTrackData>();
                playerGame.playerTwo.challengeValues = new int[16];
                playerGame.playerTwo.lastPlayedTrack = 0;
                playerGame.playerTwo.totalDiscs = 0;
                playerGame.playerTwo.totalStars = 0;
            }

            
            playerGame.Quizes = new List<GameQuiz>();
            // Only the per-game id lists are cleared here. The right-answer history and the wrong
            // pools carry over from earlier games.
            _inCurrentGameItems.Clear();
            _inCurrentGameRightItems.Clear();
            
            // The default of 10 stays when level is not 1, 2 or 3, and in that case trackDuration
            // is not assigned.
            int gameLength = 10;
            switch (level)
            {
                case 1:
                    gameLength = bundle.level1.quizCount;
                    playerGame.trackDuration = bundle.level1.answerTime;
                    break;
                
                case 2:
                    gameLength = bundle.level2.quizCount;
                    playerGame.trackDuration = bundle.level2.answerTime;
                    break;
                
                case 3:
                    gameLength = bundle.level3.quizCount;
                    playerGame.trackDuration = bundle.level3.answerTime;
                    break;
            }

            // All right answers are drawn before any quiz is built. This way
            // _inCurrentGameRightItems already holds every one of them when wrong answers are
            // picked, and no wrong answer can be another quiz's right answer.
            var rightAnswers = new List<TrackData>();
            for (int i = 0; i < gameLength; i++)
            {
                TrackData rightAnswer = GenerateRightTrack(bundle, level);
                rightAnswers.Add(rightAnswer);
                _inCurrentGameRightItems.Add(rightAnswer.uniqueId);
            }
            
            _quizBatch.Clear();
            for (int i = 0; i < gameLength; i++)
            {
                // GenerateQuiz takes rightAnswers from the front, so quiz k gets the k-th drawn
                // track. Each quiz also adds an empty progress entry for each player.
                playerGame.Quizes.Add(GenerateQuiz(bundle, level, rightAnswers));
                playerGame.playerOne.trackData.Add(new PlayerTrackData {answerTime = 0, discsEarned = 0, isPlayed = false});
                if (playerGame.playerTwo != null)
                {
                    playerGame.playerTwo.trackData.Add(new PlayerTrackData {answerTime = 0, discsEarned = 0, isPlayed = false});
                }
            }
            playerGame.prevChallengeInstanceId = prevChallenge;
            return playerGame;
        }

        /// <summary>
        /// Repairs a saved game against the current bundle and returns the same object. Quizzes are
        /// first filled in up to the level's count, then each quiz is checked, then QuizToReplace
        /// is ensured, and duplicate right answers are handled last. Quizzes generated here draw
        /// their own right tracks instead of using a pre-drawn list.
        /// </summary>
        public PlayerGame CheckGameValid(PlayerGame savedGame, MusicBundle bundle)
        {
            Debug.Log(JsonUtility.ToJson(savedGame));
            int gameLength = 10;
            switch (savedGame.level)
            {
                case 1:
                    gameLength = bundle.level1.quizCount;
                    break;
                
                case 2:
                    gameLength = bundle.level2.quizCount;
                    break;
                
                case 3:
                    gameLength = bundle.level3.quizCount;
                    break;
            }

            // Example: a level 2 game saved with 8 quizzes when level2.quizCount is 10 gets two
            // new quizzes appended. Quizzes beyond the count are kept.
            while (savedGame.Quizes.Count < gameLength)
            {
                savedGame.Quizes.Add(GenerateQuiz(bundle, savedGame.level));
            }
            
            for (int i = 0; i < savedGame.Quizes.Count; i++)
            {
                // A null quiz or one with fewer than three answers is rebuilt whole.
                if (savedGame.Quizes[i] == null)
                {
                    savedGame.Quizes[i] = GenerateQuiz(bundle, savedGame.level);
                }
                else if (savedGame.Quizes[i].Answers.Count < 3)
                {
                    savedGame.Quizes[i] = GenerateQuiz(bundle, savedGame.level);
                }
                else
                {
                    // Looks up the saved right answer by uniqueId among the level's current
                    // tracks.
                    TrackData rightTrack = bundle.GetTracksForLevel(savedGame.level).Find(tr => tr.uniqueId == savedGame.Quizes[i].RightAnswer.uniqueId);
                    if (rightTrack != null)
                    {
                        // The bundle's track is copied through a JSON round trip, so the saved
                        // quiz gets its own object. The saved timing fields generatedOffset,
                        // playbackTime and offset are then copied onto it.
                        TrackData original = savedGame.Quizes[i].Answers[savedGame.Quizes[i].RightTrackIndex];
                        savedGame.Quizes[i].Answers[savedGame.Quizes[i].RightTrackIndex] = JsonUtility.FromJson<TrackData>(JsonUtility.ToJson(rightTrack));
                        savedGame.Quizes[i].Answers[savedGame.Quizes[i].RightTrackIndex].generatedOffset = original.generatedOffset;
                        savedGame.Quizes[i].Answers[savedGame.Quizes[i].RightTrackIndex].playbackTime = original.playbackTime;
                        savedGame.Quizes[i].Answers[savedGame.Quizes[i].RightTrackIndex].offset = original.offset;
                    }
                    else
                    {
                        // When the track no longer exists for this level, a new right answer is
                        // drawn with offset 0 and the level's answer time. The wrong answers stay
                        // as saved.
                        savedGame.Quizes[i].Answers[savedGame.Quizes[i].RightTrackIndex] = GenerateRightTrack(bundle, savedGame.level);
                        savedGame.Quizes[i].Answers[savedGame.Quizes[i].RightTrackIndex].generatedOffset = 0;

                        if (savedGame.level == 1)
                        {
                            savedGame.Quizes[i].Answers[savedGame.Quizes[i].RightTrackIndex].playbackTime = bundle.level1.answerTime;
                        }

                        if (savedGame.level == 2)
                        {
                            savedGame.Quizes[i].Answers[savedGame.Quizes[i].RightTrackIndex].playbackTime = bundle.level2.answerTime;
                        }
                        
                        if (savedGame.level == 3)
                        {
                            savedGame.Quizes[i].Answers[savedGame.Quizes[i].RightTrackIndex].playbackTime = bundle.level3.answerTime;
                        }
                    }
                }
            }

            if (savedGame.QuizToReplace == null)
            {
                savedGame.QuizToReplace = GenerateQuiz(bundle, savedGame.level);
            }

            // After the null check, this also regenerates a QuizToReplace whose answers are null
            // or fewer than three.
            if (savedGame.QuizToReplace == null || savedGame.QuizToReplace.Answers == null || savedGame.QuizToReplace.Answers.Count < 3)
            {
                savedGame.QuizToReplace = GenerateQuiz(bundle, savedGame.level);
            }

            TrackData rightTrackForReplace = bundle.GetTracksForLevel(savedGame.level).Find(tr => tr.uniqueId == savedGame.QuizToReplace.RightAnswer.uniqueId);
            if (rightTrackForReplace != null)
            {
                // Here the bundle's own track object is stored directly, without copying or
                // restoring timing fields.
                savedGame.QuizToReplace.Answers[savedGame.QuizToReplace.RightTrackIndex] = rightTrackForReplace;
            }
            else
            {
                savedGame.QuizToReplace.Answers[savedGame.QuizToReplace.RightTrackIndex] = GenerateRightTrack(bundle, savedGame.level);
                savedGame.QuizToReplace.Answers[savedGame.QuizToReplace.RightTrackIndex].generatedOffset = 0;

                if (savedGame.level == 1)
                {
                    savedGame.QuizToReplace.Answers[savedGame.QuizToReplace.RightTrackIndex].playbackTime = bundle.level1.answerTime;
                }

                if (savedGame.level == 2)
                {
                    savedGame.QuizToReplace.Answers[savedGame.QuizToReplace.RightTrackIndex].playbackTime = bundle.level2.answerTime;
                }
                
                if (savedGame.level == 3)
                {
                    savedGame.QuizToReplace.Answers[savedGame.QuizToReplace.RightTrackIndex].playbackTime = bundle.level3.answerTime;
                }
            }
            
            // Runs after all repairs, so replaced right answers are included in the check.
            CheckGameForDuplicates(savedGame, bundle);
            
            return savedGame;
        }

        /// <summary>
        /// Walks the quizzes in order and regenerates any quiz whose right answer id appeared in an
        /// earlier quiz. It then records the id of whatever quiz now sits at that index. Example:
        /// right ids A, B, A lead to a new quiz at index 2.
        /// </summary>
        private void CheckGameForDuplicates(PlayerGame savedGame, MusicBundle bundle)
        {
            int count = savedGame.Quizes.Count;
            var usedRightAnswers = new List<string>();
            for (int i = 0; i < count; i++)
            {
                if (usedRightAnswers.Contains(savedGame.Quizes[i].RightAnswer.uniqueId))
                {
                    //replace
                    savedGame.Quizes[i] = GenerateQuiz(bundle, savedGame.level);
                }

                usedRightAnswers.Add(savedGame.Quizes[i].RightAnswer.uniqueId);
            }

            usedRightAnswers.Clear();
        }

        /// <summary>
        /// Builds one quiz of three answers with the right one at index 0, 1 or 2, because Unity's
        /// integer Random.Range excludes its upper bound. If rightTracks is given, its first entry
        /// is taken and removed, so the caller's list shrinks by one per call. Otherwise a new
        /// right track is drawn.
        /// </summary>
        private GameQuiz GenerateQuiz(MusicBundle bundle, int level, List<TrackData> rightTracks = null)
        {
            GameQuiz quiz = new GameQuiz();
            quiz.Answers = new List<TrackData>();
            quiz.RightTrackIndex = Random.Range(0, 3);
            
            // Clearing the batch limits the no-repeat rule to this quiz. Each slot's id is added
            // as it is filled, so later slots avoid earlier ones.
            _quizBatch.Clear();
            for (int i = 0; i < 3; i++)
            {
                if (i == quiz.RightTrackIndex)
                {
                    if (rightTracks == null)
                    {
                        quiz.Answers.Add(GenerateRightTrack(bundle, level));
                    }
                    else
                    {
                        quiz.Answers.Add(rightTracks[0]);
                        rightTracks.RemoveAt(0);
                    }

                    _inCurrentGameRightItems.Add(quiz.Answers[i].uniqueId);
                    _quizBatch.Add(quiz.Answers[i].uniqueId);
                }
                else
                {
                    var wrongAnswer = GenerateWrongTrack(bundle);
                    if (wrongAnswer == null)
                    {
                        // Null means no candidate was left after filtering, so the quiz cannot be
                        // completed with three answers.
                        throw new System.InvalidOperationException("GenerateWrongTrack() returned null");
                    }
                    
                    quiz.Answers.Add(wrongAnswer);
                    _quizBatch.Add(quiz.Answers[i].uniqueId);
                }
                
                _inCurrentGameItems.Add(quiz.Answers[i].uniqueId);
            }

            // Sets the right answer's playback time to the level's answer time. Other levels leave
            // it unchanged.
            if (level == 1)
            {
                quiz.RightAnswer.playbackTime = bundle.level1.answerTime;
            }
            if (level == 2)
            {
                quiz.RightAnswer.playbackTime = bundle.level2.answerTime;
            }
            if (level == 3)
            {
                quiz.RightAnswer.playbackTime = bundle.level3.answerTime;
            }

            return quiz;
        }

        /// <summary>
        /// Draws a random wrong answer from a per-bundle pool that persists between quizzes and
        /// games, and removes each pick. An empty pool is refilled from the bundle's wrong tracks
        /// and all three levels' tracks, minus ids already used in this game. If that leaves
        /// nothing, the full lists are used.
        /// </summary>
        private TrackData GenerateWrongTrack(MusicBundle bundle)
        {
            List<TrackData> wrongTrackPool;
            if (!_leftWrongAnswers.TryGetValue(bundle.bundleId, out wrongTrackPool))
            {
                wrongTrackPool = new List<TrackData>();
                _leftWrongAnswers.Add(bundle.bundleId, wrongTrackPool);
            }

            if (wrongTrackPool.Count <= 0)
            {
                wrongTrackPool.AddRange(bundle.wrongTracks.FindAll(i => !_inCurrentGameItems.Contains(i.uniqueId) && !_inCurrentGameRightItems.Contains(i.uniqueId)));
                wrongTrackPool.AddRange(bundle.level1.tracks.FindAll(i => !_inCurrentGameItems.Contains(i.uniqueId) && !_inCurrentGameRightItems.Contains(i.uniqueId)));
                wrongTrackPool.AddRange(bundle.level2.tracks.FindAll(i => !_inCurrentGameItems.Contains(i.uniqueId) && !_inCurrentGameRightItems.Contains(i.uniqueId)));
                wrongTrackPool.AddRange(bundle.level3.tracks.FindAll(i => !_inCurrentGameItems.Contains(i.uniqueId) && !_inCurrentGameRightItems.Contains(i.uniqueId)));

                // If every wrongTrackPool in the bundle is already used in this game, falls back to the
                // whole bundle so a wrong answer can still be found.
                if (wrongTrackPool.Count <= 0)
                {
                    wrongTrackPool.AddRange(bundle.wrongTracks);
                    wrongTrackPool.AddRange(bundle.level1.tracks);
                    wrongTrackPool.AddRange(bundle.level2.tracks);
                    wrongTrackPool.AddRange(bundle.level3.tracks);
                }
            }
            
            // This filter runs on every call and removes matches from the pool for good. When
            // nothing is left after it, the method returns null.
            wrongTrackPool.RemoveAll(tr => _quizBatch.Contains(tr.uniqueId) || _inCurrentGameRightItems.Contains(tr.uniqueId));
            if (wrongTrackPool.Count > 0)
            {
                // Example: with 5 candidates, an index from 0 to 4 is chosen and that entry
                // removed, leaving 4 for the next call.
                int i_Track = Random.Range(0, wrongTrackPool.Count);
                TrackData result = wrongTrackPool[i_Track];
                wrongTrackPool.RemoveAt(i_Track);
                return result;
            }

            return null;
        }

        /// <summary>
        /// Picks a right answer that has not yet been a right answer for this bundle and level, and
        /// is not in this game or quiz. If none qualifies, the level's history is reset to this
        /// game's right answers and the search repeats. If still none qualifies, the quiz batch is
        /// cleared. The pick is recorded in the history and removed from the bundle's wrong pool.
        /// </summary>
        private TrackData GenerateRightTrack(MusicBundle bundle, int level)
        {
            TrackData trackData;
            // History entries for a bundle and level are created on first use.
            if (!_usedRightAnswers.ContainsKey(bundle.bundleId))
            {
                _usedRightAnswers.Add(bundle.bundleId, new Dictionary<int, List<string>>());
            }
            
            if (!_usedRightAnswers[bundle.bundleId].ContainsKey(level))
            {
                _usedRightAnswers[bundle.bundleId].Add(level, new List<string>());
            }
            
            List<TrackData> tracks = bundle.GetTracksForLevel(level);
            var availableTracks = tracks.FindAll(tr => !_usedRightAnswers[bundle.bundleId][level].Contains(tr.uniqueId) && !_inCurrentGameItems.Contains(tr.uniqueId) && !_quizBatch.Contains(tr.uniqueId));
            
            if (availableTracks == null || availableTracks.Count == 0)
            {
                // Example: if all 12 tracks of a level have been used, the history becomes this
                // game's right ids only. Tracks used only in earlier games are then available
                // again.
                _usedRightAnswers[bundle.bundleId][level].Clear();
                _usedRightAnswers[bundle.bundleId][level].AddRange(_inCurrentGameRightItems);
                availableTracks = bundle.GetTracksForLevel(level).FindAll(tr => !_usedRightAnswers[bundle.bundleId][level].Contains(tr.uniqueId) && !_quizBatch.Contains(tr.uniqueId) && !_inCurrentGameItems.Contains(tr.uniqueId));
            }
            
            if (availableTracks == null || availableTracks.Count == 0)
            {
                _quizBatch.Clear();    //это чтобы хоть как-то учесть эту переменную и как-то сделать выборку
                availableTracks = bundle.GetTracksForLevel(level).FindAll(tr => !_usedRightAnswers[bundle.bundleId][level].Contains(tr.uniqueId) && !_quizBatch.Contains(tr.uniqueId) && !_inCurrentGameItems.Contains(tr.uniqueId));
            }

            // If the player owns this bundle, each track not yet answered on this level is added
            // _extraWeight more times. Example: with A and B available, only A answered and a
            // weight of 2, the list is A, B, B, B, so B is drawn with probability 3/4.
            var boughtBunle = PlayerProfile.PlayerProfile.Instance.GetBoughtBundleData(bundle.bundleId);
            if (boughtBunle != null)
            {
                var playedList = boughtBunle.GetTracksAnsweredForLevel(level);
                var list = new List<TrackData>();
                list.AddRange(availableTracks);
                for (int i = 0; i < availableTracks.Count; i++)
                {
                    if (!playedList.Contains(availableTracks[i].uniqueId))
                    {
                        for (int j = 0; j < _extraWeight; j++)
                        {
                            list.Add(availableTracks[i]);
                        }
                    }
                }
                
                int i_Track = Random.Range(0, list.Count);
                trackData = list[i_Track];
            }
            else
            {
                // Without bought-bundle data, every available track has an equal chance.
                int i_Track = Random.Range(0, availableTracks.Count);
                trackData = availableTracks[i_Track];
            }

            if (_leftWrongAnswers != null)
            {
                if (_leftWrongAnswers.ContainsKey(bundle.bundleId))
                {
                    // This keeps the chosen right track from also being offered later as a wrong
                    // answer.
                    _leftWrongAnswers[bundle.bundleId].RemoveAll(t => t.uniqueId == trackData.uniqueId);
                }
            }
            
            _usedRightAnswers[bundle.bundleId][level].Add(trackData.uniqueId);
            return trackData;
        }
    }
}
