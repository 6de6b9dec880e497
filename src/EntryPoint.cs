/*
 * Runs the app's startup sequence as a Unity component and then watches connectivity once the game
 * is loaded. Awake sets frame rate, logging and server choice and subscribes to GS availability.
 * Start runs the Startup coroutine, which waits for the Loading view and hands off to Setup. Setup
 * handles the first-launch prompt and the no-internet case, then waits for GS and logs in. The
 * login result passes through the features, cache and profile callbacks; each sets a readiness
 * flag and pushes a progress value to the Loading view, and TryEndLoading finishes only when all
 * of them are ready.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Runtime.CompilerServices;
using GameSparks.Core;
using GoogleMobileServices.Games;
using UnityEngine;

/// <summary>
/// Instance is assigned in Awake. Inside this class, only OnAuthCompleted, FeaturesRequestCallback
/// and OnProfileSettedUp are handed out as callbacks; the other public handlers, such as
/// OnCacheUpdated and OnGUISettedUp, are not called here.
/// </summary>
public class EntryPoint : MonoBehaviour
{
    /// <summary>
    /// Raised at the end of OnApplicationFocus, after the session timing has been updated: true
    /// when focus is gained, false when it is lost.
    /// </summary>
    public static event Action<bool> EvApplicationFocus;
    /// <summary>
    /// Raised only from Update, after a loaded game has flipped AppModes.IsOnline. It carries no
    /// argument, so listeners must read the new state from AppModes.
    /// </summary>
    public static event Action EvOnlineModeChanged;

    /// <summary>
    /// Countdown in seconds. While it is positive, Update only decrements it; after each check it
    /// is set back to 0.5, so a loaded game checks the network about twice a second. The first
    /// check also waits half a second after loading ends.
    /// </summary>
    private float _networkCheckDt = 0.5f;
    /// <summary>
    /// Assigned in Awake and never cleared, so it points at the last EntryPoint that woke.
    /// </summary>
    public static EntryPoint Instance { get; private set; }
    /// <summary>
    /// Set only by TryEndLoading and cleared by RestartApplication. It gates the network polling in
    /// Update and ends the DownloadBundlesIcons loop.
    /// </summary>
    public bool GameLoaded { get; private set; }
    /// <summary>
    /// Set by LoadOffline and cleared in TryEndLoading once OnAuthCompleted has run. While true,
    /// Update issues a recovery Login as soon as internet and GS are both available.
    /// </summary>
    public bool LoadedOffline { get; private set; }

    /// <summary>
    /// Focused play time in milliseconds. The getter adds the current focused stretch to the banked
    /// total only while hasFocusTime is later than lostFocusTime. For example, 60000 banked and
    /// focus regained 5 s ago gives 65000; while unfocused, only the banked 60000 is returned.
    /// </summary>
    public int SessionDuration
    {
        get { return lostFocusTime > hasFocusTime ? sessionDuration : sessionDuration + (int)(DateTime.Now - hasFocusTime).TotalMilliseconds; }
    }

    /// <summary>
    /// Set when OnCacheUpdated reports success; this is one of the four conditions TryEndLoading
    /// requires.
    /// </summary>
    private bool _dataRecieved;
    /// <summary>
    /// Set by OnGUISettedUp. It also stops OnCacheUpdated from calling InitGUI a second time.
    /// </summary>
    private bool _guiSetted;
    private bool _facebookInitilaized;
    /// <summary>
    /// Set by a successful OnProfileSettedUp; TryEndLoading requires it.
    /// </summary>
    private bool _profileReady;
    /// <summary>
    /// Set once the GS wait in WaitForGamesparksEstablishConnection has finished, and cleared on a
    /// full restart.
    /// </summary>
    private bool _connectionEstablished;
    /// <summary>
    /// When true, Setup goes straight to the lost-connection popup, OnCacheUpdated may load the
    /// profile from cache, and TryEndLoading reconnects GS and then clears the flag.
    /// </summary>
    private bool _forceLoadOffline;
    /// <summary>
    /// Mirrors the last GS.GameSparksAvailable notification; WaitForGamesparksEstablishConnection
    /// polls it every frame.
    /// </summary>
    private bool _gameSparksAvailable;
    /// <summary>
    /// Guards the recovery Login in Update so that it fires at most once for the lifetime of this
    /// component.
    /// </summary>
    private bool _loginCalled;
    /// <summary>
    /// Set by OnAuthCompleted whether the login succeeded or not. TryEndLoading uses it to clear
    /// LoadedOffline.
    /// </summary>
    private bool _loggedInNW;
    private bool _requestedAppleAuth;
    /// <summary>
    /// Banked focused milliseconds from earlier focus stretches. It grows on each focus loss and is
    /// reset to zero after a long absence.
    /// </summary>
    private int sessionDuration;
    /// <summary>
    /// Start of the current focused stretch. It is first set in Awake, so the SessionDuration
    /// getter treats the app as focused from launch.
    /// </summary>
    private DateTime hasFocusTime;
    /// <summary>
    /// Time of the last focus loss. It keeps its default (minimum) value until the first loss.
    /// </summary>
    private DateTime lostFocusTime;

    /// <summary>
    /// Runs before Start, so Instance and the GS subscription already exist when the Startup
    /// coroutine begins.
    /// </summary>
    public void Awake()
    {
        // Unity ignores targetFrameRate while vSyncCount is non-zero, so vSync is turned off first
        // to make the 30 fps cap take effect.
        QualitySettings.vSyncCount = 0;
        Application.targetFrameRate = 30;
        Debug.LogWarning("EntryPoint - Awake");

        // Writes fixed values under the two constant pref keys on every launch, replacing whatever
        // was stored before.
        PlayerPrefs.SetInt(SELECTED_API, 2);
        PlayerPrefs.SetInt(SELECTED_API_DEBUG, 0);

        // The server type is set before GameServerSettings.Init is called just below.
        MELLENIA.GameServerSettings.SelectedType = MELLENIA.GameServerType.Stage; // GameServer selection

        GameSparksSettings.DebugBuild = false;
        // Debug builds pass every log type through the Unity logger; other builds pass only
        // warnings, errors and exceptions.
        Debug.unityLogger.filterLogType = Debug.isDebugBuild ? LogType.Log : LogType.Warning;

        Debug.LogWarning("Pre Init Game Server Settings");
        MELLENIA.GameServerSettings.Init();
        Debug.LogWarning("Post Init Game Server Settings");

        Debug.LogWarning("Pre Google Mobile Services connect");
        GamesService.Current.Connect();
        Debug.LogWarning("Post Google Mobile Services connect");

        GameLoaded = false;
        Instance = this;
        _guiSetted = false;
        hasFocusTime = DateTime.Now;
        _gameSparksAvailable = false;
        // Subscribing here means every later availability change, including after
        // RestartApplication cycles GS, updates _gameSparksAvailable.
        GS.GameSparksAvailable += GameSparksAvailable;
        // Starts measuring load time; Update logs the total once GameLoaded becomes true.
        _loadingTimer = 0;
    }

    /// <summary>
    /// Stores the reported availability and turns the durable queue on every time, even when
    /// available is false.
    /// </summary>
    private void GameSparksAvailable(bool available) 
    {
        Debug.LogFormat("GameSparksAvailable - {0}", available);
        _gameSparksAvailable = available;

        GS.Instance.DurableQueueRunning = true;
    }

    /// <summary>
    /// Startup is run as a coroutine because it waits on the GUI across frames.
    /// </summary>
    private void Start()
    {
        Debug.Log("Entry Point Start reached");
        StartCoroutine(Startup());
    }
    
    /// <summary>
    /// Public entry for the loading pipeline. Start runs it, RestartApplication reruns it, and the
    /// new-player branch of the first-launch prompt reruns it too.
    /// </summary>
    public IEnumerator Startup()
    {
        Debug.LogWarning("EntryPoint - Start");

        // Skips one frame so other objects can finish their own Awake and Start before the GUI is
        // queried.
        yield return null;

        // Keeps waiting while the Loading view is not visible and ViewsNotNull is true. It moves
        // on once Loading is shown, or as soon as ViewsNotNull turns false.
        yield return new WaitWhile(() => !MELLENIA.GUI.GUISystem.Instance.IsViewVisible("Loading") && MELLENIA.GUI.GUISystem.Instance.ViewsNotNull);
        
        Debug.LogWarning("Track loading event");
        
        Debug.LogWarning("Initialise Social networks");
        MELLENIA.Utils.Singleton<MELLENIA.Social.SocialProvider>.Instance.InitSocialNetworks();

        Debug.LogWarning("Start Setup");
        // Setup contains only yield break, so StartCoroutine runs it to the end before returning.
        // Any popup, the online flag and the GS wait are all in place by the next line.
        StartCoroutine(Setup());

        Debug.LogWarning("Update progress");
        // When UILocalisation is enabled, the Loading view gets a localization key; otherwise it
        // gets literal English text. Every progress step below follows the same pattern.
        if (MELLENIA.Utils.UnitySingleton<UILocalisation>.Instance.Enabled)
            SendProgress(0.1f, "loadingview_starting_up");
        else
            SendProgress(0.1f, "Starting up...");
    }

    /// <summary>
    /// Used as the retry callback of the lost-connection popups. Player, GUI and ad state are reset
    /// only if the game had finished loading. Otherwise only GS is cycled and Startup rerun.
    /// </summary>
    public void RestartApplication()
    {
        Debug.Log("RestartApplication");
        _loadingTimer = 0;
        if (GameLoaded == true)
        {
            // Clearing GameLoaded stops the network polling in Update until TryEndLoading succeeds
            // again.
            GameLoaded = false;
            MELLENIA.GUI.GUISystem.Instance.OnRestart();
            MELLENIA.Utils.Singleton<MELLENIA.Advertisement.AdvertisementModule>.Instance.OnRestart();
            MELLENIA.PlayerProfile.PlayerProfile.Instance.ResetProfile();
            // Clears the readiness flags so that TryEndLoading cannot finish before the new pass
            // has fetched fresh data and profile.
            _dataRecieved = false;
            _facebookInitilaized = false;
            _connectionEstablished = false;
            _profileReady = false;
        }

        // Resets, disconnects and reconnects GS before rerunning Startup, so the next pass logs in
        // over a new connection.
        GS.Reset();
        GS.Disconnect();
        GS.Reconnect();
        StartCoroutine(Startup());
    }

    /// <summary>
    /// Initialises the A/B test manager. WaitForGamesparksEstablishConnection also does this on
    /// each loading pass.
    /// </summary>
    public void InitAdditionalModules()
    {
        MELLENIA.Utils.Singleton<MELLENIA.ABTests.ABTestManager>.Instance.Init();
    }

    /// <summary>
    /// Does nothing beyond timing until the game is loaded. After that it throttles itself with
    /// _networkCheckDt and moves AppModes between online and offline.
    /// </summary>
    private void Update()
    {
        CheckLoadingTime(Time.deltaTime);

        if (GameLoaded)
        {

            // Logs the elapsed load time once, in fixed-point format, the first frame after
            // loading completes.
            if(_loadingTimerComplete == false)
            {
                Debug.LogWarningFormat("Loading time: {0}s", _loadingTimer.ToString("F"));
                _loadingTimerComplete = true;
            }

            if (_networkCheckDt > 0)
            {
                _networkCheckDt -= Time.deltaTime;
                return;
            }

            _networkCheckDt = 0.5f;

            // Online: if the internet drops, the app switches to offline and notifies listeners.
            if (MELLENIA.Utils.Singleton<AppModes>.Instance.IsOnline)
            { // Online mode connection control
                if (MELLENIA.Utils.Singleton<AppModes>.Instance.IsInternetAvailable == false)
                {
                    Debug.LogWarning("AppModes.Instance.IsOnline = false;");
                    MELLENIA.Utils.Singleton<AppModes>.Instance.IsOnline = false;
                    if (EvOnlineModeChanged != null)
                        EvOnlineModeChanged();
                }
            }
            else
            { // Offline mode
                if (MELLENIA.Utils.Singleton<AppModes>.Instance.IsOnline == false)
                {
                    // Going back online needs both internet and an available, authenticated GS
                    // session; internet alone is not enough.
                    if (MELLENIA.Utils.Singleton<AppModes>.Instance.IsInternetAvailable == true &&
                        MELLENIA.Utils.Singleton<AppModes>.Instance.IsGameSparksAvailableAndAuthenticated)
                    {
                        Debug.LogWarning("AppModes.Instance.IsOnline = true;");
                        MELLENIA.Utils.Singleton<AppModes>.Instance.IsOnline = true;

                        if (MELLENIA.Utils.Singleton<AppModes>.Instance.IsOnline)
                            if (MELLENIA.Utils.Singleton<MELLENIA.Purchases.PurchasesModule>.Instance.PurchasesData == null || MELLENIA.Utils.Singleton<MELLENIA.Purchases.PurchasesModule>.Instance.PurchasesData.Count <= 0)
                            MELLENIA.BackendConnection.ServerConnection.Instance.SendListVirtualGoodsRequiest();

                        if (EvOnlineModeChanged != null)
                            EvOnlineModeChanged();
                    }
                    // A session that loaded offline also gets one recovery login once internet and
                    // GS are available. This check needs only GS availability, not authentication.
                    if (LoadedOffline) {
                        if(MELLENIA.Utils.Singleton<AppModes>.Instance.IsInternetAvailable && 
                            MELLENIA.Utils.Singleton<AppModes>.Instance.IsGameSparksAvailable &&
                            _loginCalled ==false)
                        {
                            Login();
                            _loginCalled = true;
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// Seconds accumulated by CheckLoadingTime from Awake or the last reset; it is logged once
    /// after loading.
    /// </summary>
    private float _loadingTimer;
    /// <summary>
    /// Ensures the load-time log in Update is written only once.
    /// </summary>
    private bool _loadingTimerComplete;

    /// <summary>
    /// Adds each frame's delta to _loadingTimer. Awake, RestartApplication and the first-launch
    /// paths reset the timer to zero.
    /// </summary>
    private void CheckLoadingTime(float deltaTime)
    {
        _loadingTimer += deltaTime;

        if (GameLoaded) 
            return;

        if (_forceLoadOffline || _isFirstLaunchProcess || MELLENIA.Utils.Singleton<AppModes>.Instance.IsFirstLaunch)
            return;
    }

    /// <summary>
    /// Hides the lost-connection popup.
    /// </summary>
    private void HandleNoConnectionPopupResult()
    {
        MELLENIA.GUI.GUISystem.Instance.HidePopup("NewLostConnection");
    }

    /// <summary>
    /// True while the ExistPlayerFound prompt is waiting for an answer; it is set in Setup and
    /// cleared by the prompt's callback.
    /// </summary>
    private bool _isFirstLaunchProcess;

    /// <summary>
    /// Callback for the ExistPlayerFound prompt: true means the player chose to load the existing
    /// account, false means starting fresh.
    /// </summary>
    private void HandleExistPlayerFoundPopupResult(bool isLoadExistPlayer)
    {
        // Choosing the existing account without internet shows the lost-connection popup and
        // returns. The prompt stays up and IsFirstLaunch stays true, so the retry's Setup reaches
        // the same prompt again.
        if (isLoadExistPlayer && MELLENIA.Utils.Singleton<AppModes>.Instance.IsInternetAvailable == false)
        {
            var parameters = new Dictionary<string, object>()
            {
                { "callback", new MELLENIA.Callbacks.SimpleCallback(RestartApplication) }
            };
            MELLENIA.GUI.GUISystem.Instance.ShowPopup("NewLostConnection", parameters);
            return;
        }

        MELLENIA.GUI.GUISystem.Instance.HidePopup("ExistPlayerFound");

        // Clearing IsFirstLaunch before restarting lets the next Setup pass skip the prompt and go
        // on to connect.
        MELLENIA.Utils.Singleton<AppModes>.Instance.IsFirstLaunch = false;
        _loadingTimer = 0;
        _isFirstLaunchProcess = false;
        // Existing player: RestartApplication cycles GS and reruns Startup; since GameLoaded is
        // still false here, it does no profile reset. New player: the stored credentials are
        // deleted first and Startup is rerun without cycling GS.
        if (isLoadExistPlayer)
        {
            _forceLoadOffline = false;
            RestartApplication();
        }
        else
        {
            MELLENIA.SingleAccountLogin.AccountLogin.DeleteLoginCredentials(false);
            StartCoroutine(Startup());
        }
    }

    /// <summary>
    /// Decides whether loading can go online. It stops at the first-launch prompt or the
    /// lost-connection popup, and their callbacks pick the flow back up.
    /// </summary>
    private IEnumerator Setup()
    {
        // Seeds localization with the built-in loading strings. It keeps the current locale, or
        // uses "en" when the locale is null or empty.
        MELLENIA.Utils.Singleton<MELLENIA.LocalizationModule.Localization>.Instance.Init(
            GetInitLocalization(),
            string.IsNullOrEmpty(MELLENIA.Utils.Singleton<MELLENIA.LocalizationModule.Localization>.Instance.currentLocale)
            ? "en"
            : MELLENIA.Utils.Singleton<MELLENIA.LocalizationModule.Localization>.Instance.currentLocale);

        if (MELLENIA.Utils.Singleton<AppModes>.Instance.IsFirstLaunch)
        {
            // Saved credentials on a first launch mean an earlier install. The player is asked
            // first, and the rest of Setup is skipped until the callback answers.
            if (MELLENIA.SingleAccountLogin.AccountLogin.IsKeychainContainsLoginCredentials())
            {
                _loadingTimer = 0;
                _isFirstLaunchProcess = true;
                var parameters = new Dictionary<string, object>()
                {
                    { "callback", new MELLENIA.Callbacks.BoolCallback(HandleExistPlayerFoundPopupResult) }
                };
                MELLENIA.GUI.GUISystem.Instance.ShowPopup("ExistPlayerFound", parameters);
                yield break;
            }
            else
            {
                // No saved credentials, so this counts as a normal launch from now on.
                MELLENIA.Utils.Singleton<AppModes>.Instance.IsFirstLaunch = false;
            }
        }

        if (MELLENIA.Utils.UnitySingleton<UILocalisation>.Instance.Enabled)
            SendProgress(0.15f, "loadingview_connectingtoserver");
        else
            SendProgress(0.15f, "Connecting to server...");

        // With no internet, or when offline loading is forced, the app goes offline and shows the
        // lost-connection popup with RestartApplication as its retry. Loading goes no further on
        // this pass.
        if (MELLENIA.Utils.Singleton<AppModes>.Instance.IsInternetAvailable == false || _forceLoadOffline)
        {
            Debug.LogWarning("LOADING");
            Debug.LogWarning("AppModes.Instance.IsOnline = false;");
            MELLENIA.Utils.Singleton<AppModes>.Instance.IsOnline = false;
            var parameters = new Dictionary<string, object>()
            {
                { "callback", new MELLENIA.Callbacks.SimpleCallback(RestartApplication) }
            };
            MELLENIA.GUI.GUISystem.Instance.ShowPopup("NewLostConnection", parameters);
            yield break;
        }

        Debug.LogWarning("AppModes.Instance.IsOnline = true;");
        MELLENIA.Utils.Singleton<AppModes>.Instance.IsOnline = true;

        // The online path continues in a separate coroutine that waits for GS.
        StartCoroutine(WaitForGamesparksEstablishConnection());
    }

    /// <summary>
    /// Marks the session as loaded offline, which enables the recovery login in Update, and starts
    /// the content provider.
    /// </summary>
    private void LoadOffline()
    {
        LoadedOffline = true;
        MELLENIA.Cache.MELLENIAContentProvider.Instance.Init();
    }

    /// <summary>
    /// Polls every frame until GS has reported available and its durable queue is empty, so queued
    /// requests are flushed before logging in.
    /// </summary>
    private IEnumerator WaitForGamesparksEstablishConnection()
    {
        while (_gameSparksAvailable == false || GameSparks.Core.GS.Instance.DurableQueueEntries.Count > 0)
            yield return null;

        MELLENIA.Utils.Singleton<MELLENIA.ABTests.ABTestManager>.Instance.Init();

        _connectionEstablished = true;

        if (MELLENIA.Utils.UnitySingleton<UILocalisation>.Instance.Enabled)
            SendProgress(0.25f, "loadingview_logging_in");
        else
            SendProgress(0.25f, "Logging in...");

        // Progress goes to 0.25 before login; OnAuthCompleted continues the chain.
        Login();
    }

    /// <summary>
    /// Shared by the startup path and the offline-recovery branch of Update; either way the result
    /// goes to OnAuthCompleted.
    /// </summary>
    private void Login()
    {
        MELLENIA.Utils.Singleton<MELLENIA.SingleAccountLogin.AccountLogin>.Instance.StartLogin(OnAuthCompleted);
    }

    /// <summary>
    /// A true value sends the GUI to the ForceUpdate view with the given appId; false does nothing.
    /// </summary>
    public void OnRequiredUpdateResponse(bool value, string appId = "")
    {
        if(value == true)
        {
            var parameters = new Dictionary<string, object>()
            {
                { "appId", appId }
            };
            MELLENIA.GUI.GUISystem.Instance.Navigate("ForceUpdate", parameters, true, false);
        }
    }

    /// <summary>
    /// Login result handler. _loggedInNW is set before success is checked, so a failed login also
    /// lets TryEndLoading clear LoadedOffline.
    /// </summary>
    public void OnAuthCompleted(bool success, object data)
    {
        _loggedInNW = true;

        if (success)
        {
            if (MELLENIA.Utils.UnitySingleton<UILocalisation>.Instance.Enabled)
                SendProgress(0.5f, "loadingview_logged_in");
            else
                SendProgress(0.5f, "Logged in...");

            // The three requests are sent one after another without waiting. The features reply
            // continues the loading chain; the level and challenge replies go straight to their
            // managers.
            MELLENIA.BackendConnection.ServerConnection.Instance.CheckFeaturesRequest(FeaturesRequestCallback);
            MELLENIA.BackendConnection.ServerConnection.Instance.GetPlayerLevelRequest(XPManager.Instance.InitPlayerLevels);
            MELLENIA.BackendConnection.ServerConnection.Instance.GetChallengesRequest(ChallengesManager.Instance.InitChallenges);
        }
        else
            OnNoConnection("on auth failed");
    }

    /// <summary>
    /// The int argument is not read. The method only reports progress 0.55 and starts the content
    /// provider.
    /// </summary>
    public void FeaturesRequestCallback(int val)
    {
        if (MELLENIA.Utils.UnitySingleton<UILocalisation>.Instance.Enabled)
            SendProgress(0.55f, "loadingview_requesting_data");
        else
            SendProgress(0.55f, "Requesting data...");

        MELLENIA.Cache.MELLENIAContentProvider.Instance.Init();
    }

    /// <summary>
    /// Does nothing when the app is already offline; otherwise it runs a full RestartApplication.
    /// </summary>
    private void OnNoConnection(string message)
    {
        if (MELLENIA.Utils.Singleton<AppModes>.Instance.IsOnline == false) return;

        var parameters = new System.Collections.Generic.Dictionary<string, object>();
        parameters.Add("messageDescOnly", message);
        RestartApplication();
    }

    /// <summary>
    /// Progress 0.85 is sent before the result is checked, so it shows on failure as well.
    /// </summary>
    public void OnProfileSettedUp(MELLENIA.Callbacks.IOperationResult<MELLENIA.PlayerProfile.PlayerProfileData> result)
    {
        if (MELLENIA.Utils.UnitySingleton<UILocalisation>.Instance.Enabled)
            SendProgress(0.85f, "loadingview_checking_packs");
        else
            SendProgress(0.85f, "Checking packs...");

        // On success the profile is initialised before bundle content is requested. _profileReady
        // is then set, and the polling coroutine starts so TryEndLoading can finish once the
        // bundle GUI is ready.
        if (result.Success)
        {
            if (MELLENIA.BackendConnection.ServerMessages.Instance != null)
                MELLENIA.BackendConnection.ServerMessages.Instance.OnProfileReceived();

            MELLENIA.PlayerProfile.PlayerProfile.Instance.Init(result.Result);
            MELLENIA.Cache.MELLENIAContentProvider.Instance.RequestBundlesContent();

            _profileReady = true;
            StartCoroutine(DownloadBundlesIcons());
            MELLENIA.Utils.Singleton<MELLENIA.SongOfTheDay.SOTDModule>.Instance.Init();
        }
        else
        {
            // Failure shows the lost-connection popup; its retry restarts the whole startup.
            var parameters = new System.Collections.Generic.Dictionary<string, object>();
            parameters.Add("messageDescOnly", "failed on profile setup");
            parameters.Add("callback", new MELLENIA.Callbacks.SimpleCallback(RestartApplication));
            MELLENIA.GUI.GUISystem.Instance.ShowPopup("NewLostConnection", parameters);
        }
    }

    /// <summary>
    /// The GUI is one of the four readiness conditions, so finishing may be attempted right away.
    /// </summary>
    public void OnGUISettedUp()
    {
        _guiSetted = true;
        TryEndLoading();
    }

    /// <summary>
    /// Progress 0.7 is sent before success is checked.
    /// </summary>
    public void OnCacheUpdated(bool success)
    {
        if (MELLENIA.Utils.UnitySingleton<UILocalisation>.Instance.Enabled)
            SendProgress(0.7f, "loadingview_update_cache");
        else
            SendProgress(0.7f, "Updating cache...");

        if (success)
        {
            _dataRecieved = true;

            // The cache is used only when the app is offline and offline loading is forced. Online
            // is true gives the server; online false and forced false also gives the server; only
            // online false with forced true takes the cache.
            if (MELLENIA.Utils.Singleton<AppModes>.Instance.IsOnline || !_forceLoadOffline)
            {
                MELLENIA.BackendConnection.ServerConnection.Instance.SendProfileRequest(OnProfileSettedUp);
            }
            else
            {
                Debug.LogWarning("Forcing to load Player Profile from Cache");
                Debug.LogWarningFormat("IsOnline: {0}, Force Load Offline: {1}", MELLENIA.Utils.Singleton<AppModes>.Instance.IsOnline ? "true" : "false", _forceLoadOffline ? "true" : "false");
                MELLENIA.Cache.MELLENIAContentProvider.Instance.LoadProfileAndGoalsFromCache();
            }


            // The GUI is initialised only if OnGUISettedUp has not already run.
            if (!_guiSetted)
                MELLENIA.GUI.GUISystem.Instance.InitGUI();
        }
        else
        {
            // A cache failure offers a full restart through the lost-connection popup.
            var parameters = new System.Collections.Generic.Dictionary<string, object>();
            parameters.Add("messageDescOnly", "failed on cache update");
            parameters.Add("callback", new MELLENIA.Callbacks.SimpleCallback(RestartApplication));
            MELLENIA.GUI.GUISystem.Instance.ShowPopup("NewLostConnection", parameters);

            Debug.Log("Failed To Update Cache!");
        }
    }

    /// <summary>
    /// Calls TryEndLoading at once and then every 0.1 s. It stops when GameLoaded becomes true, or
    /// after 10000 tries, which is roughly 1000 s or about 16.7 minutes.
    /// </summary>
    public IEnumerator DownloadBundlesIcons()
    {
        for (int i = 0; i < 10000; i++)
        {
            TryEndLoading();
            yield return new WaitForSeconds(0.1f);
            if (GameLoaded) yield break;
        }
    }

    /// <summary>
    /// Tells the GUI that loading is done, then calls OnLiked if the likeFacebookState pref key
    /// exists, whatever its value.
    /// </summary>
    public void ProfileLoaded()
    {
        MELLENIA.GUI.GUISystem.Instance.OnLoaded();

        if (PlayerPrefs.HasKey("likeFacebookState"))
            MELLENIA.Utils.Singleton<MELLENIA.Social.SocialProvider>.Instance.OnLiked();
    }

    /// <summary>
    /// Unity focus message. It updates the session timing and then forwards the flag to
    /// EvApplicationFocus.
    /// </summary>
    private void OnApplicationFocus(bool value)
    {
        if (value == false)
        {
            lostFocusTime = DateTime.Now;
            // On focus loss the focused stretch just ended is banked: focus gained at 10:00:00 and
            // lost at 10:00:30 adds 30000 ms.
            sessionDuration += (int)(DateTime.Now - hasFocusTime).TotalMilliseconds;
        }
        else
        {
            // On focus gain the session restarts only after more than 120 s away: away 180 s
            // resets it to zero, away 90 s keeps the total.
            if ((DateTime.Now - lostFocusTime).TotalSeconds > 2 * 60)
                sessionDuration = 0;
            hasFocusTime = DateTime.Now;
        }

        if (EvApplicationFocus != null)
            EvApplicationFocus(value);
    }

    /// <summary>
    /// Finishes loading once data, GUI, profile and bundle GUI setup are all ready. It is called
    /// from OnGUISettedUp and from the DownloadBundlesIcons loop.
    /// </summary>
    private void TryEndLoading()
    {
        if (_dataRecieved && _guiSetted && _profileReady && MELLENIA.Cache.MELLENIAContentProvider.Instance.BundlesGUISetup)
        {
            if (MELLENIA.Utils.UnitySingleton<UILocalisation>.Instance.Enabled)
                SendProgress(0.99f, "loadingview_load_complete");
            else
                SendProgress(0.99f, "Loading complete.");

            // Online without a social login only calls the GUI's OnLoaded. Offline, or online with
            // a social login, goes through ProfileLoaded, which may also run OnLiked.
            if (MELLENIA.Utils.Singleton<AppModes>.Instance.IsOnline)
            {
                if (MELLENIA.Utils.Singleton<MELLENIA.Social.SocialProvider>.Instance.IsLoggedInFacebook)
                    ProfileLoaded();
                else
                    MELLENIA.GUI.GUISystem.Instance.OnLoaded();
            }
            else
            {
                ProfileLoaded();
            }

            // Setting GameLoaded ends the polling coroutine and turns on the network checks in
            // Update.
            GameLoaded = true;

            // Forced offline loading reconnects GS once loading is done; the flag is then cleared
            // so later passes load normally.
            if (_forceLoadOffline) GS.Reconnect();


            _forceLoadOffline = false;

            if (MELLENIA.Utils.Singleton<AppModes>.Instance.IsOnline)
                MELLENIA.BackendConnection.ServerConnection.Instance.SendListVirtualGoodsRequiest();

            // A session that loaded offline stops counting as offline once a login attempt has
            // completed.
            if (_loggedInNW)
                LoadedOffline = false;

            MELLENIA.PlayerProfile.PlayerProfile.Instance.CheckLoginRewards();

                // Sends the player data when the profile has no client data yet.
                if(MELLENIA.PlayerProfile.PlayerProfile.Instance.HasClientData == false)
                    MELLENIA.PlayerProfile.PlayerProfile.Instance.SendUpdatePlayerData();

            MELLENIA.Utils.Singleton<MELLENIA.RTPVP.RTPVPModule>.Instance.Init();

            // Stored mute prefs: 0 unmutes and any other value mutes. A missing key leaves the
            // controller as it is.
            if (PlayerPrefs.HasKey("MuteMusic"))
            {
                if (PlayerPrefs.GetInt("MuteMusic") == 0)
                    MELLENIA.Utils.UnitySingleton<BGMusicController>.Instance.Mute(false);
                else
                    MELLENIA.Utils.UnitySingleton<BGMusicController>.Instance.Mute(true);
            }

            if (PlayerPrefs.HasKey("MuteSFX"))
            {
                if (PlayerPrefs.GetInt("MuteSFX") == 0)
                    MELLENIA.Utils.UnitySingleton<SoundEffectController>.Instance.MuteAll = false;
                else
                    MELLENIA.Utils.UnitySingleton<SoundEffectController>.Instance.MuteAll = true;
            }
        }
    }

    /// <summary>
    /// Reruns Setup, which either shows a popup or starts the GS wait again.
    /// </summary>
    private void CheckConnection()
    {
        StartCoroutine(Setup());
    }
    
    /// <summary>
    /// Pref keys that Awake writes to; the values stored under them are set there.
    /// </summary>
    const string SELECTED_API = "54af5c9aeefd47b8755648cb5cf5d560";
    const string SELECTED_API_DEBUG = "91fe61f8beccbef965234960bec93af2";
    
    /// <summary>
    /// Builds the strings needed before server localization arrives: loading steps, the
    /// existing-player prompt and the lost-connection popup. The language comes from the content
    /// provider's key. "br" and "pt" share Portuguese, and any other key, including null, returns
    /// an empty list.
    /// </summary>
    private List<MELLENIA.LocalizationModule.LocalizedString> GetInitLocalization()
    {
        List<MELLENIA.LocalizationModule.LocalizedString> initLocalization = new List<MELLENIA.LocalizationModule.LocalizedString>();

        switch (MELLENIA.Cache.MELLENIAContentProvider.Instance.GetLocalizationKey())
        {
            case "en":
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("loadingview_checking_packs", "Checking packs..."));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("loadingview_connectingtoserver", "Connecting to server..."));
                // The %amount% token stays in the text for later substitution; every language
                // keeps it.
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("loadingview_downloading_packs", "Downloading packs %amount%..."));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("loadingview_hint_text", "Hint: Challenge your friends to play live. Fastest finger wins!"));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("loadingview_load_complete", "Loading complete."));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("loadingview_loading_text", "Loading"));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("loadingview_logged_in", "Logged in"));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("loadingview_logging_in", "Logging In..."));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("loadingview_requesting_data", "Requesting data..."));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("loadingview_starting_up", "Starting up..."));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("loadingview_update_cache", "Updating cache..."));
                
                // Texts for the existing-player prompt, its confirmation step and the yes and no
                // buttons.
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("existingplayerpopup_title", "Saved Data Found"));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("existingplayerpopup_message", "Are you an existing player?"));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("existingplayerpopup_title_confirm", "Warning!"));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("existingplayerpopup_message_confirm", "All saved Data will be erased!\nAre you sure you wish to continue?"));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("button_yes", "Yes"));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("button_no", "No"));

                // Texts for the lost-connection popup and its retry button.
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("noconnectionpopup_title", "Internet Connection Lost!"));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("noconnectionpopup_text", "Check your Internet connection to play!"));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("button_retry", "Retry"));
                break;
            case "fr":
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("loadingview_checking_packs", "Vérification des packs…"));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("loadingview_connectingtoserver", "Connexion au serveur..."));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("loadingview_downloading_packs", "Téléchargement des packs %amount%..."));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("loadingview_hint_text", "Indice : Défiez vos amis pour jouer en direct. Les doigts les plus rapides l’emportent !"));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("loadingview_load_complete", "Chargement terminé."));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("loadingview_loading_text", "Chargement"));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("loadingview_logged_in", "Connecté à"));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("loadingview_logging_in", "Connexion à..."));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("loadingview_requesting_data", "Demande de données..."));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("loadingview_starting_up", "Démarrage..."));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("loadingview_update_cache", "Mise à jour du cache..."));

                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("existingplayerpopup_title", "Données sauvegardées trouvées"));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("existingplayerpopup_message", "Êtes-vous un joueur existant ?"));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("existingplayerpopup_title_confirm", "Attention !"));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("existingplayerpopup_message_confirm", "Toutes les données sauvegardées seront effacées !\nVoulez-vous vraiment poursuivre ?"));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("button_yes", "Oui"));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("button_no", "Non"));

                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("noconnectionpopup_title", "Connexion internet perdue."));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("noconnectionpopup_text", "Pour jouer, vérifiez votre connexion à Internet."));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("button_retry", "Réessayer"));
                break;
            case "it":
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("loadingview_checking_packs", "Controllo pacchetti..."));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("loadingview_connectingtoserver", "Connessione al server..."));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("loadingview_downloading_packs", "Scaricamento pacchetti %amount%..."));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("loadingview_hint_text", "Suggerimento: Sfida i tuoi amici in incontri live. Le dita più veloci vincono!"));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("loadingview_load_complete", "Caricamento completo."));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("loadingview_loading_text", "Caricamento"));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("loadingview_logged_in", "Accesso effettuato"));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("loadingview_logging_in", "Accesso..."));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("loadingview_requesting_data", "Richiesta dati..."));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("loadingview_starting_up", "Avvio..."));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("loadingview_update_cache", "Aggiornamento cache..."));
                
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("existingplayerpopup_title", "Trovato salvataggio"));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("existingplayerpopup_message", "Sei già un giocatore?"));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("existingplayerpopup_title_confirm", "Attenzione!"));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("existingplayerpopup_message_confirm", "Tutti i dati salvati verranno eliminati!\nVuoi davvero continuare?"));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("button_yes", "Sì"));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("button_no", "No"));
                
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("noconnectionpopup_title", "Connessione a Internet persa!"));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("noconnectionpopup_text", "Verifica la tua connessione a Internet per giocare!"));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("button_retry", "Riprova"));
                break;
            case "de":
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("loadingview_checking_packs", "Packs werden geprüft ..."));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("loadingview_connectingtoserver", "Verbindet mit Server ..."));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("loadingview_downloading_packs", "Packs (%amount%) werden heruntergeladen ..."));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("loadingview_hint_text", "Tipp: Fordere deine Freunde heraus, um live zu spielen. Der schnellste Finger gewinnt!"));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("loadingview_load_complete", "Laden abgeschlossen."));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("loadingview_loading_text", "Lädt"));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("loadingview_logged_in", "Angemeldet"));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("loadingview_logging_in", "Wird angemeldet..."));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("loadingview_requesting_data", "Daten werden abgerufen..."));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("loadingview_starting_up", "Wird gestartet..."));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("loadingview_update_cache", "Cache wird aktualisiert..."));
                
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("existingplayerpopup_title", "Spielstand gefunden"));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("existingplayerpopup_message", "Bist du ein bereits existierender Spieler?"));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("existingplayerpopup_title_confirm", "Warnung!"));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("existingplayerpopup_message_confirm", "Alle Speicherdaten werden gelöscht!\nWillst du wirklich fortfahren?"));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("button_yes", "Ja"));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("button_no", "Nein"));
                
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("noconnectionpopup_title", "Internetverbindung abgebrochen"));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("noconnectionpopup_text", "Prüfe deine Internetverbindung, um zu spielen!"));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("button_retry", "Erneut versuchen"));
                break;
            case "es":
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("loadingview_checking_packs", "Comprobando paquetes..."));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("loadingview_connectingtoserver", "Conectando con el servidor..."));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("loadingview_downloading_packs", "Descargando paquetes %amount%..."));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("loadingview_hint_text", "Consejo: Desafía a tus amigos a jugar en vivo. ¡El dedo más rápido gana!"));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("loadingview_load_complete", "Carga terminada."));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("loadingview_loading_text", "Cargando"));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("loadingview_logged_in", "Sesión iniciada"));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("loadingview_logging_in", "Iniciando sesión..."));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("loadingview_requesting_data", "Solicitando datos..."));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("loadingview_starting_up", "Comenzando..."));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("loadingview_update_cache", "Actualizando caché..."));
                
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("existingplayerpopup_title", "Datos guardados encontrados"));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("existingplayerpopup_message", "¿Ya te habías registrado antes como jugador?"));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("existingplayerpopup_title_confirm", "¡Aviso!"));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("existingplayerpopup_message_confirm", "¡Se borrarán todos los datos guardados!\n¿Seguro que quieres continuar?"));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("button_yes", "Sí"));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("button_no", "No"));
                
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("noconnectionpopup_title", "¡Se ha cortado la conexión a Internet!"));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("noconnectionpopup_text", "¡Comprueba tu conexión a Internet para jugar!"));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("button_retry", "Reintentar"));
                break;
            case "br":
            // "br" falls through to this case, so both keys get the same Portuguese strings.
            case "pt":
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("loadingview_checking_packs", "Conferindo pacotes..."));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("loadingview_connectingtoserver", "Conectando com o servidor..."));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("loadingview_downloading_packs", "Baixando pacotes %amount%..."));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("loadingview_hint_text", "Dica: Desafie seus amigos em tempo real. O mais rápido ganha!"));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("loadingview_load_complete", "Carregamento concluído."));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("loadingview_loading_text", "Carregando"));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("loadingview_logged_in", "Acessado"));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("loadingview_logging_in", "Acessando..."));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("loadingview_requesting_data", "Requisitando dados..."));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("loadingview_starting_up", "Iniciando..."));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("loadingview_update_cache", "Atualizando o cache..."));
                
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("existingplayerpopup_title", "Dados salvos encontrados"));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("existingplayerpopup_message", "Você já jogou antes?"));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("existingplayerpopup_title_confirm", "Atenção!"));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("existingplayerpopup_message_confirm", "Todos os dados salvos serão deletados!\nCerteza que quer continuar?"));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("button_yes", "Sim"));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("button_no", "Não"));
                
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("noconnectionpopup_title", "Conexão com a Internet perdida..."));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("noconnectionpopup_text", "Confira a sua conexão com a Internet para jogar!"));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("button_retry", "Tentar novamente"));
                break;
            case "ru":
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("loadingview_checking_packs", "Проверка пакетов..."));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("loadingview_connectingtoserver", "Подключение к серверу..."));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("loadingview_downloading_packs", "Загрузка пакетов %amount%..."));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("loadingview_hint_text", "Подсказка: брось вызов друзьям, чтобы сыграть в реальном времени. Кто быстрее, тот и победит!"));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("loadingview_load_complete", "Загрузка выполнена."));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("loadingview_loading_text", "Загрузка"));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("loadingview_logged_in", "Вход выполнен"));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("loadingview_logging_in", "Вход..."));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("loadingview_requesting_data", "Запрос данных..."));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("loadingview_starting_up", "Запуск..."));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("loadingview_update_cache", "Обновление кэша..."));
                
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("existingplayerpopup_title", "Найдено сохранение"));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("existingplayerpopup_message", "Уже играл раньше?"));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("existingplayerpopup_title_confirm", "Внимание!"));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("existingplayerpopup_message_confirm", "Все сохраненные данные будут стерты!\nДействительно хочешь продолжить?"));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("button_yes", "Да"));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("button_no", "Нет"));
                
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("noconnectionpopup_title", "Потеряно соединение с интернетом!"));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("noconnectionpopup_text", "Проверь сетевое соединение, чтобы играть дальше!"));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("button_retry", "Повторить"));
                break;
            case "tr":
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("loadingview_checking_packs", "Paketler kontrol ediliyor..."));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("loadingview_connectingtoserver", "Sunucuya bağlanıyor..."));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("loadingview_downloading_packs", "Paketler indiriliyor %amount%..."));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("loadingview_hint_text", "İpucu: Canlı oynamak için arkadaşlarına meydan oku. En hızlı parmak kazanır!"));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("loadingview_load_complete", "Yükleme tamamlandı."));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("loadingview_loading_text", "Yükleniyor"));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("loadingview_logged_in", "Oturum açıldı"));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("loadingview_logging_in", "Oturum açılıyor..."));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("loadingview_requesting_data", "Veriler isteniyor..."));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("loadingview_starting_up", "Başlatılıyor..."));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("loadingview_update_cache", "Önbellek güncelleniyor..."));
                
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("existingplayerpopup_title", "Kayıtlı Veri Bulundu"));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("existingplayerpopup_message", "Mevcut bir oyuncu musun?"));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("existingplayerpopup_title_confirm", "Uyarı!"));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("existingplayerpopup_message_confirm", "Kaydedilen verilerin tamamı silinecek!\nDevam etmek istediğinden emin misin?"));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("button_yes", "Evet"));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("button_no", "Hayır"));
                
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("noconnectionpopup_title", "İnternet Bağlantısı Kesildi!"));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("noconnectionpopup_text", "Oynamak için İnternet bağlantını kontrol et!"));
                initLocalization.Add(new MELLENIA.LocalizationModule.LocalizedString("button_retry", "Tekrar Dene"));
                break;
        }

        // Each language branch adds the same set of keys, so all supported languages give the
        // startup screens the same coverage.
        return initLocalization;
    }

    /// <summary>
    /// Logs the progress as a truncated percentage: 0.85 logs 85 and 0.99 logs 99. It then sends
    /// the progress and, when given, the text key to the Loading view. A null locKey leaves out
    /// loadingText.
    /// </summary>
    private void SendProgress(float progress, string locKey = null)
    {
        Debug.LogWarningFormat("Progress: {0}%", (int)(progress * 100));
        var parameters = new Dictionary<string, object>();
        parameters.Add("progress", progress);
        if (locKey != null) parameters.Add("loadingText", locKey);
        MELLENIA.GUI.GUISystem.Instance.UpdateView("Loading", parameters);
    }
}
