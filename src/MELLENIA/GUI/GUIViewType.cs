namespace MELLENIA.GUI
{
    /// <summary>
    /// View keys of the start-up views.
    /// </summary>
    public static class GUIViewType
    {
        public const string ForceUpdate = "ForceUpdate";
        public const string Loading = "Loading";
    }
}
