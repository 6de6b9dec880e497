using System.IO;
using System.Text.Json.Nodes;

// The social jobs start after the first-run tutorial. A player run signs the account in (the server stand-in makes
// its player file), then the tutorial is marked done in the stored client data, as for a player who finished it
// earlier: the next run starts on the daily bonus and Home.
public static class ReturningPlayer
{
    public static void PassTutorial(PlayerRun run)
    {
        run.Run("wait 25");
        var file = Path.Combine(run.ServerDir, "players", "u-" + run.Account + ".json");
        var player = JsonNode.Parse(File.ReadAllText(file));
        var clientData = JsonNode.Parse((string)player["scriptData"]["clientData"]);
        clientData["TutorialData"]["TutorialCompleted"] = true;
        clientData["TutorialData"]["TutorialCheckPointReached"] = true;
        player["scriptData"]["clientData"] = clientData.ToJsonString();
        File.WriteAllText(file, player.ToJsonString());
    }

    public static JsonNode ServerPlayer(PlayerRun run, string account = null) =>
        JsonNode.Parse(File.ReadAllText(Path.Combine(run.ServerDir, "players", "u-" + (account ?? run.Account) + ".json")));

    // Passes the daily bonus popup, plays the first level of the pack Home offers and loves the first track of its results.
    public static readonly string[] LoveATrackAfterAGame =
    {
        "wait 30", "press DailyLoginView RewardAnim/Buttons/Continue", "wait 2",
        "press Home PlayNowArea/Tabs/Tab2/Button", "wait 3", "press PackStats Content/PlayArea/Level1/PlayButton", "wait 200",
        "press PostGameSolo RewardAnim/Buttons/CloseButton", "wait 3",
        "press ResultsAnswers AnswersSubview/Content/ResultsTrack1/PlusButton", "wait 1",
    };

    // Passes the daily bonus popup and opens the own profile from the top bar.
    public static readonly string[] ToProfile =
        { "wait 30", "press DailyLoginView RewardAnim/Buttons/Continue", "wait 2", "press Top Header/Button", "wait 3" };
}
