// Stands in for the GameSparks real-time client (GameSparksRTUnity, RTData, RTPacket). There is no
// real-time server here: each run keeps the match's schedule and the players' answers meet in the
// server stand-in's state folder (see RTSession in ../Server). Written from the game's callers, not
// from any vendor code.
using System;
using System.Collections.Generic;
using GameSparks.Api.Messages;
using GameSparks.StandIn;

namespace GameSparks.RT
{
    public class GameSparksRT
    {
        public enum DeliveryIntent { RELIABLE, UNRELIABLE, UNRELIABLE_SEQUENCED }
    }

    public class RTData : IDisposable
    {
        readonly Dictionary<uint, object> _values = new Dictionary<uint, object>();
        public static RTData Get() => new RTData();
        public RTData SetString(uint index, string value) { _values[index] = value; return this; }
        public RTData SetInt(uint index, int value) { _values[index] = value; return this; }
        public string GetString(uint index) => _values.TryGetValue(index, out var v) ? v as string : null;
        public int? GetInt(uint index) => _values.TryGetValue(index, out var v) && v is int i ? i : (int?)null;
        public void Dispose() { }
    }

    public class RTPacket
    {
        public RTPacket(int opCode, RTData data) { OpCode = opCode; Data = data; }
        public int OpCode { get; }
        public RTData Data { get; }
    }

    public class GameSparksRTUnity
    {
        public static GameSparksRTUnity Instance { get; } = new GameSparksRTUnity();
        RTSession _session;

        public void Configure(MatchFoundMessage match, Action<int> onPlayerConnect, Action<int> onPlayerDisconnect,
            Action<bool> onReady, Action<RTPacket> onPacket)
        {
            _session?.Close();
            _session = new RTSession(match, onPlayerConnect, onPlayerDisconnect, onReady, onPacket);
        }

        public void Connect() => _session?.Connect();
        public void Disconnect() { _session?.Close(); _session = null; }

        public int SendData(int opCode, GameSparksRT.DeliveryIntent intent, RTData data)
        {
            _session?.Receive(opCode, data);
            return 0;
        }
    }
}
