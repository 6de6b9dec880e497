/*
 * Each value is spelled exactly as its constant name, so changing a value changes the key that
 * callers pass.
 */
namespace MELLENIA.GUI
{
    /// <summary>
    /// View keys of the popups.
    /// </summary>
    public static class GuiPopup
    {
        public const string AppleMusicPopup = "AppleMusicPopup";
        public const string ConfirmDeleteTrack = "ConfirmDeleteTrack";
        public const string DeleteFriendPopup = "DeleteFriendPopup";
        public const string ExistPlayerFound = "ExistPlayerFound";
    }
}
