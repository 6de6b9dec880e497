using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Facebook.MiniJSON;
using UnityEngine;

namespace MELLENIA.Social.Gamecenter
{
  /// <summary>
  /// Bridge to the native Game Center plugin. Requests go out through the imports below. Results
  /// come back later through the public methods that take one string; nothing in this class calls
  /// those.
  /// </summary>
  public class GameCenterModule : Utils.UnitySingleton<GameCenterModule>
  {
    #region iOS Native methods

    /// <summary>
    /// "__Internal" binds to code linked into the iOS app itself. That is why every public wrapper
    /// checks IsAvailable before calling an import.
    /// </summary>
    [DllImport(GC_DllName, EntryPoint = "_GC_Init")]
    private static extern void _GC_Init();

    [DllImport(GC_DllName, EntryPoint = "_GC_SetDebugMode")]
    private static extern void _GC_SetDebugMode(bool debugMode);

    [DllImport(GC_DllName, EntryPoint = "_GC_IsLoggedIn")]
    private static extern bool _GC_IsLoggedIn();

    [DllImport(GC_DllName, EntryPoint = "_GC_Login")]
    private static extern void _GC_Login();

    [DllImport(GC_DllName, EntryPoint = "_GC_ShowAuthView")]
    private static extern void _GC_ShowAuthView();

    [DllImport(GC_DllName, EntryPoint = "_GC_GenerateIndentitySignature")]
    private static extern void _GC_GenerateIndentitySignature();
    
    /// <summary>
    /// The IntPtr-returning imports hand back native strings, which are read with
    /// Marshal.PtrToStringAuto.
    /// </summary>
    [DllImport(GC_DllName, EntryPoint = "_GC_GetUserProfile")]
    private static extern IntPtr _GC_GetUserProfile();

    [DllImport(GC_DllName, EntryPoint = "_GC_LoadUserAvatarImage")]
    private static extern void _GC_LoadUserAvatarImage(string profileId);

    [DllImport(GC_DllName, EntryPoint = "_GC_GetUserAvatarImage")]
    private static extern IntPtr _GC_GetUserAvatarImage(string profileId);
    
    [DllImport(GC_DllName, EntryPoint = "_GC_GetFriends")]
    private static extern IntPtr _GC_GetFriends();

    [DllImport(GC_DllName, EntryPoint = "_GC_RequestFriends")]
    private static extern void _GC_RequestFriends();

    [DllImport(GC_DllName, EntryPoint = "_GC_InviteFriends")]
    private static extern void _GC_InviteFriends(string jsonList);

    [DllImport(GC_DllName, EntryPoint = "_GC_RequestLeaderboards")]
    private static extern void _GC_RequestLeaderboards();

    [DllImport(GC_DllName, EntryPoint = "_GC_GetLeaderboards")]
    private static extern IntPtr _GC_GetLeaderboards();

    [DllImport(GC_DllName, EntryPoint = "_GC_ReportScore")]
    private static extern void _GC_ReportScore(string leaderboardIdentifier, long score);

    [DllImport(GC_DllName, EntryPoint = "_GC_RequestScoreForLeaderboard")]
    private static extern void _GC_RequestScoreForLeaderboard(string leaderboardId);

    [DllImport(GC_DllName, EntryPoint = "_GC_GetScoreForLeaderboard")]
    private static extern IntPtr _GC_GetScoreForLeaderboard(string leaderboardId);

    [DllImport(GC_DllName, EntryPoint = "_GC_RequestAchievements")]
    private static extern void _GC_RequestAchievements();

    [DllImport(GC_DllName, EntryPoint = "_GC_GetAchievements")]
    private static extern IntPtr _GC_GetAchievements();
    
    [DllImport(GC_DllName, EntryPoint = "_GC_RequestAchievementsDescription")]
    private static extern void _GC_RequestAchievementsDescription();

    [DllImport(GC_DllName, EntryPoint = "_GC_GetAchievementsDescription")]
    private static extern IntPtr _GC_GetAchievementsDescription();

    [DllImport(GC_DllName, EntryPoint = "_GC_ReportAchievement")]
    private static extern void _GC_ReportAchievement(string identifier, float percentComplete);

    [DllImport(GC_DllName, EntryPoint = "_GC_ReportAchievements")]
    private static extern void _GC_ReportAchievements(string jsonDict);

    [DllImport(GC_DllName, EntryPoint = "_GC_ResetAchievements")]
    private static extern void _GC_ResetAchievements();
    
    [DllImport(GC_DllName, EntryPoint = "_GC_ShowBanner")]
    private static extern void _GC_ShowBanner(string title, string message);
    
    [DllImport(GC_DllName, EntryPoint = "_GC_ShowLeaderboard")]
    private static extern void _GC_ShowLeaderboard(string leaderboardID);
    
    [DllImport(GC_DllName, EntryPoint = "_GC_ShowAchievements")]
    private static extern void _GC_ShowAchievements();

    #endregion
    
    public GameCenterModule()
    {

    }

    #region Class Properties

    /// <summary>
    /// Set when sign-in is cancelled or denied. It stops AutoLogin and makes Login show the error
    /// instead of calling native login. Only a successful sign-in clears it, and it is not saved,
    /// so a restart starts with false.
    /// </summary>
    private bool _authHasBeenDenied;
    /// <summary>
    /// Records whether the pending attempt came from AutoLogin, so a denial after a silent attempt
    /// shows no error.
    /// </summary>
    private bool _lastLoginIsAutologin;

    #endregion

    #region Class members

    public static string LeaderboardGoldID
    {
        get { return _leaderBoard_gold; }
    }

    public static string LeaderboardExpID
    {
        get { return _leaderBoard_exp; }
    }

    /// <summary>
    /// Saved in PlayerPrefs as 1 or 0, so unlike _authHasBeenDenied it survives restarts. Once
    /// cancel or denial sets it, AutoLogin stays off in later runs until a successful sign-in
    /// clears it.
    /// </summary>
    private bool _isShowLoginConnect
    {
        get { return PlayerPrefs.GetInt("_isShowLoginConnect", 0) == 1; }
        set { PlayerPrefs.SetInt("_isShowLoginConnect", value ? 1 : 0);}
    }

    private long _money;
    private long _expa;

    private List<GameCenterUserProfile> gcFriendList = new List<GameCenterUserProfile>();
    private GameCenterUserProfile gcPlayerProfile;
    private List<object> gcLeaderboardsList;
    private List<object> gcAchievementsList;
    
    /// <summary>
    /// Null until a signature result arrives, and reset to null at the start of each one. When set
    /// it holds publicKeyUrl, data and signature for server-side verification.
    /// </summary>
    public Dictionary<string, string> identityDict { get; private set; }

    /// <summary>
    /// Keeps this object, and with it the incoming results, alive across scene loads.
    /// </summary>
    void Awake()
    {
      DontDestroyOnLoad(this);
    }
    
    /// <summary>
    /// Init scene
    /// </summary>
    public void Init()
    {
      // Results are delivered to this object by name, so this name and the callback method names
      // must not change.
      name = "GameCenterModule";
      if (IsAvailable())
      {
        _GC_SetDebugMode(true);
      }
      
      if (IsAvailable())
      {
        Debug.Log("[GC] Initialization...");
        _GC_Init();
      }
      else
      {
      }
    }

    /// <summary>
    /// Если работаем на iOS устройстве – возвращаем true
    /// </summary>
    /// <returns></returns>
    public bool IsAvailable()
    {
      // Only a built iOS player counts; the editor returns false, so every wrapper does nothing
      // there.
      return Application.platform == RuntimePlatform.IPhonePlayer;
    }
    
    /// <summary>
    /// Сброс данных пользователя
    /// </summary>
    private void ResetData()
    {
      // Runs whenever IsLoggedIn finds no session. It drops the cached profile and friends, but
      // leaderboards, achievements and identity data are kept.
      gcPlayerProfile = null;
      gcFriendList = new List<GameCenterUserProfile>();
    }

    public void ShowAuthErrorMessage()
    {
      Debug.Log("[GC] Show auth error here !");
    }

    /// <summary>
    /// Автоматическая авторизация в гаместер
    /// </summary>
    public void AutoLogin()
    {
      // Silent attempt. It is skipped once the player cancelled or was denied, including in an
      // earlier run through the saved flag; after that only Login starts sign-in.
      if (IsAvailable() && !IsLoggedIn() && !_authHasBeenDenied && !_isShowLoginConnect)
      {
        _lastLoginIsAutologin = true;
        Debug.Log("[GC] authorization...");
        _GC_Login();
      }
    }

        public void Login()
        {
      if (IsAvailable())
      {
        if (!IsLoggedIn())
        {
          // An explicit attempt, so a later denial shows the error. If denial already happened
          // this session, the error is shown at once and native login is not called.
          _lastLoginIsAutologin = false;

          if (_authHasBeenDenied)
          {
            ShowAuthErrorMessage();
          }
          else
          {
            Debug.Log("[GC] authorization...");
            _GC_Login();
          }
        }
      }
      else
      {
      }
    }
    
    /// <summary>
    /// Side effect: a false result clears the cached profile and friend list, and every guarded
    /// wrapper calls this first.
    /// </summary>
    public bool IsLoggedIn()
    {
      if (IsAvailable())
      {
        var isAuth = _GC_IsLoggedIn();
        if (!isAuth)
        {
          ResetData();
        }
        return isAuth;
      }
      else
      {
        return false;
      }
    }
    
    /// <summary>
    /// Проверка подлинности пользователя
    /// </summary>
    public void GenerateIndentitySignature()
    {
      if (IsAvailable())
      {
        if (IsLoggedIn())
        {
          // The result arrives later in DidGenerateIdentityVerificationSignatureNotification or
          // DidFailGenerateIdentityVerificationSignatureNotification.
          _GC_GenerateIndentitySignature();
        }
      }
      else
      {
      }
    }

    public GameCenterUserProfile GetUserProfile()
    {
      return gcPlayerProfile;
    }

    /// <summary>
    /// Обновление данных по пользователю (получение)
    /// </summary>
    public void UpdateUserProfile()
    {
      if (IsAvailable())
      {
        if (IsLoggedIn())
        {
          // The profile is read at once, not through a callback. An empty result keeps the
          // previous gcPlayerProfile. JSON whose root is not an object fails the cast below.
          var profileResult = Marshal.PtrToStringAuto(_GC_GetUserProfile());
          if (!string.IsNullOrEmpty(profileResult))
          {
            Debug.Log("[GC] Get User Profile: " + profileResult);
            var dict = (Dictionary<string, object>) Json.Deserialize(profileResult);
            gcPlayerProfile = new GameCenterUserProfile(dict);
          }
          else
          {
            Debug.Log("[GC] Get User Profile error: ");
          }
        }
      }
      else
      {
      }
    }

    /// <summary>
    /// Получение аватарки пользователя
    /// </summary>
    /// <param name="profileID">Player ID</param>
    public void GetUserAvatarImage(string profileID)
    {
      if (IsAvailable())
      {
        // An empty id sends no request. The image arrives through
        // LoadUserPhotoDidFinishNotification.
        if (!string.IsNullOrEmpty(profileID))
        {
          _GC_LoadUserAvatarImage(profileID);
        }
      }
      else
      {
      }
    }

    /// <summary>
    /// Получение списка друзей пользователя
    /// </summary>
    /// <returns></returns>
    public List<GameCenterUserProfile> GetUserFriendsList()
    {
      // Returns the live list. It is empty, not null, before the first load, and each load or
      // sign-out replaces it rather than clearing it, so a reference held earlier keeps the old
      // entries.
      return gcFriendList;
    }

    /// <summary>
    /// Запрос на получение списка друзей пользователя
    /// </summary>
    public void RequestUserFriendList()
    {
      if (IsAvailable())
      {
        if (IsLoggedIn())
        {
          _GC_RequestFriends();
        }
      }
      else
      {
      }
    }

    /// <summary>
    /// Поиск конкретного друга 
    /// </summary>
    /// <param name="gcId">FriendID</param>
    /// <returns></returns>
    public GameCenterUserProfile FindFriendWithId(string gcId)
    {
      if (IsAvailable())
      {
        if (gcFriendList != null)
        {
          // Linear search by exact, case-sensitive id; the first match wins. Off iOS the result is
          // always null.
          foreach (GameCenterUserProfile friend in gcFriendList)
          {
            if (friend.Id.Equals(gcId))
            {
              return friend;
            }
          }
        }

        return null;
      }
      else
      {
        return null;
      }
    }

    /// <summary>
    /// Вызов диалога приглашения друзей
    /// </summary>
    /// <param name="list">Дополнительные параметры - список друзей</param>
    /// <param name="message">Дополнительные параметры - сообщение в диалоге</param>
    public void ShowInviteFriendsDialog(List<string> list = null, string message = null)
    {
      if (IsAvailable())
      {
        if (IsLoggedIn())
        {
          var dict = new Dictionary<string, object>();
          
          // An empty list or empty message is left out, so calling with no arguments sends "{}".
          if (list != null)
          {
            if (list.Count != 0)
            {
              dict["users"] = list;
            }
          }

          if (!string.IsNullOrEmpty(message))
          {
            dict["message"] = message;
          } 
          
          var json = JsonFromObject(dict);
          _GC_InviteFriends(json);
          Debug.Log("[GC] Invite users " + json);
        }
      }
      else
      {
      }
    }

    /// <summary>
    /// Получение списка лидербордов
    /// </summary>
    /// <returns></returns>
    public List<object> GetLeaderboardsList()
    {
      // Null until the first successful load. The items are GameCenterLeaderboard, typed as
      // object.
      return gcLeaderboardsList;
    }

    /// <summary>
    /// Запрос на получение списка лидербордов
    /// </summary>
    public void RequestLeaderboards()
    {
      if (IsAvailable())
      {
        if (IsLoggedIn())
        {
          _GC_RequestLeaderboards();
        }
      }
      else
      {
      }
    }

    /// <summary>
    /// Занесение результата в борду
    /// </summary>
    /// <param name="leaderboardIdentifier">Leaderboard identifier</param>
    /// <param name="score">Результат</param>
    public void ReportScore(string leaderboardIdentifier, long score)
    {
      if (IsAvailable())
      {
        if (IsLoggedIn())
        {
          _GC_ReportScore(leaderboardIdentifier, score);
        }
      }
      else
      {
      }
    }

    /// <summary>
    /// Запрос на обновление результатов по борде
    /// </summary>
    /// <param name="leaderboardIdentifier">Leaderboard identifier</param>
    public void RequestLeaderboardScore(string leaderboardIdentifier)
    {
      if (IsAvailable())
      {
        if (IsLoggedIn())
        {
          _GC_RequestScoreForLeaderboard(leaderboardIdentifier);
        }
      }
      else
      {
      }
    }

    /// <summary>
    /// Показ GUI для лидерборды
    /// </summary>
    /// <param name="leaderboardId">Leaderboard Id</param>
    public void ShowLeaderboardGUI(string leaderboardId)
    {
      if (IsAvailable())
      {
        if (IsLoggedIn())
        {
          _GC_ShowLeaderboard(leaderboardId);
        }
      }
      else
      {
      }
    }

    /// <summary>
    /// Список ачивок пользователя
    /// </summary>
    /// <returns></returns>
    public List<object> GetAchievementsList()
    {
      // Null until the first successful load. The items are GameCenterAchievement, and
      // descriptions attach only to entries already in this list.
      return gcAchievementsList;
    }

    /// <summary>
    /// Запрос на получение списка ачивок пользователя
    /// </summary>
    public void RequestAchievements()
    {
      if (IsAvailable())
      {
        if (IsLoggedIn())
        {
          _GC_RequestAchievements();
        }
      }
      else
      {
      }
    }

    /// <summary>
    /// Запрос на получение информации по ачивкам
    /// </summary>
    public void RequestAchievementsDescription()
    {
      if (IsAvailable())
      {
        if (IsLoggedIn())
        {
          _GC_RequestAchievementsDescription();
        }
      }
      else
      {
      }
    }

    /// <summary>
    /// Занесение информации по ачивке в сеть
    /// </summary>
    /// <param name="identifier">Achievement identifier</param>
    /// <param name="percentComplete">Выполненность, значени 100% - ачивка считается выполненной.</param>
    public void ReportAchievement(string identifier, float percentComplete)
    {
      if (IsAvailable())
      {
        if (IsLoggedIn())
        {
          _GC_ReportAchievement(identifier, percentComplete);
        }
      }
      else
      {
      }
    }

    /// <summary>
    /// Занесение информации по ачивкам
    /// </summary>
    /// <param name="dict">Набор key: Achievement identifier, value: выполненность (0 - 100%)</param>
    public void ReportAchievements(Dictionary<string, float> dict)
    {
      if (IsAvailable())
      {
        if (IsLoggedIn())
        {
          // A null dictionary sends nothing, while an empty one is sent as "{}". Keys are
          // achievement ids and values are percents.
          if (dict != null)
          {
            var json = JsonFromObject(dict);
            Debug.Log("[GC] Report achievements - " + json);
            _GC_ReportAchievements(json);
          }
        }
      }
      else
      {
      }
    }

    /// <summary>
    /// Сброс данных по ачивкам
    /// </summary>
    public void ResetAchievements()
    {
      if (IsAvailable())
      {
        if (IsLoggedIn())
        {
          _GC_ResetAchievements();
        }
      }
      else
      {
      }
    }

    /// <summary>
    /// Показ GUI для ачивок
    /// </summary>
    public void ShowAchievementsGUI()
    {
      if (IsAvailable())
      {
        if (IsLoggedIn())
        {
          _GC_ShowAchievements();
        }
      }
      else
      {
      }
    }

    /// <summary>
    /// Вызов GC Banner
    /// </summary>
    /// <param name="title">Название</param>
    /// <param name="message">Текст</param>
    public void ShowBanner(string title, string message)
    {
      if (IsAvailable())
      {
        // Unlike the other calls, the banner does not require a signed-in player.
        _GC_ShowBanner(title, message);
      }
    }
    #endregion

    /// <summary>
    /// Пришло из Gamecenter - Авторизация прошла удачно
    /// </summary>
    /// <param name="parameter"></param>
    public void AuthenticationDoneNotification(string parameter)
    {
      Debug.Log("[GC] Login successful");
      // Success clears both blocking flags, which lets AutoLogin run again, then reads the profile
      // at once.
      _authHasBeenDenied = false;
      _isShowLoginConnect = false;
      UpdateUserProfile();
    }

    /// <summary>
    /// Пришло из Gamecenter - Авторизация невозможна (ошибка)
    /// </summary>
    /// <param name="parameter"></param>
    public void AuthenticationFailedNotification(string parameter)
    {
      // A plain failure leaves both flags unchanged, so AutoLogin may try again.
      Debug.Log("[GC] Login error: " + parameter);
    }

    /// <summary>
    /// Пришло из Gamecenter - Авторизация отменена (пользователем)
    /// </summary>
    /// <param name="parameter"></param>
    public void AuthenticationCanceledNotification(string parameter)
    {
      Debug.Log("[GC] Login error: authorization canceled");
      // Cancel blocks silent attempts now and in later runs. Unlike denial, it never shows the
      // error.
      _authHasBeenDenied = true;
      _isShowLoginConnect = true;
    }

    /// <summary>
    /// Пришло из Gamecenter - Авторизация запрещена на уровне iOS
    /// </summary>
    /// <param name="parameter"></param>
    public void AuthenticationDeniedNotification(string parameter)
    {
      Debug.Log("[GC] Login error: authorization denied by iOS");
      _authHasBeenDenied = true;
      _isShowLoginConnect = true;

      // The error is shown only when the player asked to sign in.
      if (!_lastLoginIsAutologin)
      {
        ShowAuthErrorMessage();
      }
    }

    /// <summary>
    /// Пришло из Gamecenter данные с параметрами авторизации (сообщение происходит после вызова GenerateIndentitySignature)
    /// </summary>
    /// <param name="parameter"></param>
    public void DidGenerateIdentityVerificationSignatureNotification(string parameter)
    {
      Debug.Log("[GC] Did Generate Identity");
      // Cleared first, so a rejected result leaves no identity data from an earlier call.
      identityDict = null;
      string[] components = parameter.Split('&');
      // Expects "publicKeyUrl&data&signature". Exactly three parts are accepted, so a '&' inside
      // any part rejects the whole result. For example, "u&d&s" is stored, while "u&d" or
      // "u&d&s&x" leaves identityDict null.
      if (components != null && components.Length == 3)
      {
        string publicKeyUrl = components[0];
        string data = components[1];
        string signature = components[2];

        Debug.Log("[GC] publicKeyUrl = " + publicKeyUrl);
        Debug.Log("[GC] data length = " + (data != null ? data.Length : 0));
        Debug.Log("[GC] signature length = " + (signature != null ? signature.Length : 0));

        if (!string.IsNullOrEmpty(publicKeyUrl) &&
            !string.IsNullOrEmpty(data) &&
            !string.IsNullOrEmpty(signature))
        {
          identityDict = new Dictionary<string, string>();
          identityDict["publicKeyUrl"] = publicKeyUrl;
          identityDict["data"] = data;
          identityDict["signature"] = signature;
        }
      }
    }

    /// <summary>
    /// Пришло из Gamecenter - Ошибка проверки подлинности данных пользователя
    /// (сообщение происходит после вызова GenerateIndentitySignature)
    /// </summary>
    /// <param name="parameter"></param>
    public void DidFailGenerateIdentityVerificationSignatureNotification(string parameter)
    {
      Debug.Log("[GC] Did Fail Generate Identity");
    }

    #region Notifications

    // ************************* GC NOTIFICATIONS *************************** //


    public void LoadUserPhotoDidFinishNotification(string parameter)
    {
      // The parameter is the player id. The image file path comes from native code and the file is
      // read from disk.
      if(!string.IsNullOrEmpty(parameter))
      {
        var aId = parameter;
        var aResult = _GC_GetUserAvatarImage(aId);
        var aImagePath = Marshal.PtrToStringAuto(aResult);
        // The 200x200 size is only a starting value; LoadImage resizes the texture to the image's
        // own size.
        var texture = new Texture2D(200, 200);
        byte[] textureData = System.IO.File.ReadAllBytes(aImagePath);
        texture.LoadImage(textureData);
        Debug.Log("[GC] Get User avatar image of size - " + texture.width + " by " + texture.height);
      }
      else
      {
        Debug.Log("[GC] Get user avatar failed");
      }
    }

    /// <summary>
    /// Пришло из Gamecenter - не удалось получить аватар пользователя
    /// </summary>
    /// <param name="parameter"></param>
    public void LoadUserPhotoDidFailNotification(string parameter)
    {
      Debug.Log("[GC] Get user avatar image failed: " + parameter);
    }
    
    /// <summary>
    /// Пришло из Gamecenter - Список друзей загружен
    /// </summary>
    /// <param name="parameter"></param>
    public void RetrieveFriendsDidFinishNotification(string parameter)
    {
      Debug.Log("[GC] Get User friends: " + parameter);
      // Each load replaces the whole list. Every element must be a JSON object, or the cast in the
      // foreach throws.
      var friends = (List<object>) Json.Deserialize(parameter);
      gcFriendList = new List<GameCenterUserProfile>();
      foreach (Dictionary<string, object> dict in friends)
      {
        var friend = new GameCenterUserProfile(dict);
        gcFriendList.Add(friend);
      }
    }

    /// <summary>
    /// Пришло из Gamecenter - ошибка при загрузке списка друзей
    /// </summary>
    /// <param name="parameter"></param>
    public void RetrieveFriendsDidFailNotification(string parameter)
    {
      Debug.Log("[GC] Get User friends error: " + parameter);
    }
    
    /// <summary>
    /// Пришло из Gamecenter - диалог запроса друзей закрыт 
    /// </summary>
    /// <param name="parameter"></param>
    public void FriendRequestComposeViewControllerDidFinish(string parameter)
    {
      Debug.Log("[GC] Friend invites dialog did finish");
    }

    /// <summary>
    /// Пришло из Gamecenter - лидерборды загружены
    /// </summary>
    /// <param name="parameter"></param>
    public void LoadGameLeaderboardsDidFinishNotification(string parameter)
    {
      Debug.Log("[GC] Load leaderboards finish: " + parameter);
      var leaderboards = (List<object>) Json.Deserialize(parameter);
      // Each load starts a new list, so a failed load keeps the last successful one.
      gcLeaderboardsList = new List<object>();
      foreach (Dictionary<string, object> dict in leaderboards)
      {
        var leaderboard = new GameCenterLeaderboard(dict);
        gcLeaderboardsList.Add(leaderboard);
      }
    }
    
    /// <summary>
    /// Пришло из Gamecenter - ошибка при загрузке списка лидербордов
    /// </summary>
    /// <param name="parameter"></param>
    public void LoadGameLeaderboardsDidFailNotification(string parameter)
    {
      Debug.Log("[GC] Load leaderboards error: " + parameter);
    }

    /// <summary>
    /// Пришло из Gamecenter - лидерборды обновлены
    /// </summary>
    /// <param name="parameter"></param>
    public void ReportScoreDidFinishNotification(string parameter)
    {
      Debug.Log("[GC] Report scores finish");
    }

    /// <summary>
    /// Пришло из Gamecenter - ошибка при отправке данных в лидерборд
    /// </summary>
    /// <param name="parameter"></param>
    public void ReportScoreDidFailNotification(string parameter)
    {
      Debug.Log("[GC] Report scores error: " + parameter);
    }
    
    /// <summary>
    /// Пришло из Gamecenter - Данные по лидерборду обновлены
    /// </summary>
    /// <param name="parameter"></param>
    public void LoadScoreDidFinishNotification(string parameter)
    {
      Debug.Log("[GC] Load scores finish");
      var newScoresList = new List<object>();
      var scores = (List<object>) Json.Deserialize(parameter);
      foreach (Dictionary<string, object> dict in scores)
      {
        var score = new GameCenterScore(dict);
        newScoresList.Add(score);
      }
    }

    /// <summary>
    /// Пришло из Gamecenter - ошибка при обновлении данных по лидербордам
    /// </summary>
    /// <param name="parameter"></param>
    public void LoadScoreDidFailNotification(string parameter)
    {
      Debug.Log("[GC] Load scores error: " + parameter);
    }

    /// <summary>
    /// Пришло из Gamecenter - ачивки загружены
    /// </summary>
    /// <param name="parameter"></param>
    public void LoadAchievementsDidFinishNotification(string parameter)
    {
      Debug.Log("[GC] Load achievements finish: " + parameter);
      var achievements = (List<object>) Json.Deserialize(parameter);
      // A new list drops descriptions attached earlier, so descriptions must be loaded again after
      // each achievement load.
      gcAchievementsList = new List<object>();
      foreach (Dictionary<string, object> dict in achievements)
      {
        var achievement = new GameCenterAchievement(dict);
        gcAchievementsList.Add(achievement);
      }
    }
    
    /// <summary>
    /// Пришло из Gamecenter - ошибка при загрузке списка ачивок
    /// </summary>
    /// <param name="parameter"></param>
    public void LoadAchievementsDidFailNotification(string parameter)
    {
      Debug.Log("[GC] Load achievements error: " + parameter);
    }

    /// <summary>
    /// Пришло из Gamecenter - Описания по ачивкам загружены
    /// </summary>
    /// <param name="parameter"></param>
    public void LoadAchievementDescriptionsDidFinishNotification(string parameter)
    {
      Debug.Log("[GC] Load achievements description finish: " + parameter);
      var descriptions = (List<object>) Json.Deserialize(parameter);
      // Descriptions that arrive before any achievement list are dropped. Descriptions with no
      // matching achievement in the list add nothing. Every element needs an "identifier" key, or
      // the indexer throws.
      if (gcAchievementsList != null)
      {
        foreach (Dictionary<string, object> descDict in descriptions)
        {
          var descIdentifier = (string)descDict["identifier"];

          foreach (GameCenterAchievement achievement in gcAchievementsList)
          {
            if (achievement.Identifier.Equals(descIdentifier))
            {
              achievement.UpdateDescription(descDict);
            }
          }
        }
      }
    }
    
    /// <summary>
    /// Пришло из Gamecenter - ошибка при загрузке описания по ачивкам
    /// </summary>
    /// <param name="parameter"></param>
    public void LoadAchievementDescriptionsDidFailNotification(string parameter)
    {
      Debug.Log("[GC] Load achievements description error: " + parameter);
    }

    /// <summary>
    /// Пришло из Gamecenter - данные по ачивкам обновлены
    /// </summary>
    /// <param name="parameter"></param>
    public void ReportAchievementDidFinishNotification(string parameter)
    {
      Debug.Log("[GC] Report achievements finish");
    }

    /// <summary>
    /// Пришло из Gamecenter - ошибка при обновлении данных по ачивкам
    /// </summary>
    /// <param name="parameter"></param>
    public void ReportAchievementDidFailNotification(string parameter)
    {
      Debug.Log("[GC] Report achievements error: " + parameter);
    }
    
    /// <summary>
    /// Пришло из Gamecenter - данные по ачивкам сброшены
    /// </summary>
    /// <param name="parameter"></param>
    public void ResetAchievementsDidFinishNotification(string parameter)
    {
      Debug.Log("[GC] Reset achievements finish");
    }
    
    /// <summary>
    /// Пришло из Gamecenter - ошибка сброса данных по ачивкам
    /// </summary>
    /// <param name="parameter"></param>
    public void ResetAchievementsDidFailNotification(string parameter)
    {
      Debug.Log("[GC] Reset achievements error: " + parameter);
    }
    #endregion

    #region Utils

    /// <summary>
    /// Создание json из объекта
    /// </summary>
    /// <param name="someObject"></param>
    /// <typeparam name="T"></typeparam>
    /// <returns></returns>
    public string JsonFromObject<T>(T someObject)
    {
      // Shared by the invite and achievement reports, which send their JSON to native code.
      return Json.Serialize(someObject);
    }

    /// <summary>
    /// List from json string
    /// </summary>
    /// <param name="jsonString"></param>
    public List<object> ArrayFromJson(string jsonString)
    {
      // Throws InvalidCastException when the JSON root is an object rather than an array;
      // DictionaryFromJson does the reverse.
      return (List<object>) Json.Deserialize(jsonString);
    }

    /// <summary>
    /// Словарь из json строки
    /// </summary>
    /// <param name="jsonString"></param>
    /// <returns>Словарь в формате key: string, value: object</returns>
    public Dictionary<string, object> DictionaryFromJson(string jsonString)
    {
      return (Dictionary<string, object>) Json.Deserialize(jsonString);
    }

    #endregion
    
    #region Constants

    /// <summary>
    /// The name the imports use for code linked into the app binary on iOS.
    /// </summary>
    private const string GC_DllName = "__Internal";

    /// <summary>
    /// Exposed through LeaderboardGoldID and LeaderboardExpID. They must match the leaderboard ids
    /// set up for the app.
    /// </summary>
    private static string _leaderBoard_gold = "leaderboard_gold";
    private static string _leaderBoard_exp = "leaderboard_exp";

    #endregion

  }
}
