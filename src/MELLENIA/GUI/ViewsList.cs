namespace MELLENIA.GUI
{
    /// <summary>
    /// View keys of the full-screen views.
    /// </summary>
    public static class ViewsList
    {
        public const string FriendsMusic = "FriendsMusic";
        public const string MyMusic = "MyMusic";
        public const string NewProfile = "NewProfile";
        public const string PackSelect = "PackSelect";
        public const string PackStats = "PackStats";
    }
}
