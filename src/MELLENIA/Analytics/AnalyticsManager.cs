/*
 * Central analytics entry point, kept alive across scenes. TrackEvent fills each event's
 * parameters with player, location, session, date, version, device, store and A/B test values. It
 * then sends the event both to DeltaDNA and to the backend through ServerConnection. Until the
 * player profile reports Inited, events are held in a queue and replayed once the profile raises
 * EvProfileUpdated. Purchases take a separate path through TrackTransaction, and A/B test
 * engagements are fetched through DeltaDNA.
 */
using UnityEngine;
using MELLENIA.Utils;
using DeltaDNA;
using GameSparks.Core;
using System.Collections.Generic;
using System;
using Facebook.MiniJSON;
using MELLENIA.Purchases;
using MELLENIA.BackendConnection;
using MELLENIA.PlayerProfile;
using MELLENIA.ABTests;

namespace MELLENIA.Analytics
{
    public class AnalyticsManager : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake, so it is null before this component's Awake has run; a later instance
        /// replaces an earlier one.
        /// </summary>
        public static AnalyticsManager Instance { get; private set; }

        public DeltaDNAAnalytics deltaDNAAnalytics;

		/// <summary>
		/// Created on the first event tracked before the profile is ready; it stays null until
		/// then.
		/// </summary>
		protected List<AnalyticsEvent> eventsStack;
        protected bool _loadingStartSent;
        protected bool _loadingEndSent;
       
        protected class AnalyticsEvent
        {
            public string eventType;
            public Dictionary<string, object> parameters;

            public AnalyticsEvent (string eventType, Dictionary<string, object> parameters)
            {
                this.eventType = eventType;
                this.parameters = parameters;
            }
        }

        /// <summary>
        /// Events held back for the backend; they are flushed only when a quit or finished
        /// challenge event is tracked.
        /// </summary>
        protected List<AnalyticsEvent> gsGameplayEvents = new List<AnalyticsEvent>();

        private void Awake()
        {
            Instance = this;
            // Keeps this component and its queued events alive across scene loads.
            DontDestroyOnLoad(this);
        }
       
        public void SetUp()
        {
        }

        public void OnPlayerDetailsReceived()
		{
            // Unsubscribes first so later profile updates don't replay again. Replay goes through
            // TrackEvent, whose enrichment skips keys already present.
            PlayerProfile.PlayerProfile.EvProfileUpdated -= this.OnPlayerDetailsReceived;
            foreach (var stackEvent in eventsStack)
            {
				TrackEvent(stackEvent.eventType, stackEvent.parameters);
            }
            eventsStack.Clear();
		}

        public void TrackEvent(string eventType, Dictionary<string, object> parameters = null)
        {
            // A null or empty event type is dropped silently.
            if(!string.IsNullOrEmpty(eventType))
            {
                if(parameters == null)
                {
                    parameters = new Dictionary<string, object>();
                }
                // Enrichment changes the caller's dictionary in place, so a dictionary passed in
                // gains these keys.
                UpdateEventWithDNAParams(parameters);
                UpdateEventWithGSParams(parameters);
                UpdateEventWithStoreParams(parameters);
                MELLENIA.Utils.Singleton<ABTestManager>.Instance.UpdateEventWithParams(parameters);
                // While the profile isn't ready, the enriched event is only queued; nothing
                // reaches DeltaDNA or the backend.
                if (!PlayerProfile.PlayerProfile.Instance.Inited)
                {
                    // The profile subscription is made only when the queue is first created.
                    if (this.eventsStack == null)
                    {
                        eventsStack = new List<AnalyticsEvent>();
                        PlayerProfile.PlayerProfile.EvProfileUpdated += this.OnPlayerDetailsReceived;
                    }
                    eventsStack.Add(new AnalyticsEvent(eventType, parameters));
                    return;
                }
                deltaDNAAnalytics.RecordEvent(eventType, parameters);
                // Example: with two held events and a quit_challenge event, the backend gets the
                // two held events first, then quit_challenge.
                if (gsGameplayEvents.Count > 0)
                {
                    if(eventType == EventsList.quit_challenge || eventType == EventsList.finished_challenge)
                    {
                        foreach (var item in gsGameplayEvents)
                        {
                            ServerConnection.Instance.AnalyticsReqeust(item.eventType, item.parameters);
                        }
                        gsGameplayEvents.Clear();
                    }
                }
                
                ServerConnection.Instance.AnalyticsReqeust(eventType, parameters);
            }
        }

        protected void UpdateEventWithDNAParams(Dictionary<string, object> parameters)
        {
            // Keys the caller already set are left as they are; an empty id or location becomes
            // "undefined".
            if (!parameters.ContainsKey(EventParametersList.playerId))
            {
                parameters.Add(EventParametersList.playerId, string.IsNullOrEmpty(ServerConnection.Instance.GamesparkUserId) ? "undefined" : ServerConnection.Instance.GamesparkUserId);
            }
            if (!parameters.ContainsKey(EventParametersList.city))
            {
                parameters.Add(EventParametersList.city, string.IsNullOrEmpty(PlayerProfile.PlayerProfile.Instance.City) ? "undefined" : PlayerProfile.PlayerProfile.Instance.City);
            }
            if (!parameters.ContainsKey(EventParametersList.country))
            {
                parameters.Add(EventParametersList.country, string.IsNullOrEmpty(PlayerProfile.PlayerProfile.Instance.Country) ? "undefined" : PlayerProfile.PlayerProfile.Instance.Country);
            }
            if(!parameters.ContainsKey("sessionDuration"))
            {
                parameters.Add("sessionDuration", NewEntryPoint.Instance.SessionDuration);
            }
        }

        protected void UpdateEventWithGSParams(Dictionary<string, object> parameters)
        {
            if(!parameters.ContainsKey(EventParametersList.date))
            {
                parameters.Add(EventParametersList.date, DateTime.UtcNow.ToString());
            }
            if (!parameters.ContainsKey(EventParametersList.appVersion))
            {
                parameters.Add(EventParametersList.appVersion, Application.version);
            }
            if (!parameters.ContainsKey(EventParametersList.deviceModel))
            {
                parameters.Add(EventParametersList.deviceModel, SystemInfo.deviceModel);
            }
        }

        protected void UpdateEventWithStoreParams(Dictionary<string, object> parameters)
        {
            // Whatever the caller sent under "store" is overwritten with "google".
            string store = "unknown";
			store = "google";

            if(!parameters.ContainsKey("store"))
            {
                parameters.Add("store", store);
            }
            else
            {
                parameters["store"] = store;
            }
        }

        public void TrackTransaction(VirtualGood good)
        {
            Debug.Log(good.ToString());
            // This dictionary skips TrackEvent, so it carries no player, device or store keys and
            // isn't queued before the profile is ready.
            Dictionary<string, object> transactionEvent = new Dictionary<string, object>();
            transactionEvent.Add(EventParametersList.packId, good.shortCode);
            transactionEvent.Add(EventParametersList.good, good.name);
            transactionEvent.Add(EventParametersList.amount, good.currency1Cost);
            deltaDNAAnalytics.RecordTransactionEvent(good);
            ServerConnection.Instance.AnalyticsReqeust(EventsList.complete_purchase, transactionEvent);
        }

        public string JsonFromObject<T>(T someObject)
        {
            // Null gives an empty string; anything else is serialized with MiniJSON.
            return someObject != null ? Json.Serialize(someObject) : string.Empty;
        }

        public void GetABtest(string key, Action<Dictionary<string, object>> callback) 
        {
			// The key names the DeltaDNA engagement decision point, and the SDK passes the
			// response dictionary to callback.
			Engagement engagement = new Engagement (key);

			DDNA.Instance.RequestEngagement(engagement, callback);
        }
    }
}
