// Stands in for the DeltaDNA analytics SDK as DeltaDNAAnalytics, AnalyticsManager and PushNotificationModule call it:
// events are recorded in memory and Upload logs them (what the collect server would receive) and clears them; an engagement answers an
// empty parameter set on the next frame, as when no campaign applies.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using StandIns;
using UnityEngine;

namespace DeltaDNA
{
    public static class Logger
    {
        public enum Level { DEBUG, INFO, WARNING, ERROR }
    }

    public class Engagement
    {
        public Engagement(string decisionPoint) { DecisionPoint = decisionPoint; }
        internal string DecisionPoint { get; }
    }

    public class Product
    {
        internal readonly List<object> Items = new List<object>();

        public Product AddItem(string name, string type, int amount)
        {
            Items.Add(new { itemName = name, itemType = type, itemAmount = amount });
            return this;
        }

        public Product SetRealCurrency(string type, int amount)
        {
            Items.Add(new { realCurrencyType = type, realCurrencyAmount = amount });
            return this;
        }
    }

    public class Transaction
    {
        internal readonly Dictionary<string, object> Parameters;

        public Transaction(string name, string type, Product productsReceived, Product productsSpent)
        {
            Parameters = new Dictionary<string, object>
            {
                { "transactionName", name }, { "transactionType", type },
                { "productsReceived", productsReceived.Items }, { "productsSpent", productsSpent.Items }
            };
        }
    }

    public class DDNA
    {
        static readonly DDNA _instance = new DDNA();
        readonly List<string> _pending = new List<string>();
        Logger.Level _level = Logger.Level.WARNING;
        bool _started;

        public static DDNA Instance => _instance;

        public string PushNotificationToken { get; set; }

        public void SetLoggingLevel(Logger.Level level) => _level = level;

        public void StartSDK()
        {
            _started = true;
            Log(Logger.Level.INFO, "started");
        }

        public void RecordEvent(string eventName, Dictionary<string, object> eventParams)
        {
            if (!_started) { Log(Logger.Level.WARNING, "event " + eventName + " recorded before StartSDK"); return; }
            _pending.Add(JsonConvert.SerializeObject(new { eventName, eventParams }));
        }

        public void RecordEvent(Transaction transaction) => RecordEvent("transaction", transaction.Parameters);

        public void Upload()
        {
            // What the collect server receives is logged whatever the SDK's own logging level.
            foreach (var e in _pending) Debug.Log("[DeltaDNA stand-in] upload " + e);
            _pending.Clear();
        }

        public void RequestEngagement(Engagement engagement, Action<Dictionary<string, object>> callback)
        {
            Log(Logger.Level.INFO, "engagement " + engagement.DecisionPoint);
            ServicePump.Later(1, () => callback?.Invoke(new Dictionary<string, object>()));
        }

        void Log(Logger.Level level, string message)
        {
            if (level >= _level) Debug.Log("[DeltaDNA stand-in] " + message);
        }
    }
}
