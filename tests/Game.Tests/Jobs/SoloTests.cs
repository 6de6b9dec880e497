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

    // A new player through the tutorial and the first daily bonus to Home; returns the Home screen.
    static string NewPlayerAtHome(PlayerRun run, PlayerSession session)
    {
        session.Send(TutorialToCheckpoint);
        FinishTutorial(session);
        return session.Send("press DailyLoginView Button", "wait 3", "press DailyLoginView RewardAnim/Buttons/Continue", "wait 3", "screen");
    }

    static int Stars(int discs, params int[] thresholds) => thresholds.Count(t => discs >= t);

    [Fact]
    public void SoloRoundScoresRightWrongAndTimedOutAnswersAndKeepsTheResult()
    {
        using var run = new PlayerRun();
        using var session = new PlayerSession(run);
        int coinsBefore = int.Parse(PlayerSession.Value(NewPlayerAtHome(run, session), "Top", "CoinNumber"));
        var packsBefore = ServerPlayer(run)["scriptData"]["bundles"];
        int highScoreBefore(string id) => (int?)packsBefore.FirstOrDefault(b => (string)b["bundleId"] == id)?["highScoreLevel1"] ?? 0;

        // Level 1 of the pack on Home's "last played" tab: right, wrong, a pause that lets the time run out, then right.
        session.Send("press Home PlayNowArea/Tabs/Tab2/Button", "wait 3", "press PackStats Content/PlayArea/Level1/PlayButton");
        int logStart = session.Output.Length;
        var played = new System.Collections.Generic.List<string>();
        var screen = PlayUntil(session, "[PostGameSolo]", question =>
        {
            var answers = PlayerSession.Answers(session.Send("screen"));
            Assert.Equal(3, answers.Distinct().Count());
            Assert.Contains(PlayerSession.SongOf(session.PlayingCode()), answers);
            played.Add(session.PlayingCode());
            if (question == 2)
            {
                Assert.Contains("PausedMenu/PlayButton", session.Send("press GameView PauseButton", "screen"));
                session.Send("press GameView PausedMenu/PlayButton");
                return false; // resuming before an answer counts as out of time; the wrong-answer press is then ignored
            }
            return question != 1;
        });
        screen = session.Send("wait 10", "screen"); // the score counts up on the results
        Assert.Equal(10, played.Count);
        Assert.Equal(10, played.Distinct().Count());

        // Each answer as the combo controller logged it: time taken and discs. The first right answer has no combo yet:
        // discs = round(100 * time left / answer time) * level multiplier (1 on level 1).
        string log;
        lock (session.Output) log = session.Output.ToString().Substring(logStart);
        var answered = Regex.Matches(log, @"answerTime ([\d.]+)[\s\S]*?res (\d+)").Select(m => (time: double.Parse(m.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture), discs: int.Parse(m.Groups[2].Value))).ToList();
        Assert.Equal(10, answered.Count);
        Assert.Equal((int)Math.Round(100 * (1 - answered[0].time / 10)), answered[0].discs);
        int score = answered.Where((a, i) => i != 1 && i != 2).Sum(a => a.discs);
        int coins = Math.Max(1, score / 10); // floor(discs * gameCoinsPercentage 0.1)

        Assert.Equal(score, int.Parse(PlayerSession.Value(screen, "PostGameSolo", "ScoreText")));
        var values = Regex.Matches(screen.Substring(screen.IndexOf("[PostGameSolo]")), @"TextValue: (\d+)").Select(m => int.Parse(m.Groups[1].Value)).ToArray();
        Assert.Equal(coins, values[1]);
        Assert.True(values[0] >= 15); // XP: at least 15 a game
        Assert.Equal(coinsBefore + coins, int.Parse(PlayerSession.Value(screen, "Top", "CoinNumber")));

        var results = session.Send("press PostGameSolo RewardAnim/Buttons/CloseButton", "wait 5", "screen");
        Assert.Equal(score.ToString(), PlayerSession.Value(results, "ResultsAnswers", "Score"));
        var packId = (string)ClientData(run)["LastPlayedBundleID"];
        var pack = ServerPlayer(run)["scriptData"]["bundles"].First(b => (string)b["bundleId"] == packId);
        var level = PlayerSession.Pack(packId)["level1"];
        int best = Math.Max(score, highScoreBefore(packId));
        Assert.Equal(best, (int)pack["highScoreLevel1"]);
        Assert.Equal(Stars(best, (int)level["starValue1"], (int)level["starValue2"], (int)level["starValue3"]), (int)pack["starsLevel1"]);
        Assert.Equal(coinsBefore + coins, (int)ServerPlayer(run)["currency1"]);
        Assert.True(score >= (int)level["starValue3"]); // three stars: the rate-us request is recorded
        Assert.True((int)ClientData(run)["lastRequestedRating"] > 0);

        // Replay from the results, then a restart shows the same coins.
        Assert.Contains("[GameView]", session.Send("press Top Footer/RetryButton", "wait 15", "screen"));
        session.Send("quit");
        Assert.Equal((coinsBefore + coins).ToString(), PlayerSession.Value(run.Run("wait 30", "screen"), "Top", "CoinNumber"));
    }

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
