/*
 * Loads, caches and serves the app's configuration data, music-bundle content, cover textures and
 * audio through a lazily created singleton. The constructor wires an embedded-resource provider, a
 * file cache under persistentDataPath and a network-backed content provider, and the two providers
 * share one async operation queue. Init either asks the server for sync dates and, for each
 * config, compares the server date with the date saved in PlayerPrefs to choose a server request
 * or a cache read, or it reads every config straight from the cache. Most cache handlers fall back
 * to a server request when online or to a default resource asset when offline. Each successful
 * load sets a ready flag and calls OnDataSyncronized, which reports to NewEntryPoint once all
 * seven flags are set; per-bundle track content and background pre-caching of tracks follow the
 * same cache-or-server pattern.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MELLENIA.BackendConnection;
using MELLENIA.Callbacks;
using MELLENIA.Constants;
using MELLENIA.LocalizationModule;
using MELLENIA.Utils;
using MELLENIA.GUI;
using Jalrarex.Async;
using Jalrarex.Encrypting;
using Jalrarex.Unity.Caching;
using Jalrarex.Unity.Content;
using MELLENIA.DailyBonuses;
using MELLENIA.Advertisement;
using GameSparks.Core;
using System.IO;
using MELLENIA.PlayerProfile;

namespace MELLENIA.Cache
{
    /// <summary>
    /// Reached through Instance. It holds the parsed music bundles, the genre list, the sync-date
    /// counters and the readiness flags that the asynchronous callbacks below read and write, so
    /// those callbacks depend on one another through this shared state rather than through return
    /// values.
    /// </summary>
    public class MELLENIAContentProvider
    {
        /// <summary>
        /// JSON shape of the embedded "internalContentConfig" text asset. JsonUtility fills
        /// internalFiles with relative paths, and the constructor maps each one to an
        /// embedded-resource URL before handing the list to InternalContentProvider.
        /// </summary>
        public class InternalContentData
        {
            public List<string> internalFiles;
        }

        /// <summary>
        /// Pseudo-genre that InitMusicBundles always places first in the genre list;
        /// GetBundlesListWithGenre returns a copy of every bundle, allowed or not, when it is
        /// passed this value.
        /// </summary>
        public const string ALL_GENRES = "all";

        /// <summary>
        /// Current locale code. GetLocalizationKey and UpdateLocalization rewrite it, and it forms
        /// the localization cache name; for example "fr" gives "localizationfr.json".
        /// </summary>
        private string localizationKey = "en";
        /// <summary>
        /// Cover textures keyed by pack art code. LoadTexture serves from it when the key is held
        /// or already loading, and InitMusicBundles unloads covers that no allowed bundle uses any
        /// more.
        /// </summary>
        private readonly AssetsContainer<Texture2D> _coversContainer = new AssetsContainer<Texture2D>();

        #region Keys
        /// <summary>
        /// Cache names for each config. They are always passed through _cacheKeyProvider before
        /// reaching the cache, so the stored key can differ from the plain file name.
        /// </summary>
        private const string contentConfigName = "content.json";
        private const string contantsConfigName = "constants.json";
        private const string advetisementConfigName = "advCfg.json";
        private const string dailybonusConfigName = "dailyBonusCfg.json";
        private const string localizationConfigPrefix = "localization";
        private const string localizationConfigSuffix = ".json";
        private const string questsConfigName = "quests.json";
        private const string achievemntsConfigName = "achievements.json";
        private const string dailyQuestsConfigName = "dailyQuests.json";
        private const string avatarsConfigName = "avatars.json";

        /// <summary>
        /// Cache names for the player profile and the competitions data; SaveProfile writes the
        /// first and OnCompetitionsLoaded the last.
        /// </summary>
        private const string profileFileName = "profile.json";
        private const string goalsFileName = "goals.json";
        private const string competitionsFileName = "competitions.json";


        /// <summary>
        /// PlayerPrefs keys that hold the last applied server sync date for each config.
        /// syncDateMusicBundlesKey also serves as a prefix with a bundle id appended for per-bundle
        /// dates, appVersionKey holds the version that CheckAppVersion compares, and
        /// lastGeoposition holds the last geoposition reported by the server.
        /// </summary>
        private const string syncDateMusicBundlesKey = "syncDateMusicBundlesKey";
        private const string syncDateSettingsKey = "contantsConfigKey";
        private const string syncDateLocalizationsKey = "syncDateLocalizationsKey";
        private const string syncDateAdsKey = "syncDateAdsKey";
        private const string syncDateDailyBonusKey = "syncDateDailyBonusKey";
        private const string cacheFolderHashKey = "cacheFolderHashKey";
        private const string syncDateQuestsKey = "syncDateQuestsKey";
        private const string syncDateDailyQuestsKey = "syncDateDailyQuestsKey";
        private const string syncDateAchievemntsKey = "syncDateAchievemntsKey";
        private const string syncDateAvatarsKey = "syncDateAvatarsKey";
        private const string appVersionKey = "appVersionKey";
        private const string lastGeopositionKey = "lastGeoposition";
        private const string syncDateCompetitionsKey = "syncDateCompetitionsKey";
        #endregion

        /// <summary>
        /// Bundles from the last content config. It stays null until InitMusicBundles runs, and
        /// several getters below return null or 0 while it is null.
        /// </summary>
        private List<MusicBundle> _musicBundlesData;
        /// <summary>
        /// Distinct genres of allowed bundles with ALL_GENRES first. InitMusicBundles builds it and
        /// SetBundleData adds any new genres found in per-bundle content.
        /// </summary>
        private List<string> _allGenres;

        /// <summary>
        /// Makes sure a failed sync is reported to NewEntryPoint at most once per Init.
        /// </summary>
        private bool _failedToUpdate = false;
        /// <summary>
        /// Set once SetContentUpdateDates has issued every request or cache read; Init resets it.
        /// </summary>
        private bool _datesUpdated = false;

        /// <summary>
        /// One flag per config. OnDataSyncronized reports success only when all seven are true, and
        /// Init resets them before any request is sent.
        /// </summary>
        private bool _contentReady = false;
        private bool _constantsReady = false;
        private bool _localizationReady = false;
        private bool _dailyBonusReady = false;
        private bool _adsReady = false;
        private bool _avatarsReady = false;
        private bool _competitionsReady = false;

        /// <summary>
        /// _failedToLaodProfile keeps a profile failure from being reported twice, and _loadProfile
        /// marks that _profileData holds a profile ready for OnProfileLoaded to hand over.
        /// </summary>
        private bool _failedToLaodProfile = false;
        private bool _loadProfile = false;
        private PlayerProfileData _profileData;

        /// <summary>
        /// In-memory sync dates. They are read from PlayerPrefs, replaced with the server date
        /// whenever a request is sent, and written back to PlayerPrefs by the matching loaded
        /// handler only after success, so a date is persisted only once its data actually arrived.
        /// </summary>
        private int syncDateMusicBundles;
        private int syncDateSettings;
        private int syncDateLocalizations;
        private int syncDateQuests;
        private int syncDateDailyQuests;
        private int syncDateAchievemnts;
        private int syncDateAvatars;
        private int syncDateAds;
        private int syncDateDailyBonus;
        private int syncDateCompetitions;
        private string lastGeoposition;

        private string _cacheHash;
        /// <summary>
        /// Server dates from the sync request, or, after LoadConfigsFromJson, an empty object with
        /// an empty extended list so that RequestBundlesContent can still search it.
        /// </summary>
        private ConfigDatesScriptsData _dates;

        /// <summary>
        /// Set by Init so that InitIfNeeded runs Init only once; calling Init directly starts a
        /// fresh sync.
        /// </summary>
        private bool _isInitialized;

        /// <summary>
        /// Tracks waiting to be pre-cached. The coroutine handle is non-null while the loader runs,
        /// which lets TryStartLoading keep only one loader going, and _loadingItem is the track in
        /// flight, which the coroutine waits on until BackgroundOnAudioLoaded clears it.
        /// </summary>
        private List<TrackData> _backgroundQueue;
        private Coroutine _backgroundLoadProcess = null;
        private TrackData _loadingItem = null;

        /// <summary>
        /// Bundle content requests sent and answered. OnBundleResponded turns them into a progress
        /// percentage and starts GUI setup when the two counts meet.
        /// </summary>
        private int requestedBundles = 0;
        private int respondedBundles = 0;

        private static MELLENIAContentProvider _instance;
        private readonly IInternalContentProvider _internalContentProvider;
        private readonly ICacheKeyProvider _cacheKeyProvider;
        private readonly string _cachePath;
        private readonly ICache _cache;
        private readonly IContentProvider _contentProvider;

        /// <summary>
        /// Builds the provider stack. If the internal content config is missing or fails to parse,
        /// paths stays null and the error is only logged, so construction itself does not fail.
        /// </summary>
        public MELLENIAContentProvider()
        {
            List<string> paths = null;
            try
            {
                var internalContentPathAsset = Resources.Load<TextAsset>(PathProvider.GetAbsoluteEmbeddedResourcePath("internalContentConfig"));
                if (internalContentPathAsset != null)
                    paths = JsonUtility.FromJson<InternalContentData>(internalContentPathAsset.text).internalFiles.Select(PathProvider.GetAbsoluteEmbeddedResourceUrl).ToList();
            } catch (Exception e)
            {
                Debug.LogError("Caught exception while read the data for internal cfg; \n" + e);
            }

            // Both the internal and the network content providers receive this one queue, so their
            // operations run through the same AsyncOperationQueue.
            IAsyncOperationQueue asyncOperationQueue = new AsyncOperationQueue(5);

            _internalContentProvider = new InternalContentProvider(paths,
                                                                   asyncOperationQueue);
            IEncrypter encrypter;
            // EnableEncryption is a static readonly true, so as the code stands the AES-256
            // encrypter and the SHA1 key provider below are the branches taken.
            if (EnableEncryption)
            {
                encrypter = AesEncrypter.Aes256("CACHE_ENCRYPTION_KEY_PLACEHOLDER");
            } else
            {
                encrypter = new NoEncrypter();
            }
            _cachePath = Path.Combine(Application.persistentDataPath, "cache");
            // The cache lives in persistentDataPath/cache, and each registered reader handles one
            // stored kind: text, Texture2D, WAV audio and JSON objects, the last given the
            // debug-build flag.
            _cache = new FileStorageCache(new FileStorageCacheConfiguration(_cachePath, encrypter))
                        .WithWriterAndReader(new TextReader())
                        .WithWriterAndReader(new Texture2DReader())
                        .WithWriterAndReader(new WavReader())
                        .WithWriterAndReader(new UnityJsonObjectReader(Debug.isDebugBuild));
            // The key provider follows the same flag as the encrypter, so both choices always
            // change together.
            if (EnableEncryption)
            {
                _cacheKeyProvider = new SHA1CacheKeyProvider();
            } else
            {
                _cacheKeyProvider = new FileNameCacheKeyProvider();
            }

            // Network loads go through the same cache and key provider, with WWW and GameSparks
            // loaders registered to fetch the objects.
            _contentProvider = new ContentProvider(_cache,
                                                   _cacheKeyProvider,
                                                   asyncOperationQueue)
                                .WithLoaderAndDestructor(new WWWObjectLoader())
                                .WithLoaderAndDestructor(new GameSparksObjectLoader());
        }

        /// <summary>
        /// LoadTexture and LoadAudioClip call this, so the first asset request also starts the
        /// config sync.
        /// </summary>
        public void InitIfNeeded()
        {
            if (_isInitialized)
                return;

            Init();
        }

        /// <summary>
        /// Resets state and starts a config sync. The locale must be known and stale caches removed
        /// before any request or cache read begins, which is why the order below matters.
        /// </summary>
        public void Init()
        {
            _isInitialized = true;

            // The return value is discarded; the call matters because it sets localizationKey,
            // which the localization request and cache name read later on.
            GetLocalizationKey();

            // Runs before any cache read so that configs cached by an older app version are
            // already deleted when the reads start.
            CheckAppVersion();

            _failedToUpdate = false;
            _datesUpdated = false;

            _contentReady = false;
            _constantsReady = false;
            _localizationReady = false;
            _adsReady = false;
            _avatarsReady = false;
            _dailyBonusReady = false;
            _competitionsReady = false;

            // Online, the sync-date response drives SetContentUpdateDates; offline, every config
            // is read from the cache with default-asset fallbacks.
            if (AppModes.Instance.IsOnline)
            {
                ServerConnection.Instance.SendSyncDatesRequest(OnSyncDatesRecieved);
            }
            else
            {
                LoadConfigsFromJson();
            }
        }

        /// <summary>
        /// Resolves the locale in three steps: the saved preference, then the device locale when
        /// the saved value is the "-" default, then "en" when the result is empty or not in
        /// KnownLocalizations. For example, with nothing saved and a device locale missing from the
        /// known list, the result is "en".
        /// </summary>
        public string GetLocalizationKey()
        {
            localizationKey = PlayerPrefs.GetString("1a4adf00451a9375354a25ed782fd81e", "-");
            if (localizationKey == "-")
                localizationKey = GCM.GetDeviceLocalization();

            if (string.IsNullOrEmpty(localizationKey) || !Localization.KnownLocalizations.Exists((i) => { return i == localizationKey; }))
                localizationKey = "en";

            return localizationKey;
        }

        /// <summary>
        /// On a version change, including the first run when nothing is stored yet, deletes several
        /// cached configs and resets their stored dates to 0. A stored 0 then differs from any
        /// nonzero server date, so SetContentUpdateDates requests them again. Localization and
        /// daily-bonus caches are left in place.
        /// </summary>
        private void CheckAppVersion()
        {
            string lastVersion = PlayerPrefs.GetString(appVersionKey, string.Empty);
            string currentVersion = Application.version;

            if (!currentVersion.Equals(lastVersion))
            {
                Delete(contentConfigName);
                Delete(contantsConfigName);
                Delete(advetisementConfigName);
                Delete(questsConfigName);
                Delete(achievemntsConfigName);
                Delete(avatarsConfigName);
                Delete(competitionsFileName);

                PlayerPrefs.SetInt(syncDateMusicBundlesKey, 0);
                PlayerPrefs.SetInt(syncDateSettingsKey, syncDateSettings);
                PlayerPrefs.SetInt(syncDateAdsKey, 0);
                PlayerPrefs.SetInt(syncDateQuestsKey, 0);
                PlayerPrefs.SetInt(syncDateAchievemntsKey, 0);
                PlayerPrefs.SetInt(syncDateAvatarsKey, 0);
                PlayerPrefs.SetInt(syncDateCompetitionsKey, 0);
            }

            // Stored on every run so the next launch compares against the current version.
            PlayerPrefs.SetString(appVersionKey, currentVersion);
        }

        /// <summary>
        /// Switches the locale and asks the server for its strings. The field changes at once, but
        /// the preference is saved only in OnLocalizationUpdated after success.
        /// </summary>
        public void UpdateLocalization (string key)
        {
            localizationKey = key;

            ServerConnection.Instance.SendGetLocalizationsRequest(localizationKey, OnLocalizationUpdated);
        }

        /// <summary>
        /// Unlike OnLocalizationsLoaded, this neither sets a ready flag nor calls
        /// OnDataSyncronized; on success it saves the locale choice to PlayerPrefs and caches the
        /// strings under the new locale's name. On failure nothing is applied or saved.
        /// </summary>
        private void OnLocalizationUpdated(IOperationResult<LocalizationResponse> result)
        {
            if (result.Success == true)
            {
                var resultData = result.Result;
                Localization.Instance.Init(resultData.scriptData.localizations, resultData.localizationKey);
                PlayerPrefs.SetInt(syncDateLocalizationsKey, syncDateLocalizations);
                PlayerPrefs.SetString ("1a4adf00451a9375354a25ed782fd81e", localizationKey);
                
                ServerConnection.Instance.SendLocalisationKey(Localization.Instance.currentLocale);

                AddToCacheAsync(localizationConfigPrefix + localizationKey + localizationConfigSuffix, resultData, null);
            }
        }

        /// <summary>
        /// Shared pattern of the loaded handlers: apply the data, persist the in-memory date, cache
        /// the result, set the ready flag and call OnDataSyncronized. On failure nothing is set, so
        /// the all-ready check cannot pass during this Init.
        /// </summary>
        private void OnMusicBundlesContentLoaded(IOperationResult<ContentProviderData> result)
        {
            if (result.Success == true)
            {
                var resultData = result.Result;
                InitMusicBundles(resultData);
                PlayerPrefs.SetInt(syncDateMusicBundlesKey, syncDateMusicBundles);
                // Also runs when the data came from the cache or a default asset, so the cache
                // entry is rewritten with whatever was applied.
                AddToCacheAsync(contentConfigName, resultData, null);
                _contentReady = true;
                OnDataSyncronized(true);
            }
        }

        /// <summary>
        /// Same pattern for the app constants, which are applied to AppConstants.
        /// </summary>
        private void OnConstantsLoaded(IOperationResult<AppContantsData> result)
        {
            if (result.Success == true)
            {
                var resultData = result.Result;
                AppConstants.Instance.Init(resultData.scriptData);
                PlayerPrefs.SetInt(syncDateSettingsKey, syncDateSettings);
                AddToCacheAsync(contantsConfigName, resultData, null);
                _constantsReady = true;
                OnDataSyncronized(true);
            }
        }

        /// <summary>
        /// Same pattern for the advertisement config, which is applied to AdvertisementModule.
        /// </summary>
        private void OnAdsConfigLoaded(IOperationResult<AdvertisementConfig> result)
        {
            if (result.Success == true)
            {
                var resultData = result.Result;
                AdvertisementModule.Instance.Init(resultData);
                PlayerPrefs.SetInt(syncDateAdsKey, syncDateAds);
                AddToCacheAsync(advetisementConfigName, resultData, null);
                _adsReady = true;
                OnDataSyncronized(true);
            }
        }

        /// <summary>
        /// Same pattern for the daily-bonus config, which is applied to DailyBonusesModule.
        /// </summary>
        private void OnDailyBonusConfigLoaded(IOperationResult<DailyBonusConfig> result)
        {
            Debug.Log("OnDailyBonusConfigLoaded " + result.Success);
            if (result.Success == true)
            {
                var resultData = result.Result;
                DailyBonusesModule.Instance.Init(resultData);
                PlayerPrefs.SetInt(syncDateDailyBonusKey, syncDateDailyBonus);
                AddToCacheAsync(dailybonusConfigName, resultData, null);
                _dailyBonusReady = true;
                OnDataSyncronized(true);
            }
        }

        /// <summary>
        /// Same pattern for localizations. The cache name uses the current localizationKey, so the
        /// strings are stored under the locale that is active when the response arrives.
        /// </summary>
        private void OnLocalizationsLoaded(IOperationResult<LocalizationResponse> result)
        {
            if (result.Success == true)
            {
                var resultData = result.Result;
                Localization.Instance.Init(resultData.scriptData.localizations, resultData.localizationKey);
                PlayerPrefs.SetInt(syncDateLocalizationsKey, syncDateLocalizations);
                ServerConnection.Instance.SendLocalisationKey(Localization.Instance.currentLocale);
                AddToCacheAsync(localizationConfigPrefix + localizationKey + localizationConfigSuffix, resultData, null);
                _localizationReady = true;
                OnDataSyncronized(true);
            }
        }

        /// <summary>
        /// Avatars are only cached and flagged here; no module is initialised with them.
        /// </summary>
        private void OnAvatarsLoaded(IOperationResult<IngameIcons.IngameIconsConfig> result)
        {
            if (result.Success == true)
            {
                var resultData = result.Result;
                PlayerPrefs.SetInt(syncDateAvatarsKey, syncDateAvatars);
                AddToCacheAsync(avatarsConfigName, resultData, null);
                _avatarsReady = true;
                OnDataSyncronized(true);
            }
        }

        /// <summary>
        /// Takes a raw object because it serves both the server callback and the cache path. Text
        /// is stored as it is and any other object is serialised first, and the offline empty
        /// string also counts as success so the ready flag can still be set.
        /// </summary>
        private void OnCompetitionsLoaded(bool isSuccess, object loadedData)
        {
            if (isSuccess == true)
            {
                // A cached string passes through unchanged, while a server object is converted
                // with JsonUtility.ToJson before being cached as text.
                var resultData = loadedData as string ?? JsonUtility.ToJson(loadedData);
                PlayerPrefs.SetInt(syncDateCompetitionsKey, syncDateCompetitions);
                AddToCacheAsync(competitionsFileName, resultData, null);
                _competitionsReady = true;
                OnDataSyncronized(true);
            }
        }

        /// <summary>
        /// Cache handlers unsubscribe first, then choose a source: a non-null cached value is
        /// applied, online falls back to a server request, and offline falls back to the bundled
        /// default asset.
        /// </summary>
        private void OnMusicBundlesContentLoadedFromCache(object sender, EventArgs ea)
        {
            var asyncOperation = (IResultAsyncOperation)sender;
            asyncOperation.Completed -= OnMusicBundlesContentLoadedFromCache;
            try
            {
                var data = (ContentProviderData)asyncOperation.Result;
                if (data != null)
                {
                    OnMusicBundlesContentLoaded(new OperationResult<ContentProviderData>(data));
                }
                else if (AppModes.Instance.IsOnline)
                {
                    ServerConnection.Instance.SendContentDataRequest(OnMusicBundlesContentLoaded);
                    // Taking the server date here lets OnMusicBundlesContentLoaded persist it once
                    // the content arrives. After a failed sync-dates request, _dates is the empty
                    // object from LoadConfigsFromJson, so this takes that field's default value.
                    syncDateMusicBundles = _dates.syncDate_musicBundles;
                }
                else
                {
                    var defaultMusicContentAsset = Resources.Load<TextAsset>(PathProvider.GetAbsoluteEmbeddedResourcePath("DefaultConfigs/defaultContentData"));
                    data = JsonUtility.FromJson<ContentProviderData>(defaultMusicContentAsset.text);

                    defaultMusicContentAsset = null;
                    OnMusicBundlesContentLoaded(new OperationResult<ContentProviderData>(data));
                }
            }
            catch (Exception e)
            {
                Debug.LogWarning("Error Occured while parse player data :" + e);
                if (AppModes.Instance.IsOnline)
                {
                    ServerConnection.Instance.SendContentDataRequest(OnMusicBundlesContentLoaded);
                    syncDateMusicBundles = _dates.syncDate_musicBundles;
                }
                else
                {
                    var defaultMusicContentAsset = Resources.Load<TextAsset>(PathProvider.GetAbsoluteEmbeddedResourcePath("DefaultConfigs/defaultContentData"));
                    var dataObj = JsonUtility.FromJson<ContentProviderData>(defaultMusicContentAsset.text);

                    defaultMusicContentAsset = null;
                    OnMusicBundlesContentLoaded(new OperationResult<ContentProviderData>(dataObj));
                }
            }
        }

        /// <summary>
        /// Same cache-or-fallback flow for constants. Here the offline default is applied only if
        /// it parses to a non-null object; otherwise the constants flag stays false.
        /// </summary>
        private void OnConstantsLoadedFromCache(object sender, EventArgs e)
        {
            var asyncOperation = (IResultAsyncOperation)sender;
            asyncOperation.Completed -= OnConstantsLoadedFromCache;
            try
            {
                var data = (AppContantsData)asyncOperation.Result;

                if (data != null)
                {
                    OnConstantsLoaded(new OperationResult<AppContantsData>(data));
                }
                else if (AppModes.Instance.IsOnline)
                {
                    ServerConnection.Instance.SendGetConstantsRequest(OnConstantsLoaded);
                    syncDateSettings = _dates.syncDate_setting;
                }
                else
                {
                    var defaultSettingsAsset = Resources.Load<TextAsset>(PathProvider.GetAbsoluteEmbeddedResourcePath("DefaultConfigs/defaultSettingsData"));
                    data = JsonUtility.FromJson<AppContantsData>(defaultSettingsAsset.text);

                    defaultSettingsAsset = null;
                    if (data != null)
                    {
                        OnConstantsLoaded(new OperationResult<AppContantsData>(data));
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.Log("Error Occured while parse player data :" + ex);
                if (AppModes.Instance.IsOnline)
                {
                    ServerConnection.Instance.SendGetConstantsRequest(OnConstantsLoaded);
                    syncDateSettings = _dates.syncDate_setting;
                }
                else
                {
                    var defaultSettingsAsset = Resources.Load<TextAsset>(PathProvider.GetAbsoluteEmbeddedResourcePath("DefaultConfigs/defaultSettingsData"));
                    var dataObj = JsonUtility.FromJson<AppContantsData>(defaultSettingsAsset.text);

                    defaultSettingsAsset = null;
                    if (dataObj != null)
                    {
                        OnConstantsLoaded(new OperationResult<AppContantsData>(dataObj));
                    }
                }
            }
        }

        /// <summary>
        /// Competitions are cached as text. When offline with nothing cached, an empty string is
        /// treated as success so the all-ready check can still pass.
        /// </summary>
        private void OnCompetitionsLoadedFromCache(object sender, EventArgs e)
        {
            var asyncOperation = (IResultAsyncOperation)sender;
            asyncOperation.Completed -= OnCompetitionsLoadedFromCache;
            try
            {
                var data = (string)asyncOperation.Result;

                if (data != null)
                {
                    OnCompetitionsLoaded(true, data);
                }
                else if (AppModes.Instance.IsOnline)
                {
                    ServerConnection.Instance.SendCompetititonsDataRequest(OnCompetitionsLoaded);
                    syncDateCompetitions = _dates.syncDate_brandEvents;
                }
                else
                {
                    OnCompetitionsLoaded(true, string.Empty);
                }
            }
            catch (Exception ex)
            {
                Debug.Log("Error Occured while parse competitions data :" + ex);
                if (AppModes.Instance.IsOnline)
                {
                    ServerConnection.Instance.SendCompetititonsDataRequest(OnCompetitionsLoaded);
                    syncDateCompetitions = _dates.syncDate_brandEvents;
                }
                else
                {
                    OnCompetitionsLoaded(true, string.Empty);
                }
            }
        }

        /// <summary>
        /// There is no null check on the cached value, so a missing or unreadable entry reaches the
        /// fallbacks only through an exception thrown inside this try block.
        /// </summary>
        private void OnLocalizationsLoadedFromCache(object sender, EventArgs e)
        {
            var asyncOperation = (Jalrarex.Async.IResultAsyncOperation)sender;
            asyncOperation.Completed -= OnLocalizationsLoadedFromCache;
            try
            {
                var data = (LocalizationResponse)asyncOperation.Result;
                OnLocalizationsLoaded(new OperationResult<LocalizationResponse>(data));
                // In the offline path _dates is the empty object, so this sets the field to that
                // object's default date.
                syncDateLocalizations = _dates.syncDate_localizations;
            }
            catch (Exception ex)
            {
                Debug.Log("Error Occured while parse localizations data :" + ex);
                if (AppModes.Instance.IsOnline)
                {
                    ServerConnection.Instance.SendGetLocalizationsRequest(localizationKey, OnLocalizationsLoaded);
                    syncDateLocalizations = _dates.syncDate_localizations;
                }
                else
                {
                    var defaultLocalizationAsset = Resources.Load<TextAsset>(PathProvider.GetAbsoluteEmbeddedResourcePath("DefaultConfigs/defaultLocalization"));
                    var data = JsonUtility.FromJson<LocalizationResponse>(defaultLocalizationAsset.text);

                    defaultLocalizationAsset = null;
                    // The default asset carries no locale of its own, so the current key is
                    // stamped onto it; Localization.Init then receives that key.
                    data.localizationKey = localizationKey;
                    OnLocalizationsLoaded(new OperationResult<LocalizationResponse>(data));
                }
            }

        }

        /// <summary>
        /// Same flow for avatars. Like localizations, it relies on an exception rather than a null
        /// check to reach the fallbacks.
        /// </summary>
        private void OnAvatarsLoadedFromCache(object sender, EventArgs ea)
        {
            var asyncOperation = (IResultAsyncOperation)sender;
            asyncOperation.Completed -= OnAvatarsLoadedFromCache;
            try
            {
                var data = (IngameIcons.IngameIconsConfig)asyncOperation.Result;
                OnAvatarsLoaded(new OperationResult<IngameIcons.IngameIconsConfig>(data));
                syncDateAvatars = _dates.syncDate_avatars;
            }
            catch (Exception ex)
            {
                Debug.Log("Error Occured while parse avatars :" + ex);

                if (AppModes.Instance.IsOnline)
                {
                    ServerConnection.Instance.SendAvatarsListRequest(OnAvatarsLoaded);
                    syncDateAvatars = _dates.syncDate_avatars;
                }
                else
                {
                    var avatarsConfigAsset = Resources.Load<TextAsset>(PathProvider.GetAbsoluteEmbeddedResourcePath("DefaultConfigs/dafaultAvatarsData"));
                    var data = JsonUtility.FromJson<IngameIcons.IngameIconsConfig>(avatarsConfigAsset.text);

                    avatarsConfigAsset = null;
                    OnAvatarsLoaded(new OperationResult<IngameIcons.IngameIconsConfig>(data));
                }
            }

        }

        /// <summary>
        /// Same exception-driven flow for the advertisement config.
        /// </summary>
        private void OnAdsLoadedFromCache(object sender, EventArgs ea)
        {
            var asyncOperation = (IResultAsyncOperation)sender;
            asyncOperation.Completed -= OnAdsLoadedFromCache;
            try
            {
                var data = (AdvertisementConfig)asyncOperation.Result;
                OnAdsConfigLoaded(new OperationResult<AdvertisementConfig>(data));
                syncDateAds = _dates.syncDate_ads;
            }
            catch (Exception ex)
            {
                Debug.Log("Error Occured while parse adv config data :" + ex);
                if (AppModes.Instance.IsOnline)
                {
                    ServerConnection.Instance.SendAdsConfigRequest(OnAdsConfigLoaded);
                    syncDateAds = _dates.syncDate_ads;
                }
                else
                {
                    var defaultAsset = Resources.Load<TextAsset>(PathProvider.GetAbsoluteEmbeddedResourcePath("DefaultConfigs/defaultAdsData"));
                    var data = JsonUtility.FromJson<AdvertisementConfig>(defaultAsset.text);

                    defaultAsset = null;
                    OnAdsConfigLoaded(new OperationResult<AdvertisementConfig>(data));
                }
            }
        }

        /// <summary>
        /// Unlike the ads and avatars handlers, this one tests for null explicitly, and it also
        /// treats a config without dailyRewards as missing.
        /// </summary>
        private void OnDailyBonusLoadedFromCache(object sender, EventArgs ea)
        {
            var asyncOperation = (IResultAsyncOperation)sender;
            asyncOperation.Completed -= OnDailyBonusLoadedFromCache;
            try
            {
                var data = (DailyBonusConfig)asyncOperation.Result;
                // For example, a cached config whose dailyRewards is null is refetched when online
                // or replaced by the default asset when offline.
                if (data == null || data.dailyRewards == null)
                {
                    if (AppModes.Instance.IsOnline)
                    {
                        Debug.Log("Error Occured while parse EDB config data : data is null");
                        ServerConnection.Instance.SendDailyBonusConfigRequest(OnDailyBonusConfigLoaded);
                        syncDateDailyBonus = _dates.syncDate_dailyRewards;
                    }
                    else
                    {
                        var defaultDailyBonusAsset = Resources.Load<TextAsset>(PathProvider.GetAbsoluteEmbeddedResourcePath("DefaultConfigs/defaultEdbData"));
                        data = JsonUtility.FromJson<DailyBonusConfig>(defaultDailyBonusAsset.text);

                        defaultDailyBonusAsset = null;
                        OnDailyBonusConfigLoaded(new OperationResult<DailyBonusConfig>(data));
                    }
                } else
                {
                    OnDailyBonusConfigLoaded(new OperationResult<DailyBonusConfig>(data));
                    syncDateDailyBonus = _dates.syncDate_dailyRewards;
                }
            }
            catch (Exception ex)
            {
                Debug.Log("Error Occured while parse EDB config data :" + ex);
                if (AppModes.Instance.IsOnline)
                {
                    ServerConnection.Instance.SendDailyBonusConfigRequest(OnDailyBonusConfigLoaded);
                    syncDateDailyBonus = _dates.syncDate_dailyRewards;
                }
                else
                {
                    var defaultDailyBonusAsset = Resources.Load<TextAsset>(PathProvider.GetAbsoluteEmbeddedResourcePath("DefaultConfigs/defaultEdbData"));
                    var data = JsonUtility.FromJson<DailyBonusConfig>(defaultDailyBonusAsset.text);

                    defaultDailyBonusAsset = null;
                    OnDailyBonusConfigLoaded(new OperationResult<DailyBonusConfig>(data));
                }
            }
        }

        /// <summary>
        /// The read counts as successful only without an ErrorException and without a throw while
        /// casting or marking the result; a null result throws when isRealProfile is set and so
        /// becomes a failure. Online, a failure is reported through OnProfileLoaded(false);
        /// offline, the default profile is used instead.
        /// </summary>
        private void OnProfileLoadedFromCache(object sender, EventArgs ea)
        {
            var asyncOperation = (IResultAsyncOperation)sender;
            asyncOperation.Completed -= OnProfileLoadedFromCache;
            bool success = asyncOperation.ErrorException == null;
            if (success)
            {
                try
                {
                    _profileData = (PlayerProfileData)asyncOperation.Result;
                    // Marks the profile as read from the cache, as opposed to the default asset
                    // below, which is marked false.
                    _profileData.isRealProfile = true; 
                    _loadProfile = true;
                    OnProfileLoaded();
                }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                    success = false;
                }
            }

            if (!success)
            {
                if (AppModes.Instance.IsOnline)
                {
                    OnProfileLoaded(false);
                }
                else
                {
                    Debug.LogWarning("Loading of the player profile failed - read default for offline mode");
                    var defaultProfileAsset = Resources.Load<TextAsset>(PathProvider.GetAbsoluteEmbeddedResourcePath("DefaultConfigs/defaultProfile"));
                    _profileData = JsonUtility.FromJson<PlayerProfileData>(defaultProfileAsset.text);
                    _profileData.isRealProfile = false; 
                    _loadProfile = true;
                    OnProfileLoaded();
                }
            }
        }

        /// <summary>
        /// A cover already held or in flight is served by _coversContainer, which calls the
        /// callback itself. Otherwise a direct LoadAsync is started whose result is not added to
        /// the container, so the texture's lifetime then rests with the callback and
        /// OnTextureLoaded.
        /// </summary>
        public void LoadTexture(string key, AssetLoadingCallback<Texture2D> callback)
        {
            InitIfNeeded();

            if (_coversContainer.Contains(key) || _coversContainer.IsLoading(key))
            {
                _coversContainer.LoadAsset(key, callback);
            }
            else
            {
                var state = new LoadTextureAsyncState(key, callback);
                LoadAsync(key, typeof(Texture2D), state)
                    .OnComplete(OnTextureLoaded);
            }
        }

        public void LoadPlayerIconWithURL(string url, AssetLoadingCallback<Texture2D> callback)
        {
            LoadTexture(url, callback);
        }

        /// <summary>
        /// An empty id returns the default picture at once with an empty key; otherwise the texture
        /// is loaded from the profile image URL that ServerConnection builds for the id.
        /// </summary>
        public void LoadPlayerIcon(string fbId, AssetLoadingCallback<Texture2D> callback)
        {
            if (string.IsNullOrEmpty(fbId))
            {
                callback.Invoke(string.Empty, UnitySingleton<GUILinks>.Instance.DefaultProfilePicture);
                return;
            }

            var url = ServerConnection.GetFacebookProfileImageUrl(fbId);
            LoadPlayerIconWithURL(url, callback);
        }

        /// <summary>
        /// "FB", or an empty picture together with an id, selects loading by id. With both empty,
        /// the default picture's name becomes the texture key, so that case goes through
        /// LoadTexture instead of returning the texture directly as the id-only overload does.
        /// </summary>
        public void LoadPlayerIcon(string profilePicture, string fbId, AssetLoadingCallback<Texture2D> callback)
        {
            if (profilePicture == "FB" || (string.IsNullOrEmpty(profilePicture) && !string.IsNullOrEmpty(fbId)))
            {
                LoadPlayerIcon(fbId, callback);
                return;
            }

            if (string.IsNullOrEmpty(profilePicture))
            {
                profilePicture = UnitySingleton<GUILinks>.Instance.DefaultProfilePicture.name;
            }
            LoadTexture(profilePicture, callback);
        }

        public void LoadPlayerIcon(Gameplay.PlayerData playerData, AssetLoadingCallback<Texture2D> callback)
        {
            LoadPlayerIcon(playerData.profilePicture, playerData.fbId, callback);
        }

        /// <summary>
        /// A false return from the state means no callback was supplied. A successfully loaded
        /// texture is then handed to Unload, and the operation is always disposed.
        /// </summary>
        private void OnTextureLoaded(object sender, EventArgs ev)
        {
            var asyncOperation = (IResultAsyncOperation)sender;
            asyncOperation.Completed -= OnTextureLoaded;

            var state = (LoadTextureAsyncState)asyncOperation.AsyncState;
            if (!state.InvokeCallback((Texture2D)asyncOperation.Result))
            {
                if (asyncOperation.ErrorException == null)
                {
                    // callback not succeeded, i.e. no one now uses this object: make it available for unload
                    Unload(asyncOperation.Result);
                }
            }
            asyncOperation.Dispose();
        }

        /// <summary>
        /// Unlike textures, audio has no container, so every call starts a LoadAsync.
        /// BackgroundLoadingTracks passes a null callback, which makes OnAudioClipLoaded unload the
        /// clip right after a successful load.
        /// </summary>
        public void LoadAudioClip(string key, AssetLoadingCallback<AudioClip> callback)
        {
            InitIfNeeded();

            var state = new LoadAudioClipAsyncState(key, callback);
            LoadAsync(key, typeof(AudioClip), state)
                .OnComplete(OnAudioClipLoaded);
        }

        /// <summary>
        /// Mirrors OnTextureLoaded for audio clips, including the Unload of a clip that no callback
        /// received.
        /// </summary>
        private void OnAudioClipLoaded(object sender, EventArgs e)
        {
            var asyncOperation = (IResultAsyncOperation)sender;
            asyncOperation.Completed -= OnAudioClipLoaded;

            var state = (LoadAudioClipAsyncState)asyncOperation.AsyncState;
            if (!state.InvokeCallback((AudioClip)asyncOperation.Result))
            {
                if (asyncOperation.ErrorException == null)
                {
                    // callback not succeeded, i.e. no one now uses this object: make it available for unload
                    Unload(asyncOperation.Result);
                }
            }
            asyncOperation.Dispose();
        }

        /// <summary>
        /// Carries the key and callback through AsyncState so the shared completion handler knows
        /// whom to call; InvokeCallback returns false when there is no callback to receive the
        /// object.
        /// </summary>
        private class LoadTextureAsyncState
        {
            private readonly string _key;
            private readonly AssetLoadingCallback<Texture2D> _callback;

            public LoadTextureAsyncState(string key, AssetLoadingCallback<Texture2D> callback)
            {
                _key = key;
                _callback = callback;
            }

            public bool InvokeCallback(Texture2D result)
            {
                if (_callback == null)
                    return false;

                _callback(_key, result);
                return true;
            }
        }

        private class LoadAudioClipAsyncState
        {
            private readonly string _key;
            private readonly AssetLoadingCallback<AudioClip> _callback;

            public LoadAudioClipAsyncState(string key, AssetLoadingCallback<AudioClip> callback)
            {
                _key = key;
                _callback = callback;
            }

            public bool InvokeCallback(AudioClip result)
            {
                if (_callback == null)
                    return false;

                _callback(_key, result);
                return true;
            }
        }

        /// <summary>
        /// Writes the profile to the cache. The returned operation is ignored, so a failed write is
        /// not reported here.
        /// </summary>
        public void SaveProfile(PlayerProfileData data)
        {
            AddToCacheAsync (profileFileName, data, null);
        }

        /// <summary>
        /// Resets the profile flags before the read so a failure or success from this call is
        /// reported afresh. Only the profile entry is read.
        /// </summary>
        public void LoadProfileAndGoalsFromCache()
        {
            _failedToLaodProfile = false;
            _loadProfile = false;
            GetFromCacheAsync(profileFileName, typeof(PlayerProfileData), null).OnComplete(OnProfileLoadedFromCache);
        }

        /// <summary>
        /// A failure is reported once until the flags are reset. A success is reported only when
        /// _loadProfile is set, and _profileData is cleared after the hand-off so the provider no
        /// longer holds the profile.
        /// </summary>
        private void OnProfileLoaded(bool success = true)
        {
            if (!success)
            {
                if (!_failedToLaodProfile)
                {
                    UnitySingleton<NewEntryPoint>.Instance.OnProfileSetup(new OperationResult<PlayerProfileData>(new Exception("Unknown error caused on loading of the player profile.")));
                    _failedToLaodProfile = true;
                }
            }
            else if (_loadProfile)
            {
                UnitySingleton<NewEntryPoint>.Instance.OnProfileSetup(new OperationResult<PlayerProfileData>(_profileData));
                _profileData = null;
            }
        }

        /// <summary>
        /// Every loaded handler calls this, so whichever config finishes last triggers the success
        /// report, followed by a cache cleanup.
        /// </summary>
        private void OnDataSyncronized(bool success = true)
        {
            if (!success)
            {
                if (!_failedToUpdate)
                {
                    UnitySingleton<NewEntryPoint>.Instance.CacheUpdated(false);
                    _failedToUpdate = true;
                }
            } else if (_contentReady && _constantsReady && _localizationReady && _adsReady && _avatarsReady && _dailyBonusReady && _competitionsReady)
            {
                UnitySingleton<NewEntryPoint>.Instance.CacheUpdated(true);
                CleanupCacheAsync(null);
            }
        }

        /// <summary>
        /// A failed sync-dates request falls back to the cache-only path, just as offline mode
        /// does.
        /// </summary>
        private void OnSyncDatesRecieved(bool isSuccess, object loadedData)
        {
            if (!isSuccess)
            {
                LoadConfigsFromJson();
                return;
            }
            SetContentUpdateDates((loadedData as ConfigsDatesData).scriptData);
        }

        /// <summary>
        /// For each config, a stored date that differs from the server date sends a server request
        /// and adopts the server date; an equal date reads the cache, whose handler falls back if
        /// the entry is missing. For example, a stored music date of 0 after a version change
        /// against a server date of 17 triggers a request, and after success 17 is stored, so the
        /// next launch with 17 reads the cache.
        /// </summary>
        private void SetContentUpdateDates(ConfigDatesScriptsData dates)
        {
            _dates = dates;

            syncDateMusicBundles = PlayerPrefs.GetInt(syncDateMusicBundlesKey, 0);
            syncDateSettings = PlayerPrefs.GetInt(syncDateSettingsKey, 0);
            syncDateLocalizations = PlayerPrefs.GetInt(syncDateLocalizationsKey, 0);
            syncDateQuests = PlayerPrefs.GetInt(syncDateQuestsKey, 0);
            syncDateDailyQuests = PlayerPrefs.GetInt(syncDateDailyQuestsKey, 0);
            syncDateAchievemnts = PlayerPrefs.GetInt(syncDateAchievemntsKey, 0);
            syncDateAds = PlayerPrefs.GetInt(syncDateAdsKey, 0);
            syncDateDailyBonus = PlayerPrefs.GetInt(syncDateDailyBonusKey, 0);
            syncDateCompetitions = PlayerPrefs.GetInt(syncDateCompetitionsKey, 0);
            lastGeoposition = PlayerPrefs.GetString(lastGeopositionKey, string.Empty);

            // A changed, non-empty geoposition sets the music date to -1 so it differs from a
            // non-negative server date and the content config is fetched again; the new
            // geoposition is saved straight away. An empty server geoposition leaves the stored
            // one untouched.
            if (!string.IsNullOrEmpty(dates.geoposition) && lastGeoposition != dates.geoposition)
            {
                syncDateMusicBundles = -1;
                lastGeoposition = dates.geoposition;
                PlayerPrefs.SetString(lastGeopositionKey, lastGeoposition);
            }

            // Competitions are keyed to the server's syncDate_brandEvents.
            if (syncDateCompetitions != dates.syncDate_brandEvents)
            {
                ServerConnection.Instance.SendCompetititonsDataRequest(OnCompetitionsLoaded);
                syncDateCompetitions = dates.syncDate_brandEvents;
            }
            else
            {
                GetFromCacheAsync(competitionsFileName, typeof(string), null).OnComplete(OnCompetitionsLoadedFromCache);
            }
            
            if (syncDateMusicBundles != dates.syncDate_musicBundles)
            {
                ServerConnection.Instance.SendContentDataRequest(OnMusicBundlesContentLoaded);
                syncDateMusicBundles = dates.syncDate_musicBundles;
            }
            else
            {
                GetFromCacheAsync(contentConfigName, typeof(ContentProviderData), null).OnComplete(OnMusicBundlesContentLoadedFromCache);
            }

            if (syncDateSettings != dates.syncDate_setting)
            {
                ServerConnection.Instance.SendGetConstantsRequest(OnConstantsLoaded);
                syncDateSettings = dates.syncDate_setting;
            }
            else
            {
                GetFromCacheAsync(contantsConfigName, typeof(AppContantsData), null).OnComplete(OnConstantsLoadedFromCache);
            }

            if (syncDateLocalizations != dates.syncDate_localizations)
            {
                ServerConnection.Instance.SendGetLocalizationsRequest(localizationKey, OnLocalizationsLoaded);
                syncDateLocalizations = dates.syncDate_localizations;
            }
            else
            {
                GetFromCacheAsync(localizationConfigPrefix + localizationKey + localizationConfigSuffix, typeof(LocalizationResponse), null).OnComplete(OnLocalizationsLoadedFromCache);
            }

            if (syncDateAds != dates.syncDate_ads)
            {
                ServerConnection.Instance.SendAdsConfigRequest(OnAdsConfigLoaded);
                syncDateAds = dates.syncDate_ads;
            }
            else
            {
                GetFromCacheAsync(advetisementConfigName, typeof(AdvertisementConfig), null).OnComplete(OnAdsLoadedFromCache);
            }

            if (syncDateDailyBonus != dates.syncDate_dailyRewards)
            {
                ServerConnection.Instance.SendDailyBonusConfigRequest(OnDailyBonusConfigLoaded);
                syncDateDailyBonus = dates.syncDate_dailyRewards;
            }
            else
            {
                GetFromCacheAsync(dailybonusConfigName, typeof(DailyBonusConfig), null).OnComplete(OnDailyBonusLoadedFromCache);
            }

            if (syncDateAchievemnts != dates.syncDate_avatars)
            {
                ServerConnection.Instance.SendAvatarsListRequest(OnAvatarsLoaded);
                syncDateAvatars = dates.syncDate_avatars;
            }
            else
            {
                GetFromCacheAsync(avatarsConfigName, typeof(IngameIcons.IngameIconsConfig), null).OnComplete(OnAvatarsLoadedFromCache);
            }

            _datesUpdated = true;
        }
         

        /// <summary>
        /// The fresh dates object gets an empty extended list so that later Find calls on it search
        /// an empty list instead of hitting null. All seven cache reads start together, and each
        /// handler supplies its own fallback.
        /// </summary>
        private void LoadConfigsFromJson() // for offline mode, and when the sync dates request fails
        {
            _dates = new ConfigDatesScriptsData();
            _dates.synDate_music_extended = new List<BundleSyncData>();

            GetFromCacheAsync(contentConfigName, typeof(ContentProviderData), null).OnComplete(OnMusicBundlesContentLoadedFromCache);
            GetFromCacheAsync(contantsConfigName, typeof(AppContantsData), null).OnComplete(OnConstantsLoadedFromCache);
            GetFromCacheAsync(localizationConfigPrefix + localizationKey + localizationConfigSuffix, typeof(LocalizationResponse), null).OnComplete(OnLocalizationsLoadedFromCache);
            GetFromCacheAsync(advetisementConfigName, typeof(AdvertisementConfig), null).OnComplete(OnAdsLoadedFromCache);
            GetFromCacheAsync(dailybonusConfigName, typeof(DailyBonusConfig), null).OnComplete(OnDailyBonusLoadedFromCache);
            GetFromCacheAsync(avatarsConfigName, typeof(IngameIcons.IngameIconsConfig), null).OnComplete(OnAvatarsLoadedFromCache);
            GetFromCacheAsync(competitionsFileName, typeof(string), null).OnComplete(OnCompetitionsLoadedFromCache);
        }


        /// <summary>
        /// Appends every track from all three levels and starts the loader if it is idle.
        /// Duplicates are allowed, since the loader skips any track already cached.
        /// </summary>
        public void AddToBackgroundTracksQueue(MusicBundle bundle)
        {
            if (_backgroundQueue == null)
            {
                _backgroundQueue = new List<TrackData>();
            }

            _backgroundQueue.AddRange(bundle.level1.tracks);
            _backgroundQueue.AddRange(bundle.level2.tracks);
            _backgroundQueue.AddRange(bundle.level3.tracks);

            TryStartLoading();
        }

        /// <summary>
        /// Caches the received bytes under the code of the track in flight, then clears
        /// _loadingItem, which releases the coroutine's wait. Bytes must only arrive while a track
        /// is in flight, because _loadingItem is dereferenced without a check.
        /// </summary>
        public void BackgroundOnAudioLoaded(byte[] bytes)
        {
            if (bytes != null)
            {
                AddToCacheAsync(_loadingItem.code, bytes, null);
            }

            _loadingItem = null;
        }

        /// <summary>
        /// Only one loader runs at a time; the handle is cleared when the coroutine finishes.
        /// </summary>
        private void TryStartLoading()
        {
            if (_backgroundLoadProcess != null)
            {
                return;
            }

            _backgroundLoadProcess = CoroutineHelper.StartCorotine(BackgroundLoadingTracks());
        }

        /// <summary>
        /// Takes tracks from the front of the queue. A cached track is skipped after a half-second
        /// pause; any other track is loaded and the loop polls every second until
        /// BackgroundOnAudioLoaded clears _loadingItem. When the queue is empty the handle resets,
        /// so a later enqueue starts a new loader.
        /// </summary>
        IEnumerator BackgroundLoadingTracks()
        {
            while (_backgroundQueue != null && _backgroundQueue.Count > 0)
            {
                // Yields for one second once when gameplay still has tracks to load, then
                // continues whether or not they have finished.
                if (Gameplay.GameplayModule.Instance.TracksToLoad > 0)
                {
                    yield return new WaitForSeconds(1);
                }

                _loadingItem = _backgroundQueue[0];
                _backgroundQueue.RemoveAt(0);

                // The track code serves as the cache path; ContainsInCache passes a null type to
                // the key provider.
                if (!ContainsInCache(_loadingItem.code))
                {
                    LoadAudioClip(_loadingItem.code, null);
                }
                else
                {
                    _loadingItem = null;
                    yield return new WaitForSeconds(0.5f);
                }

                while (_loadingItem != null)
                {
                    yield return new WaitForSeconds(1);
                }

            }

            _backgroundLoadProcess = null;
        }

        public event Action MusicBundlesUpdated;
        /// <summary>
        /// Replaces the bundle list and rebuilds the genre list. It unloads covers no allowed
        /// bundle uses, copies each level's tracks into fresh lists, gathers genres and preloads
        /// covers for allowed bundles, and then notifies the profile and any subscribers. For
        /// example, allowed bundles with genres ["rock","pop"] and ["pop"] yield
        /// ["all","rock","pop"].
        /// </summary>
        public void InitMusicBundles(ContentProviderData data)
        {
            _musicBundlesData = data.scriptData.bundles;

            _allGenres = new List<string>();
            _allGenres.Add(ALL_GENRES);

            // The predicate chooses what to unload: a cover is kept only while some allowed bundle
            // has it as packArt.
            _coversContainer.Unload((coverCode) => !_musicBundlesData.Contains((bundle) => bundle.isAllowed && bundle.packArt == coverCode));

            foreach (MusicBundle bundle in _musicBundlesData)
            {
                bundle.SetTracksForLevel(1, new List<TrackData>(bundle.level1.tracks));
                bundle.SetTracksForLevel(2, new List<TrackData>(bundle.level2.tracks));
                bundle.SetTracksForLevel(3, new List<TrackData>(bundle.level3.tracks));

                if (bundle.isAllowed)
                {
                    for (int i = 0; i < bundle.genres.Count; i++)
                    {
                        if (!_allGenres.Contains(bundle.genres[i]))
                        {
                            _allGenres.Add(bundle.genres[i]);
                        }
                    }

                    // A null callback simply preloads the cover into the container.
                    _coversContainer.LoadAsset(bundle.packArt, null);
                }
            }

            PlayerProfile.PlayerProfile profile = PlayerProfile.PlayerProfile.Instance;
            if (profile != null)
            {
                profile.NotifyMusicBundlesChanged(_musicBundlesData);
            }

            if (MusicBundlesUpdated != null)
            {
                MusicBundlesUpdated();
            }
        }

        public void OnPackIconLoaded(string key, Texture2D tex)
        {

        }

        /// <summary>
        /// Set true at the end of BundleGUISetupRoutine, one frame after the views were updated.
        /// </summary>
        public bool BundlesGUISetup { get; private set; }

        /// <summary>
        /// For each allowed bundle, a matching per-bundle date, or offline mode, together with a
        /// cached "content_" entry loads from the cache; all others are requested from the server.
        /// For example, with five allowed bundles of which two are cached and current, three
        /// requests go out and progress counts to three. It must run after InitMusicBundles,
        /// because the allowed list is used without a null check.
        /// </summary>
        public void RequestBundlesContent()
        {
            // Clear out any old 'getMusicBundles' durables on in the gamesparks api, these requests can fire while 
            // the device is in offline mode and then be later flushed out wetting up an unexpected (and repeated) flow of data from 
            // the backend to the entrypoint callbacks.

            var durables = new List<GSRequest>(GS.Instance.DurableQueueEntries);
            int removedCount = 0;
            for (int i = 0; i < durables.Count; i++)
            {
                GSRequest entry = durables[i];
                if (entry.GetString("eventKey") == "getMusicBundle")
                {
                    GS.Instance.RemoveDurableQueueEntry(entry);
                    removedCount++;
                }
            }
            Debug.LogFormat("Removed {0} 'getMusicBundle' durable requests before sending new requests...", removedCount);

            List<MusicBundle> allowedBundles = GetAllowedBundlesList();
            List<int> bundlesToRequest = new List<int>(allowedBundles.Count);
            for (int i = 0; i < allowedBundles.Count; i++)
            {
                MusicBundle bundle = allowedBundles[i];

                // Returns 0 when no date is stored for the bundle, so a bundle never fetched does
                // not match a server date above 0.
                int syncDate = PlayerPrefs.GetInt(syncDateMusicBundlesKey + bundle.bundleId);
                BundleSyncData bundleData = _dates.synDate_music_extended.Find((b) => b.bundleId == bundle.bundleId);

                if ((bundleData != null && syncDate == bundleData.syncDate) || !AppModes.Instance.IsOnline)
                {
                    if (ContainsInCache("content_" + bundle.bundleId))
                    {
                        GetFromCacheAsync("content_" + bundle.bundleId, typeof(MusicBundle), null).OnComplete(OnBundleDataLoadedFromCache);
                        continue;
                    }
                }

                // Stores an index into allowedBundles, which the request loop resolves back to a
                // bundle id.
                bundlesToRequest.Add(i);
            }

            requestedBundles = bundlesToRequest.Count;
            respondedBundles = 0;

            if (requestedBundles > 0)
            {
                Debug.LogFormat("About to request {0} bundles' content", requestedBundles);
                for (int i = 0; i < requestedBundles; i++)
                {
                    ServerConnection.Instance.GetMusicBundleContent(allowedBundles[bundlesToRequest[i]].bundleId, OnBundleResponded);
                }
            }
            else
            {
                // With nothing to request, GUI setup starts right away without waiting for the
                // cache reads started above to complete.
                CoroutineHelper.StartCorotine(BundleGUISetupRoutine());
            }


        }

        /// <summary>
        /// Counts a response and, while the Loading screen is shown, updates its progress. For
        /// example, 2 of 3 responses gives floor(66.67) = 66 percent. GUI setup starts only when
        /// the count reaches the number requested.
        /// </summary>
        private void OnBundleResponded()
        {
            respondedBundles++;

            if (GUISystem.Instance.CurrentScreenId == "Loading")
            {
                string percent = Mathf.FloorToInt((float)respondedBundles / (float)requestedBundles * 100f).ToString();

                Dictionary<string, object> data = new Dictionary<string, object>();

                if (UnitySingleton<UILocalisation>.Instance.Enabled)
                {
                    // With UI localisation enabled, the percentage goes under a loading token
                    // together with a text key; otherwise an English string is formatted directly.
                    data.Add(GUIParams.LoadingTokens[2], percent);
                    data.Add("loadingText", "loadingview_downloading_packs");
                }
                else {
                    data.Add("loadingText", string.Format("Downloading packs {0}%...", percent));
                }


                GUISystem.Instance.UpdateView ("Loading", data);
            }

            // GUI setup starts only when the response count reaches the request count.
            if (requestedBundles > respondedBundles)
            {
                //Not all bundles are responded yet
                return;
            }

            Debug.LogFormat("All {0} bundles have responded, starting bundle GUI setup routine", respondedBundles);
            CoroutineHelper.StartCorotine(BundleGUISetupRoutine());
        }

        /// <summary>
        /// Asks the PackSelect and Home views to refresh once bundle data is in place, waits one
        /// frame, then marks setup done.
        /// </summary>
        IEnumerator BundleGUISetupRoutine()
        {
            // Reload the ui after all the data is there.
            var packSelectParams = new Dictionary<string, object>();
            packSelectParams.Add("LoadingSetPackData", true);
            GUISystem.Instance.UpdateView("PackSelect", packSelectParams);

            GUISystem.Instance.UpdateView("Home", null);

            yield return null;

            BundlesGUISetup = true;
        }


        /// <summary>
        /// On success, a non-null bundle is merged into the matching loaded bundle. On failure,
        /// every bought bundle's per-bundle date is set to -1 so it no longer matches the server
        /// date and the next request fetches it.
        /// </summary>
        public void OnBundleDataLoadedFromCache(object sender, EventArgs e)
        {
            var asyncOperation = (Jalrarex.Async.IResultAsyncOperation)sender;
            bool success = asyncOperation.ErrorException == null;

            if (success)
            {
                var data = (MusicBundle)asyncOperation.Result;
                if (data != null)
                {
                    SetBundleData(data);
                }
            }
            else
            {
                foreach (BoughtBundleData bby in PlayerProfile.PlayerProfile.Instance.BoughtMusicBundles)
                {
                    PlayerPrefs.SetInt(syncDateMusicBundlesKey + bby.bundleId, -1);
                }
                // This call removes pending durable getMusicBundle requests before sending new
                // ones, so retries do not pile up in the queue. Offline it would read the same
                // cache entry again, so the bundle is left without its content.
                if (AppModes.Instance.IsOnline)
                    RequestBundlesContent();
            }
        }

        /// <summary>
        /// Merges the bundle, caches it as "content_" plus its id and stores its server date when
        /// one is known. Without an extended-date entry nothing is stored, so the next
        /// RequestBundlesContent requests the bundle again.
        /// </summary>
        public void OnBundleDataLoadedFromBackend(MusicBundle bundle)
        {
            SetBundleData(bundle);

            AddToCacheAsync("content_" + bundle.bundleId, bundle, null);

            BundleSyncData bundleData = _dates.synDate_music_extended.Find((b) => b.bundleId == bundle.bundleId);
            if (bundleData != null)
            {
                PlayerPrefs.SetInt(syncDateMusicBundlesKey + bundle.bundleId, bundleData.syncDate);
            }
        }

        /// <summary>
        /// Updates only the already loaded bundle with the same id; a bundle id not in the list is
        /// ignored. Track lists are copied, level objects and categories replaced, and genres of
        /// allowed bundles added to the genre list.
        /// </summary>
        private void SetBundleData(MusicBundle bundle)
        {
            MusicBundle packFromArray = _musicBundlesData.Find((b) => b.bundleId == bundle.bundleId);
            if (packFromArray != null)
            {
                packFromArray.SetTracksForLevel(1, new List<TrackData>(bundle.level1.tracks));
                packFromArray.SetTracksForLevel(2, new List<TrackData>(bundle.level2.tracks));
                packFromArray.SetTracksForLevel(3, new List<TrackData>(bundle.level3.tracks));

                packFromArray.wrongTracks = new List<TrackData>(bundle.wrongTracks);

                packFromArray.level1 = bundle.level1;
                packFromArray.level2 = bundle.level2;
                packFromArray.level3 = bundle.level3;

                if (bundle.isAllowed)
                {
                    for (int i = 0; i < bundle.genres.Count; i++)
                    {
                        if (!_allGenres.Contains(bundle.genres[i]))
                        {
                            _allGenres.Add(bundle.genres[i]);
                        }
                    }
                }

                packFromArray.categories = bundle.categories;
            }
        }

        /// <summary>
        /// Returns null both before bundles are loaded and when no bundle has the id.
        /// </summary>
        public MusicBundle GetBundle(string id)
        {
            if (_musicBundlesData == null)
            {
                return null;
            }

            if (_musicBundlesData.Exists((bndl) => bndl.bundleId == id))
            {
                return _musicBundlesData.Find((bndl) => bndl.bundleId == id);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns a new list on every call, so callers may change it without affecting the stored
        /// bundles.
        /// </summary>
        public List<MusicBundle> GetAllowedBundlesList()
        {
            if (_musicBundlesData == null)
            {
                return null;
            }

            return new List<MusicBundle> (_musicBundlesData.FindAll((mb) => mb.isAllowed));
        }

        public bool IsAllowedBundle(string id)
        {
            List<MusicBundle> allowedBundles = GetAllowedBundlesList();

            for (int i = 0; i < allowedBundles.Count; i++)
            {
                if (allowedBundles[i].bundleId == id)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns 0 before bundles are loaded.
        /// </summary>
        public int GetNumOfAllowedBundles()
        {
            if (_musicBundlesData == null)
            {
                return 0;
            }
            return _musicBundlesData.Count((mb) => mb.isAllowed);
        }

        /// <summary>
        /// Non-"all" genres return only the bundles that list that genre, allowed or not.
        /// </summary>
        public List<MusicBundle> GetBundlesListWithGenre(string genre)
        {
            if (genre == ALL_GENRES)
            {
                return new List<MusicBundle>(_musicBundlesData);
            }
            else
            {
                return _musicBundlesData.FindAll((b) => b.genres.Contains(genre));
            }
        }

        public List<string> GetGenresList()
        {
            return new List<string>(_allGenres);
        }

        /// <summary>
        /// The last allowed bundle in list order. An empty allowed list makes Last() throw
        /// InvalidOperationException.
        /// </summary>
        public MusicBundle GetLastBoughtBundle()
        {
            List<MusicBundle> allowedBundles = GetAllowedBundlesList();

            if (allowedBundles == null)
            {
                return null;
            }

            return allowedBundles.Last();
        }

        /// <summary>
        /// Returns null with fewer than three allowed bundles. Otherwise it returns the three
        /// lowest-ranked featured bundles, or the first three allowed bundles when fewer than three
        /// are featured. For example, with A, B, C and D allowed and only D and B featured, the
        /// result is A, B, C.
        /// </summary>
        public MusicBundle[] GetFeaturedBundles()
        {
            List<MusicBundle> allowedBundles = GetAllowedBundlesList();

            if (allowedBundles == null || allowedBundles.Count < 3)
            {
                return null;
            }
            else
            {
                MusicBundle[] featuredBundles = new MusicBundle[3];

                List<MusicBundle> featuredList = allowedBundles.Where(x => x.Categories.ContainsKey("packselect_category_featured")).OrderBy(x => x.Categories["packselect_category_featured"]).ToList();

                if (featuredList == null || featuredList.Count < 3)
                {
                    featuredBundles[0] = allowedBundles[0];
                    featuredBundles[1] = allowedBundles[1];
                    featuredBundles[2] = allowedBundles[2];
                }
                else
                {
                    featuredBundles[0] = featuredList[0];
                    featuredBundles[1] = featuredList[1];
                    featuredBundles[2] = featuredList[2];
                }

                return featuredBundles;
            }
        }

        /// <summary>
        /// Collects category keys in first-seen order across allowed bundles, then lists each
        /// category's bundles sorted by their value in that category. For example, X with {top:2}
        /// and Y with {top:1} give top → [Y, X].
        /// </summary>
        public Dictionary<string, List<MusicBundle>> GetCategorisedBundles()
        {
            Dictionary<string, List<MusicBundle>> bundleDictionary = new Dictionary<string, List<MusicBundle>>();

            List<string> allCategories = new List<string>();

            List<MusicBundle> allowedBundles = GetAllowedBundlesList();

            foreach (MusicBundle bundle in allowedBundles)
            {
                foreach (string category in bundle.Categories.Keys)
                {
                    if (!allCategories.Contains(category))
                    {
                        allCategories.Add(category);
                    }
                }
            }

            foreach (string category in allCategories)
            {
                List<MusicBundle> categoryBundles = allowedBundles.Where(x => x.Categories.ContainsKey(category)).OrderBy(x => x.Categories[category]).ToList();

                bundleDictionary.Add(category, categoryBundles);
            }

            return bundleDictionary;
        }

        /// <summary>
        /// Allowed bundles that carry at least one category.
        /// </summary>
        public List<MusicBundle> GetBundlesWithCategories()
        {
            List<MusicBundle> allowedBundles = GetAllowedBundlesList();

            List<MusicBundle> categoryBundles = allowedBundles.Where(x => x.Categories.Keys.Count > 0).ToList();

            return categoryBundles;
        }

        public static readonly bool EnableEncryption = true;

        /// <summary>
        /// Created on first access; that first call also builds the whole provider stack in the
        /// constructor.
        /// </summary>
        public static MELLENIAContentProvider Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new MELLENIAContentProvider();
                }
                return _instance;
            }
        }

        public string CachePath
        {
            get
            {
                return _cachePath;
            }
        }

        #region IContentProvider implementation

        /// <summary>
        /// Rejects an empty path or a null type. When the cache lacks the key and the embedded
        /// content has the path, the embedded copy is served; otherwise the content provider loads
        /// it, so a cached entry takes priority over an embedded one.
        /// </summary>
        public IResultAsyncOperation LoadAsync(string path, Type type, object asyncState)
        {
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentException("path is null or empty");
            }
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            Debug.LogFormat("LoadAsync: {0}", path);
            var key = _cacheKeyProvider.GetCacheKey(path, type);
            if (!_cache.Contains(key))
            {
                var internalPath = PathProvider.GetAbsoluteEmbeddedResourceUrl(path);
                if (_internalContentProvider.Contains(internalPath, type))
                {
                    return _internalContentProvider.LoadAsync(internalPath, type, asyncState);
                }
            }


            return _contentProvider.LoadAsync(path, type, asyncState).OnComplete(Handle_LoadAsync);
        }

        /// <summary>
        /// Only logs a failure; the callers' own completion handlers still run and inspect
        /// ErrorException themselves.
        /// </summary>
        private void Handle_LoadAsync(object sender, EventArgs e)
        {
            var asyncOperation = (IResultAsyncOperation)sender;
            asyncOperation.Completed -= Handle_LoadAsync;
            var exception = asyncOperation.ErrorException;
            if (exception != null)
            {
                Debug.LogWarning(exception);
                return;
            }
        }

        /// <summary>
        /// Tries the embedded provider first, then the network provider, and returns true as soon
        /// as either one accepts the object.
        /// </summary>
        public bool Unload(object obj)
        {
            if (_internalContentProvider.Unload(obj))
            {
                return true;
            }
            if (_contentProvider.Unload(obj))
            {
                return true;
            }
            return false;
        }

        public void UnloadAll()
        {
            _internalContentProvider.UnloadAll();
            _contentProvider.UnloadAll();
        }

        /// <summary>
        /// Force-unloads the object from both providers, then removes the cache entry for the path.
        /// </summary>
        public void UnloadAndDelete(object value, string path)
        {
            _internalContentProvider.ForceUnload(value);
            _contentProvider.ForceUnload(value);

            var key = _cacheKeyProvider.GetCacheKey(path, null);
            _cache.Remove(key);
        }

        public bool ContainsInCache(string path)
        {
            var key = _cacheKeyProvider.GetCacheKey(path, null);
            return _cache.Contains(key);
        }
        /// <summary>
        /// Returns the cache's result for removing the entry; CheckAppVersion ignores it.
        /// </summary>
        public bool Delete(string path)
        {
            string key = _cacheKeyProvider.GetCacheKey(path, null);
            return _cache.Remove(key);
        }

        #endregion

        #region CacheProvider implementation
        /// <summary>
        /// An exception while building the key or starting the read is turned into a failed
        /// operation, so callers get it through their completion handler instead of at the call
        /// site.
        /// </summary>
        private IResultAsyncOperation GetFromCacheAsync(string path, Type type, object asyncState)
        {
            Debug.LogFormat("GetFromCacheAsync: {0}", path);
            try
            {
                string key = _cacheKeyProvider.GetCacheKey(path, null);
                return _cache.GetAsync(key, type, asyncState);
            }
            catch (Exception ex)
            {
                return Jalrarex.Async.AsyncOperation.FromErrorResult(ex, asyncState);
            }
        }

        /// <summary>
        /// Same conversion for writes; the callers in this class ignore the returned operation.
        /// </summary>
        private IAsyncOperation AddToCacheAsync(string path, object value, object asyncState)
        {
            Debug.LogFormat("AddToCacheAsync: {0}", path);
            try
            {
                string key = _cacheKeyProvider.GetCacheKey(path, null);
                return _cache.AddAsync(key, value, asyncState);
            }
            catch (Exception ex)
            {
                return Jalrarex.Async.AsyncOperation.FromError(ex, asyncState);
            }
        }

        /// <summary>
        /// Run by OnDataSyncronized after every config has loaded successfully.
        /// </summary>
        private IAsyncOperation CleanupCacheAsync(object asyncSate)
        {
            return _cache.CleanupAsync(asyncSate);
        }
        #endregion
    }
}
