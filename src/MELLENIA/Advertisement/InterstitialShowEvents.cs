namespace MELLENIA.Advertisement
{
    /// <summary>
    /// The screen events an interstitial rule can name (InterstitialShowConfig.eventId).
    /// </summary>
    public enum InterstitialShowEvents
    {
        ScreenShown,
        ScreenHidden
    }
}
