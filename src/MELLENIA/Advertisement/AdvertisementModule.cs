using System.Collections.Generic;
using MELLENIA.Callbacks;
using MELLENIA.Utils;
using UnityEngine;

namespace MELLENIA.Advertisement
{
    /// <summary>
    /// Owns the ad provider: shows rewarded videos and shows an interstitial when a screen event
    /// has occurred as often as a rule of the AdvertisementConfig asks.
    /// </summary>
    public class AdvertisementModule : Singleton<AdvertisementModule>
    {
        private IAdvertisementProvider _provider;
        private SimpleCallback _videoWatchedCallback;
        private bool _interstitialRequested;
        private readonly Dictionary<string, int> _eventCounts = new Dictionary<string, int>();

        public AdvertisementConfig Config { get; private set; }

        public void Init(AdvertisementConfig config)
        {
            Config = config;
            _eventCounts.Clear();

            if (_provider == null)
            {
                var providerObject = new GameObject("AdvertisementProvider");
                Object.DontDestroyOnLoad(providerObject);
#if UNITY_EDITOR
                _provider = providerObject.AddComponent<AdvProviderEditor>();
#else
                _provider = providerObject.AddComponent<AdProviderIronsource>();
#endif
                _provider.EvVideoRewardReceived += OnVideoRewardReceived;
                _provider.EvVideoFailedToShow += OnVideoFailedToShow;
                _provider.EvInterstitialIsHidden += OnInterstitialFinished;
                _provider.EvInterstitialAdShowFailed += OnInterstitialFinished;
                _provider.Init();
            }
        }

        /// <summary>
        /// Asks the provider for a new interstitial unless one is already requested.
        /// </summary>
        public void ReloadInterstitial()
        {
            if (_provider == null || _interstitialRequested)
            {
                return;
            }
            _interstitialRequested = true;
            _provider.LoadInterstitial();
        }

        /// <summary>
        /// Counts the event for the screen; when a rule for this screen and event reaches its
        /// eventCount, the count starts again and the interstitial is shown.
        /// </summary>
        public void ShowInterstitial(string viewId, InterstitialShowEvents showEvent)
        {
            if (_provider == null || Config == null || Config.interstitialData == null)
            {
                return;
            }

            var eventId = showEvent.ToString();
            foreach (var rule in Config.interstitialData)
            {
                if (rule == null || rule.screenId != viewId || rule.eventId != eventId)
                {
                    continue;
                }

                var key = viewId + "/" + eventId;
                int count;
                _eventCounts.TryGetValue(key, out count);
                count++;
                if (count >= Mathf.Max(1, rule.eventCount))
                {
                    _eventCounts[key] = 0;
                    if (_provider.ShowInterstitial())
                    {
                        _interstitialRequested = false;
                    }
                }
                else
                {
                    _eventCounts[key] = count;
                }
                return;
            }
        }

        /// <summary>
        /// Shows a rewarded video; onWatched is called when the provider grants the reward.
        /// </summary>
        public void ShowVideo(SimpleCallback onWatched)
        {
            if (_provider == null)
            {
                Debug.LogWarning("AdvertisementModule - no ad provider, the video is not shown");
                return;
            }

            _videoWatchedCallback = onWatched;
            if (!_provider.ShowVideoAd())
            {
                Debug.LogWarning("AdvertisementModule - no video available");
                _videoWatchedCallback = null;
            }
        }

        public void OnRestart()
        {
            _eventCounts.Clear();
            _videoWatchedCallback = null;
            if (_provider != null)
            {
                _provider.ClearData();
            }
        }

        private void OnVideoRewardReceived()
        {
            var callback = _videoWatchedCallback;
            _videoWatchedCallback = null;
            if (callback != null)
            {
                callback();
            }
        }

        private void OnVideoFailedToShow()
        {
            _videoWatchedCallback = null;
        }

        private void OnInterstitialFinished()
        {
            _interstitialRequested = false;
        }
    }
}
