using System.Linq;
using Xunit;

// Store link popups: a My Music track's store button opens AppleMusicPopup with the track; its play,
// playlist and open buttons only work out the Apple ids and links (as the code says) and leave it open; Close hides it.
public class AppleMusicTests
{
    [Fact]
    public void MyMusicStoreButtonOpensThePopupAndCloseHidesIt()
    {
        using var run = new PlayerRun();
        ReturningPlayer.PassTutorial(run);
        var output = run.Run(ReturningPlayer.LoveATrackAfterAGame.Concat(new[]
        {
            "press Top Footer/MyMusicButton", "wait 3", "press MyMusic Content/MyMusicTrack0/BuyNowButton/CTAButton", "wait 2",
            "press AppleMusicPopup PlayButton/Button", "press AppleMusicPopup CTAButton2", "press AppleMusicPopup CTAButton3",
            "press AppleMusicPopup CTAButton4", "wait 1", "screen", "press AppleMusicPopup CloseButton", "wait 1", "screen",
        }).ToArray());

        var screens = output.Split("[Top]").Skip(1).ToArray();
        var title = screens[0].Split('\n').First(l => l.StartsWith("  SongTitle: ")).Substring("  SongTitle: ".Length);
        Assert.Contains("[AppleMusicPopup]", screens[0]);
        Assert.Contains("TrackTitle: " + title, screens[0]);
        Assert.DoesNotContain("[AppleMusicPopup]", screens[1]);
        Assert.Contains("[MyMusic]", screens[1]);
    }
}
