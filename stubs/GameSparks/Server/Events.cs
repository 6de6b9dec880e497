// Part of the in-process stand-in for the game's GameSparks server (not vendor code): the game's
// LogEvent/LogChallengeEvent keys, each answered from stored state, a data file, or with an
// acknowledgement.
using System;
using System.Collections.Generic;
using System.Linq;
using GameSparks.Core;

namespace GameSparks.StandIn
{
    using Doc = Dictionary<string, object>;

    internal partial class Server
    {
        /// <summary>getConfig names: where the answer comes from, and whether the data is the whole answer (res: files
        /// already hold {scriptData:...}) or goes into scriptData.</summary>
        static readonly Dictionary<string, (string source, bool whole)> Configs = new Dictionary<string, (string, bool)>
        {
            { "musicBundles", ("res:defaultContentData", true) },
            { "setting", ("res:defaultSettingsData", true) },
            { "localizations", ("res:defaultLocalization", true) },
            { "ads", ("ads", false) },
            { "dailyRewards", ("res:defaultEdbData", false) },
            { "avatars", ("res:dafaultAvatarsData", false) },
            { "brandEvents", ("brandEvents", false) },
            { "levelInfos", ("levelInfos", false) },
            { "challenges", ("challenges", false) },
        };

        static readonly Dictionary<string, string> SyncDateNames = new Dictionary<string, string>
        {
            { "syncDate_musicBundles", "musicBundles" }, { "syncDate_setting", "setting" }, { "syncDate_localizations", "localizations" },
            { "syncDate_ads", "ads" }, { "syncDate_dailyBonus", "dailyRewards" }, { "syncDate_dailyRewards", "dailyRewards" },
            { "syncDate_avatars", "avatars" }, { "syncDate_brandEvents", "brandEvents" },
        };

        Doc LogEvent(string eventKey, GSRequest r, Doc me)
        {
            switch (eventKey)
            {
                case "isUpdateRequired": return Ok(LiveData("appUpdate"));
                case "getEnabledFeatures": return Ok(new Doc { { "flag", 0L } });
                case "getSyncDates": return SyncDates();
                case "getConfig": return Config(r.GetString("name"), r.GetGSData("params")?.GetString("lang"));
                case "getMusicBundle":
                {
                    var bundle = ServerData.Bundles(out var error).FirstOrDefault(b => Str(b, "bundleId") == r.GetString("bundleId"));
                    return bundle == null ? Error("bundleId", error ?? "INVALID") : Ok(new Doc { { "bundle", bundle } });
                }
                case "getMusicBundles": return Ok(new Doc { { "bundles", ServerData.Bundles(out _).Cast<object>().ToList() } });
                case "getSongOfTheDay": return SongOfTheDay();
                case "verifyAccount": return Ok(new Doc { { "isVerified", false } });
                case "getPromoCode": return Error("promoCode", "NOT_AVAILABLE");
                case "logMultiAnalytics": return Analytics(r, me);
                case "resendVerificationCode":
                    return Ok();

                case "getPlayerFriends": return Friends(me);
                case "getFriendRequests": return FriendRequests(me);
                case "findPlayers": return FindPlayers(r.GetString("displayName"), me);
                case "friendRequest": return FriendRequest(r.GetString("player_id"), me);
                case "acceptFriendRequest": return AnswerFriendRequest(r.GetString("request_id"), me, true);
                case "declineFriendRequest": return AnswerFriendRequest(r.GetString("request_id"), me, false);
                case "removeFriend": return RemoveFriend(r.GetString("friendId"), me);
                case "getFriendProfile": return FriendProfile(r.GetString("friendId"));
                case "getRechallengeList": return Ok(new Doc { { "userList", new List<object>() } });
                case "getRandomUserToChallenge": return RandomUser(me);

                case "highScore":
                case "sumScore":
                    return PostScore(eventKey, r, me);

                case "createH2hChallenge": return CreateChallenge(r, me);
                case "setScoreAndCalculateOutcome": return SetScores(r, me);
                case "seenChallengeResult":
                case "declineAcknowledge":
                case "hideChallenge":
                case "setCustomMatchState":
                case "updateChallenge":
                case "declineChallenge":
                    return ChallengeEvent(eventKey, r, me);

                case "pokerRoomSendInvite":
                case "pokerRoomDeclineInvite":
                case "pokerRoomSetData":
                case "pokerRoomGetData":
                    return PokerRoom(eventKey, r, me);

                case "setClientData": case "updateDailyBonus": case "setPushNoteSettings": case "updateEnergy":
                case "updatePlayerLang": case "updateProfilePicture": case "updatePlayerInfo": case "creditCoins":
                case "debitCoins": case "creditDisks": case "creditXP": case "activateAllContent":
                case "setBoughtBundleData": case "purchaseMusicBundle": case "addMusicBundle":
                    return OwnState(eventKey, r, me);
            }
            return Error("eventKey", "INVALID");
        }

        /// <summary>A data file as the server's operator has it now: a copy in the state folder's data/ (edited on
        /// the live server) before the one shipped beside the game; empty when there is neither.</summary>
        Doc LiveData(string name) => _store.Read("data", name) ?? ServerData.Load(name, out _) ?? new Doc();

        /// <summary>Keeps the batch of analytics events (each {eventId, data}) in the player's analytics file, in arrival order.</summary>
        Doc Analytics(GSRequest r, Doc me)
        {
            var log = _store.Read("analytics", Str(me, "userId")) ?? new Doc();
            if (Attr(r, "data") is List<object> events) List(log, "events").AddRange(events);
            _store.Write("analytics", Str(me, "userId"), log);
            return Ok();
        }

        Doc Config(string name, string lang = null)
        {
            if (name == null || !Configs.TryGetValue(name, out var config)) return Error("name", "INVALID");
            var doc = ServerData.Load(config.source, out var error);
            if (doc == null) return Error("name", error);
            if (name == "localizations" && lang != null && lang != "eng" && !Localize(doc, lang)) return Error("lang", "INVALID");
            if (!config.whole) return Ok(doc);
            doc.Remove("requestId");
            if (!(doc.TryGetValue("scriptData", out var sd) && sd is Doc)) doc["scriptData"] = new Doc();
            return doc;
        }

        /// <summary>The localizations config in another language: the English texts (the game's default) with those of
        /// the language's own data file (localization_{lang}) in their place; false when there is no such file.</summary>
        static bool Localize(Doc english, string lang)
        {
            var own = ServerData.Load("localization_" + lang, out _);
            if (own == null) return false;
            var texts = ((List<object>)((Doc)own["scriptData"])["localizations"]).Cast<Doc>().ToDictionary(t => Str(t, "key"), t => t["value"]);
            foreach (var text in ((List<object>)((Doc)english["scriptData"])["localizations"]).Cast<Doc>())
                if (texts.TryGetValue(Str(text, "key"), out var value)) text["value"] = value;
            english["localizationKey"] = lang;
            return true;
        }

        Doc SyncDates()
        {
            var sd = new Doc();
            foreach (var kv in SyncDateNames) sd[kv.Key] = (long)ServerData.SyncDate(Configs[kv.Value].source);
            foreach (var key in new[] { "syncDate_quests", "syncDate_dailyQuests", "syncDate_achivs" }) sd[key] = 1L;
            sd["geoposition"] = "";
            long bundlesDate = ServerData.SyncDate("res:defaultContentData");
            sd["synDate_music_extended"] = ServerData.Bundles(out _)
                .Select(b => (object)new Doc { { "syncDate", bundlesDate }, { "bundleId", Str(b, "bundleId") } }).ToList();
            return Ok(sd);
        }

        /// <summary>The song of the day from its data file; its index is today's day number, its track (when the file
        /// names none) the first track of its pack's level 3, where the game looks for it.</summary>
        Doc SongOfTheDay()
        {
            var sod = ServerData.Load("songOfTheDay", out var error);
            if (sod == null) return Error("sod", error);
            sod["index"] = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalDays;
            if (Str(sod, "trackCode") == null)
                sod["trackCode"] = ServerData.FirstTrackCode(ServerData.Bundle(Str(sod, "bundleId")), 3);
            return Ok(new Doc { { "sod", sod } });
        }
    }
}
