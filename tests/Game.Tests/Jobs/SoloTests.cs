using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

// The tutorial, a solo round with its results, pack challenges, My Charts and the song of the day, each from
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

    // A new player through the tutorial and the first daily bonus, which lead to the tutorial pack's info (The
    // 2000s, 17_00s); returns that screen.
    static string NewPlayerAfterTutorial(PlayerSession session)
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
        var stats = NewPlayerAfterTutorial(session);
        int coinsBefore = int.Parse(PlayerSession.Value(stats, "Top", "CoinNumber"));
        Assert.Contains("Text: 28%", stats); // songs mastered: the tutorial game's ten right answers, of level 1's twelve tracks
        var packsBefore = ServerPlayer(run)["scriptData"]["bundles"];
        int highScoreBefore(string id) => (int?)packsBefore.FirstOrDefault(b => (string)b["bundleId"] == id)?["highScoreLevel1"] ?? 0;

        // Level 1 of that pack again: right, wrong, a pause that lets the time run out, then right.
        session.Send("press PackStats Content/PlayArea/Level1/PlayButton");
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
        // The rules over the whole round (level 1: multiplier 1; settings: a right streak from 3 and a fast streak from 2
        // answers within 7 s each add half of every answer's discs in them, banked until the streak is reached).
        int score = 0, rightRow = 0, fastRow = 0, rightBank = 0, fastBank = 0;
        for (int i = 0; i < answered.Count; i++)
        {
            bool right = i != 1 && i != 2;
            int discs = (int)Math.Round(100 * (1 - answered[i].time / 10));
            if (!right) { rightRow = fastRow = rightBank = fastBank = 0; continue; }
            rightRow++; rightBank += discs / 2;
            if (answered[i].time <= 7) { fastRow++; fastBank += discs / 2; } else fastRow = fastBank = 0;
            if (rightRow >= 3) { discs += rightBank; rightBank = 0; }
            if (fastRow >= 2) { discs += fastBank; fastBank = 0; }
            Assert.Equal(discs, answered[i].discs);
            score += discs;
        }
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
        Assert.All(played, code => Assert.Contains(code, level["tracks"].Select(t => (string)t["code"]))); // a quiz draws from its own level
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
    public void MedalsCrossedInAGameAddTheirXPAndShowOnTheChallengeScreenAndTheLevelUp()
    {
        using var run = new PlayerRun();
        using var session = new PlayerSession(run);
        session.Send(TutorialToCheckpoint);
        // The tutorial's forced game is the first on its pack: every challenge starts at 0, so each metric that
        // reaches its bronze target earns that medal's XP (difficulty 0 challenges, GameSparksData/challenges.json).
        session.Send("press UnlockedPackPopup Panel/CloseButton", "wait 3", "press PackStats Content/PlayArea/Level1/PlayButton");
        var results = PlayUntil(session, "[PostGameSolo]", q => true); // all right: medals and combos
        results = session.Send("wait 10", "screen");
        Assert.Contains("[ChalllengeBanner]", results);
        int score = int.Parse(PlayerSession.Value(results, "PostGameSolo", "ScoreText"));
        int xp = int.Parse(Regex.Match(results.Substring(results.IndexOf("[PostGameSolo]")), @"TextValue: (\d+)").Groups[1].Value);

        var values = ServerPlayer(run)["scriptData"]["bundles"].First(b => (string)b["bundleId"] == "17_00s")["challengeValues"].Select(v => (int)v).ToArray();
        var challenges = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "GameSparksData", "challenges.json")))["challenges"]
            .Where(c => (int)c["difficulty"] == 0).ToList();
        // A game fills metrics 0-11 (stars per level, battles, right answers, streaks, fast combos); 12-15 are totals.
        int medals = challenges.Where(c => (int)c["type"] < 12 && values[(int)c["type"]] >= (int)c["bronzeMedal"]["target"]).Sum(c => (int)c["bronzeMedal"]["reward"]);
        Assert.True(medals > 0);
        var level = PlayerSession.Pack("17_00s")["level1"];
        int stars = Stars(score, (int)level["starValue1"], (int)level["starValue2"], (int)level["starValue3"]);
        Assert.Equal(Math.Max(15, (int)Math.Floor(score / 200 * 1.3 + stars * 5)) + medals, xp);

        // The pack's "stars in this pack" challenge (type 3) shows the stored progress and its next medal.
        // The game's XP crosses level 1 (levelInfos: 100 XP): the results bring the level-up popup.
        Assert.True(xp >= 100);
        var answers = session.Send("press PostGameSolo TutorialOverlay/OkButton", "wait 5", "screen");
        Assert.Contains("[LevelUpPopup]", answers);
        session.Send("press ResultsAnswers TutorialOverlay/OkButton", "wait 3",
            "back", "wait 3", "press DailyLoginView Button", "wait 3", "press DailyLoginView RewardAnim/Buttons/Continue", "wait 3");
        var screen = session.Send("press PackStats Content/PackChallenges/Challenge3/Button", "wait 3", "screen");
        Assert.Equal(values[3].ToString(), PlayerSession.Value(screen, "ChallengeScreen", "ProgressText"));
    }

    [Fact]
    public void MyChartsShowsTheStoredScoreAtThePlayersRank()
    {
        using var run = new PlayerRun();
        using var session = new PlayerSession(run);
        var stats = NewPlayerAfterTutorial(session);
        var board = JToken.Parse(File.ReadAllText(Path.Combine(run.ServerDir, "leaderboards", "main.bundleId.17_00s.json")));
        int stored = board.SelectTokens("..score").Select(s => (int)s).Max();
        Assert.Contains("  Text: 1\n  Text: " + stored + "\n", stats.Replace("\r", "")); // chart position and high score

        var charts = session.Send("press PackStats Content/PackStats/ChartPosition", "wait 3", "screen");
        var packs = Regex.Matches(charts.Substring(charts.IndexOf("[MyCharts]")), @"TRACK DESCRIPTION: (.*)").Select(m => m.Groups[1].Value.Trim()).ToList();
        charts = session.Send("press MyCharts Scroll View/Viewport/Playlists/MyChartsPlaylist" + packs.IndexOf("The 2000s") + "/COVER", "wait 3", "screen");
        Assert.Equal("player1", PlayerSession.Value(charts, "MyCharts", "FriendName"));
        Assert.Equal(stored.ToString(), PlayerSession.Value(charts, "MyCharts", "score"));
        Assert.Equal("1", PlayerSession.Value(charts, "MyCharts", "NUMBER"));
    }

    [Fact]
    public void SongOfTheDayIsOneQuizWithItsResultsOncePerDay()
    {
        using var run = new PlayerRun();
        using var session = new PlayerSession(run);
        NewPlayerAfterTutorial(session);
        Assert.Contains("TitleText: Song of the Day", session.Send("back", "wait 3", "screen"));
        session.Send("press Home PlayNowArea/Tabs/Tab1/SOTDButton");
        var results = PlayUntil(session, "[SOTDResults]", q => true);
        Assert.Single(Regex.Matches(session.Output.ToString().Substring(session.Output.ToString().LastIndexOf("show view SoloLoading")), "PlayTrack "));
        Assert.Equal(PlayerSession.SongOf(session.PlayingCode()), PlayerSession.Value(results, "SOTDResults", "SongTitle"));
        Assert.NotNull((string)ClientData(run)["LastSOTDDate"]);

        session.Send("quit");
        Assert.DoesNotContain("Song of the Day", run.Run("wait 30", "screen"));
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
        Assert.True((int)ServerPlayer(run)["currencies"]["xp"] >= 300); // the tutorial ends at level 2 (levelInfos: 300 XP)

        // Settings' "replay tutorial" starts it again from its first game.
        var again = session.Send("press DailyLoginView Button", "wait 3", "press DailyLoginView RewardAnim/Buttons/Continue", "wait 3", "back", "wait 3",
            "press Top Footer/SettingsButton", "wait 3", "press NewSettings Content/Help&Conditions/ResetTutorial", "wait 20", "screen");
        Assert.Contains("[TutorialMessage]", again);
        Assert.False((bool)ClientData(run)["TutorialData"]["TutorialCompleted"]);
    }
}
