/*
 * Runs one returning player through three rename attempts on the own profile, a picture choice and
 * the share button. It then checks the screens, the stored server player and the name shown on a
 * second run.
 */
using System.Linq;
using Xunit;

// Own profile: the name through DisplayNameValidator, stored on the server and kept; a picture; the id shared.
public class ProfileTests
{
    [Fact]
    public void RenamePicturePickAndIdShare()
    {
        using var run = new PlayerRun();
        // PassTutorial starts the account's first run and marks the tutorial done, so the run
        // below opens on the daily bonus that ToProfile passes.
        ReturningPlayer.PassTutorial(run);
        // The first name is refused as too short and the second as unacceptable; the third, with
        // spaces around and inside it, is kept with its spaces collapsed to "Nova Star".
        var output = run.Run(ReturningPlayer.ToProfile.Concat(new[]
        {
            "press NewProfile EditNameButton", "type NewProfile Input-Name ab", "press NewProfile AcceptChangesButton", "wait 1", "screen",
            "press NewProfile EditNameButton", "type NewProfile Input-Name you moron", "press NewProfile AcceptChangesButton", "wait 1", "screen",
            "press NewProfile EditNameButton", "type NewProfile Input-Name  Nova   Star ", "press NewProfile AcceptChangesButton", "wait 2",
            "press NewProfile ProfilePicButton", "wait 2", "press SetProfilePicPopup Content/Image4/Button", "press SetProfilePicPopup SetSelectedButton", "wait 2",
            "press NewProfile ShareButton", "wait 1", "screen",
        }).ToArray());

        Assert.Contains("Text: Error : The name is too short.", output);
        Assert.Contains("Text: Error : Please choose another name.", output);
        Assert.Contains("Text-NAME: Nova Star", output);
        Assert.Contains("XP 0/100", output); // a new player: level 0, the next level at 100 XP
        Assert.Contains("[NativeShare stand-in] share: Add me as a friend! My ID is player1", output);
        var player = ReturningPlayer.ServerPlayer(run);
        Assert.Equal("Nova Star", (string)player["displayName"]);
        Assert.Equal("ProfileImage3", (string)player["profilePicture"]);

        // A fresh run of the same account still shows the name, so it came back from the server
        // and not from the earlier screens.
        Assert.Contains("PlayerName: Nova Star", run.Run("wait 30", "screen"));
    }
}
