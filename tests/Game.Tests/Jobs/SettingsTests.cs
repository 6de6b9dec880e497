/*
 * Each test starts a fresh player run and drives either the settings screen, a forced update or a
 * new player's first start. It then checks the logged output, the client's stored preferences and
 * the server's stored files. A restart is another Run call on the same PlayerRun.
 */
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Xunit;

// Settings, language, forced update, analytics and push, each from the start.
public class SettingsTests
{
    /// <summary>
    /// Expects a player past the tutorial: that first run opens on the daily bonus, which has to be
    /// closed before the footer's settings button can be pressed.
    /// </summary>
    static readonly string[] ToSettings =
        { "wait 30", "press DailyLoginView RewardAnim/Buttons/Continue", "wait 2", "press Top Footer/SettingsButton", "wait 2" };

    /// <summary>
    /// Read from disk on each call, so it reflects what the last run stored.
    /// </summary>
    static JsonNode Prefs(PlayerRun run) => JsonNode.Parse(File.ReadAllText(Path.Combine(run.DataDir, "PlayerPrefs.json")));

    [Fact]
    public void MuteLinksCreditsTutorialResetThenStillMutedAfterARestart()
    {
        using var run = new PlayerRun();
        ReturningPlayer.PassTutorial(run);
        var output = run.Run(ToSettings.Concat(new[]
        {
            "press NewSettings Content/GameArea/Switch/Button", "press NewSettings Content/GameArea/SwitchSFX/Button",
            "press NewSettings BUTTON-Support", "press NewSettings BUTTON-TERMS", "press NewSettings BUTTON-PRIVACY",
            "press NewSettings BUTTON-Credits", "wait 2", "screen", "back", "wait 2", "press NewSettings ResetTutorial", "wait 10", "screen",
        }).ToArray());

        Assert.Contains("Application.OpenURL: http://support.example/", output);
        Assert.Contains("Application.OpenURL: https://www.publisher.example/legal/tos/", output);
        Assert.Contains("Application.OpenURL: https://www.publisher.example/legal/privacy/", output);
        Assert.Contains("[CreditsView]", output);
        Assert.Contains("Title: Credits", output);
        Assert.Contains("Tutorial version doesnt match, Starting New Version of Tutorial!", output);
        // Searching only after the last credits view shows that the tutorial reset led into a game
        // screen after the credits were left.
        Assert.Contains("[GameView]", output.Substring(output.LastIndexOf("[CreditsView]")));

        // A second run of the same account; the mute values are then read back from the stored
        // preferences.
        run.Run("wait 30");
        Assert.Equal(1, (int)Prefs(run)["MuteMusic"]);
        Assert.Equal(1, (int)Prefs(run)["MuteSFX"]);
    }

    [Fact]
    public void FrenchRelocalizesTheScreenAndIsKeptAfterARestart()
    {
        using var run = new PlayerRun();
        ReturningPlayer.PassTutorial(run);
        var output = run.Run(ToSettings.Concat(new[] { "screen", "press NewSettings Content/Content/Language1/Flag", "wait 2", "screen" }).ToArray());
        // Cutting the output at the localization log keeps the French checks to screens after the
        // switch, while the English "Music" is checked on the whole output.
        var french = output.Substring(output.IndexOf("SetLocalization fr"));
        Assert.Contains("Text: Music", output);
        Assert.Contains("Text: Musique", french);
        Assert.Contains("Text: Rejouer le tutoriel", french);
        Assert.Equal("fr", (string)ReturningPlayer.ServerPlayer(run)["scriptData"]["languageKey"]);

        // A new run that reopens settings shows French again, so the chosen language survives a
        // restart.
        Assert.Contains("Text: Musique", run.Run(ToSettings.Append("screen").ToArray()));
    }

    [Fact]
    public void RequiredUpdateShowsForceUpdateAndStopsTheLogin()
    {
        using var run = new PlayerRun();
        Directory.CreateDirectory(Path.Combine(run.ServerDir, "data"));
        // Written before the first run, this server data file makes the login report that an
        // update is required.
        File.WriteAllText(Path.Combine(run.ServerDir, "data", "appUpdate.json"), "{\"isUpdateRequired\":true}");
        var output = run.Run("wait 20", "screen", "press ForceUpdate DownloadButton", "back", "wait 10", "screen");

        Assert.Contains("[ForceUpdate]", output);
        Assert.Contains("Application.OpenURL: https://play.google.com/store/apps/details?id=", output);
        // No 50% loading progress and no Home show that the login stops at the update screen.
        Assert.DoesNotContain("Progress: 50%", output);
        Assert.DoesNotContain("[Home]", output);
        // The back key's analytics event is held: no profile is loaded.
        Assert.DoesNotContain("buttonBackTapped", output);
        Assert.False(Directory.Exists(Path.Combine(run.ServerDir, "analytics")));
    }

    [Fact]
    public void AnalyticsReachDeltaDnaAndTheServerAndPushIsRegistered()
    {
        using var run = new PlayerRun();
        // A new player with no tutorial pass: its first run already sends the tutorial's first
        // step event both to the analytics upload and to the server's per-account file.
        var output = run.Run("wait 30");

        Assert.Contains("[DeltaDNA stand-in] upload {\"eventName\":\"mellenia_tutorialStepStarted\"", output);
        var events = JsonNode.Parse(File.ReadAllText(Path.Combine(run.ServerDir, "analytics", "u-player1.json")))["events"].AsArray();
        Assert.Equal("mellenia_tutorialStepStarted", (string)events[0]["eventId"]);
        Assert.Equal("u-player1", (string)events[0]["data"]["playerId"]);

        var player = ReturningPlayer.ServerPlayer(run);
        Assert.Equal("ANDROID", (string)player["pushRegistrations"][0]["deviceOS"]);
        Assert.StartsWith("gcm-", (string)player["pushRegistrations"][0]["pushId"]);
        Assert.True((bool)player["scriptData"]["pushNoteSettings"]["songOfTheDay"]);
    }
}
