// Stands in for the GameSparks client SDK's response types: thin views over the answer's JSON
// (lower-camel keys), as the game reads them. Written from the game's callers, not from any
// vendor code.
using System.Collections.Generic;
using System.Linq;
using GameSparks.Api.Requests;
using GameSparks.Core;

namespace GameSparks.Api.Responses
{
    public class LogEventResponse : GSTypedResponse { public LogEventResponse(GSData d) : base(d) { } }
    public class LogChallengeEventResponse : GSTypedResponse { public LogChallengeEventResponse(GSData d) : base(d) { } }
    public class ChangeUserDetailsResponse : GSTypedResponse { public ChangeUserDetailsResponse(GSData d) : base(d) { } }
    public class MatchmakingResponse : GSTypedResponse { public MatchmakingResponse(GSData d) : base(d) { } }
    public class ListVirtualGoodsResponse : GSTypedResponse { public ListVirtualGoodsResponse(GSData d) : base(d) { } }
    public class AcceptChallengeResponse : GSTypedResponse { public AcceptChallengeResponse(GSData d) : base(d) { } }
    public class ChatOnChallengeResponse : GSTypedResponse { public ChatOnChallengeResponse(GSData d) : base(d) { } }

    public class AuthenticationResponse : GSTypedResponse
    {
        public AuthenticationResponse(GSData d) : base(d) { }
        public string UserId => response.GetString("userId");
        public bool? NewPlayer => response.GetBoolean("newPlayer");
    }

    public class AccountDetailsResponse : GSTypedResponse
    {
        public AccountDetailsResponse(GSData d) : base(d) { }
        public string UserId => response.GetString("userId");
        public GSData ExternalIds => response.GetGSData("externalIds");
        public _Location Location => new _Location(response.GetGSData("location") ?? new GSData());

        public class _Location
        {
            readonly GSData _d;
            public _Location(GSData d) { _d = d; }
            public string City => _d.GetString("city");
            public string Country => _d.GetString("country");
        }
    }

    public class BuyVirtualGoodResponse : GSTypedResponse
    {
        public BuyVirtualGoodResponse(GSData d) : base(d) { }
        public List<GSData> BoughtItems => response.GetGSDataList("boughtItems");
        public long? Currency1Added => response.GetNumber("currency1Added");
    }

    public class PushRegistrationResponse : GSTypedResponse
    {
        public PushRegistrationResponse(GSData d) : base(d) { }
        public string RegistrationId => response.GetString("registrationId");
    }

    public class GetDownloadableResponse : GSTypedResponse
    {
        public GetDownloadableResponse(GSData d) : base(d) { }
        public string Url => response.GetString("url");
    }

    /// <summary>One leaderboard row: the fixed fields, and the rest read by name.</summary>
    public class LeaderboardRow
    {
        readonly GSData _d;
        public LeaderboardRow(GSData d) { _d = d; }
        public string City => _d.GetString("city");
        public string Country => _d.GetString("country");
        public string UserId => _d.GetString("userId");
        public string UserName => _d.GetString("userName");
        public long? Rank => _d.GetNumber("rank");
        public GSData ExternalIds => _d.GetGSData("externalIds");
        public string GetStringValue(string name) => _d.GetString(name);
        public long? GetNumberValue(string name) => _d.GetNumber(name);
    }

    public class AroundMeLeaderboardResponse : GSTypedResponse
    {
        public AroundMeLeaderboardResponse(GSData d) : base(d) { }
        public class _LeaderboardData : LeaderboardRow { public _LeaderboardData(GSData d) : base(d) { } }
        IEnumerable<_LeaderboardData> Rows(string key) => (response.GetGSDataList(key) ?? new List<GSData>()).Select(d => new _LeaderboardData(d)).ToList();
        public IEnumerable<_LeaderboardData> Data => Rows("data");
        public IEnumerable<_LeaderboardData> First => Rows("first");
        public IEnumerable<_LeaderboardData> Last => Rows("last");
    }

    public class LeaderboardDataResponse : GSTypedResponse
    {
        public LeaderboardDataResponse(GSData d) : base(d) { }
        public class _LeaderboardData : LeaderboardRow { public _LeaderboardData(GSData d) : base(d) { } }
        IEnumerable<_LeaderboardData> Rows(string key) => (response.GetGSDataList(key) ?? new List<GSData>()).Select(d => new _LeaderboardData(d)).ToList();
        public IEnumerable<_LeaderboardData> Data => Rows("data");
        public IEnumerable<_LeaderboardData> First => Rows("first");
        public IEnumerable<_LeaderboardData> Last => Rows("last");
    }

    public class ListChallengeResponse : GSTypedResponse
    {
        public ListChallengeResponse(GSData d) : base(d) { }
        public IEnumerable<_Challenge> ChallengeInstances =>
            (response.GetGSDataList("challengeInstances") ?? new List<GSData>()).Select(d => new _Challenge(d)).ToList();

        public class _Challenge
        {
            readonly GSData _d;
            public _Challenge(GSData d) { _d = d ?? new GSData(); }
            public string ChallengeId => _d.GetString("challengeId");
            public string State => _d.GetString("state");
            public GSData ScriptData => _d.GetGSData("scriptData");
            public _PlayerDetail Challenger => new _PlayerDetail(_d.GetGSData("challenger") ?? new GSData());

            public class _PlayerDetail
            {
                readonly GSData _p;
                public _PlayerDetail(GSData p) { _p = p; }
                public string Id => _p.GetString("id");
            }
        }
    }
}
