/*
 * Defines the server's Song of the Day record, the three-answer quiz and the game state (bundle,
 * reward, pack cost, quiz) that SOTDModule builds from them.
 */
using MELLENIA.Cache;
using System.Collections.Generic;

namespace MELLENIA.SongOfTheDay
{
    #region Server Data

    [System.Serializable]
    public class SOTDData
    {
        public string bundleId;
        public string trackId;
        public int reward;
        public int packCost;
        public string dateString;
    }

    #endregion

    #region GameData

    public class SOTDQuiz
    {
        public List<TrackData> Answers;
        public int RightTrackIndex;

        /// <summary>
        /// Returns null when RightTrackIndex falls outside Answers, for example index 3 with three
        /// answers.
        /// </summary>
        public TrackData RightAnswer { get { return (RightTrackIndex >= 0 && RightTrackIndex < Answers.Count ? Answers[RightTrackIndex] : null); } }
    }

    public class SOTDGame
    {
        public string BundleId;
        public int GameReward;
        public int PackCost;
        public SOTDQuiz Quiz;
    }

    #endregion
}
