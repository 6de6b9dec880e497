namespace MELLENIA.BackendConnection
{
    /// <summary>
    /// A queued leaderboard request: the caller may abort it before its answer arrives.
    /// </summary>
    public interface ILeaderboardRequest
    {
        string BundleId { get; }

        bool IsAborted { get; }

        void Abort();
    }
}
