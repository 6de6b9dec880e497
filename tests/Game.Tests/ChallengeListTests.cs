/*
 * Signs in two accounts through the game's ServerConnection, has alice create a challenge against
 * bob, and then reads all four battle lists first as alice and then as bob. Each step sends a
 * request and waits for its callback by running engine frames, at most 100 per wait. Because
 * ServerConnection is one shared instance, each SignIn replaces the session before it, so the
 * order of the sign-ins decides whose lists are read.
 */
using System;
using System.Collections.Generic;
using GameSparks.Core;
using MELLENIA.BackendConnection;
using MELLENIA.Callbacks;
using MELLENIA.Constants;
using MELLENIA.Gameplay;
using MELLENIA.PlayerProfile;
using MELLENIA.Utils;
using UnityEngine;
using Xunit;

// The rule the battle lists rest on: the game's ServerConnection reads one head-to-head challenge (created by the
// challenger, stored by the GameSparks server stand-in) from each player's side: "ISSUED" for the challenger,
// "RECEIVED" for the challenged player, with the game data and the challenge's id.
public class ChallengeListTests : IDisposable
{
    readonly InProcessGame game = new InProcessGame();

    /// <summary>
    /// xUnit builds a new instance of this class for every fact, so each test starts with
    /// ChallengesCount set to 20 on the AppConstants singleton and with a fresh InProcessGame.
    /// </summary>
    public ChallengeListTests() => Singleton<AppConstants>.Instance.ChallengesCount = 20;

    public void Dispose() => game.Dispose();

    /// <summary>
    /// The class constraint is there because a null result is how Wait knows the answer has not
    /// come yet.
    /// </summary>
    static T Wait<T>(ref T result) where T : class => InProcessGame.Wait(ref result);

    static string SignIn(string account)
    {
        GS.Reset();
        IOperationResult<PlayerProfileData> login = null;
        // The auth token is built from the account name, so each account gets its own login; the
        // call returns the profile once the callback fires.
        ServerConnection.Instance.SendGooglePlayLogin(account, "standin-auth:" + account, r => login = r);
        Assert.True(Wait(ref login).Success);
        return ServerConnection.Instance.GamesparkUserId;
    }

    static Dictionary<string, List<PlayerGame>> Battles()
    {
        object result = null;
        // The ok flag is ignored; the data is cast to a dictionary keyed by state name, and each
        // key is then expected to be present.
        ServerConnection.Instance.LoadPlayerChallenges(new List<string> { "ISSUED", "RECEIVED", "RUNNING", "COMPLETE" }, (ok, data) => result = data);
        return (Dictionary<string, List<PlayerGame>>)Wait(ref result);
    }

    [Fact]
    public void EachPlayerSeesTheChallengeFromItsOwnSide()
    {
        // bob signs in first only so that his user id is known for playerTwo.
        var bob = SignIn("bob");
        var alice = SignIn("alice");
        // playerOne's totalDiscs of 120 is checked later from bob's side, to show that the game
        // data survives the round trip.
        var game = new PlayerGame
        {
            bundleId = "01_starter_pack", level = 1, isMultiplayer = true, challengeMasterId = alice, Quizes = new List<GameQuiz>(),
            playerOne = new PlayerData { uid = alice, displayName = "alice", totalDiscs = 120 },
            playerTwo = new PlayerData { uid = bob, displayName = "bob" },
        };
        object created = null;
        // The bool ok is boxed into an object, so Wait's null check can see that the callback has
        // run.
        ServerConnection.Instance.StartChallenge((ok, data) => created = ok, game);
        Assert.Equal(true, Wait(ref created));

        var issued = Battles();
        Assert.Single(issued["ISSUED"]);
        Assert.Empty(issued["RECEIVED"]);
        Assert.Equal("P1_ISSUED", issued["ISSUED"][0].customMatchState);

        // Signing in again switches the shared session from alice to bob.
        SignIn("bob");
        var received = Battles();
        Assert.Empty(received["ISSUED"]);
        var challenge = Assert.Single(received["RECEIVED"]);
        Assert.Equal(issued["ISSUED"][0].challengeInstanceId, challenge.challengeInstanceId);
        Assert.Equal(120, challenge.playerOne.totalDiscs);
        // Assert.Same shows that the list handed to the callback holds the same objects that
        // PlayerProfile keeps.
        Assert.Same(challenge, PlayerProfile.Instance.GetChallenges("RECEIVED")[0]);
    }
}
