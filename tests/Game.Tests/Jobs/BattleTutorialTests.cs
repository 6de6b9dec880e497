using System.Linq;
using Xunit;

// Battle tutorial popup: with fewer than two friends the profile's friends button opens it; Connect signs
// in to Facebook and leads to the battles carousel, the next step's Add friend leads to AddFriendPopup.
public class BattleTutorialTests
{
    [Fact]
    public void ConnectStepThenAddFriendStep()
    {
        using var run = new PlayerRun();
        ReturningPlayer.PassTutorial(run);
        var output = run.Run(ReturningPlayer.ToProfile.Concat(new[]
        {
            "press NewProfile FriendsButton", "wait 2", "screen", "press BattleTutorialPopup ConnectToFB", "wait 3", "screen",
            "press Top Header/Button", "wait 3", "press NewProfile FriendsButton", "wait 2", "screen",
            "press BattleTutorialPopup AddFriend", "wait 2", "screen",
        }).ToArray());

        var screens = output.Split("[Top]").Skip(1).ToArray();
        Assert.Contains("[BattleTutorialPopup]\n  FBText: Connect to Facebook to battle your friends.", screens[0]);
        Assert.Contains("buttons: Skip, ConnectToFB\n", screens[0]);
        Assert.Contains("[BattleCarouselView]", screens[1]);
        Assert.DoesNotContain("[BattleTutorialPopup]", screens[1]);
        Assert.Contains("CoinNumber: 150", screens[1]);
        Assert.Contains("[BattleTutorialPopup]\n  ChallengeText: Add friends to challenge them to battles.", screens[2]);
        Assert.Contains("buttons: AddFriend, Exit\n", screens[2]);
        Assert.Contains("[AddFriendPopup]", screens[3]);
        Assert.DoesNotContain("[BattleTutorialPopup]", screens[3]);
    }
}
