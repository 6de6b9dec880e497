// Stands in for the GameSparks client SDK (GS, its durable queue and availability event): requests
// are queued and answered on a later frame by the in-process server stand-in (../Server).
// Written from the game's callers, not from any vendor code.
using System;
using System.Collections.Generic;
using GameSparks.Api.Messages;
using GameSparks.StandIn;

namespace GameSparks.Core
{
    public class GSInstance
    {
        public bool DurableQueueRunning = true;
        public List<GSRequest> DurableQueueEntries { get; } = new List<GSRequest>();
        public bool RemoveDurableQueueEntry(GSRequest request) => DurableQueueEntries.Remove(request);
    }

    public static class GS
    {
        static Action<bool> _available;
        static bool _connected = true, _announce;
        static readonly List<GSRequest> _outbox = new List<GSRequest>();
        static int _pumps;

        public static GSInstance Instance { get; } = new GSInstance();
        public static bool Available { get; private set; }
        public static bool Authenticated => UserId != null;
        /// <summary>The signed-in player's id (set by a successful authentication answer).</summary>
        internal static string UserId;

        public static event Action<bool> GameSparksAvailable
        {
            add { _available += value; _announce = true; Pump.Ensure(); }
            remove { _available -= value; }
        }

        public static void Reset()
        {
            _outbox.Clear();
            Instance.DurableQueueEntries.Clear();
            UserId = null;
        }

        public static void Disconnect()
        {
            _connected = false;
            _outbox.RemoveAll(r => !r.Durable);
            if (Available) { Available = false; _available?.Invoke(false); }
        }

        public static void Reconnect()
        {
            _connected = true;
            _announce = true;
            Pump.Ensure();
        }

        internal static void Send(GSRequest request)
        {
            _outbox.Add(request);
            if (request.Durable) Instance.DurableQueueEntries.Add(request);
            Pump.Ensure();
        }

        /// <summary>One frame's work: announce availability, answer what was sent before this frame, deliver messages.</summary>
        internal static void Update()
        {
            if (!_connected) return;
            if (_announce) { _announce = false; Available = true; _available?.Invoke(true); }
            foreach (var request in _outbox.ToArray())
            {
                if (request.Durable)
                {
                    if (!Instance.DurableQueueEntries.Contains(request)) { _outbox.Remove(request); continue; }
                    if (!Instance.DurableQueueRunning || (UserId == null && !Server.IsAuthentication(request))) continue;
                }
                _outbox.Remove(request);
                GSData answer;
                // Answers come from the in-process server during this update, unlike the SDK,
                // which sends each request over its connection to the GameSparks service and
                // answers only when the service replies.
                try { answer = Server.Shared.Handle(request, ref UserId); }
                catch (Exception e)
                {
                    Pump.LogException(e);
                    answer = new GSData(new Dictionary<string, object> { { "error", new Dictionary<string, object> { { "server", e.Message } } } });
                }
                if (request.Durable) Instance.DurableQueueEntries.Remove(request);
                try { request.Callback?.Invoke(answer); }
                catch (Exception e) { Pump.LogException(e); }
            }
            // Messages are polled from the in-process server on every 15th update while a player
            // is signed in (the 15th, 30th and so on), whereas the SDK delivers them as the
            // service pushes them over the connection.
            if (UserId != null && ++_pumps % 15 == 0)
                foreach (var message in Server.Shared.TakeMessages(UserId))
                    try { GSMessage.Dispatch(message); }
                    catch (Exception e) { Pump.LogException(e); }
        }
    }
}
