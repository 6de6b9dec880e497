using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

// Issue 7: the tutorial, a solo round with its results, pack challenges, My Charts and the song of the day, each from
// the start (the player program) as a new player tries it.
public class SoloTests
{
    // A new player's tutorial up to the unlocked pack (its checkpoint): the first game's three songs, the welcome and
    // "well done" messages, the 100 coins, the tutorial's pack choice and unlock.
    static readonly string[] TutorialToCheckpoint =
    {
        "wait 30", "press TutorialMessage OkButton", "wait 3",
        "press GameView Button1/AnswerButton", "wait 5", "press GameView Button2/AnswerButton", "wait 5",
        "press GameView Button3/AnswerButton", "wait 6", "screen",
        "press TutorialMessage OkButton", "wait 2", "press TutorialCoinRewardPopup OkButton", "wait 3",
        "press TutorialPackSelectView PackSelectItem2/Cover", "wait 2", "press LockedPackPopup YES-BUTTON", "wait 3",
    };

    // From the checkpoint: the pack's info, the forced game, its results with the tutorial's overlays, then back.
    static string FinishTutorial(PlayerSession session)
    {
        session.Send("press UnlockedPackPopup Panel/CloseButton", "wait 3", "press PackStats Content/PlayArea/Level1/PlayButton");
        PlayUntil(session, "[PostGameSolo]", right => true);
        return session.Send("wait 12", "press PostGameSolo TutorialOverlay/OkButton", "wait 5",
            "press ResultsAnswers TutorialOverlay/OkButton", "wait 3", "back", "wait 3", "screen");
    }

    // Waits for the game screen, then answers each question as `answer` says (true right, false wrong, null lets the
    // time run out) until the screen shows `until`; returns the last screen.
    static string PlayUntil(PlayerSession session, string until, Func<int, bool?> answer)
    {
        string screen = "";
        for (int i = 0; i < 20 && !(screen = session.Send("wait 1", "screen")).Contains("[GameView]"); i++) session.Send("wait 1");
        for (int question = 0; question < 12 && !screen.Contains(until); question++)
        {
            var choice = answer(question);
            if (choice == null) session.Send("wait 12");
            else session.Answer(choice.Value);
            screen = session.Send("wait 5", "screen");
        }
        return screen;
    }

    static JObject ServerPlayer(PlayerRun run) =>
        JObject.Parse(File.ReadAllText(Path.Combine(run.ServerDir, "players", "u-" + run.Account + ".json")));

    static JObject ClientData(PlayerRun run) => JObject.Parse((string)ServerPlayer(run)["scriptData"]["clientData"]);

    [Fact]
    public void TutorialKeepsItsCheckpointAcrossARestartAndCompletes()
    {
        using var run = new PlayerRun();
        var first = run.Run(TutorialToCheckpoint.Concat(new[] { "screen" }).ToArray());
        Assert.Contains("Well done!", first);
        Assert.Contains("[UnlockedPackPopup]", first);
        Assert.True((bool)ClientData(run)["TutorialData"]["TutorialCheckPointReached"]);

        using var session = new PlayerSession(run);
        Assert.Contains("[UnlockedPackPopup]", session.Send("wait 30", "screen"));
        var end = FinishTutorial(session);
        Assert.Contains("[DailyLoginView]", end);
        var tutorial = ClientData(run)["TutorialData"];
        Assert.True((bool)tutorial["TutorialCompleted"]);
        Assert.Equal("17_00s", (string)tutorial["ChosenBundle"]);
        Assert.True((int)ServerPlayer(run)["currencies"]["xp"] >= 300); // the tutorial ends at level 3 (levelInfos: 300 XP)
    }
}
