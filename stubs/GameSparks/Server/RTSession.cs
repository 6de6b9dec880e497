// Part of the in-process stand-in for the game's GameSparks server (not vendor code): the
// real-time match. There is no real-time server: each player's run keeps the match's schedule
// itself (countdown, rounds, game end) on its own game time, and the players' answers meet in the
// match's file in the server's state folder (Server.RoundAnswers). A round ends when every player
// of the match has answered or its time is up; its result carries each player's own answer (the
// answered flag and the answer time). Rounds follow the room data the master stored
// (pokerRoomSetData). No scoring is rebuilt: every result has no points.
using System;
using System.Collections.Generic;
using System.Linq;
using GameSparks.Api.Messages;
using GameSparks.Core;
using GameSparks.RT;
using Newtonsoft.Json;

namespace GameSparks.StandIn
{
    internal class RTSession
    {
        const int INIT_ROOM = 100, CONTENT_DOWNLOADED = 110, PLAYER_ANSWERED = 200,
            SHOW_COUNTDOWN = 111, ROUND_STARTED = 121, ROUND_ENDED = 123, GAME_ENDED = 131;
        const float LoadingWait = 30f;

        readonly MatchFoundMessage _match;
        readonly Action<int> _onConnect, _onDisconnect;
        readonly Action<bool> _onReady;
        readonly Action<RTPacket> _onPacket;
        bool _closed, _roundOpen;
        string _room;
        int _round;
        float _roundStart;

        public RTSession(MatchFoundMessage match, Action<int> onConnect, Action<int> onDisconnect, Action<bool> onReady, Action<RTPacket> onPacket)
        {
            _match = match; _onConnect = onConnect; _onDisconnect = onDisconnect; _onReady = onReady; _onPacket = onPacket;
        }

        void Later(float seconds, Action action) => Pump.Later(seconds, () => { if (!_closed) action(); });

        public void Connect() => Later(0.1f, () => { _onConnect?.Invoke(1); _onConnect?.Invoke(2); _onReady?.Invoke(true); });

        public void Close()
        {
            if (_closed) return;
            _closed = true;
            _onDisconnect?.Invoke(2);
        }

        void Send(int opCode, Action<RTData> fill = null)
        {
            var data = RTData.Get();
            fill?.Invoke(data);
            Later(0, () => _onPacket?.Invoke(new RTPacket(opCode, data)));
        }

        Dictionary<string, object> Room() => Server.Shared.Room(MatchId);
        int Rounds() => Room() is Dictionary<string, object> room && room.TryGetValue("quiz", out var q) && q is List<object> l ? l.Count : 0;
        float Duration() => Room() is Dictionary<string, object> room && room.TryGetValue("duration", out var d) && d != null ? Convert.ToSingle(d) : 10f;

        List<string> Players()
        {
            var ids = (_match?.Participants ?? new List<GSData>()).Select(p => p.GetString("id")).ToList();
            if (ids.Count == 0 && Room() is Dictionary<string, object> room && room.TryGetValue("invitees", out var i) && i is List<object> l)
                ids = l.OfType<string>().ToList();
            return ids;
        }

        public void Receive(int opCode, RTData data)
        {
            switch (opCode)
            {
                case INIT_ROOM: _room = data?.GetString(2); break;
                case CONTENT_DOWNLOADED:
                    Server.Shared.RoundAnswers(MatchId, -1, GS.UserId, new Dictionary<string, object>());
                    WaitForPlayers(Pump.Time);
                    break;
                case PLAYER_ANSWERED:
                    if (_roundOpen) Answers(Answer(true, Pump.Time - _roundStart));
                    break;
            }
        }

        string MatchId => _room ?? _match?.MatchId;

        static Dictionary<string, object> Answer(bool answered, float seconds) =>
            new Dictionary<string, object> { { "answered", answered }, { "answerDuration", (int)(seconds * 1000) } };

        /// <summary>The round's answers so far, with this player's own stored first when given.</summary>
        Dictionary<string, object> Answers(Dictionary<string, object> own = null) =>
            Server.Shared.RoundAnswers(MatchId, _round, own == null ? null : GS.UserId, own);

        /// <summary>Each run marks its content loaded (round -1 of the match's file); the countdown starts once every
        /// player's has, or after the loading wait, so that both runs play the rounds at the same time.</summary>
        void WaitForPlayers(float since) => Later(0.1f, () =>
        {
            if (Pump.Time - since < LoadingWait && !Players().All(Server.Shared.RoundAnswers(MatchId, -1).ContainsKey))
            {
                WaitForPlayers(since);
                return;
            }
            Send(SHOW_COUNTDOWN);
            Later(3f, () => StartRound(0));
        });

        void StartRound(int round)
        {
            _round = round;
            _roundOpen = true;
            _roundStart = Pump.Time;
            Send(ROUND_STARTED, d => d.SetInt(2, round));
            WaitForAnswers(round, Duration());
        }

        /// <summary>Looks at the round's answers each tenth of a second until every player has answered or the time is
        /// up; a player who hasn't answered by then is stored as not answered.</summary>
        void WaitForAnswers(int round, float duration) => Later(0.1f, () =>
        {
            if (!_roundOpen || _round != round) return;
            var timeUp = Pump.Time - _roundStart >= duration + 2f;
            var answers = timeUp ? Answers(Answer(false, duration)) : Answers();
            if (timeUp || Players().All(answers.ContainsKey)) EndRound(answers, duration);
            else WaitForAnswers(round, duration);
        });

        void EndRound(Dictionary<string, object> answers, float duration)
        {
            _roundOpen = false;
            var results = Players().ToDictionary(id => id, id =>
            {
                var answer = answers.TryGetValue(id, out var a) && a is Dictionary<string, object> d ? d : Answer(false, duration);
                return new Dictionary<string, object>(answer) { { "clearScore", 0 }, { "comboScore", 0 }, { "score", 0 } };
            });
            Send(ROUND_ENDED, d => d.SetString(2, JsonConvert.SerializeObject(results)));
            if (_round + 1 < Rounds()) { var next = _round + 1; Later(2f, () => StartRound(next)); }
            else Later(2f, () => Send(GAME_ENDED));
        }
    }
}
