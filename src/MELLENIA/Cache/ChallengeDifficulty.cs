namespace MELLENIA.Cache
{
    /// <summary>
    /// A pack's challenge set: the first index of ChallengesManager.challenges.
    /// </summary>
    public enum ChallengeDifficulty
    {
        Easy,
        Medium,
        Hard
    }
}
