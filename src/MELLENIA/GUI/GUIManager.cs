namespace MELLENIA.GUI
{
    /// <summary>
    /// PlayerPrefs keys of the sound settings (NewSettingsController writes them).
    /// </summary>
    public static class GUIManager
    {
        public const string MuteMusic = "MuteMusic";
        public const string MuteSFX = "MuteSFX";
    }
}
