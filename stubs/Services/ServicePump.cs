// Stands in for the main-thread callback delivery of the phone services (ads, billing, Facebook, Play Games,
// analytics): a hidden DontDestroyOnLoad GameObject whose Update runs queued callbacks on later frames.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace StandIns
{
    internal sealed class ServicePump : MonoBehaviour
    {
        static ServicePump _instance;
        static readonly List<KeyValuePair<int, Action>> _queue = new List<KeyValuePair<int, Action>>();

        // Runs action after the given number of frames (1 = the next frame).
        public static void Later(int frames, Action action)
        {
            if (_instance == null)
            {
                _queue.Clear();
                var go = new GameObject("(stand-in) services");
                DontDestroyOnLoad(go);
                _instance = go.AddComponent<ServicePump>();
            }
            _queue.Add(new KeyValuePair<int, Action>(Math.Max(1, frames), action));
        }

        void Update()
        {
            var due = new List<Action>();
            for (int i = 0; i < _queue.Count; i++)
            {
                var left = _queue[i].Key - 1;
                if (left <= 0) { due.Add(_queue[i].Value); _queue.RemoveAt(i--); }
                else _queue[i] = new KeyValuePair<int, Action>(left, _queue[i].Value);
            }
            foreach (var action in due)
            {
                try { action(); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }
}
