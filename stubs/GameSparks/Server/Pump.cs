// Part of the GameSparks client SDK stand-in (not vendor code): drives answers, messages and the
// real-time stand-in once per frame. Until the engine stand-in is merged this holds the schedule only.
using System;
using System.Collections.Generic;

namespace GameSparks.StandIn
{
    internal static class Pump
    {
        static readonly List<(float due, Action action)> _later = new List<(float, Action)>();
        static float _time;
        public static float Time => _time;

        public static void Ensure() { }
        public static void LogException(Exception e) => Console.Error.WriteLine(e);

        /// <summary>Runs the action that many seconds of game time later, on a frame.</summary>
        public static void Later(float seconds, Action action) => _later.Add((_time + seconds, action));

        internal static void Frame(float time)
        {
            _time = time;
            GameSparks.Core.GS.Update();
            foreach (var item in _later.ToArray())
                if (item.due <= time)
                {
                    _later.Remove(item);
                    try { item.action(); } catch (Exception e) { LogException(e); }
                }
        }
    }
}
