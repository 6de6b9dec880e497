/// <summary>
/// The battle tutorial's steps in order; the step is stored in PlayerPrefs, so the first is 0.
/// </summary>
public enum ChallengeTutorialSteps
{
    ConnectToFB,
    AddFriends,
    Complete
}
