// Part of the in-process stand-in for the game's GameSparks server (not vendor code): sign-in and
// the player's own state. The Google Play Games stand-in gives the server auth code
// "standin-auth:<account>"; each account is one player file, created new on its first sign-in
// (so the game starts it as a new player: tutorial, first daily bonus).
using System;
using System.Collections.Generic;
using System.Linq;
using GameSparks.Core;

namespace GameSparks.StandIn
{
    using Doc = Dictionary<string, object>;

    internal partial class Server
    {
        const string AuthCodePrefix = "standin-auth:";

        Doc Authenticate(string cls, GSRequest r, ref string userId)
        {
            Doc player = null;
            bool created = false;
            switch (cls)
            {
                case "GooglePlayConnectRequest":
                    var code = r.GetString("code");
                    // Any code with this prefix and something after it is accepted, and the rest
                    // of the code names the account; GameSparks instead has Google verify the code
                    // before it signs the player in.
                    if (code == null || !code.StartsWith(AuthCodePrefix) || code.Length == AuthCodePrefix.Length)
                        return Error("code", "NOTAUTHORIZED");
                    player = Account(code.Substring(AuthCodePrefix.Length), r.GetString("displayName"), out created);
                    Obj(player, "externalIds")["GP"] = code.Substring(AuthCodePrefix.Length);
                    break;
                case "DeviceAuthenticationRequest":
                    // Each device authentication makes a new account with a random name, whereas
                    // GameSparks signs the same device back into its existing player.
                    player = Account("device-" + Guid.NewGuid().ToString("N").Substring(0, 12), null, out created);
                    break;
                case "AuthenticationRequest":
                    var name = r.GetString("userName");
                    player = _store.All("players").FirstOrDefault(p => name != null && Str(p, "userName") == name);
                    if (player == null || Str(player, "password") != r.GetString("password"))
                        return Error("DETAILS", "UNRECOGNISED");
                    break;
                case "FacebookConnectRequest":
                case "TwitterConnectRequest":
                    var network = cls == "FacebookConnectRequest" ? "FB" : "TW";
                    var id = NetworkUserId(network, r.GetString("accessToken"));
                    if (string.IsNullOrEmpty(id)) return Error("accessToken", "NOTAUTHORIZED");
                    player = _store.All("players").FirstOrDefault(p => p.TryGetValue("externalIds", out var e) && e is Doc x && Str(x, network) == id);
                    var current = Player(userId);
                    if (player == null || (current != null && r.GetBoolean("switchIfPossible") == false))
                    {
                        player = current ?? Account(network.ToLowerInvariant() + "-" + id, null, out created);
                        Obj(player, "externalIds")[network] = id;
                    }
                    break;
            }
            userId = Str(player, "userId");
            player["lastSeen"] = Now();
            _store.Write("players", userId, player);
            return new Doc
            {
                { "userId", userId }, { "newPlayer", created }, { "displayName", Str(player, "displayName") },
                { "authToken", "standin-" + userId }, { "scriptData", new Doc() },
            };
        }

        /// <summary>The social network's user id behind an access token. The Facebook stand-in's token is
        /// "standin-fb:<account>" and its user id a number made from the account (as that stand-in makes it).</summary>
        static string NetworkUserId(string network, string token)
        {
            const string fb = "standin-fb:";
            if (network != "FB" || token == null || !token.StartsWith(fb)) return token;
            ulong hash = 14695981039346656037UL;
            foreach (var c in token.Substring(fb.Length)) hash = (hash ^ c) * 1099511628211UL;
            return (100000000000000UL + hash % 900000000000000UL).ToString();
        }

        /// <summary>The account's player file; a new account gets what a fresh account holds on the server.</summary>
        Doc Account(string account, string displayName, out bool created)
        {
            var userId = "u-" + account;
            var player = Player(userId);
            created = player == null;
            if (!created) return player;
            var password = Guid.NewGuid().ToString("N").Substring(0, 10);
            return new Doc
            {
                { "userId", userId }, { "account", account }, { "userName", account }, { "password", password },
                { "displayName", displayName ?? "" }, { "currency1", 0L }, { "currency2", 0L }, { "currencies", new Doc { { "xp", 0L } } },
                { "externalIds", new Doc() }, { "friends", new List<object>() }, { "friendRequests", new List<object>() },
                { "scriptData", new Doc
                    {
                        { "bundles", new List<object>() }, { "userName", account }, { "pwd", password },
                        { "pushNoteSettings", new Doc { { "songOfTheDay", true }, { "challengeReceived", true }, { "newSongPacks", true }, { "friendRequestReceived", true } } },
                    } },
            };
        }

        static Doc AccountDetails(Doc me)
        {
            // virtualGoods is empty for every player here, while GameSparks reports the goods the
            // player owns.
            var answer = new Doc { { "location", new Doc { { "city", "" }, { "country", "" } } }, { "virtualGoods", new Doc() } };
            foreach (var key in new[] { "userId", "displayName", "profilePicture", "currency1", "currency2", "currencies", "externalIds", "scriptData" })
                if (me.TryGetValue(key, out var v)) answer[key] = v;
            return answer;
        }

        Doc ChangeUserDetails(GSRequest r, Doc me)
        {
            var userName = r.GetString("userName");
            if (userName != null && userName != Str(me, "userName") && _store.All("players").Any(p => Str(p, "userName") == userName))
                return Error("USERNAME", "TAKEN");
            var sd = Obj(me, "scriptData");
            if (userName != null) { me["userName"] = userName; sd["userName"] = userName; }
            var password = r.GetString("newPassword");
            if (password != null) { me["password"] = password; sd["pwd"] = password; }
            var displayName = r.GetString("displayName");
            if (displayName != null) me["displayName"] = displayName;
            return Ok();
        }

        /// <summary>Stores what the client sends about the player itself; answers an acknowledgement.</summary>
        Doc OwnState(string eventKey, GSRequest r, Doc me)
        {
            var sd = Obj(me, "scriptData");
            switch (eventKey)
            {
                case "setClientData": sd["clientData"] = r.GetString("clientData"); break;
                case "updateDailyBonus": sd["dailyBonus"] = r.GetString("dailyBonus"); break;
                case "setPushNoteSettings": sd["pushNoteSettings"] = Attr(r, "pushNoteSettings"); break;
                case "updateEnergy": sd["energy"] = Attr(r, "energy"); break;
                case "updatePlayerLang": sd["languageKey"] = r.GetString("lang"); break;
                case "updateProfilePicture": me["profilePicture"] = r.GetString("profilePicture"); break;
                case "updatePlayerInfo":
                    foreach (var key in new[] { "displayName", "fbId", "avatar" })
                        if (r.GetString(key) != null) me[key] = r.GetString(key);
                    break;
                case "creditCoins": me["currency1"] = Num(me, "currency1") + (r.GetNumber("amount") ?? 0); break;
                case "debitCoins": me["currency1"] = Num(me, "currency1") - (r.GetNumber("amount") ?? 0); break;
                case "creditDisks": me["currency2"] = Num(me, "currency2") + (r.GetNumber("amount") ?? 0); break;
                case "creditXP": var c = Obj(me, "currencies"); c["xp"] = Num(c, "xp") + (r.GetNumber("amount") ?? 0); break;
                case "activateAllContent": sd["subscriptionDue"] = Now() + (r.GetNumber("delta") ?? 0); break;
                case "setBoughtBundleData": Bundle(me, Attr(r, "bundleData") as Doc); break;
                case "purchaseMusicBundle":
                case "addMusicBundle":
                    Bundle(me, new Doc { { "bundleId", r.GetString("bundleId") }, { "isBought", true }, { "isActive", true } });
                    break;
            }
            return Ok();
        }

        /// <summary>Puts one bundle record into scriptData.bundles, over the fields of the one with the same bundleId.</summary>
        static void Bundle(Doc me, Doc record)
        {
            var id = Str(record, "bundleId");
            if (id == null) return;
            var bundles = List(Obj(me, "scriptData"), "bundles");
            var old = bundles.OfType<Doc>().FirstOrDefault(b => Str(b, "bundleId") == id);
            if (old == null) bundles.Add(record);
            else foreach (var kv in record) old[kv.Key] = kv.Value;
        }
    }
}
