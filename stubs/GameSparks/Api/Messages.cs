// Stands in for the GameSparks client SDK's pushed messages: each type has a static Listener; the
// in-process server stand-in raises them (by "@class") to the accounts concerned. Written from the
// game's callers, not from any vendor code.
using System;
using System.Collections.Generic;
using GameSparks.Api.Responses;
using GameSparks.Core;

namespace GameSparks.Api.Messages
{
    public abstract class GSMessage
    {
        protected readonly GSData data;
        protected GSMessage(GSData data) { this.data = data; }
        public string JSONString => data.JSON;
        public string Title => data.GetString("title");
        public string Summary => data.GetString("summary");

        static readonly Dictionary<string, Action<GSData>> Raisers = new Dictionary<string, Action<GSData>>
        {
            { "ScriptMessage", d => ScriptMessage.Listener?.Invoke(new ScriptMessage(d)) },
            { "ChallengeAcceptedMessage", d => ChallengeAcceptedMessage.Listener?.Invoke(new ChallengeAcceptedMessage(d)) },
            { "ChallengeDeclinedMessage", d => ChallengeDeclinedMessage.Listener?.Invoke(new ChallengeDeclinedMessage(d)) },
            { "ChallengeIssuedMessage", d => ChallengeIssuedMessage.Listener?.Invoke(new ChallengeIssuedMessage(d)) },
            { "ChallengeWonMessage", d => ChallengeWonMessage.Listener?.Invoke(new ChallengeWonMessage(d)) },
            { "ChallengeLostMessage", d => ChallengeLostMessage.Listener?.Invoke(new ChallengeLostMessage(d)) },
            { "ChallengeDrawnMessage", d => ChallengeDrawnMessage.Listener?.Invoke(new ChallengeDrawnMessage(d)) },
            { "ChallengeStartedMessage", d => ChallengeStartedMessage.Listener?.Invoke(new ChallengeStartedMessage(d)) },
            { "ChallengeChatMessage", d => ChallengeChatMessage.Listener?.Invoke(new ChallengeChatMessage(d)) },
            { "MatchFoundMessage", d => MatchFoundMessage.Listener?.Invoke(new MatchFoundMessage(d)) },
            { "MatchNotFoundMessage", d => MatchNotFoundMessage.Listener?.Invoke(new MatchNotFoundMessage(d)) },
        };

        internal static void Dispatch(GSData message)
        {
            if (Raisers.TryGetValue(message.GetString("@class") ?? "", out var raise)) raise(message);
        }
    }

    public class ScriptMessage : GSMessage
    {
        public static Action<ScriptMessage> Listener;
        public ScriptMessage(GSData d) : base(d) { }
        public string ExtCode => data.GetString("extCode");
        public GSData Data => data.GetGSData("data");
    }

    public abstract class GSChallengeMessage : GSMessage
    {
        protected GSChallengeMessage(GSData d) : base(d) { }
        public ListChallengeResponse._Challenge Challenge => new ListChallengeResponse._Challenge(data.GetGSData("challenge"));
        public string Message => data.GetString("message");
    }

    public class ChallengeAcceptedMessage : GSChallengeMessage { public static Action<ChallengeAcceptedMessage> Listener; public ChallengeAcceptedMessage(GSData d) : base(d) { } }
    public class ChallengeDeclinedMessage : GSChallengeMessage { public static Action<ChallengeDeclinedMessage> Listener; public ChallengeDeclinedMessage(GSData d) : base(d) { } }
    public class ChallengeIssuedMessage : GSChallengeMessage { public static Action<ChallengeIssuedMessage> Listener; public ChallengeIssuedMessage(GSData d) : base(d) { } }
    public class ChallengeWonMessage : GSChallengeMessage { public static Action<ChallengeWonMessage> Listener; public ChallengeWonMessage(GSData d) : base(d) { } }
    public class ChallengeLostMessage : GSChallengeMessage { public static Action<ChallengeLostMessage> Listener; public ChallengeLostMessage(GSData d) : base(d) { } }
    public class ChallengeDrawnMessage : GSChallengeMessage { public static Action<ChallengeDrawnMessage> Listener; public ChallengeDrawnMessage(GSData d) : base(d) { } }
    public class ChallengeStartedMessage : GSChallengeMessage { public static Action<ChallengeStartedMessage> Listener; public ChallengeStartedMessage(GSData d) : base(d) { } }
    public class ChallengeChatMessage : GSChallengeMessage { public static Action<ChallengeChatMessage> Listener; public ChallengeChatMessage(GSData d) : base(d) { } public string Who => data.GetString("who"); }

    public class MatchFoundMessage : GSMessage
    {
        public static Action<MatchFoundMessage> Listener;
        public MatchFoundMessage(GSData d) : base(d) { }
        public string MatchId => data.GetString("matchId");
        /// <summary>
        /// This stub keeps the participants internal, as raw GSData entries read from
        /// "participants", while the GameSparks SDK's MatchFoundMessage exposes them publicly as
        /// typed participant objects.
        /// </summary>
        internal List<GSData> Participants => data.GetGSDataList("participants");
    }

    public class MatchNotFoundMessage : GSMessage
    {
        public static Action<MatchNotFoundMessage> Listener;
        public MatchNotFoundMessage(GSData d) : base(d) { }
    }
}
