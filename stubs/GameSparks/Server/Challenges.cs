// Part of the in-process stand-in for the game's GameSparks server (not vendor code): head-to-head
// challenges ("h2h"), one file each, and the real-time room data. The server stores what the
// clients send; the outcome is only the comparison of the two scores they sent. Each change is
// raised to the other player as a Challenge*Message with a plain text of what happened.
using System;
using System.Collections.Generic;
using System.Linq;
using GameSparks.Core;

namespace GameSparks.StandIn
{
    using Doc = Dictionary<string, object>;

    internal partial class Server
    {
        static Doc Who(Doc p) => new Doc { { "id", Str(p, "userId") }, { "name", Str(p, "displayName") } };
        static string ChallengerId(Doc c) => Str(Obj(c, "challenger"), "id");
        static string ChallengedId(Doc c) => List(c, "challenged").OfType<Doc>().Select(x => Str(x, "id")).FirstOrDefault();

        static string Name(Doc c, string id) => ChallengerId(c) == id ? Str(Obj(c, "challenger"), "name")
            : List(c, "challenged").OfType<Doc>().Where(x => Str(x, "id") == id).Select(x => Str(x, "name")).FirstOrDefault();

        /// <summary>The text a challenge message carries: what happened, with the receiver's opponent named.</summary>
        static string Text(string messageClass, Doc c, string toId)
        {
            var other = Name(c, ChallengerId(c) == toId ? ChallengedId(c) : ChallengerId(c));
            switch (messageClass)
            {
                case "ChallengeIssuedMessage": return other + " challenged you to a battle.";
                case "ChallengeAcceptedMessage": return other + " accepted your challenge.";
                case "ChallengeStartedMessage": return "Your battle with " + other + " has started.";
                case "ChallengeDeclinedMessage": return other + " declined your challenge.";
                case "ChallengeWonMessage": return "You won your battle with " + other + ".";
                case "ChallengeLostMessage": return "You lost your battle with " + other + ".";
                default: return "Your battle with " + other + " is a draw.";
            }
        }

        void Raise(string toId, string messageClass, Doc challenge, string message = null, string who = null) =>
            _store.Post(toId, new Doc
            {
                { "@class", messageClass }, { "challenge", challenge }, { "message", message ?? Text(messageClass, challenge, toId) },
                { "title", messageClass }, { "summary", messageClass }, { "who", who },
            });

        Doc CreateChallenge(GSRequest r, Doc me)
        {
            var opponent = Player(r.GetString("uid"));
            if (opponent == null || Str(opponent, "userId") == Str(me, "userId")) return Error("uid", "INVALID");
            var id = Guid.NewGuid().ToString("N");
            var challenge = new Doc
            {
                { "challengeId", id }, { "shortCode", "h2h" }, { "state", "ISSUED" }, { "created", Now() },
                { "challenger", Who(me) }, { "challenged", new List<object> { Who(opponent) } },
                { "scriptData", new Doc
                    {
                        { "gameData", r.GetString("gameData") }, { "bundleId", r.GetString("bundleId") }, { "level", r.GetNumber("level") ?? 0 },
                        { "playerOneScores", r.GetNumber("playerOneScores") ?? 0 }, { "customMatchState", r.GetString("customMatchState") },
                        { "skippedUids", new List<object>() },
                    } },
            };
            _store.Write("challenges", id, challenge);
            Raise(Str(opponent, "userId"), "ChallengeIssuedMessage", challenge);
            return Ok(new Doc { { "challengeInstanceId", id } });
        }

        Doc ListChallenges(GSRequest r, Doc me)
        {
            var myId = Str(me, "userId");
            var states = r.GetStringList("states") ?? new List<string>();
            var list = _store.All("challenges")
                .Where(c => Str(c, "shortCode") == (r.GetString("shortCode") ?? "h2h"))
                .Where(c => ChallengerId(c) == myId || ChallengedId(c) == myId)
                .Where(c => !List(Obj(c, "scriptData"), "skippedUids").Contains(myId))
                .Where(c => states.Count == 0 || states.Contains(Str(c, "state"))
                            || (states.Contains("RECEIVED") && Str(c, "state") == "ISSUED" && ChallengedId(c) == myId))
                .OrderByDescending(c => Num(c, "created"))
                .Take((int)(r.GetNumber("entryCount") ?? 50))
                .Cast<object>().ToList();
            return new Doc { { "challengeInstances", list }, { "scriptData", new Doc() } };
        }

        Doc Challenge(string id, Doc me, out Doc challenge)
        {
            challenge = id == null ? null : _store.Read("challenges", id);
            var myId = Str(me, "userId");
            if (challenge == null || (ChallengerId(challenge) != myId && ChallengedId(challenge) != myId))
                return Error("challengeInstanceId", "INVALID");
            return null;
        }

        string Other(Doc challenge, Doc me) => ChallengerId(challenge) == Str(me, "userId") ? ChallengedId(challenge) : ChallengerId(challenge);

        Doc AcceptChallenge(GSRequest r, Doc me)
        {
            var error = Challenge(r.GetString("challengeInstanceId"), me, out var c);
            if (error != null) return error;
            if (Str(c, "state") != "ISSUED" || ChallengedId(c) != Str(me, "userId")) return Error("challengeInstanceId", "NOT_ISSUED");
            c["state"] = "RUNNING";
            _store.Write("challenges", Str(c, "challengeId"), c);
            Raise(ChallengerId(c), "ChallengeAcceptedMessage", c);
            Raise(ChallengerId(c), "ChallengeStartedMessage", c);
            return Ok();
        }

        Doc ChatOnChallenge(GSRequest r, Doc me)
        {
            var error = Challenge(r.GetString("challengeInstanceId"), me, out var c);
            if (error != null) return error;
            Raise(Other(c, me), "ChallengeChatMessage", c, r.GetString("message"), Str(me, "userId"));
            return Ok();
        }

        /// <summary>The challenged player's scores: the challenge completes, and each side is told the outcome of
        /// comparing the two scores the clients sent.</summary>
        Doc SetScores(GSRequest r, Doc me)
        {
            var error = Challenge(r.GetString("challengeInstanceId"), me, out var c);
            if (error != null) return error;
            var sd = Obj(c, "scriptData");
            sd["playerTwoScores"] = r.GetNumber("playerTwoScores") ?? 0;
            if (r.GetString("gameData") != null) sd["gameData"] = r.GetString("gameData");
            sd["customMatchState"] = "P2_PLAYED";
            c["state"] = "COMPLETE";
            _store.Write("challenges", Str(c, "challengeId"), c);
            long one = Num(sd, "playerOneScores"), two = Num(sd, "playerTwoScores");
            string challenger = ChallengerId(c), challenged = ChallengedId(c);
            if (one == two) { Raise(challenger, "ChallengeDrawnMessage", c); Raise(challenged, "ChallengeDrawnMessage", c); }
            else
            {
                Raise(one > two ? challenger : challenged, "ChallengeWonMessage", c);
                Raise(one > two ? challenged : challenger, "ChallengeLostMessage", c);
            }
            return Ok();
        }

        Doc ChallengeEvent(string eventKey, GSRequest r, Doc me)
        {
            var error = Challenge(r.GetString("challengeInstanceId") ?? r.GetString("challengeId"), me, out var c);
            if (error != null) return error;
            var sd = Obj(c, "scriptData");
            var myId = Str(me, "userId");
            switch (eventKey)
            {
                case "seenChallengeResult":
                case "declineAcknowledge":
                    var seen = List(sd, "seenBy");
                    if (!seen.Contains(myId)) seen.Add(myId);
                    // The challenger has seen the decline, or the result: the battle lists drop it, or move it to history.
                    if (eventKey == "declineAcknowledge" && Str(sd, "customMatchState") == "P2_DECLINE") sd["customMatchState"] = "DECLINED";
                    if (eventKey == "seenChallengeResult" && (Str(sd, "customMatchState") ?? "").StartsWith("P2_RESULT")) sd["customMatchState"] = "COMPLETE";
                    break;
                case "hideChallenge":
                    var skipped = List(sd, "skippedUids");
                    if (!skipped.Contains(myId)) skipped.Add(myId);
                    break;
                case "setCustomMatchState": sd["customMatchState"] = r.GetString("customMatchState"); break;
                case "updateChallenge": sd["gameData"] = r.GetString("gameData"); break;
                case "declineChallenge":
                    // Over, but still listed (the client lists ISSUED, RECEIVED, RUNNING and COMPLETE): the challenger's
                    // battle list shows the decline to acknowledge.
                    c["state"] = "COMPLETE";
                    sd["customMatchState"] = "P2_DECLINE";
                    Raise(ChallengerId(c), "ChallengeDeclinedMessage", c);
                    break;
            }
            _store.Write("challenges", Str(c, "challengeId"), c);
            return Ok();
        }

        // ---- real-time rooms ("pokerRoom"): the invitee joins the inviter's match; both runs share its answers -----

        Doc PokerRoom(string eventKey, GSRequest r, Doc me)
        {
            var myId = Str(me, "userId");
            switch (eventKey)
            {
                case "pokerRoomSendInvite":
                    me["invited"] = r.GetString("uid");
                    Script(r.GetString("uid"), "pokerRoomInvitation", new Doc { { "inviter", myId }, { "bundleId", r.GetString("bundleId") } });
                    return Ok();
                case "pokerRoomDeclineInvite":
                    // A declined invite closes the inviter's open match.
                    if (Str(_store.Read("matches", r.GetString("uid")), "invited") == myId) _store.Delete("matches", r.GetString("uid"));
                    if (r.GetString("uid") != null) Script(r.GetString("uid"), "pokerRoomInviteDeclined", new Doc { { "inviter", r.GetString("uid") }, { "uid", myId } });
                    return Ok();
                case "pokerRoomSetData":
                {
                    var data = Attr(r, "data") as Doc;
                    var name = r.GetString("name");
                    if (data == null || name == null) return Error("data", "INVALID");
                    // The valid track's short code of each round, which the clients load.
                    data["downloadableCodes"] = List(data, "quiz").OfType<Doc>().Select(q =>
                    {
                        var tracks = List(q, "tracks").OfType<Doc>().ToList();
                        var valid = (int)Num(q, "validTrack");
                        return (object)(valid >= 0 && valid < tracks.Count ? Str(tracks[valid], "shortCode") : null);
                    }).ToList();
                    _store.Write("rooms", name, data);
                    // Room data to both sides: the inviter, and the invitee when it has joined the match already.
                    var match = _store.Read("matches", myId);
                    var joined = match != null && Str(match, "matchId") == name ? List(match, "joined").OfType<string>() : Enumerable.Empty<string>();
                    foreach (var id in new[] { myId }.Concat(joined)) Script(id, "pokerRoomDataInited", new Doc { { "name", name } });
                    return Ok();
                }
                case "pokerRoomGetData":
                {
                    var data = _store.Read("rooms", r.GetString("name") ?? "");
                    return data == null ? Error("name", "INVALID") : Ok(data);
                }
            }
            return Error("eventKey", "INVALID");
        }

        public Doc Room(string name) => _store.Locked(() => _store.Read("rooms", name ?? ""));

        /// <summary>A real-time round's answers, one per player id, kept in the match's file so that both players'
        /// runs share them; the player's answer is stored first when given (the first one of a round counts).</summary>
        public Doc RoundAnswers(string matchId, int round, string userId = null, Doc answer = null) => _store.Locked(() =>
        {
            var rounds = _store.Read("rounds", matchId) ?? new Doc();
            var answers = Obj(rounds, round.ToString());
            if (userId != null && !answers.ContainsKey(userId))
            {
                answers[userId] = answer;
                _store.Write("rounds", matchId, rounds);
            }
            return answers;
        });

        /// <summary>Seconds of game time the inviter's open match waits for the invited player to join.</summary>
        const float MatchmakingWait = 60f;

        /// <summary>Matchmaking in the inviter's group: the inviter's request opens a match for the invited player; the
        /// invitee's request joins it, and both are told the match is found (same match id and participants). When nobody
        /// has joined within the wait, or the invitee finds no open match, the request ends with MatchNotFoundMessage. A
        /// cancel or a decline closes the open match.</summary>
        Doc Matchmaking(GSRequest r, Doc me)
        {
            var myId = Str(me, "userId");
            var group = r.GetString("matchGroup");
            var match = _store.Read("matches", group);
            if (r.GetString("action") == "cancel")
            {
                if (group == myId && match != null) _store.Delete("matches", group);
                return Ok();
            }
            var other = group == myId ? Str(me, "invited") : group;
            if (group == myId && Player(other) != null)
            {
                var matchId = Guid.NewGuid().ToString("N");
                _store.Write("matches", group, new Doc { { "matchId", matchId }, { "invited", other }, { "joined", new List<object>() } });
                Pump.Later(MatchmakingWait, () => _store.Locked(() =>
                {
                    var open = _store.Read("matches", group);
                    if (open == null || Str(open, "matchId") != matchId || List(open, "joined").Count > 0) return 0;
                    _store.Delete("matches", group);
                    NotFound(myId, group);
                    return 0;
                }));
                return Ok();
            }
            if (group == myId || match == null || Str(match, "invited") != myId || List(match, "joined").Count > 0)
            {
                NotFound(myId, group);
                return Ok();
            }
            List(match, "joined").Add(myId);
            _store.Write("matches", group, match);
            foreach (var id in new[] { group, myId })
                _store.Post(id, new Doc
                {
                    { "@class", "MatchFoundMessage" }, { "matchId", Str(match, "matchId") }, { "matchGroup", group },
                    { "matchShortCode", r.GetString("matchShortCode") }, { "title", "" }, { "summary", "" },
                    { "participants", new List<object> { new Doc { { "id", group }, { "peerId", 1L } }, new Doc { { "id", myId }, { "peerId", 2L } } } },
                });
            return Ok();
        }

        void NotFound(string userId, string group) =>
            _store.Post(userId, new Doc { { "@class", "MatchNotFoundMessage" }, { "matchGroup", group }, { "title", "" }, { "summary", "" } });
    }
}
