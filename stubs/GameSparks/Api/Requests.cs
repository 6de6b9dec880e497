// Stands in for the GameSparks client SDK's request types: each setter stores one field of the
// request; the in-process server stand-in reads them. Only what the game calls. Written from the
// game's callers, not from any vendor code.
using System.Collections.Generic;
using GameSparks.Api.Responses;
using GameSparks.Core;

namespace GameSparks.Api.Requests
{
    public class LogEventRequest : GSTypedRequest<LogEventRequest, LogEventResponse>
    {
        public LogEventRequest() : base("LogEventRequest", d => new LogEventResponse(d)) { }
        public LogEventRequest SetEventKey(string eventKey) => Set("eventKey", eventKey);
        public LogEventRequest SetEventAttribute(string name, string value) => Set(name, value);
        public LogEventRequest SetEventAttribute(string name, long value) => Set(name, value);
        public LogEventRequest SetEventAttribute(string name, GSData value) => Set(name, value);
        public LogEventRequest SetEventAttribute(string name, List<GSData> value) => Set(name, value);
    }

    public class LogChallengeEventRequest : GSTypedRequest<LogChallengeEventRequest, LogChallengeEventResponse>
    {
        public LogChallengeEventRequest() : base("LogChallengeEventRequest", d => new LogChallengeEventResponse(d)) { }
        public LogChallengeEventRequest SetEventKey(string eventKey) => Set("eventKey", eventKey);
        public LogChallengeEventRequest SetChallengeInstanceId(string id) => Set("challengeInstanceId", id);
        public LogChallengeEventRequest SetEventAttribute(string name, string value) => Set(name, value);
        public LogChallengeEventRequest SetEventAttribute(string name, long value) => Set(name, value);
        public LogChallengeEventRequest SetEventAttribute(string name, GSData value) => Set(name, value);
    }

    public class AuthenticationRequest : GSTypedRequest<AuthenticationRequest, AuthenticationResponse>
    {
        public AuthenticationRequest() : base("AuthenticationRequest", d => new AuthenticationResponse(d)) { }
        public AuthenticationRequest SetUserName(string userName) => Set("userName", userName);
        public AuthenticationRequest SetPassword(string password) => Set("password", password);
    }

    public class DeviceAuthenticationRequest : GSTypedRequest<DeviceAuthenticationRequest, AuthenticationResponse>
    {
        public DeviceAuthenticationRequest() : base("DeviceAuthenticationRequest", d => new AuthenticationResponse(d)) { }
    }

    public class GooglePlayConnectRequest : GSTypedRequest<GooglePlayConnectRequest, AuthenticationResponse>
    {
        public GooglePlayConnectRequest() : base("GooglePlayConnectRequest", d => new AuthenticationResponse(d)) { }
        public GooglePlayConnectRequest SetCode(string code) => Set("code", code);
        public GooglePlayConnectRequest SetRedirectUri(string uri) => Set("redirectUri", uri);
        public GooglePlayConnectRequest SetDisplayName(string name) => Set("displayName", name);
    }

    public class FacebookConnectRequest : GSTypedRequest<FacebookConnectRequest, AuthenticationResponse>
    {
        public FacebookConnectRequest() : base("FacebookConnectRequest", d => new AuthenticationResponse(d)) { }
        public FacebookConnectRequest SetAccessToken(string token) => Set("accessToken", token);
        public FacebookConnectRequest SetSyncDisplayName(bool value) => Set("syncDisplayName", value);
        public FacebookConnectRequest SetDoNotLinkToCurrentPlayer(bool value) => Set("doNotLinkToCurrentPlayer", value);
        public FacebookConnectRequest SetErrorOnSwitch(bool value) => Set("errorOnSwitch", value);
        public FacebookConnectRequest SetSwitchIfPossible(bool value) => Set("switchIfPossible", value);
    }

    public class TwitterConnectRequest : GSTypedRequest<TwitterConnectRequest, AuthenticationResponse>
    {
        public TwitterConnectRequest() : base("TwitterConnectRequest", d => new AuthenticationResponse(d)) { }
        public TwitterConnectRequest SetAccessToken(string token) => Set("accessToken", token);
        public TwitterConnectRequest SetAccessSecret(string secret) => Set("accessSecret", secret);
        public TwitterConnectRequest SetSwitchIfPossible(bool value) => Set("switchIfPossible", value);
    }

    public class ChangeUserDetailsRequest : GSTypedRequest<ChangeUserDetailsRequest, ChangeUserDetailsResponse>
    {
        public ChangeUserDetailsRequest() : base("ChangeUserDetailsRequest", d => new ChangeUserDetailsResponse(d)) { }
        public ChangeUserDetailsRequest SetUserName(string userName) => Set("userName", userName);
        public ChangeUserDetailsRequest SetNewPassword(string password) => Set("newPassword", password);
        public ChangeUserDetailsRequest SetDisplayName(string name) => Set("displayName", name);
    }

    public class AccountDetailsRequest : GSTypedRequest<AccountDetailsRequest, AccountDetailsResponse>
    {
        public AccountDetailsRequest() : base("AccountDetailsRequest", d => new AccountDetailsResponse(d)) { }
    }

    public class AroundMeLeaderboardRequest : GSTypedRequest<AroundMeLeaderboardRequest, AroundMeLeaderboardResponse>
    {
        public AroundMeLeaderboardRequest() : base("AroundMeLeaderboardRequest", d => new AroundMeLeaderboardResponse(d)) { }
        public AroundMeLeaderboardRequest SetLeaderboardShortCode(string code) => Set("leaderboardShortCode", code);
        public AroundMeLeaderboardRequest SetFriendIds(List<string> ids) => Set("friendIds", ids);
        public AroundMeLeaderboardRequest SetEntryCount(long count) => Set("entryCount", count);
        public AroundMeLeaderboardRequest SetSocial(bool social) => Set("social", social);
        public AroundMeLeaderboardRequest SetDontErrorOnNotSocial(bool value) => Set("dontErrorOnNotSocial", value);
        public AroundMeLeaderboardRequest SetIncludeFirst(long count) => Set("includeFirst", count);
        public AroundMeLeaderboardRequest SetIncludeLast(long count) => Set("includeLast", count);
    }

    public class LeaderboardDataRequest : GSTypedRequest<LeaderboardDataRequest, LeaderboardDataResponse>
    {
        public LeaderboardDataRequest() : base("LeaderboardDataRequest", d => new LeaderboardDataResponse(d)) { }
        public LeaderboardDataRequest SetLeaderboardShortCode(string code) => Set("leaderboardShortCode", code);
        public LeaderboardDataRequest SetSocial(bool social) => Set("social", social);
        public LeaderboardDataRequest SetDontErrorOnNotSocial(bool value) => Set("dontErrorOnNotSocial", value);
        public LeaderboardDataRequest SetOffset(long offset) => Set("offset", offset);
        public LeaderboardDataRequest SetEntryCount(long count) => Set("entryCount", count);
        public LeaderboardDataRequest SetIncludeLast(long count) => Set("includeLast", count);
    }

    public class MatchmakingRequest : GSTypedRequest<MatchmakingRequest, MatchmakingResponse>
    {
        public MatchmakingRequest() : base("MatchmakingRequest", d => new MatchmakingResponse(d)) { }
        public MatchmakingRequest SetMatchShortCode(string code) => Set("matchShortCode", code);
        public MatchmakingRequest SetSkill(long skill) => Set("skill", skill);
        public MatchmakingRequest SetMatchGroup(string group) => Set("matchGroup", group);
        public MatchmakingRequest SetAction(string action) => Set("action", action);
    }

    public class ListVirtualGoodsRequest : GSTypedRequest<ListVirtualGoodsRequest, ListVirtualGoodsResponse>
    {
        public ListVirtualGoodsRequest() : base("ListVirtualGoodsRequest", d => new ListVirtualGoodsResponse(d)) { }
    }

    public class IOSBuyGoodsRequest : GSTypedRequest<IOSBuyGoodsRequest, BuyVirtualGoodResponse>
    {
        public IOSBuyGoodsRequest() : base("IOSBuyGoodsRequest", d => new BuyVirtualGoodResponse(d)) { }
        public IOSBuyGoodsRequest SetReceipt(string receipt) => Set("receipt", receipt);
        public IOSBuyGoodsRequest SetSandbox(bool sandbox) => Set("sandbox", sandbox);
    }

    public class GooglePlayBuyGoodsRequest : GSTypedRequest<GooglePlayBuyGoodsRequest, BuyVirtualGoodResponse>
    {
        public GooglePlayBuyGoodsRequest() : base("GooglePlayBuyGoodsRequest", d => new BuyVirtualGoodResponse(d)) { }
        public GooglePlayBuyGoodsRequest SetSignature(string signature) => Set("signature", signature);
        public GooglePlayBuyGoodsRequest SetSignedData(string signedData) => Set("signedData", signedData);
    }

    public class PushRegistrationRequest : GSTypedRequest<PushRegistrationRequest, PushRegistrationResponse>
    {
        public PushRegistrationRequest() : base("PushRegistrationRequest", d => new PushRegistrationResponse(d)) { }
        public PushRegistrationRequest SetDeviceOS(string os) => Set("deviceOS", os);
        public PushRegistrationRequest SetPushId(string pushId) => Set("pushId", pushId);
    }

    public class ListChallengeRequest : GSTypedRequest<ListChallengeRequest, ListChallengeResponse>
    {
        public ListChallengeRequest() : base("ListChallengeRequest", d => new ListChallengeResponse(d)) { }
        public ListChallengeRequest SetShortCode(string code) => Set("shortCode", code);
        public ListChallengeRequest SetStates(List<string> states) => Set("states", states);
        public ListChallengeRequest SetEntryCount(long count) => Set("entryCount", count);
    }

    public class AcceptChallengeRequest : GSTypedRequest<AcceptChallengeRequest, AcceptChallengeResponse>
    {
        public AcceptChallengeRequest() : base("AcceptChallengeRequest", d => new AcceptChallengeResponse(d)) { }
        public AcceptChallengeRequest SetChallengeInstanceId(string id) => Set("challengeInstanceId", id);
    }

    public class ChatOnChallengeRequest : GSTypedRequest<ChatOnChallengeRequest, ChatOnChallengeResponse>
    {
        public ChatOnChallengeRequest() : base("ChatOnChallengeRequest", d => new ChatOnChallengeResponse(d)) { }
        public ChatOnChallengeRequest SetChallengeInstanceId(string id) => Set("challengeInstanceId", id);
        public ChatOnChallengeRequest SetMessage(string message) => Set("message", message);
    }

    public class GetDownloadableRequest : GSTypedRequest<GetDownloadableRequest, GetDownloadableResponse>
    {
        public GetDownloadableRequest() : base("GetDownloadableRequest", d => new GetDownloadableResponse(d)) { }
        public GetDownloadableRequest SetShortCode(string code) => Set("shortCode", code);
    }
}
