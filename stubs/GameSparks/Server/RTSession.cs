// Part of the in-process stand-in for the game's GameSparks server (not vendor code): the
// real-time match. There is no real-time server: each player's run keeps the match's schedule
// itself (countdown, rounds, game end) on its own game time, and the players' answers meet in the
// match's file in the server's state folder (Server.RoundAnswers). A round ends when every player
// of the match has answered or its time is up; its result carries each player's own answer (the
// answered flag and the answer time) and its score. Rounds follow the room data the master stored
// (pokerRoomSetData). An answer is right when its index is the round's validTrack; a right answer
// earns what the solo game gives for the same speed (share of the time left × the settings'
// disksPerQuestion × the level's multiplier), and the score adds the streak bonus by the rule the
// game checks it with (ComboController, with the settings' Combo values), per player over the match.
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
        Dictionary<string, object> _settings;
        readonly Dictionary<string, Streak> _streaks = new Dictionary<string, Streak>();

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
                    if (_roundOpen) Answers(Answer(true, Pump.Time - _roundStart, data.GetInt(2)));
                    break;
            }
        }

        string MatchId => _room ?? _match?.MatchId;

        static Dictionary<string, object> Answer(bool answered, float seconds, int? index = null) =>
            new Dictionary<string, object> { { "answered", answered }, { "answerDuration", (int)(seconds * 1000) }, { "answer", index ?? -1 } };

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
            var room = Room();
            var validTrack = Convert.ToInt32(((room["quiz"] as List<object>)[_round] as Dictionary<string, object>)["validTrack"]);
            var multiplier = Multiplier(room);
            var results = Players().ToDictionary(id => id, id =>
            {
                var answer = answers.TryGetValue(id, out var a) && a is Dictionary<string, object> d ? d : Answer(false, duration);
                // In seconds as the game reads the result back, so that its combo check meets the same speed.
                var seconds = Convert.ToInt32(answer["answerDuration"]) * 0.001f;
                var right = answer.TryGetValue("answer", out var i) && Convert.ToInt32(i) == validTrack;
                var clear = right ? ClearScore(seconds, duration, multiplier) : 0;
                if (!_streaks.ContainsKey(id)) _streaks[id] = new Streak(Setting);
                var score = _streaks[id].Score(clear > 0, seconds, clear);
                return new Dictionary<string, object>(answer) { { "clearScore", clear }, { "comboScore", score - clear }, { "score", score } };
            });
            Send(ROUND_ENDED, d => d.SetString(2, JsonConvert.SerializeObject(results)));
            if (_round + 1 < Rounds()) { var next = _round + 1; Later(2f, () => StartRound(next)); }
            else Later(2f, () => Send(GAME_ENDED));
        }

        /// <summary>A value of the settings the server serves (the game's default settings data).</summary>
        float Setting(string key)
        {
            _settings = _settings ?? ((ServerData.Load("res:defaultSettingsData", out _)["scriptData"] as Dictionary<string, object>)["settings"] as Dictionary<string, object>);
            return Number(_settings, key);
        }

        static float Number(Dictionary<string, object> d, string key) => d != null && d.TryGetValue(key, out var v) && v != null ? Convert.ToSingle(v) : 0f;

        /// <summary>The multiplier of the room's pack level: 1 plus its multiplierV1, or plus its multiplier when that is 0.</summary>
        static float Multiplier(Dictionary<string, object> room)
        {
            var level = ServerData.Level(ServerData.Bundle(ServerData.Str(room, "bundleId")), Convert.ToInt32(room["bundleLevel"]));
            var v1 = Number(level, "multiplierV1");
            return 1f + (Math.Abs(v1) > 0.001f ? v1 : Number(level, "multiplier"));
        }

        /// <summary>A right answer's discs, as the solo game counts them: the share of the time left times the discs per
        /// question, then times the level's multiplier.</summary>
        int ClearScore(float seconds, float duration, float multiplier)
        {
            var share = Math.Min(Math.Max(1f - seconds / duration, 0f), 1f);
            var discs = (int)Math.Round(share * Setting("disksPerQuestion"));
            return (int)Math.Round(discs * multiplier);
        }

        /// <summary>One player's streaks over the match: each right answer holds a share of its discs as a bonus (a
        /// fast one also for the fast streak); a streak that reaches its minimum length pays what it holds with the
        /// answer; a wrong answer ends both streaks and a slow one the fast streak, dropping what they held.</summary>
        class Streak
        {
            readonly Func<string, float> _setting;
            int _right, _fast, _rightHeld, _fastHeld;

            public Streak(Func<string, float> setting) => _setting = setting;

            public int Score(bool right, float seconds, int discs)
            {
                if (!right)
                {
                    _right = _fast = _rightHeld = _fastHeld = 0;
                    return discs;
                }
                _right++;
                _rightHeld += (int)Math.Floor(discs * _setting("ComboRightFactor"));
                if (seconds <= _setting("ComboFastAnswerTime"))
                {
                    _fast++;
                    _fastHeld += (int)Math.Floor(discs * _setting("ComboFastFactor"));
                }
                else _fast = _fastHeld = 0;
                var score = discs;
                if (_right >= _setting("ComboRightMinCount")) { score += _rightHeld; _rightHeld = 0; }
                if (_fast >= _setting("ComboFastMinCount")) { score += _fastHeld; _fastHeld = 0; }
                return score;
            }
        }
    }
}
