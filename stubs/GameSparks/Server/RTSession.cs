// Part of the in-process stand-in for the game's GameSparks server (not vendor code): the
// real-time match. There is no real-time server: the stand-in plays the other side by answering
// with what the player sent (it loads when the player loads, answers when the player answers, in
// the same time). Rounds follow the room data the master stored (pokerRoomSetData). No scoring
// is rebuilt: each round's result carries the answer times and no points.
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

        Dictionary<string, object> Room() => Server.Shared.Room(_room ?? _match?.MatchId);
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
                    Send(SHOW_COUNTDOWN);
                    Later(3f, () => StartRound(0));
                    break;
                case PLAYER_ANSWERED:
                    if (_roundOpen) EndRound(true, Pump.Time - _roundStart);
                    break;
            }
        }

        void StartRound(int round)
        {
            _round = round;
            _roundOpen = true;
            _roundStart = Pump.Time;
            Send(ROUND_STARTED, d => d.SetInt(2, round));
            Later(Duration() + 2f, () => { if (_roundOpen && _round == round) EndRound(false, Duration()); });
        }

        void EndRound(bool answered, float seconds)
        {
            _roundOpen = false;
            var result = new Dictionary<string, object>
            {
                { "clearScore", 0 }, { "comboScore", 0 }, { "score", 0 }, { "answerDuration", (int)(seconds * 1000) }, { "answered", answered },
            };
            var json = JsonConvert.SerializeObject(Players().ToDictionary(id => id, id => result));
            Send(ROUND_ENDED, d => d.SetString(2, json));
            if (_round + 1 < Rounds()) { var next = _round + 1; Later(2f, () => StartRound(next)); }
            else Later(2f, () => Send(GAME_ENDED));
        }
    }
}
