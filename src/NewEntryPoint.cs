/*
 * Drives the app's startup. Awake fixes the frame rate, picks the game server, sets log filtering
 * and starts Play Games sign-in, then launches a coroutine that moves a loading view through
 * progress steps while it checks for stored credentials, internet access, the GameSparks
 * connection, login, content cache, profile and GUI. The coroutine waits on bool flags that
 * callbacks (GameSparksAvailable, OnGoogleAuthCompleted, CacheUpdated, OnProfileSetup, OnGUISetup)
 * set from other systems, so each wait ends only once its callback has run. RestartApplication and
 * the existing-player popup handler clear state and run the routine again. Focus events separately
 * build up a session length in milliseconds and are passed on to EvApplicationFocus subscribers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MELLENIA;
using MELLENIA.Advertisement;
using MELLENIA.BackendConnection;
using MELLENIA.Cache;
using MELLENIA.Callbacks;
using MELLENIA.GUI;
using MELLENIA.PlayerProfile;
using MELLENIA.SingleAccountLogin;
using MELLENIA.Social;
using MELLENIA.SongOfTheDay;
using MELLENIA.Utils;
using MELLENIA.LocalizationModule;
using MELLENIA.RTPVP;
using UnityEngine;

using GameSparks.Core;



/// <summary>
/// Startup controller whose public callbacks (CacheUpdated, OnProfileSetup, OnGUISetup,
/// OnRequiredUpdateResponse) are the signals its startup coroutine waits on or reacts to.
/// </summary>
public class NewEntryPoint : UnitySingleton<NewEntryPoint>
{
    #region Members
    // IDs for the API that is selected or using for different server type
    private const string SELECTED_API = "54af5c9aeefd47b8755648cb5cf5d560";
    /// <summary>
    /// PlayerPrefs key name under which Awake stores the debug flag as 1 or 0.
    /// </summary>
    private const string SELECTED_API_DEBUG = "91fe61f8beccbef965234960bec93af2";

    //  Session Data
    private DateTime _hasFocusTime;
    /// <summary>
    /// Holds default(DateTime) until focus is first lost. Until then the SessionDuration check
    /// _lostFocusTime &gt; _hasFocusTime is false, so the live focused time is added.
    /// </summary>
    private DateTime _lostFocusTime;
    /// <summary>
    /// Focused milliseconds that have built up across focus losses. It is cleared when focus
    /// returns after more than 120 seconds away.
    /// </summary>
    private int _sessionDuration;

    //  Local Variables
	private float _loadingTimer;
    /// <summary>
    /// While true, Update adds each frame's time to _loadingTimer. That value is only reported in
    /// the progress log line.
    /// </summary>
    private bool _runLoadingTimer;
    private bool _gameSparksAvailable;
    /// <summary>
    /// Set before Authenticate is called and cleared in its callback on success or failure.
    /// StartupRoutine waits for it before it starts the Google Play login.
    /// </summary>
    private bool _awaitingGoogleSignIn;
    /// <summary>
    /// Set by StartupRoutine just before login and cleared by OnGoogleAuthCompleted. The routine
    /// polls it every frame.
    /// </summary>
    private bool _awaitingAuth;
    /// <summary>
    /// Set by CacheUpdated. StartupRoutine waits on it after calling the content provider's Init.
    /// </summary>
    private bool _cacheProviderSetup;
    /// <summary>
    /// Set by OnProfileSetup together with _initialProfileData. The routine reads that data only
    /// after seeing this flag.
    /// </summary>
    private bool _profileSetup;
    /// <summary>
    /// Set by OnGUISetup. If it is already true when the routine reaches the GUI step, InitGUI is
    /// skipped.
    /// </summary>
    private bool _guiSetup;
	/// <summary>
	/// Becomes true only after GUISystem.OnLoaded in StartupRoutine. RestartApplication sets it
	/// back to false.
	/// </summary>
	public bool GameLoaded { get; private set; }

	/// <summary>
	/// Profile delivered to OnProfileSetup and later passed to PlayerProfile.Init. It is cleared to
	/// null on restart.
	/// </summary>
	private PlayerProfileData _initialProfileData;

    /// <summary>
    /// Raised by OnApplicationFocus with the same value, after the session timing has been updated.
    /// </summary>
    public static event Action <bool> EvApplicationFocus;
    
    public int SessionDuration
    {
        // Milliseconds already counted, plus, while the app has focus, the time since focus was
        // last gained. With 30000 ms stored and 12.5 s since focus returned, this gives 42500. The
        // value is an int of milliseconds, so it covers roughly 24.8 days before overflowing.
        get { return _lostFocusTime > _hasFocusTime ? _sessionDuration : (_sessionDuration + (int)(DateTime.UtcNow - _hasFocusTime).TotalMilliseconds); }
    }
    #endregion

    #region Starting methods
    /// <summary>
    /// Runs first and ends by starting StartupRoutine. Server settings, Play Games activation and
    /// the GameSparks subscription are therefore all in place before the coroutine's first step.
    /// </summary>
    void Awake()
	{
        Debug.Log("NewEntryPoint - Awake");

        // Unity ignores targetFrameRate while vSync is on, so vSync is turned off for the 30 fps
        // cap to take effect.
        QualitySettings.vSyncCount = 0;
        Application.targetFrameRate = 30;

        Debug.Log("NewEntryPoint - Awake Server setup");

        #region GameServerSettings
        // These two locals are the only inputs to the server block below. Changing the target
        // server or debug mode means editing them here.
        GameServerType type = GameServerType.Live;
        bool debugBuild = false;

        // The selected type and the GameSparks debug flag are both set before
        // GameServerSettings.Init is called.
        GameServerSettings.SelectedType = type;

        GameSparksSettings.DebugBuild = debugBuild;
        GameServerSettings.Init();

        // Stores the int value of the enum, and 1 or 0 for the debug flag, under the two constant
        // keys.
        PlayerPrefs.SetInt(SELECTED_API, (int)type);
        PlayerPrefs.SetInt(SELECTED_API_DEBUG, debugBuild ? 1 : 0);
        #endregion

        Debug.Log("NewEntryPoint - Awake Logging");
        
        #region MELLENIALogging
        if (Debug.unityLogger != null)
        {
            // Development builds keep every log type. Other builds drop anything below Warning,
            // which is why UpdateLoadingProgress logs through LogWarningFormat.
            Debug.unityLogger.filterLogType = Debug.isDebugBuild ? LogType.Log : LogType.Warning;
        }
        #endregion

        Debug.Log("NewEntryPoint - Awake Google Play Services");

        #region PlayGames
        // Play Games client set to request a server auth code without forcing a refresh.
        var config = new GooglePlayGames.BasicApi.PlayGamesClientConfiguration.Builder()
            .RequestServerAuthCode(false)
            .Build();

        GooglePlayGames.PlayGamesPlatform.InitializeInstance(config);
        GooglePlayGames.PlayGamesPlatform.DebugLogEnabled = true;
        // Activate makes Play Games the active Social platform, so the Social.localUser call below
        // goes through it.
        GooglePlayGames.PlayGamesPlatform.Activate();

        _awaitingGoogleSignIn = true;
        // The callback may arrive frames later. It clears the flag whatever the outcome, so a
        // failed sign-in still lets startup go on to the login step.
        Social.localUser.Authenticate((bool success, string message) => {
            if (success)
            {
                Debug.LogFormat("Authentication successful: {0}", message);
            }
            else
            {
                Debug.LogErrorFormat("Authentication failed: {0}", message);
            }

            _awaitingGoogleSignIn = false;
        });
        #endregion

        Debug.Log("NewEntryPoint - Local variable setup");
        GameLoaded = false;
        // Focus timing starts at Awake, so SessionDuration counts from here even before any focus
        // event arrives.
        _hasFocusTime = DateTime.UtcNow;
        _guiSetup = false;

        _gameSparksAvailable = false;
        // Subscribed before the coroutine starts, because StartupRoutine cannot pass its
        // GameSparks wait until this handler has stored true.
        GS.GameSparksAvailable += GameSparksAvailable;

		_loadingTimer = 0.0f;
		// The loading timer runs from Awake until StartupRoutine stops it at 100%.
		_runLoadingTimer = true;

        Debug.Log("NewEntryPoint - Awake Startup Coroutine");
        StartCoroutine(StartupRoutine());
    }

    /// <summary>
    /// Stores whichever value GameSparks reports and turns on the durable request queue each time.
    /// The routine waits until this is true and that queue is empty.
    /// </summary>
    void GameSparksAvailable(bool available)
    {
        Debug.LogFormat("GameSparksAvailable - {0}", available);
        _gameSparksAvailable = available;
        GS.Instance.DurableQueueRunning = true;
    }

    /// <summary>
    /// Main startup sequence. Each step reports a higher progress value to the Loading view. The
    /// routine stops early with yield break when an existing player is found or there is no
    /// internet; in both cases a popup callback later starts a fresh run.
    /// </summary>
    public IEnumerator StartupRoutine()
    {
        Debug.Log("NewEntryPoint - Startup Routine started");

        // Waits one frame before the routine first touches GUISystem.
        yield return null;

        // required to allow the loading screen to load and for the view system to be loaded
        while (!GUISystem.Instance.IsViewVisible("Loading") && GUISystem.Instance.ViewsNotNull)
        {
            // The loop ends when the Loading view is visible or when ViewsNotNull becomes false.
            yield return null;
        }

		Debug.Log("NewEntryPoint - SocialProvider.Instance.InitSocialNetworks");
        // Social networks are initialised once the Loading view is showing.
        SocialProvider.Instance.InitSocialNetworks();

		Debug.Log("NewEntryPoint - Localization.Instance.Init");
        // Built-in loading strings are picked by the content provider's localization key. The
        // locale passed here falls back to "en" only when currentLocale is null or empty.
        Localization.Instance.Init(GetInitLocalization(), string.IsNullOrEmpty(Localization.Instance.currentLocale) ? "en" : Localization.Instance.currentLocale);

		Debug.Log("NewEntryPoint - UpdateLoadingProgress(.1f, LocalisationKeys.loadingview_starting_up)");
        // Progress rises through 0.1, 0.15, 0.25, 0.5, 0.55, 0.7, 0.85, 0.99 and 1.0 as the
        // routine moves forward.
        UpdateLoadingProgress(0.1f, LocalisationKeys.loadingview_starting_up);

        //  Handle Existing Player
		Debug.Log("NewEntryPoint - Check for existing player");
        // On a first launch with stored credentials, the routine shows the ExistPlayerFound popup
        // and ends. HandleExistPlayerFoundPopupResult then decides how startup resumes.
        if (AppModes.Instance.IsFirstLaunch)
        {
			//  If no credentials exist, proceed with the startup routine.
			if (AccountLogin.IsKeychainContainsLoginCredentials())
			{
				_loadingTimer = 0.0f;// Do not track user input time
				//  Logout To Log In
				Dictionary<string, object> parameters = new Dictionary<string, object>()
				{
					{ "callback", new BoolCallback(HandleExistPlayerFoundPopupResult) }
				};
				// The popup is given a BoolCallback. The popup handler hides the popup itself, so
				// whatever runs the callback does not need to.
				GUISystem.Instance.ShowPopup("ExistPlayerFound", parameters);
				yield break;
			}
			else
			{
				// required to remove the loading/first launch font option buttons
				AppModes.Instance.IsFirstLaunch = false;
			}
        }

		Debug.Log("NewEntryPoint - UpdateLoadingProgress(.15f, LocalisationKeys.loadingview_connectingtoserver)");
        UpdateLoadingProgress(0.15f,LocalisationKeys.loadingview_connectingtoserver);

		Debug.Log("NewEntryPoint - Internet connection check");
        // With no internet the app is marked offline and the NewLostConnection popup receives
        // RestartApplication as its callback. Its action therefore resets state and starts a fresh
        // routine.
        if (!AppModes.Instance.IsInternetAvailable)
        {
            AppModes.Instance.IsOnline = false;
            Dictionary<string, object> parameters = new Dictionary<string, object>()
            {
                { "callback", new SimpleCallback(RestartApplication) }
            };
            GUISystem.Instance.ShowPopup("NewLostConnection", parameters);
            yield break;
        }

		Debug.Log("NewEntryPoint - AppModes.Instance.IsOnline = true");
        AppModes.Instance.IsOnline = true;

		// Both conditions must hold: GameSparks has reported true and its durable queue has no
		// entries. The check runs every frame with no timeout.
		Debug.Log("NewEntryPoint - Wait for GameSparks availability and durable requests to be done");
        while (!_gameSparksAvailable || GS.Instance.DurableQueueEntries.Count > 0) yield return null;

		Debug.Log("NewEntryPoint - UpdateLoadingProgress(.25f, LocalisationKeys.loadingview_logging_in)");
        UpdateLoadingProgress(0.25f, LocalisationKeys.loadingview_logging_in);

		Debug.Log("NewEntryPoint - Start logging in");
        // Set before the sign-in wait, so only OnGoogleAuthCompleted, fired after
        // StartLoginGooglePlay, can release the later wait.
        _awaitingAuth = true;

        while (_awaitingGoogleSignIn) yield return null;

		// Login starts only after the Social.localUser.Authenticate callback has cleared
		// _awaitingGoogleSignIn. OnGoogleAuthCompleted ignores the result, so the routine moves on
		// either way.
		AccountLogin.Instance.StartLoginGooglePlay(OnGoogleAuthCompleted);
		Debug.Log("NewEntryPoint - Await authorization to be complete");
        while (_awaitingAuth) yield return null;

		Debug.Log("NewEntryPoint - UpdateLoadingProgress(.5f, LocalisationKeys.loadingview_logged_in)");
        UpdateLoadingProgress(0.5f, LocalisationKeys.loadingview_logged_in);

		Debug.Log("NewEntryPoint - ServerConnection.Instance.GetPlayerLevelRequest");
		// Both requests are sent without waiting. Their responses go straight to XPManager and
		// ChallengesManager while startup continues.
		ServerConnection.Instance.GetPlayerLevelRequest(XPManager.Instance.InitPlayerLevels);
		Debug.Log("NewEntryPoint - ServerConnection.Instance.GetChallengesRequest");
		ServerConnection.Instance.GetChallengesRequest(ChallengesManager.Instance.InitChallenges);

		Debug.Log("NewEntryPoint - UpdateLoadingProgress(.55f, LocalisationKeys.loadingview_requesting_data)");
        UpdateLoadingProgress(0.55f, LocalisationKeys.loadingview_requesting_data);
        
		Debug.Log("NewEntryPoint - Register for push notifications");
		// Push registration is started here and nothing later in the routine depends on it.
		MELLENIA.PushServices.PushNotificationModule.Instance.RegisterForRemoteNotifications();

		Debug.Log("NewEntryPoint - MELLENIAContentProvider.Instance.Init and wait for completion");
        // The wait ends on any call to CacheUpdated, since that method sets the flag whatever its
        // argument.
        MELLENIAContentProvider.Instance.Init();
        while (!_cacheProviderSetup) yield return null;

		Debug.Log("NewEntryPoint - UpdateLoadingProgress(.70f, LocalisationKeys.loadingview_update_cache)");
        UpdateLoadingProgress(0.70f, LocalisationKeys.loadingview_update_cache);

		Debug.Log("NewEntryPoint - ServerConnection.Instance.SendProfileRequest");
        // The profile request is sent before InitGUI so that the server round trip and the GUI
        // setup can progress together; the profile wait comes after.
        ServerConnection.Instance.SendProfileRequest(OnProfileSetup);

		Debug.Log("NewEntryPoint - Initialise the GUI system");
        // Skipped when OnGUISetup has already run, for example if it was called before the routine
        // reached this point.
        if (!_guiSetup)
        {
            GUISystem.Instance.InitGUI();
        }

		Debug.Log("NewEntryPoint - Wait for profile to be setup");
        while (!_profileSetup) yield return null;

		Debug.Log("NewEntryPoint - UpdateLoadingProgress(.85f, LocalisationKeys.loadingview_checking_packs)");
        UpdateLoadingProgress(0.85f, LocalisationKeys.loadingview_checking_packs);

		Debug.Log("NewEntryPoint - ServerMessages.Instance.OnProfileReceived");
        // OnProfileReceived is called only when a ServerMessages instance exists.
        if (ServerMessages.Instance != null)
        {
            ServerMessages.Instance.OnProfileReceived();
        }
        
		Debug.Log("NewEntryPoint - PlayerProfile.Instance.Init");
        // Reached only after OnProfileSetup, so _initialProfileData holds whatever Result that
        // callback received.
        PlayerProfile.Instance.Init(_initialProfileData);

		Debug.Log("NewEntryPoint - MELLENIAContentProvider.Instance.RequestBundlesContent");
        MELLENIAContentProvider.Instance.RequestBundlesContent();

		Debug.Log("NewEntryPoint - SOTDModule.Instance.Init");
        SOTDModule.Instance.Init();

		// Waits for this object's GUI flag and the content provider's BundlesGUISetup; both must
		// be true before 99% is shown.
		Debug.Log("NewEntryPoint - Wait for GUI system and content provider bundles setup");
        while (!_guiSetup || !MELLENIAContentProvider.Instance.BundlesGUISetup) yield return null;
		Debug.Log("NewEntryPoint - UpdateLoadingProgress(.99f, LocalisationKeys.loadingview_load_complete)");
        // Introduce in order to wait for bundles load and gui creation in order to initialize SFX correctly.
        UpdateLoadingProgress(0.99f, LocalisationKeys.loadingview_load_complete);

		Debug.Log("NewEntryPoint - Finalise the GUI system setup");
        // Finalises the GUI before GameLoaded is set, so anything that checks GameLoaded sees a
        // loaded GUI.
        GUISystem.Instance.OnLoaded();

        GameLoaded = true;

        //  Get items again as the player could have bought stuff again, therefore the View needs to be informed
		Debug.Log("NewEntryPoint - ServerConnection.Instance.SendListVirtualGoodsRequiest");
        // The virtual goods list is requested again after load, so the views get the current
        // items.
        ServerConnection.Instance.SendListVirtualGoodsRequiest();
        
		Debug.Log("NewEntryPoint - PlayerProfile.Instance.CheckLoginRewards");
        PlayerProfile.Instance.CheckLoginRewards();
        
		Debug.Log("NewEntryPoint - if (!PlayerProfile.Instance.HasClientData) SendUpdatePlayerData()");
        // Player data is sent only when the profile reports no client data.
        if (!PlayerProfile.Instance.HasClientData)
        {
            PlayerProfile.Instance.SendUpdatePlayerData();
        }

		Debug.Log("NewEntryPoint - RTPVPModule.Instance.Init");
		RTPVPModule.Instance.Init();
        
        //  Setup the music and SFX flags to prevent the sound being turned to mute mid session due to the
        //  mute button being pressed in the main menu (bad code design)
		Debug.Log("NewEntryPoint - Set up the music and SFX flags to mute if needed");
        // A stored Unselected state unmutes music and any other stored value mutes it. With no key
        // stored, the controller is left as it is.
        if (PlayerPrefs.HasKey(GUIManager.MuteMusic))
        {
            if (PlayerPrefs.GetInt(GUIManager.MuteMusic) == (int)GUIButtonState.Unselected)
                BGMusicController.Instance.Mute(false);
            else
                BGMusicController.Instance.Mute(true);
        }
        
        // Same rule for sound effects: Unselected clears MuteAll, any other stored value sets it,
        // and a missing key changes nothing.
        if (PlayerPrefs.HasKey(GUIManager.MuteSFX))
        {
            if (PlayerPrefs.GetInt(GUIManager.MuteSFX) == (int)GUIButtonState.Unselected)
                SoundEffectController.Instance.MuteAll = false;
            else
                SoundEffectController.Instance.MuteAll = true;
        }

		Debug.Log("NewEntryPoint - Stop the loading timer and update progress to 100%");
        // The timer is stopped before the final update, so the 100% log line shows the total
        // loading time.
        _runLoadingTimer = false;
        
        UpdateLoadingProgress(1.0f, LocalisationKeys.loadingview_load_complete);
    }

    /// <summary>
    /// Resets the GUI, ads and profile, clears this object's startup flags and profile data, resets
    /// the GameSparks connection, and then starts a new StartupRoutine. _gameSparksAvailable and
    /// _awaitingGoogleSignIn keep their current values, so the new run's waits depend on what those
    /// hold.
    /// </summary>
    public void RestartApplication()
    {
        // Reset local variables
        _loadingTimer = 0.0f;
        GameLoaded = false;
        
        // Reset external dependencies
        GUISystem.Instance.OnRestart();
        AdvertisementModule.Instance.OnRestart();
        PlayerProfile.Instance.ResetProfile();

        // Reset members
        _runLoadingTimer = true;
        _awaitingAuth = false;
        _cacheProviderSetup = false;
        _profileSetup = false;
        _guiSetup = false;
        _initialProfileData = null;

        // GameSparks is reset, disconnected and reconnected in that order before the routine runs
        // again and waits for GameSparks availability.
        GS.Reset();
        GS.Disconnect();
        GS.Reconnect();

        StartCoroutine(StartupRoutine());
    }

    /// <summary>
    /// Handles the ExistPlayerFound answer. IsFirstLaunch is cleared first, so the next run of
    /// StartupRoutine skips the credentials check instead of showing the popup again.
    /// </summary>
    private void HandleExistPlayerFoundPopupResult(bool isLoadExistPlayer)
	{
		GUISystem.Instance.HidePopup("ExistPlayerFound");

		AppModes.Instance.IsFirstLaunch = false;

		_loadingTimer = 0.0f;

		// Yes runs the full RestartApplication path, including the GameSparks reconnect. No
		// deletes the stored credentials and simply runs the routine again.
		if (isLoadExistPlayer)
		{
			RestartApplication();
		}
		else
		{
			//  Delete the stored login credentials
			//   and run the start up routine
			AccountLogin.DeleteLoginCredentials(false);
			// Starts a fresh routine; the earlier one already ended with yield break after showing
			// the popup.
			StartCoroutine(StartupRoutine());
		}
	}
    #endregion
    #region Callbacks
    /// <summary>
    /// Advances the loading timer by the frame time only while _runLoadingTimer is set.
    /// </summary>
    private void Update()
    {
        if (_runLoadingTimer)
        {
            _loadingTimer += Time.deltaTime;
        }
    }

    /// <summary>
    /// On focus loss, the focused span since _hasFocusTime is added. On regain, an absence over 120
    /// s clears the total. For example, 40 s focused and 30 s away continues from 40000 ms, while
    /// 150 s away starts again at 0. On the first regain, _lostFocusTime is still its default, so
    /// the gap is huge and the total is cleared.
    /// </summary>
    void OnApplicationFocus(bool value)
    {
        if (!value)
        {
            _lostFocusTime = DateTime.UtcNow;
            _sessionDuration += (int)(DateTime.UtcNow - _hasFocusTime).TotalMilliseconds;
        }
        else
        {
            // Focus restarts the clock whether or not the total was cleared.
            if ((DateTime.UtcNow - _lostFocusTime).TotalSeconds > 120)
            {
                _sessionDuration = 0;
            }

            _hasFocusTime = DateTime.UtcNow;
        }
        if (EvApplicationFocus != null)
        {
            EvApplicationFocus(value);
        }
    }

    /// <summary>
    /// Only true navigates to ForceUpdate, passing appId in the view parameters. False does
    /// nothing.
    /// </summary>
    public void OnRequiredUpdateResponse(bool value, string appId = "")
    {
        if (value)
        {
            //  Force Update View
			Dictionary<string, object> parameters = new Dictionary<string, object>() { { "appId", appId } };
			// The third Navigate argument is passed as true.
			GUISystem.Instance.Navigate(GUIViewType.ForceUpdate, parameters, true);
        }
    }

    void OnGoogleAuthCompleted(IOperationResult<PlayerProfileData> result)
    {
        // Ignores the result and only releases the routine's authorization wait.
        _awaitingAuth = false;
    }

    void OnAuthCompleted(bool success, object data)
    {
        // Clears the same authorization flag, ignoring both arguments.
        _awaitingAuth = false;
    }

    /// <summary>
    /// Boolean flag for setting if the downloaded bundles are up to date.
    /// </summary>
    /// <param name="success">Set flag to true if the bundles are set.</param>
    public void CacheUpdated(bool success)
    {
        // The flag is set whatever success holds.
        _cacheProviderSetup = true;
    }

    public void OnProfileSetup(IOperationResult<PlayerProfileData> result)
    {
        // The data is stored before the flag is set, because StartupRoutine reads
        // _initialProfileData as soon as it sees _profileSetup.
        _initialProfileData = result.Result;
        _profileSetup = true;
    }

    public void OnGUISetup()
    {
        // Releases the routine's final GUI wait and makes it skip InitGUI if this runs first.
        _guiSetup = true;
    }
    #endregion
    /// <summary>
    /// Logs progress as a whole percent plus the loading timer, then pushes the values to the
    /// Loading view. For example, 0.55 logs as 55 through (int)(progress * 100).
    /// </summary>
    private void UpdateLoadingProgress(float progress, string locKey = null)
    {
        Debug.LogWarningFormat("Progress: {0}%\nLoading time: {1}s", (int)(progress * 100), _loadingTimer);
        
		Dictionary<string, object> param = new Dictionary<string, object>();
		param.Add ("progress", progress);
		// loadingText is added only when a key is given; every call in this class passes one.
		if (locKey != null) {
			param.Add ("loadingText", locKey);
		}

        GUISystem.Instance.UpdateView(GUIViewType.Loading, param);
    }
    /// <summary>
    /// Returns built-in loading-screen and popup strings chosen by the content provider's
    /// localization key, not by Localization.currentLocale. Each language case adds the same twenty
    /// keys, and "br" and "pt" share the Portuguese set.
    /// </summary>
    private List<LocalizedString> GetInitLocalization()
    {
        List<LocalizedString> list = new List<LocalizedString>();

        switch (MELLENIAContentProvider.Instance.GetLocalizationKey())
        {
            case "en":
                list.Add(new LocalizedString(LocalisationKeys.loadingview_checking_packs, "Checking packs..."));
                list.Add(new LocalizedString(LocalisationKeys.loadingview_connectingtoserver, "Connecting to server..."));
                list.Add(new LocalizedString(LocalisationKeys.loadingview_downloading_packs, "Downloading packs %amount%..."));
                list.Add(new LocalizedString(LocalisationKeys.loadingview_hint_text, "Hint: Challenge your friends to play live. Fastest finger wins!"));
                list.Add(new LocalizedString(LocalisationKeys.loadingview_load_complete, "Loading complete."));
                list.Add(new LocalizedString(LocalisationKeys.loadingview_loading_text, "Loading"));
                list.Add(new LocalizedString(LocalisationKeys.loadingview_logged_in, "Logged in"));
                list.Add(new LocalizedString(LocalisationKeys.loadingview_logging_in, "Logging In..."));
                list.Add(new LocalizedString(LocalisationKeys.loadingview_requesting_data, "Requesting data..."));
                list.Add(new LocalizedString(LocalisationKeys.loadingview_starting_up, "Starting up..."));
                list.Add(new LocalizedString(LocalisationKeys.loadingview_update_cache, "Updating cache..."));
                list.Add(new LocalizedString(LocalisationKeys.existingplayerpopup_title, "Saved Data Found"));
                list.Add(new LocalizedString(LocalisationKeys.existingplayerpopup_message, "Are you an existing player?"));
                list.Add(new LocalizedString(LocalisationKeys.existingplayerpopup_title_confirm, "Warning!"));
                list.Add(new LocalizedString(LocalisationKeys.existingplayerpopup_message_confirm, "All saved Data will be erased!\nAre you sure you wish to continue?"));
                list.Add(new LocalizedString(LocalisationKeys.button_yes, "Yes"));
                list.Add(new LocalizedString(LocalisationKeys.button_no, "No"));
                list.Add(new LocalizedString(LocalisationKeys.noconnectionpopup_title, "Internet Connection Lost!"));
                list.Add(new LocalizedString(LocalisationKeys.noconnectionpopup_text, "Check your Internet connection to play!"));
                list.Add(new LocalizedString(LocalisationKeys.button_retry, "Retry"));
                break;
            case "fr":
                list.Add(new LocalizedString(LocalisationKeys.loadingview_checking_packs, "Vérification des packs…"));
                list.Add(new LocalizedString(LocalisationKeys.loadingview_connectingtoserver, "Connexion au serveur..."));
                list.Add(new LocalizedString(LocalisationKeys.loadingview_downloading_packs, "Téléchargement des packs %amount%..."));
                list.Add(new LocalizedString(LocalisationKeys.loadingview_hint_text, "Indice : Défiez vos amis pour jouer en direct. Les doigts les plus rapides l’emportent !"));
                list.Add(new LocalizedString(LocalisationKeys.loadingview_load_complete, "Chargement terminé."));
                list.Add(new LocalizedString(LocalisationKeys.loadingview_loading_text, "Chargement"));
                list.Add(new LocalizedString(LocalisationKeys.loadingview_logged_in, "Connecté à"));
                list.Add(new LocalizedString(LocalisationKeys.loadingview_logging_in, "Connexion à..."));
                list.Add(new LocalizedString(LocalisationKeys.loadingview_requesting_data, "Demande de données..."));
                list.Add(new LocalizedString(LocalisationKeys.loadingview_starting_up, "Démarrage..."));
                list.Add(new LocalizedString(LocalisationKeys.loadingview_update_cache, "Mise à jour du cache..."));
                list.Add(new LocalizedString(LocalisationKeys.existingplayerpopup_title, "Données sauvegardées trouvées"));
                list.Add(new LocalizedString(LocalisationKeys.existingplayerpopup_message, "Êtes-vous un joueur existant ?"));
                list.Add(new LocalizedString(LocalisationKeys.existingplayerpopup_title_confirm, "Attention !"));
                list.Add(new LocalizedString(LocalisationKeys.existingplayerpopup_message_confirm, "Toutes les données sauvegardées seront effacées !\nVoulez-vous vraiment poursuivre ?"));
                list.Add(new LocalizedString(LocalisationKeys.button_yes, "Oui"));
                list.Add(new LocalizedString(LocalisationKeys.button_no, "Non"));
                list.Add(new LocalizedString(LocalisationKeys.noconnectionpopup_title, "Connexion internet perdue."));
                list.Add(new LocalizedString(LocalisationKeys.noconnectionpopup_text, "Pour jouer, vérifiez votre connexion à Internet."));
                list.Add(new LocalizedString(LocalisationKeys.button_retry, "Réessayer"));
                break;
            case "it":
                list.Add(new LocalizedString(LocalisationKeys.loadingview_checking_packs, "Controllo pacchetti..."));
                list.Add(new LocalizedString(LocalisationKeys.loadingview_connectingtoserver, "Connessione al server..."));
                list.Add(new LocalizedString(LocalisationKeys.loadingview_downloading_packs, "Scaricamento pacchetti %amount%..."));
                list.Add(new LocalizedString(LocalisationKeys.loadingview_hint_text, "Suggerimento: Sfida i tuoi amici in incontri live. Le dita più veloci vincono!"));
                list.Add(new LocalizedString(LocalisationKeys.loadingview_load_complete, "Caricamento completo."));
                list.Add(new LocalizedString(LocalisationKeys.loadingview_loading_text, "Caricamento"));
                list.Add(new LocalizedString(LocalisationKeys.loadingview_logged_in, "Accesso effettuato"));
                list.Add(new LocalizedString(LocalisationKeys.loadingview_logging_in, "Accesso..."));
                list.Add(new LocalizedString(LocalisationKeys.loadingview_requesting_data, "Richiesta dati..."));
                list.Add(new LocalizedString(LocalisationKeys.loadingview_starting_up, "Avvio..."));
                list.Add(new LocalizedString(LocalisationKeys.loadingview_update_cache, "Aggiornamento cache..."));
                list.Add(new LocalizedString(LocalisationKeys.existingplayerpopup_title, "Trovato salvataggio"));
                list.Add(new LocalizedString(LocalisationKeys.existingplayerpopup_message, "Sei già un giocatore?"));
                list.Add(new LocalizedString(LocalisationKeys.existingplayerpopup_title_confirm, "Attenzione!"));
                list.Add(new LocalizedString(LocalisationKeys.existingplayerpopup_message_confirm, "Tutti i dati salvati verranno eliminati!\nVuoi davvero continuare?"));
                list.Add(new LocalizedString(LocalisationKeys.button_yes, "Sì"));
                list.Add(new LocalizedString(LocalisationKeys.button_no, "No"));
                list.Add(new LocalizedString(LocalisationKeys.noconnectionpopup_title, "Connessione a Internet persa!"));
                list.Add(new LocalizedString(LocalisationKeys.noconnectionpopup_text, "Verifica la tua connessione a Internet per giocare!"));
                list.Add(new LocalizedString(LocalisationKeys.button_retry, "Riprova"));
                break;
            case "de":
                list.Add(new LocalizedString(LocalisationKeys.loadingview_checking_packs, "Packs werden geprüft ..."));
                list.Add(new LocalizedString(LocalisationKeys.loadingview_connectingtoserver, "Verbindet mit Server ..."));
                list.Add(new LocalizedString(LocalisationKeys.loadingview_downloading_packs, "Packs (%amount%) werden heruntergeladen ..."));
                list.Add(new LocalizedString(LocalisationKeys.loadingview_hint_text, "Tipp: Fordere deine Freunde heraus, um live zu spielen. Der schnellste Finger gewinnt!"));
                list.Add(new LocalizedString(LocalisationKeys.loadingview_load_complete, "Laden abgeschlossen."));
                list.Add(new LocalizedString(LocalisationKeys.loadingview_loading_text, "Lädt"));
                list.Add(new LocalizedString(LocalisationKeys.loadingview_logged_in, "Angemeldet"));
                list.Add(new LocalizedString(LocalisationKeys.loadingview_logging_in, "Wird angemeldet..."));
                list.Add(new LocalizedString(LocalisationKeys.loadingview_requesting_data, "Daten werden abgerufen..."));
                list.Add(new LocalizedString(LocalisationKeys.loadingview_starting_up, "Wird gestartet..."));
                list.Add(new LocalizedString(LocalisationKeys.loadingview_update_cache, "Cache wird aktualisiert..."));
                list.Add(new LocalizedString(LocalisationKeys.existingplayerpopup_title, "Spielstand gefunden"));
                list.Add(new LocalizedString(LocalisationKeys.existingplayerpopup_message, "Bist du ein bereits existierender Spieler?"));
                list.Add(new LocalizedString(LocalisationKeys.existingplayerpopup_title_confirm, "Warnung!"));
                list.Add(new LocalizedString(LocalisationKeys.existingplayerpopup_message_confirm, "Alle Speicherdaten werden gelöscht!\nWillst du wirklich fortfahren?"));
                list.Add(new LocalizedString(LocalisationKeys.button_yes, "Ja"));
                list.Add(new LocalizedString(LocalisationKeys.button_no, "Nein"));
                list.Add(new LocalizedString(LocalisationKeys.noconnectionpopup_title, "Internetverbindung abgebrochen"));
                list.Add(new LocalizedString(LocalisationKeys.noconnectionpopup_text, "Prüfe deine Internetverbindung, um zu spielen!"));
                list.Add(new LocalizedString(LocalisationKeys.button_retry, "Erneut versuchen"));
                break;
            case "es":
                list.Add(new LocalizedString(LocalisationKeys.loadingview_checking_packs, "Comprobando paquetes..."));
                list.Add(new LocalizedString(LocalisationKeys.loadingview_connectingtoserver, "Conectando con el servidor..."));
                list.Add(new LocalizedString(LocalisationKeys.loadingview_downloading_packs, "Descargando paquetes %amount%..."));
                list.Add(new LocalizedString(LocalisationKeys.loadingview_hint_text, "Consejo: Desafía a tus amigos a jugar en vivo. ¡El dedo más rápido gana!"));
                list.Add(new LocalizedString(LocalisationKeys.loadingview_load_complete, "Carga terminada."));
                list.Add(new LocalizedString(LocalisationKeys.loadingview_loading_text, "Cargando"));
                list.Add(new LocalizedString(LocalisationKeys.loadingview_logged_in, "Sesión iniciada"));
                list.Add(new LocalizedString(LocalisationKeys.loadingview_logging_in, "Iniciando sesión..."));
                list.Add(new LocalizedString(LocalisationKeys.loadingview_requesting_data, "Solicitando datos..."));
                list.Add(new LocalizedString(LocalisationKeys.loadingview_starting_up, "Comenzando..."));
                list.Add(new LocalizedString(LocalisationKeys.loadingview_update_cache, "Actualizando caché..."));
                list.Add(new LocalizedString(LocalisationKeys.existingplayerpopup_title, "Datos guardados encontrados"));
                list.Add(new LocalizedString(LocalisationKeys.existingplayerpopup_message, "¿Ya te habías registrado antes como jugador?"));
                list.Add(new LocalizedString(LocalisationKeys.existingplayerpopup_title_confirm, "¡Aviso!"));
                list.Add(new LocalizedString(LocalisationKeys.existingplayerpopup_message_confirm, "¡Se borrarán todos los datos guardados!\n¿Seguro que quieres continuar?"));
                list.Add(new LocalizedString(LocalisationKeys.button_yes, "Sí"));
                list.Add(new LocalizedString(LocalisationKeys.button_no, "No"));
                list.Add(new LocalizedString(LocalisationKeys.noconnectionpopup_title, "¡Se ha cortado la conexión a Internet!"));
                list.Add(new LocalizedString(LocalisationKeys.noconnectionpopup_text, "¡Comprueba tu conexión a Internet para jugar!"));
                list.Add(new LocalizedString(LocalisationKeys.button_retry, "Reintentar"));
                break;
            case "br":
            case "pt":
                list.Add(new LocalizedString(LocalisationKeys.loadingview_checking_packs, "Conferindo pacotes..."));
                list.Add(new LocalizedString(LocalisationKeys.loadingview_connectingtoserver, "Conectando com o servidor..."));
                list.Add(new LocalizedString(LocalisationKeys.loadingview_downloading_packs, "Baixando pacotes %amount%..."));
                list.Add(new LocalizedString(LocalisationKeys.loadingview_hint_text, "Dica: Desafie seus amigos em tempo real. O mais rápido ganha!"));
                list.Add(new LocalizedString(LocalisationKeys.loadingview_load_complete, "Carregamento concluído."));
                list.Add(new LocalizedString(LocalisationKeys.loadingview_loading_text, "Carregando"));
                list.Add(new LocalizedString(LocalisationKeys.loadingview_logged_in, "Acessado"));
                list.Add(new LocalizedString(LocalisationKeys.loadingview_logging_in, "Acessando..."));
                list.Add(new LocalizedString(LocalisationKeys.loadingview_requesting_data, "Requisitando dados..."));
                list.Add(new LocalizedString(LocalisationKeys.loadingview_starting_up, "Iniciando..."));
                list.Add(new LocalizedString(LocalisationKeys.loadingview_update_cache, "Atualizando o cache..."));
                list.Add(new LocalizedString(LocalisationKeys.existingplayerpopup_title, "Dados salvos encontrados"));
                list.Add(new LocalizedString(LocalisationKeys.existingplayerpopup_message, "Você já jogou antes?"));
                list.Add(new LocalizedString(LocalisationKeys.existingplayerpopup_title_confirm, "Atenção!"));
                list.Add(new LocalizedString(LocalisationKeys.existingplayerpopup_message_confirm, "Todos os dados salvos serão deletados!\nCerteza que quer continuar?"));
                list.Add(new LocalizedString(LocalisationKeys.button_yes, "Sim"));
                list.Add(new LocalizedString(LocalisationKeys.button_no, "Não"));
                list.Add(new LocalizedString(LocalisationKeys.noconnectionpopup_title, "Conexão com a Internet perdida..."));
                list.Add(new LocalizedString(LocalisationKeys.noconnectionpopup_text, "Confira a sua conexão com a Internet para jogar!"));
                list.Add(new LocalizedString(LocalisationKeys.button_retry, "Tentar novamente"));
                break;
            case "ru":
                list.Add(new LocalizedString(LocalisationKeys.loadingview_checking_packs, "Проверка пакетов..."));
                list.Add(new LocalizedString(LocalisationKeys.loadingview_connectingtoserver, "Подключение к серверу..."));
                list.Add(new LocalizedString(LocalisationKeys.loadingview_downloading_packs, "Загрузка пакетов %amount%..."));
                list.Add(new LocalizedString(LocalisationKeys.loadingview_hint_text, "Подсказка: брось вызов друзьям, чтобы сыграть в реальном времени. Кто быстрее, тот и победит!"));
                list.Add(new LocalizedString(LocalisationKeys.loadingview_load_complete, "Загрузка выполнена."));
                list.Add(new LocalizedString(LocalisationKeys.loadingview_loading_text, "Загрузка"));
                list.Add(new LocalizedString(LocalisationKeys.loadingview_logged_in, "Вход выполнен"));
                list.Add(new LocalizedString(LocalisationKeys.loadingview_logging_in, "Вход..."));
                list.Add(new LocalizedString(LocalisationKeys.loadingview_requesting_data, "Запрос данных..."));
                list.Add(new LocalizedString(LocalisationKeys.loadingview_starting_up, "Запуск..."));
                list.Add(new LocalizedString(LocalisationKeys.loadingview_update_cache, "Обновление кэша..."));
                list.Add(new LocalizedString(LocalisationKeys.existingplayerpopup_title, "Найдено сохранение"));
                list.Add(new LocalizedString(LocalisationKeys.existingplayerpopup_message, "Уже играл раньше?"));
                list.Add(new LocalizedString(LocalisationKeys.existingplayerpopup_title_confirm, "Внимание!"));
                list.Add(new LocalizedString(LocalisationKeys.existingplayerpopup_message_confirm, "Все сохраненные данные будут стерты!\nДействительно хочешь продолжить?"));
                list.Add(new LocalizedString(LocalisationKeys.button_yes, "Да"));
                list.Add(new LocalizedString(LocalisationKeys.button_no, "Нет"));
                list.Add(new LocalizedString(LocalisationKeys.noconnectionpopup_title, "Потеряно соединение с интернетом!"));
                list.Add(new LocalizedString(LocalisationKeys.noconnectionpopup_text, "Проверь сетевое соединение, чтобы играть дальше!"));
                list.Add(new LocalizedString(LocalisationKeys.button_retry, "Повторить"));
                break;
            case "tr":
                list.Add(new LocalizedString(LocalisationKeys.loadingview_checking_packs, "Paketler kontrol ediliyor..."));
                list.Add(new LocalizedString(LocalisationKeys.loadingview_connectingtoserver, "Sunucuya bağlanıyor..."));
                list.Add(new LocalizedString(LocalisationKeys.loadingview_downloading_packs, "Paketler indiriliyor %amount%..."));
                list.Add(new LocalizedString(LocalisationKeys.loadingview_hint_text, "İpucu: Canlı oynamak için arkadaşlarına meydan oku. En hızlı parmak kazanır!"));
                list.Add(new LocalizedString(LocalisationKeys.loadingview_load_complete, "Yükleme tamamlandı."));
                list.Add(new LocalizedString(LocalisationKeys.loadingview_loading_text, "Yükleniyor"));
                list.Add(new LocalizedString(LocalisationKeys.loadingview_logged_in, "Oturum açıldı"));
                list.Add(new LocalizedString(LocalisationKeys.loadingview_logging_in, "Oturum açılıyor..."));
                list.Add(new LocalizedString(LocalisationKeys.loadingview_requesting_data, "Veriler isteniyor..."));
                list.Add(new LocalizedString(LocalisationKeys.loadingview_starting_up, "Başlatılıyor..."));
                list.Add(new LocalizedString(LocalisationKeys.loadingview_update_cache, "Önbellek güncelleniyor..."));
                list.Add(new LocalizedString(LocalisationKeys.existingplayerpopup_title, "Kayıtlı Veri Bulundu"));
                list.Add(new LocalizedString(LocalisationKeys.existingplayerpopup_message, "Mevcut bir oyuncu musun?"));
                list.Add(new LocalizedString(LocalisationKeys.existingplayerpopup_title_confirm, "Uyarı!"));
                list.Add(new LocalizedString(LocalisationKeys.existingplayerpopup_message_confirm, "Kaydedilen verilerin tamamı silinecek!\nDevam etmek istediğinden emin misin?"));
                list.Add(new LocalizedString(LocalisationKeys.button_yes, "Evet"));
                list.Add(new LocalizedString(LocalisationKeys.button_no, "Hayır"));
                list.Add(new LocalizedString(LocalisationKeys.noconnectionpopup_title, "İnternet Bağlantısı Kesildi!"));
                list.Add(new LocalizedString(LocalisationKeys.noconnectionpopup_text, "Oynamak için İnternet bağlantını kontrol et!"));
                list.Add(new LocalizedString(LocalisationKeys.button_retry, "Tekrar Dene"));
                break;
        }

        // A key that matches no case, including null, returns an empty list.
        return list;
    }
}
