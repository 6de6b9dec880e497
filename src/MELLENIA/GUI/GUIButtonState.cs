namespace MELLENIA.GUI
{
    /// <summary>
    /// A toggle button's state as stored in PlayerPrefs: 0 is the sound on.
    /// </summary>
    public enum GUIButtonState
    {
        Unselected = 0,
        Selected = 1
    }
}
