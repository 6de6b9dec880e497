using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Text.Json.Nodes;
using Xunit;

// Battles, each through the player program on the stand-ins: two accounts on one machine are two player
// runs with their own data folders and the same server stand-in folder.
public class BattleTests
{
    static readonly string[] ToHome = { "wait 30", "press DailyLoginView RewardAnim/Buttons/Continue", "wait 3" };

    // Ten answers, one every five seconds of game time, then the results.
    static IEnumerable<string> Answers(string view, string button) =>
        Enumerable.Range(0, 10).SelectMany(_ => new[] { "press " + view + " " + button, "wait 5" });

    static string[] Commands(params IEnumerable<string>[] parts) => parts.SelectMany(p => p).ToArray();

    static string LastScreen(string output, string view) => output.Substring(output.LastIndexOf("[" + view + "]"));

    // From Home: a battle against a random player (the only other account) on the first level of the starter pack,
    // played to its end; and on the other side, that challenge accepted on Home and played to its results.
    static readonly string[] IssueABattle = Commands(new[]
    {
        "press Home BattleArea/Tabs/LatestChallenge/RandomButton", "wait 3",
        "press PackSelect Rows/PackSelectRow0/Packs/PackSelectItem0/Cover", "wait 3",
        "press PackStats Content/PlayArea/Level1/PlayButton", "wait 10",
    }, Answers("GameView", "Button1/AnswerButton"), new[] { "wait 20", "press PostBattleSend RewardAnim/Buttons/CloseButton", "wait 15" });
    static readonly string[] PlayTheBattle = Commands(new[] { "press Home BattleArea/Tabs/LatestChallenge/AcceptButton", "wait 10" },
        Answers("GameView", "Button2/AnswerButton"), new[] { "wait 40", "press PostBattleReceive RewardAnim/Buttons/CloseButton", "wait 12" });

    // Alice challenges a random player (Bob, the only other account) on the starter pack and plays; Bob sees the
    // challenge on Home, accepts, plays the same questions, sees both scores and ends the battle; Alice then sees the
    // result on Home and opens it. The server stand-in holds both scores; each side counts the battle on its pack.
    [Fact]
    public void AsyncBattleBetweenTwoAccounts()
    {
        using var bob = new PlayerRun { Account = "bob" };
        using var alice = new PlayerRun(bob.ServerDir) { Account = "alice" };
        ReturningPlayer.PassTutorial(bob);
        ReturningPlayer.PassTutorial(alice);

        var issued = alice.Run(Commands(ToHome, IssueABattle, new[] { "screen" }));
        var waiting = LastScreen(issued, "BattleResults");
        Assert.Contains("Name: alice", waiting);
        Assert.Contains("Name: bob", waiting);

        var played = bob.Run(Commands(ToHome, new[] { "screen" }, PlayTheBattle,
            new[] { "screen", "back", "wait 2", "press ConfirmPopup YES-BUTTON", "wait 3" }));
        Assert.Contains("Challenge alice now!", played);
        var challenge = JsonNode.Parse(File.ReadAllText(Directory.GetFiles(Path.Combine(bob.ServerDir, "challenges")).Single()));
        var scores = challenge["scriptData"];
        int aliceScore = (int)scores["playerOneScores"], bobScore = (int)scores["playerTwoScores"];
        Assert.Equal("COMPLETE", (string)challenge["state"]);
        Assert.Equal("P2_RESULT_END", (string)scores["customMatchState"]);
        var results = LastScreen(played, "BattleResults");
        Assert.Contains("Name: bob\n  Score: " + bobScore, results);
        Assert.Contains("Name: alice\n  Score: " + aliceScore, results);

        // Alice's next start: bob's acceptance in a popup, the result replayed with her coins, then the battle screen's
        // history with both sides (friends now, so it opens without its tutorial).
        BeFriends(bob.ServerDir, "u-alice", "u-bob");
        var seen = alice.Run(Commands(ToHome, new[] { "screen", "press Message OK-BUTTON", "press Home BattleArea/Tabs/LatestChallenge/ResultButton", "wait 1", "screen", "wait 11", "screen",
            "press Home BattleArea/Tabs/ChallengeAFriend/Button", "wait 3", "screen" }));
        Assert.Contains("Message: bob accepted your challenge.", seen);
        Assert.Contains("Your battle with bob is over. See who won!", seen);
        Assert.DoesNotContain("Your battle with bob is over.", LastScreen(seen, "Home"));
        var replay = seen.Substring(seen.IndexOf("[PostBattleReceive]"));
        var coins = (int)JsonNode.Parse((string)scores["gameData"])["playerOne"]["earnedCoins"];
        Assert.Contains("TextValue: " + coins + "\n", replay.Substring(0, replay.IndexOf("[Top]")));
        Assert.Contains("PlayerName: alice\n  PlayerScore: " + aliceScore + "\n  PlayerName: bob\n  PlayerScore: " + bobScore, LastScreen(seen, "BattleCarouselView"));
        Assert.DoesNotContain("[Exception]", seen);
        // Bob, player two of the battle, sees himself in the history's Player column.
        var bobsHistory = bob.Run(Commands(ToHome, new[] { "press Home BattleArea/Tabs/ChallengeAFriend/Button", "wait 3", "screen" }));
        Assert.Contains("PlayerName: bob\n  PlayerScore: " + bobScore + "\n  PlayerName: alice\n  PlayerScore: " + aliceScore, LastScreen(bobsHistory, "BattleCarouselView"));

        // A draw counts as lost on both sides (each sees itself as player one of the result panel).
        AssertCounted(bob, "bob", won: bobScore > aliceScore);
        AssertCounted(alice, "alice", won: aliceScore > bobScore);
    }

    // Bob stays on Home while Alice, in her own run at the same time, challenges him: the server's
    // ChallengeIssuedMessage reaches Bob's open game (ServerMessages), the battle lists are reloaded (DataRequester's
    // polling and the message's reload) and Home offers the challenge without a restart.
    [Fact]
    public async System.Threading.Tasks.Task ChallengeReachesAnOpenHomeThroughServerMessagesAndPolling()
    {
        using var bob = new PlayerRun { Account = "bob" };
        using var alice = new PlayerRun(bob.ServerDir) { Account = "alice" };
        ReturningPlayer.PassTutorial(bob);
        ReturningPlayer.PassTutorial(alice);

        // Much more game time than Alice's whole run takes, so her challenge arrives while Bob is on Home.
        var onHome = System.Threading.Tasks.Task.Run(() => bob.Run(Commands(ToHome, new[] { "screen", "wait 6000", "screen" })));
        alice.Run(Commands(ToHome, IssueABattle));
        var output = await onHome;

        var before = output.Substring(output.IndexOf("[Home]"), output.LastIndexOf("[Home]") - output.IndexOf("[Home]"));
        Assert.DoesNotContain("Challenge alice now!", before);
        Assert.Contains("MESSAGE:</b></color>ChallengeIssuedMessage", output);
        Assert.Contains("Challenge alice now!", LastScreen(output, "Home"));
    }

    static void AssertCounted(PlayerRun run, string account, bool won)
    {
        var pack = ReturningPlayer.ServerPlayer(run, account)["scriptData"]["bundles"].AsArray()
            .Single(b => (string)b["bundleId"] == "01_starter_pack");
        Assert.Equal(won ? 1 : 0, (int)pack["wonGamesCount"]);
        Assert.Equal(won ? 0 : 1, (int)pack["lostGamesCount"]);
    }

    // Alice invites Bob, an online friend, to a live battle and waits on RTBattleWait ("Waiting for bob...") while both
    // run; Bob, invited by alice, accepts and both play the same match (one match id) to its end. Alice answers the
    // even rounds right and leaves the odd ones; Bob answers round 1 wrong and every other right. Each side's round
    // results score each player's own answers, each side shows its own as right or wrong, and Bob wins on both sides.
    [Fact]
    public void RealTimeBattleBetweenTwoRunningFriends()
    {
        using var bob = new PlayerRun { Account = "bob" };
        using var alice = new PlayerRun(bob.ServerDir) { Account = "alice" };
        OnlineFriends(alice, bob);
        using var a = new PlayerSession(alice);
        using var b = new PlayerSession(bob);
        b.Send(ToHome);
        Assert.Contains("[RTBattleWait]\n  Message: Waiting for bob...", a.Send(Commands(ToHome, StartLiveBattle, new[] { "screen" })));
        Assert.Contains("[RTBattleInvite]\n  Message: alice invites you to a live battle!", b.Send("wait 3", "screen", "press RTBattleInvite AcceptButton"));

        for (int round = 0; round < 10; round++)
        {
            Until(a, b, "OnStartRound(" + round + ")");
            if (AliceRight(round)) a.Answer(true, "RTGameView");
            b.Answer(BobRight(round), "RTGameView");
            Until(a, b, "RECEIVED: 123", round + 1);
        }
        Until(a, b, "RECEIVED: 131");
        var rounds = Enumerable.Range(0, 10);
        foreach (var (side, own) in new[] { (a, rounds.Select(AliceRight)), (b, rounds.Select(BobRight)) })
        {
            // Both players' scores of each round as this side received them, and this side's own answers as it showed them.
            var output = side.Output.ToString();
            Assert.Equal(rounds.Select(r => (AliceRight(r), BobRight(r))),
                Regex.Matches(output, @"\{""u-alice"":\{[^}]*""score"":(\d+)\},""u-bob"":\{[^}]*""score"":(\d+)\}").Select(m => (m.Groups[1].Value != "0", m.Groups[2].Value != "0")));
            Assert.Equal(own, Regex.Matches(output, @"OnEndRound\((\w+),").Select(m => m.Groups[1].Value != "0" && m.Groups[1].Value != "null"));
            Assert.DoesNotContain("Invalid server combo", output);
            Assert.DoesNotContain("Exception", output);
            Assert.Equal("bob", PlayerSession.Value(side.Send("wait 10", "screen"), "PostBattleReceive", "PlayerName"));
        }
        Assert.Contains("OnEndRound(null,", a.Output.ToString());
        var matchId = (string)JsonNode.Parse(File.ReadAllText(Path.Combine(bob.ServerDir, "matches", "u-alice.json")))["matchId"];
        Assert.Contains("\"matchId\":\"" + matchId + "\"", b.Output.ToString());
        var results = a.Send("press PostBattleReceive RewardAnim/Buttons/CloseButton", "wait 12", "screen");
        var scores = Regex.Matches(results.Substring(results.LastIndexOf("[RTBattleResults]")), @"^  Name: (\w+)\n  Score: (\d+)", RegexOptions.Multiline)
            .ToDictionary(m => m.Groups[1].Value, m => int.Parse(m.Groups[2].Value));
        Assert.True(scores["bob"] > scores["alice"] && scores["alice"] > 0);

        // Back on Home in the same runs, Alice challenges Bob to a battle; the end of the one Bob plays leads to that
        // battle's results, not the live battle's.
        a.Send(Commands(new[] { "back", "wait 3" }, IssueABattle));
        b.Send("press PostBattleReceive RewardAnim/Buttons/CloseButton", "wait 12", "back", "wait 60");
        var battle = b.Send(Commands(PlayTheBattle, new[] { "screen" }));
        Assert.Contains("[BattleResults]", battle);
        Assert.DoesNotContain("[RTBattleResults]", battle);
    }

    static bool AliceRight(int round) => round % 2 == 0;
    static bool BobRight(int round) => round != 1;

    // The inviter waits on RTBattleWait: a decline there brings it back with the game's message, and so does a wait
    // that nobody joins.
    [Fact]
    public void LiveInviteDeclinedOrNotJoinedBringsTheInviterBack()
    {
        using var bob = new PlayerRun { Account = "bob" };
        using var alice = new PlayerRun(bob.ServerDir) { Account = "alice" };
        OnlineFriends(alice, bob);
        using var a = new PlayerSession(alice);
        using var b = new PlayerSession(bob);
        b.Send(ToHome);
        a.Send(Commands(ToHome, StartLiveBattle));
        b.Send("wait 3", "press RTBattleInvite DeclineButton");
        var declined = a.Send("wait 2", "screen");
        Assert.Contains("Message: Your opponent declined the live battle.", declined);
        Assert.DoesNotContain("[RTBattleWait]", declined);

        var waited = a.Send("press Message OK-BUTTON", "wait 1", "press PackStats Content/PlayArea/Level1/PlayButton", "wait 3", "screen", "wait 60", "screen");
        Assert.Contains("[RTBattleWait]", waited.Substring(0, waited.LastIndexOf("[Top]")));
        Assert.Contains("Message: No opponent found. Try again later.", waited.Substring(waited.LastIndexOf("[Top]")));
    }

    // Game time on both sides, a second at a time, until each has logged `text` that many times.
    static void Until(PlayerSession a, PlayerSession b, string text, int count = 1)
    {
        for (int i = 0; i < 60 && new[] { a, b }.Any(s => s.Output.ToString().Split(text).Length - 1 < count); i++)
        {
            a.Send("wait 1");
            b.Send("wait 1");
        }
    }

    // From Home: a live battle with the first online friend, on the first level of the first pack.
    static readonly string[] StartLiveBattle =
    {
            "press Home BattleArea/Tabs/ChallengeAFriend/Button", "wait 3",
            "press BattleCarouselView BattleView/Tabs/LiveBattlesTab/FriendsContainer/Friend1/BattleButton", "wait 3",
            "press PackSelect Rows/PackSelectRow0/Packs/PackSelectItem0/Cover", "wait 3",
            "press PackStats Content/PlayArea/Level1/PlayButton", "wait 9",
    };

    // Two players past the tutorial, friends, the second seen online.
    static void OnlineFriends(PlayerRun alice, PlayerRun bob)
    {
        ReturningPlayer.PassTutorial(bob);
        ReturningPlayer.PassTutorial(alice);
        BeFriends(bob.ServerDir, "u-alice", "u-bob");
        bob.Run("wait 5");
    }

    // Friends, as after a friend request one accepted (the social job's part).
    static void BeFriends(string serverDir, string one, string other)
    {
        foreach (var (id, friend) in new[] { (one, other), (other, one) })
        {
            var file = Path.Combine(serverDir, "players", id + ".json");
            var player = JsonNode.Parse(File.ReadAllText(file));
            player["friends"] = new JsonArray(friend);
            File.WriteAllText(file, player.ToJsonString());
        }
    }
}
