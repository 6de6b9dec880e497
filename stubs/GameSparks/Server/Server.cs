// The in-process stand-in for the game's GameSparks server (not vendor code; written from what the
// game sends and reads). Three kinds of answer: player state that the write events update and the
// read events return (one JSON file per account), data files (ServerData), and empty lists or
// acknowledgements. No game rule is rebuilt: no scoring and no economy beyond storing what the
// client sends; a head-to-head outcome is the comparison of the two scores the clients sent.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using GameSparks.Core;

namespace GameSparks.StandIn
{
    using Doc = Dictionary<string, object>;

    internal partial class Server
    {
        static Server _shared;
        public static Server Shared
        {
            get
            {
                var dir = Store.DefaultDir();
                if (_shared == null || _shared._store.Dir != dir) _shared = new Server(dir);
                return _shared;
            }
        }

        readonly Store _store;
        public Server(string dir) { _store = new Store(dir); }

        static readonly HashSet<string> AuthClasses = new HashSet<string>
            { "AuthenticationRequest", "DeviceAuthenticationRequest", "GooglePlayConnectRequest", "FacebookConnectRequest", "TwitterConnectRequest" };

        public static bool IsAuthentication(GSRequest request) => AuthClasses.Contains(request.RequestClass);

        /// <summary>Answers one request for the signed-in player (userId, which an authentication sets).</summary>
        public GSData Handle(GSRequest request, ref string userId)
        {
            var signedIn = userId;
            var answer = _store.Locked(() => Answer(request, ref signedIn));
            userId = signedIn;
            return new GSData(answer);
        }

        public List<GSData> TakeMessages(string userId) =>
            _store.Locked(() => _store.TakeInbox(userId)).OfType<Doc>().Select(d => new GSData(d)).ToList();

        Doc Answer(GSRequest request, ref string userId)
        {
            var r = request.BaseData;
            var cls = request.RequestClass;
            if (AuthClasses.Contains(cls)) return Authenticate(cls, request, ref userId);
            var me = _store.Read("players", userId);
            if (me == null) return Error("authentication", "NOTAUTHORIZED");
            me["lastSeen"] = Now();
            Doc answer;
            switch (cls)
            {
                case "LogEventRequest":
                case "LogChallengeEventRequest":
                    answer = LogEvent(request.GetString("eventKey"), request, me);
                    break;
                case "AccountDetailsRequest": answer = AccountDetails(me); break;
                case "ChangeUserDetailsRequest": answer = ChangeUserDetails(request, me); break;
                case "ListChallengeRequest": answer = ListChallenges(request, me); break;
                case "AcceptChallengeRequest": answer = AcceptChallenge(request, me); break;
                case "ChatOnChallengeRequest": answer = ChatOnChallenge(request, me); break;
                case "AroundMeLeaderboardRequest": answer = Leaderboard(request, me, true); break;
                case "LeaderboardDataRequest": answer = Leaderboard(request, me, false); break;
                case "MatchmakingRequest": answer = Matchmaking(request, me); break;
                case "ListVirtualGoodsRequest": answer = DataAnswer("virtualGoods"); break;
                case "GooglePlayBuyGoodsRequest": answer = GooglePlayBuyGoods(request.GetString("signedData"), request.GetString("signature")); break;
                case "IOSBuyGoodsRequest":
                    // No store can be asked here, so no receipt is ever verified.
                    answer = Error("verificationError", "UNVERIFIED_RECEIPT"); break;
                case "PushRegistrationRequest":
                {
                    // One registration per push id, kept in the player's file with its device OS.
                    var pushId = request.GetString("pushId");
                    var registrations = List(me, "pushRegistrations");
                    var found = registrations.OfType<Doc>().FirstOrDefault(d => Str(d, "pushId") == pushId);
                    if (found == null) registrations.Add(found = new Doc { { "pushId", pushId }, { "registrationId", "reg-" + userId + "-" + (registrations.Count + 1) } });
                    found["deviceOS"] = request.GetString("deviceOS");
                    answer = Ok(); answer["registrationId"] = found["registrationId"]; break;
                }
                case "GetDownloadableRequest": answer = Downloadable(request.GetString("shortCode")); break;
                default: answer = Error("@class", "UNKNOWN_REQUEST"); break;
            }
            _store.Write("players", userId, me);
            return answer;
        }

        // ---- helpers -------------------------------------------------------------------------

        static Doc Ok(Doc scriptData = null) => new Doc { { "scriptData", scriptData ?? new Doc() } };
        static Doc Error(string key, object value) => new Doc { { "error", new Doc { { key, value } } } };
        static long Now() => (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
        static Doc Obj(Doc d, string key)
        {
            if (!(d.TryGetValue(key, out var v) && v is Doc o)) d[key] = o = new Doc();
            return o;
        }
        static List<object> List(Doc d, string key)
        {
            if (!(d.TryGetValue(key, out var v) && v is List<object> l)) d[key] = l = new List<object>();
            return l;
        }
        static string Str(Doc d, string key) => ServerData.Str(d, key);
        static long Num(Doc d, string key) => d.TryGetValue(key, out var v) && v != null && !(v is string) && !(v is bool) && !(v is Doc) && !(v is List<object>)
            ? Convert.ToInt64(v, CultureInfo.InvariantCulture) : 0;
        static object Attr(GSRequest r, string key) => r.BaseData.TryGetValue(key, out var v) ? v : null;

        Doc Player(string id) => _store.Read("players", id);

        /// <summary>Another player's file, changed by one step and written back (null when there is no such player).</summary>
        bool Update(string id, Action<Doc> change)
        {
            var p = Player(id);
            if (p == null) return false;
            change(p);
            _store.Write("players", id, p);
            return true;
        }

        void Script(string toUserId, string extCode, Doc data) =>
            _store.Post(toUserId, new Doc { { "@class", "ScriptMessage" }, { "extCode", extCode }, { "data", data }, { "title", extCode }, { "summary", extCode } });

        /// <summary>A data file as the whole answer.</summary>
        Doc DataAnswer(string source)
        {
            var doc = ServerData.Load(source, out var error);
            if (doc == null) return Error("data", error);
            doc["scriptData"] = new Doc();
            return doc;
        }

        /// <summary>A Google Play receipt passes only when the billing stand-in (the store) issued it for a paid purchase;
        /// the answer names the good bought. No currency is added here: the client credits it.</summary>
        static Doc GooglePlayBuyGoods(string signedData, string signature)
        {
            if (!AndroidPlugins.BillingPlugin.Issued(signedData, signature)) return Error("verificationError", "UNVERIFIED_RECEIPT");
            var productId = Str((Doc)GSData.Parse(signedData), "productId");
            var goods = ServerData.Load("virtualGoods", out _);
            var good = goods == null ? null : List(goods, "virtualGoods").OfType<Doc>().FirstOrDefault(g => Str(g, "googlePlayProductId") == productId);
            if (good == null) return Error("verificationError", "UNKNOWN_PRODUCT");
            var answer = Ok();
            answer["boughtItems"] = new List<object> { new Doc { { "shortCode", Str(good, "shortCode") }, { "quantity", 1 } } };
            answer["currency1Added"] = 0;
            return answer;
        }

        Doc Downloadable(string shortCode)
        {
            if (shortCode == null || !ServerData.Downloadables().TryGetValue(shortCode, out var kind))
                return Error("shortCode", "INVALID");
            var path = ServerData.Placeholder(_store.Dir, kind);
            var answer = Ok();
            answer["shortCode"] = shortCode;
            answer["url"] = new Uri(path).AbsoluteUri;
            answer["size"] = new FileInfo(path).Length;
            return answer;
        }
    }
}
