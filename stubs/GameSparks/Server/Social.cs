// Part of the in-process stand-in for the game's GameSparks server (not vendor code): friends,
// friend requests, player search and leaderboards, over the player files of every account on this
// machine. Changes that concern another account are raised to it as messages in its inbox.
using System;
using System.Collections.Generic;
using System.Linq;
using GameSparks.Core;

namespace GameSparks.StandIn
{
    using Doc = Dictionary<string, object>;

    internal partial class Server
    {
        static bool Online(Doc p) => Now() - Num(p, "lastSeen") < 60;
        static string Avatar(Doc p) => Str(p, "avatar") ?? Str(p, "profilePicture") ?? "";
        static string FbId(Doc p) => p.TryGetValue("externalIds", out var e) && e is Doc x ? Str(x, "FB") : null;
        static long Xp(Doc p) => p.TryGetValue("currencies", out var c) && c is Doc x ? Num(x, "xp") : 0;

        Doc Friends(Doc me)
        {
            var list = List(me, "friends").OfType<string>().Select(Player).Where(p => p != null).Select(p => (object)new Doc
            {
                { "uid", Str(p, "userId") }, { "displayName", Str(p, "displayName") }, { "fbId", FbId(p) }, { "twId", null },
                { "avatar", Avatar(p) }, { "online", Online(p) }, { "xp", Xp(p) }, { "removable", true },
            }).ToList();
            return Ok(new Doc { { "friendsList", list } });
        }

        Doc FriendRequests(Doc me)
        {
            var list = List(me, "friendRequests").OfType<Doc>().Select(q => (q, p: Player(Str(q, "uid")))).Where(x => x.p != null)
                .Select(x => (object)new Doc
                {
                    { "uid", Str(x.p, "userId") }, { "displayName", Str(x.p, "displayName") }, { "fbId", FbId(x.p) },
                    { "profilePicture", Avatar(x.p) }, { "requestId", Str(x.q, "requestId") },
                }).ToList();
            return Ok(new Doc { { "friendRequests", list } });
        }

        Doc FindPlayers(string text, Doc me)
        {
            var list = _store.All("players")
                .Where(p => Str(p, "userId") != Str(me, "userId") && !string.IsNullOrEmpty(text)
                            && ((Str(p, "displayName") ?? "").IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0
                                || string.Equals(Str(p, "userName"), text, StringComparison.OrdinalIgnoreCase)))
                .Select(p => (object)new Doc
                {
                    { "uid", Str(p, "userId") }, { "displayName", Str(p, "displayName") }, { "fbId", FbId(p) },
                    { "userName", Str(p, "userName") }, { "avatar", Avatar(p) },
                }).ToList();
            return Ok(new Doc { { "playerList", list } });
        }

        Doc FriendRequest(string toId, Doc me)
        {
            var myId = Str(me, "userId");
            if (toId == null || toId == myId || List(me, "friends").Contains(toId)) return Error("player_id", "INVALID");
            var requestId = Guid.NewGuid().ToString("N");
            if (!Update(toId, p =>
                {
                    var requests = List(p, "friendRequests");
                    if (!requests.OfType<Doc>().Any(q => Str(q, "uid") == myId))
                        requests.Add(new Doc { { "requestId", requestId }, { "uid", myId } });
                }))
                return Error("player_id", "INVALID");
            Script(toId, "friendRequestMessage", new Doc { { "uid", myId } });
            return Ok();
        }

        Doc AnswerFriendRequest(string requestId, Doc me, bool accept)
        {
            var requests = List(me, "friendRequests");
            var request = requests.OfType<Doc>().FirstOrDefault(q => Str(q, "requestId") == requestId);
            if (request == null) return Error("request_id", "INVALID");
            requests.Remove(request);
            var fromId = Str(request, "uid");
            var myId = Str(me, "userId");
            if (accept && Update(fromId, p => { var f = List(p, "friends"); if (!f.Contains(myId)) f.Add(myId); }))
            {
                var mine = List(me, "friends");
                if (!mine.Contains(fromId)) mine.Add(fromId);
                Script(fromId, "friendAcceptedMessage", new Doc { { "uid", myId } });
            }
            return Ok();
        }

        Doc RemoveFriend(string friendId, Doc me)
        {
            var myId = Str(me, "userId");
            List(me, "friends").Remove(friendId);
            if (Update(friendId, p => List(p, "friends").Remove(myId)))
                Script(friendId, "friendRemovedMessage", new Doc { { "uid", myId } });
            return Ok();
        }

        Doc FriendProfile(string friendId)
        {
            var p = Player(friendId);
            if (p == null) return Error("friendId", "INVALID");
            var sd = Obj(p, "scriptData");
            return Ok(new Doc
            {
                { "bundles", List(sd, "bundles") }, { "profile", Str(sd, "clientData") ?? "{}" },
                { "userName", Str(p, "userName") }, { "xp", Xp(p) },
            });
        }

        /// <summary>Any other account on this machine, picked at random. When this is the only one, an account
        /// "opponent" is made: a player that never signs in (its challenges wait, as with a player who doesn't play).</summary>
        Doc RandomUser(Doc me)
        {
            var others = _store.All("players").Where(p => Str(p, "userId") != Str(me, "userId")).ToList();
            if (others.Count == 0)
            {
                var opponent = Account("opponent", "Opponent", out _);
                _store.Write("players", Str(opponent, "userId"), opponent);
                others.Add(opponent);
            }
            var p = others[new Random().Next(others.Count)];
            return Ok(new Doc { { "uid", Str(p, "userId") }, { "displayName", Str(p, "displayName") }, { "fbId", FbId(p) }, { "avatar", Avatar(p) } });
        }

        // ---- leaderboards: one file per short code, one row per player -----------------------

        /// <summary>highScore keeps each player's best score on the pack's main and weekly boards; sumScore adds to the
        /// player's row on the "sumScore" board.</summary>
        Doc PostScore(string eventKey, GSRequest r, Doc me)
        {
            var score = r.GetNumber("score") ?? 0;
            var boards = eventKey == "sumScore" ? new[] { "sumScore" }
                : new[] { "main.bundleId." + r.GetString("bundleId"), "weekly.bundleId." + r.GetString("bundleId") };
            foreach (var code in boards)
            {
                var board = _store.Read("leaderboards", code) ?? new Doc();
                var row = board.TryGetValue(Str(me, "userId"), out var v) ? (Doc)v : null;
                var value = eventKey == "sumScore" ? (row == null ? 0 : Num(row, "score")) + score : Math.Max(score, row == null ? long.MinValue : Num(row, "score"));
                board[Str(me, "userId")] = new Doc
                {
                    { "score", value }, { "bundleId", r.GetString("bundleId") }, { "avatar", r.GetString("avatar") ?? Avatar(me) },
                    { "country", r.GetString("country") ?? "" }, { "when", Now() },
                };
                _store.Write("leaderboards", code, board);
            }
            return Ok();
        }

        Doc Leaderboard(GSRequest r, Doc me, bool aroundMe)
        {
            var code = r.GetString("leaderboardShortCode");
            var board = code == null ? null : _store.Read("leaderboards", code);
            if (board == null) return Error("leaderboardShortCode", "NO_ENTRY");
            var myId = Str(me, "userId");
            var friends = List(me, "friends");
            var rows = board.Where(kv => r.GetBoolean("social") != true || kv.Key == myId || friends.Contains(kv.Key))
                .OrderByDescending(kv => Num((Doc)kv.Value, "score")).ThenBy(kv => Num((Doc)kv.Value, "when"))
                .Select((kv, i) =>
                {
                    var p = Player(kv.Key);
                    var row = new Doc((Doc)kv.Value)
                    {
                        ["userId"] = kv.Key, ["userName"] = p == null ? "" : Str(p, "displayName"), ["rank"] = (long)(i + 1),
                        ["city"] = "", ["externalIds"] = p != null && p.TryGetValue("externalIds", out var e) ? e : new Doc(),
                    };
                    return row;
                }).ToList();
            int count = (int)(r.GetNumber("entryCount") ?? rows.Count);
            int start = (int)(r.GetNumber("offset") ?? 0);
            if (aroundMe)
            {
                int mine = rows.FindIndex(x => Str(x, "userId") == myId);
                if (mine < 0) return Error("leaderboardShortCode", "NO_ENTRY");
                start = Math.Max(0, mine - count / 2);
            }
            var answer = Ok();
            answer["leaderboardShortCode"] = code;
            answer["data"] = rows.Skip(start).Take(count).Cast<object>().ToList();
            answer["first"] = rows.Take((int)(r.GetNumber("includeFirst") ?? 0)).Cast<object>().ToList();
            int last = (int)(r.GetNumber("includeLast") ?? 0);
            answer["last"] = rows.Skip(Math.Max(0, rows.Count - last)).Take(last).Cast<object>().ToList();
            return answer;
        }
    }
}
