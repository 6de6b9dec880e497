using System.Linq;
using Xunit;

// Facebook connect and sign out from the profile: the login reward is paid once.
public class FacebookTests
{
    [Fact]
    public void ConnectPaysTheRewardOnceAndSignOutLeavesIt()
    {
        using var run = new PlayerRun();
        ReturningPlayer.PassTutorial(run);
        var output = run.Run(ReturningPlayer.ToProfile.Concat(new[]
        {
            "screen", "press NewProfile FacebookButton", "wait 3", "press Message OK-BUTTON", "wait 1", "screen",
            "press NewProfile FacebookButton", "wait 1", "press SignoutFB YES-BUTTON", "wait 1", "screen",
            "press NewProfile FacebookButton", "wait 3", "screen",
        }).ToArray());

        // Splitting on "[Top]" gives one piece per printed screen; Skip(1) drops what was printed
        // before the first one.
        var screens = output.Split("[Top]").Skip(1).ToArray();
        Assert.Contains("CoinNumber: 0", screens[0]);
        Assert.Contains("Text: <sprite=0> +150", screens[0]);
        Assert.Contains("CoinNumber: 150", screens[1]);
        Assert.Contains("Text: Sign out", screens[1]);
        Assert.Contains("Text: Sign in", screens[2]);
        // Reconnecting after sign-out still shows 150, so the +150 is paid only on the first
        // connect.
        Assert.Contains("CoinNumber: 150", screens[3]);
        Assert.Equal(150, (long)ReturningPlayer.ServerPlayer(run)["currency1"]);
    }
}
