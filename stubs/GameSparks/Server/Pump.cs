// Part of the GameSparks client SDK stand-in (not vendor code): a hidden DontDestroyOnLoad object
// whose Update answers what was sent, delivers pushed messages and runs the real-time stand-in's
// schedule, once per frame, through the engine's public API only.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GameSparks.StandIn
{
    internal static class Pump
    {
        static readonly List<(float due, Action action)> _later = new List<(float, Action)>();
        static GameSparks.Unity.GameSparksStandIn _behaviour;

        public static float Time => UnityEngine.Time.time;

        /// <summary>Makes the pumping object if there is none (first use, or after the scene was cleared).</summary>
        public static void Ensure()
        {
            if (_behaviour != null) return;
            var go = new GameObject("GameSparksStandIn");
            UnityEngine.Object.DontDestroyOnLoad(go);
            _behaviour = go.AddComponent<GameSparks.Unity.GameSparksStandIn>();
        }

        public static void LogException(Exception e) => Debug.LogException(e);

        /// <summary>Runs the action that many seconds of game time later, on a frame.</summary>
        public static void Later(float seconds, Action action) { _later.Add((Time + seconds, action)); Ensure(); }

        internal static void Frame()
        {
            GameSparks.Core.GS.Update();
            foreach (var item in _later.ToArray())
                if (item.due <= Time)
                {
                    _later.Remove(item);
                    try { item.action(); } catch (Exception e) { LogException(e); }
                }
        }
    }
}

namespace GameSparks.Unity
{
    /// <summary>The GameSparks stand-in's per-frame driver (see GameSparks.StandIn.Pump).</summary>
    public class GameSparksStandIn : MonoBehaviour
    {
        void Update() => GameSparks.StandIn.Pump.Frame();
    }
}
