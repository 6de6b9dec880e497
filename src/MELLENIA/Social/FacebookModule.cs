/*
 * Wraps the Facebook Unity SDK behind one shared instance. Public methods check the session and
 * then start SDK calls: init, read or publish login, logout, Graph API requests, app requests and
 * share dialogs. Each SDK callback sorts the IResult into error, cancel, empty or success and
 * raises the matching C# event with the error text or the raw JSON. Successful replies are also
 * cached in fields (the profile and the friend, taggable and invitable lists), which the getters
 * return until the next reply or ResetData replaces them. FFriendsGraph, FbUser and
 * FacebookUserProfile hold the parsed Graph data.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Facebook.Unity;
using System;
using MELLENIA.Constants;
using MELLENIA.Utils;
using System.Linq;

namespace MELLENIA.Social
{
    /// <summary>
    /// Events are raised only from SDK callbacks or the logout coroutine, so handlers run after the
    /// asynchronous reply. Every raise is guarded by a null check, so an event with no subscribers
    /// is skipped silently.
    /// </summary>
    public class FacebookModule : MELLENIA.Utils.Singleton<FacebookModule>
    {
        //=========================================================================
        // --------------------              Events             -------------------
        //=========================================================================
        #region EVENTS
        // Init Facebook Events
        public event Action EvFacebookInitializationDidFinish;

        /// <summary>
        /// Raised from LoginPublishCallback whenever the current token holds publish_actions. That
        /// check runs before the error and cancel checks, and the argument is result.RawResult.
        /// </summary>
        public event Action<string /*access token*/> EvFacebookLoginPublishPermissionDidFinish;
        // Fb Login Events
        public event Action<string /*error*/> EvFacebookLoginDidFail;
        public event Action<string /*cancel message*/> EvFacebookLoginDidCancel;
        /// <summary>
        /// Raised only when a publish login returned with no error and no cancel but the token
        /// still lacks publish_actions.
        /// </summary>
        public event Action<string /*error*/> EvFacebookLoginIsNotPublishPermission;
        /// <summary>
        /// Raised by LoginCallback on success with result.RawResult, after _accessToken has been
        /// cached.
        /// </summary>
        public event Action<string/*access token*/> EvFacebookLoginDidFinish;
        public event Action EvFacebookLogout;
        /// <summary>
        /// Raised after init or resume activation, after every read-login reply whatever its
        /// outcome, and once the logout wait ends.
        /// </summary>
        public event Action EvFacebookLoginChanged;

        // Get User Profile
        public event Action<string /*error message*/> EvFacebookGetUserInfoDidFail;
        /// <summary>
        /// Carries the raw JSON. The parsed profile is already stored when this fires, so handlers
        /// can call GetUserProfile.
        /// </summary>
        public event Action<string /*user profile*/> EvFacebookGetUserInfoDidFinish;

        // Get User Friends List
        public event Action<string /*error message*/> EvFacebookGetUserFriendsDidFail;
        /// <summary>
        /// Carries the raw JSON. _fbFriendList has already been replaced when this fires.
        /// </summary>
        public event Action<string /*friends list*/> EvFacebookGetUserFriendsDidFinish;

        /// <summary>
        /// The message is built by IsNormalResult as the tag followed by the reason, for example
        /// "FbInvitableFriendsDataCallback: cancelled".
        /// </summary>
        public event Action<string /*error message*/> EvGetInvitableFriendsFailed;
        public event Action<string /*friends list*/> EvGetInvitableFriendsFinished;

        public event Action<string /*error message*/> EvInvitationFailed;
        /// <summary>
        /// Raised by InvitationCallback with the raw result after IsNormalResult accepts it.
        /// </summary>
        public event Action<string /*result*/> EvInvitationFinished;

        // Get Taggable Friends
        public event Action<string /*error message*/> EvFacebookGetTaggableFriendsDidFail;
        public event Action<string /*message*/> EvFacebookGetTaggableFriendsDidFinish;

        // URL posting
        public event Action<string /*error message*/> EvFacebookFeedPostDidFail;
        public event Action<string /*message*/> EvFacebookFeedPostDidFinish;

        // Upload image
        public event Action<string /*error message*/> EvFacebookUploadImageDidFail;
        /// <summary>
        /// Shared by the upload, the photo lookup and the feed share, so a finish or a failure may
        /// come from any of those three steps.
        /// </summary>
        public event Action<string /*message*/> EvFacebookUploadImageDidFinish;

        // Join Group
        public event Action<string /*error message*/> EvFacebookJoinToGroupDidFail;
        public event Action<string /*message*/ > EvFacebookJoinToGroupDidCancel;
        public event Action<string /*message*/ > EvFacebookJoinToGroupDidFinis;
        #endregion


        //=========================================================================
        // --------------------             Fields              -------------------
        //=========================================================================
        #region FIELDS
        //=========================================================================
        // --------------------         Initialization          -------------------
        //=========================================================================
        private AccessToken _accessToken;
        /// <summary>
        /// Holds the photo id last passed to RequestUploadedPhotoInfo, stored before the login
        /// check.
        /// </summary>
        private string _feedImagePostId;
        //=========================================================================
        // --------------------             Result              -------------------
        //=========================================================================
        private FacebookUserProfile _fbUserProfile;
        /// <summary>
        /// Set by FeedPostImage before the upload starts and read back by RequestImageInfoCallback
        /// when it builds the feed share.
        /// </summary>
        private string _feedPostTitle = string.Empty;
        private string _feedPostDescription = string.Empty;
        /// <summary>
        /// May be null when FeedPostImage got no caption; the share then uses a fixed fallback
        /// caption.
        /// </summary>
        private string _feedPostListCaption = string.Empty;
        /// <summary>
        /// Starts empty rather than null, so the getters never return null before the first reply.
        /// </summary>
        private List<FacebookUserProfile> _fbFriendList = new List<FacebookUserProfile>();
        /// <summary>
        /// ResetData does not touch this array, so it keeps its contents across logout until the
        /// next invitable request replaces it.
        /// </summary>
        private FbUser[] _fbInvitableFriendsList = new FbUser[0];
        private List<FacebookUserProfile> _fbTaggableFriendsList = new List<FacebookUserProfile>();
        #endregion

        //=========================================================================
        // --------------------           Properties            -------------------
        //=========================================================================
        #region PROPERTIES
        public bool IsLoggedIn { get { return FB.IsInitialized && FB.IsLoggedIn; } }
        #endregion

        //=========================================================================
        // --------------------             Methods             -------------------
        //=========================================================================
        #region METHODS
        // PUBLIC METHODS -------------------------------------------------------
        #region PUBLIC METHODS
        // INITIALIZATION -------------------------------------------------------
        #region INITIALIZATION
        public void Init()
        {
            // If the SDK is already initialized, this only reactivates the app and does not raise
            // EvFacebookInitializationDidFinish.
            CallFBInit();
        }

        /// <summary>
        /// Assigns new lists instead of clearing the old ones, so list references handed out
        /// earlier keep their old contents.
        /// </summary>
        private void ResetData()
        {
            _fbUserProfile = null;
            _fbFriendList = new List<FacebookUserProfile>();
            _fbTaggableFriendsList = new List<FacebookUserProfile>();
        }
        #endregion

        // LOGIN / LOGOUT -------------------------------------------------------
        #region LOGIN/LOGOUT
        public void Login()
        {
            CallFBLogin();
        }
        /// <summary>
        /// Has a side effect: whenever the SDK reports no session it wipes the cached profile and
        /// friend lists. Every public request gated on it therefore also drops stale data. It reads
        /// FB.IsLoggedIn directly and does not check FB.IsInitialized the way IsLoggedIn does.
        /// </summary>
        private bool ChechIsLoggedIn()
        {
            if (!FB.IsLoggedIn)
            {
                ResetData();
            }
            return FB.IsLoggedIn;
        }
        public bool IsHaveWritePermission()
        {
            bool write_permission = false;
            // Reads the permissions of the token the SDK currently holds, not the cached
            // _accessToken.
            write_permission = AccessToken.CurrentAccessToken.Permissions.Contains("publish_actions");
            return write_permission;
        }
        public void Logout()
        {
            // CallFBLogout only starts an asynchronous wait, so ResetData runs at once and the
            // caches are already empty before EvFacebookLogout fires.
            CallFBLogout();
            ResetData();
        }
        #endregion

        // GET USER PROFILE -----------------------------------------------------
        #region GET USER PROFILE
        public FacebookUserProfile GetUserProfile()
        {
            // Null until a profile reply arrives, and null again after ResetData.
            return _fbUserProfile;
        }

        public void UpdateUserProfile()
        {
            // When there is no session no request is sent and no event fires; the check only
            // clears the cache.
            if (ChechIsLoggedIn())
            {
                CallFBGetUserProfile();
            }
        }
        #endregion

        // GET FRIENDS DATA -----------------------------------------------------
        #region GET FRIENDS DATA
        public List<FacebookUserProfile> GetUserFriendsList()
        {
            // Returns the live list. A later reply replaces the field with a new list, so the
            // returned reference is not updated.
            return _fbFriendList;
        }

        public FbUser[] GetInvitableFriends()
        {
            // Filled by CallFbGetUserInvitableFriends, which sends its request without a login
            // check.
            return _fbInvitableFriendsList;
        }

        public void RequestUserFriendList()
        {
            if (ChechIsLoggedIn())
            {
                CallFBGetUserFriendList();
            }
        }

        /// <summary>
        /// Find user with sent FacebookId 
        /// </summary>
        /// <param name="fbId">Friend`s facebook id</param>
        public FacebookUserProfile FindFriendWithId(string fbId)
        {
            // Linear scan returning the first friend whose Id equals fbId. It returns null on an
            // empty list or when nothing matches.
            foreach (var friend in _fbFriendList)
            {
                if (friend.Id.Equals(fbId))
                {
                    return friend;
                }
            }

            return null;
        }

        public List<FacebookUserProfile> GetTaggableFriendsList()
        {
            return _fbTaggableFriendsList;
        }

        public void RequestTaggableFriendsList()
        {
            if (ChechIsLoggedIn())
            {
                CallFBGetTaggableFriendsList();
            }
        }

        /// <summary>
        /// Find user with sent FacebookId 
        /// </summary>
        /// <param name="fbId">Friend`s facebook id</param>
        public FacebookUserProfile FindTaggableFriendWithId(string fbId)
        {
            // Same search as FindFriendWithId, run over the taggable list.
            foreach (var friend in _fbTaggableFriendsList)
            {
                if (friend.Id.Equals(fbId))
                {
                    return friend;
                }
            }

            return null;
        }
        #endregion

        // INVITE FRIENDS -------------------------------------------------------
        #region INVITE FRIENDS
        public void ShowInviteFriendsDialog(string title = null, string message = null)
        {
            // Does nothing when no session exists; no event reports the skip.
            if (ChechIsLoggedIn())
            {
                CallFBShowInviteFriendsDialog(title, message);
            }
        }
        #endregion

        // URL POSTING ----------------------------------------------------------
        #region URL POSTING
        public void FeedPost(string URL)
        {
            // With a session the link is shared. Without one the final branch runs a
            // read-permission login and the URL is not kept, so the caller has to call FeedPost
            // again after EvFacebookLoginDidFinish.
            if (ChechIsLoggedIn())
            {
                Debug.Log("feed post...");
                CallFBFeedPost(URL);
            }
            else if (ChechIsLoggedIn())
            {
                CallFBPublishLogin();
            }
            else
            {
                CallFBLogin();
            }
        }


        #endregion

        // IMAGE POSTING --------------------------------------------------------
        #region IMAGE POSTING
        public void FeedPostImage(string title, string description, byte[] image, string imageName, string linkCaption = null)
        {
            // Without a session nothing is stored, no upload starts and no event fires.
            if (ChechIsLoggedIn())
            {
                // The texts are stored before the upload because the later feed share reads them
                // from these fields rather than from parameters.
                this._feedPostTitle = title;
                this._feedPostDescription = description;
                this._feedPostListCaption = linkCaption;

                CallFBUploadImage(image, imageName);
            }
            else if (ChechIsLoggedIn())
            {
                CallFBPublishLogin();
            }
        }

        /// <summary>
        /// Запрос данных по загруженной фотографии
        /// </summary>
        /// <param name="photoId">идентификатор фото в фейсбук</param>
        private void RequestUploadedPhotoInfo(string photoId)
        {
            this._feedImagePostId = photoId;

            if (ChechIsLoggedIn())
            {
                CallRequestImageInfo(photoId);
            }
        }
        #endregion

        #endregion // PUBLIC METHODS

        // PRIVATE METHODS ------------------------------------------------------
        #region PRIVATE METHODS
        // INITIALIZATION -------------------------------------------------------
        #region INITIALIZATION
        private void CallFBInit()
        {
            // Used both at startup and on resume. Only the first path goes through
            // OnInitCompleteCallback and raises the init event.
            if (FB.IsInitialized)
            {
                ActiveApp();
            }
            else
            {
                // Init Facebook sdk
                FB.Init(OnInitCompleteCallback, OnHideUnityCallback);
                // Logs the Graph API version the SDK targets.
                Debug.Log(FB.GraphApiVersion);
            }
        }

        // This callback will be called after Facebook SDK complites initialization
        private void OnInitCompleteCallback()
        {
            // The init event fires only if the SDK really reports itself initialized after the
            // callback.
            if (FB.IsInitialized)
            {
                ActiveApp();
                if (EvFacebookInitializationDidFinish != null)
                {
                    EvFacebookInitializationDidFinish();
                }
            }
        }

        /// <summary>
        /// Passed to FB.Init as the hide-Unity delegate. The game does not react when the SDK hides
        /// or shows it.
        /// </summary>
        private void OnHideUnityCallback(bool isGameShown)
        {
        }

        // Auto active after application was created
        private void OnApplicationPause(bool pauseStatus)
        {
            // Unity calls a method with this name on MonoBehaviour components when the app pauses
            // or resumes. On resume (pauseStatus false) it reactivates the app, which also raises
            // EvFacebookLoginChanged.
            if (!pauseStatus)
                CallFBInit();
        }
        #endregion

        // LOGIN / LOGOUT -------------------------------------------------------
        #region LOGIN
        private void CallFBLogin()
        {
            // Asks for read permissions only; LoginCallback receives the outcome.
            FB.LogInWithReadPermissions(new List<string>() { "public_profile", "email", "user_friends" }, LoginCallback);
        }

        private void CallFBPublishLogin()
        {
            // Asks for publish_actions; LoginPublishCallback receives the outcome.
            FB.LogInWithPublishPermissions(new List<string>() { "publish_actions" }, LoginPublishCallback);
        }

        void LoginPublishCallback(IResult result)
        {
            // The permission check comes first, so a token that already holds publish_actions
            // counts as success even if the result also carries an error or a cancel flag.
            if (IsHaveWritePermission())
            {
                if (EvFacebookLoginPublishPermissionDidFinish != null)
                {
                    EvFacebookLoginPublishPermissionDidFinish(result.RawResult);
                }
            }
            else if (result.Error != null)
            {
                //error
                if (EvFacebookLoginDidFail != null)
                {
                    EvFacebookLoginDidFail(result.Error);
                }
            }
            else if (result.Cancelled)
            {
                //cancel
                if (EvFacebookLoginDidCancel != null)
                {
                    EvFacebookLoginDidCancel(result.RawResult);
                }
            }
            else if (!IsHaveWritePermission())
            {
                if (EvFacebookLoginIsNotPublishPermission != null)
                {
                    EvFacebookLoginIsNotPublishPermission(result.RawResult);
                }
            }

        }

        // Active application
        private void ActiveApp()
        {
            // Logs an app activation with the SDK. The login-changed event follows because init or
            // resume may have restored a session.
            FB.ActivateApp();
            if (EvFacebookLoginChanged != null)
            {
                EvFacebookLoginChanged();
            }
        }

        void LoginCallback(IResult result)
        {
            // Fires before the outcome-specific events, on error, cancel and success alike.
            if (EvFacebookLoginChanged != null)
            {
                EvFacebookLoginChanged();
            }

            if (result.Error != null)
            {
                //error
                if (EvFacebookLoginDidFail != null)
                {
                    EvFacebookLoginDidFail(result.Error);
                }
            }
            else if (result.Cancelled)
            {
                //cancel
                if (EvFacebookLoginDidCancel != null)
                {
                    EvFacebookLoginDidCancel(result.RawResult);
                }
            }
            else
            {
                // Cached so GetUserProfileCallback can fall back to it when the SDK's current
                // token string is empty.
                _accessToken = AccessToken.CurrentAccessToken;

                if (EvFacebookLoginDidFinish != null)
                {
                    EvFacebookLoginDidFinish(result.RawResult);
                }

            }
        }

        private void CallFBLogout()
        {
            // FB.LogOut may not clear FB.IsLoggedIn immediately, so the events wait on the
            // coroutine below rather than firing here.
            FB.LogOut();

            CoroutineHelper.StartCorotine(WaitForSuccessfulLogout(() =>
            {
                if (EvFacebookLoginChanged != null)
                {
                    EvFacebookLoginChanged();
                }
                if (EvFacebookLogout != null)
                    EvFacebookLogout();
            }));
        }

        private IEnumerator WaitForSuccessfulLogout(Action completed)
        {
            // Polls every 0.1 s of real time and gives up once more than 3 s have passed, about 31
            // checks. Unscaled time keeps a zero Time.timeScale from stalling it.
            float startTime = Time.unscaledTime;
            while (FB.IsLoggedIn)
            {
                yield return new WaitForSecondsRealtime(0.1f);
                if (Time.unscaledTime - startTime > 3.0f)
                    break;
            }
            // Runs whether or not the logout finished, so the events still fire after the 3 s
            // limit even if the SDK still reports a session.
            completed();
        }
        #endregion

        // GET USER INFO --------------------------------------------------------
        #region USER PROFILE
        private void CallFBGetUserProfile()
        {
            // Requests only email, name and id. With no picture field, AvatarUrl of the stored
            // profile stays null.
            FB.API("/me?fields=email,name,id", HttpMethod.GET, GetUserProfileCallback);
        }
        private void GetUserProfileCallback(IResult result)
        {
            // There are three outcomes: an error string, a non-empty raw result taken as success,
            // and an empty reply reported as failure with a null message.
            if (!string.IsNullOrEmpty(result.Error))
            {
                // this is an error response                        
                if (EvFacebookGetUserInfoDidFail != null)
                {
                    EvFacebookGetUserInfoDidFail(result.Error);
                }
            }
            else if (!string.IsNullOrEmpty(result.RawResult))
            {
                // this is a normal response
                var dictionary = (Dictionary<string, object>)result.ResultDictionary;
                // Stores the token under fbAccessToken, the key FacebookUserProfile.Init reads
                // into AccessToken. The SDK's current token is preferred, with the token cached at
                // login as the fallback.
                if (!string.IsNullOrEmpty(AccessToken.CurrentAccessToken.TokenString))
                {
                    dictionary.Add("fbAccessToken", AccessToken.CurrentAccessToken.TokenString);
                }
                else if (!string.IsNullOrEmpty(_accessToken.TokenString))
                {
                    dictionary.Add("fbAccessToken", _accessToken.TokenString);
                }

                // Replaced before the event fires so handlers see the new profile.
                _fbUserProfile = new FacebookUserProfile(dictionary);

                if (EvFacebookGetUserInfoDidFinish != null)
                {
                    EvFacebookGetUserInfoDidFinish(result.RawResult);
                }
            }
            else
            {
                if (EvFacebookGetUserInfoDidFail != null)
                {
                    EvFacebookGetUserInfoDidFail(null);
                }
            }
        }
        #endregion

        // GET FRIENDS DATA -----------------------------------------------------
        #region FRIENDS DATA
        private void CallFBGetUserFriendList()
        {
            // Asks for one page of up to 999 friends. Picture is included so each
            // FacebookUserProfile also gets its avatar URL and silhouette flag.
            FB.API("/me/friends?fields=name,id,picture,email&limit=999", HttpMethod.GET, GetUserFriendsListCallback);
        }

        private void GetUserFriendsListCallback(IResult result)
        {
            if (!string.IsNullOrEmpty(result.Error))
            {
                OnFbGetFriendsError(EvFacebookGetUserFriendsDidFail, result.Error);
            }
            else if (!string.IsNullOrEmpty(result.RawResult))
            {
                // The list is emptied first, so a reply without a data key still reports success
                // with an empty list.
                _fbFriendList = new List<FacebookUserProfile>();
                var dictionary = (Dictionary<string, object>)result.ResultDictionary;

                if (dictionary.ContainsKey("data"))
                {
                    // Each element of data is a per-friend dictionary that ParseFriendsData turns
                    // into a profile.
                    var list = (List<object>)dictionary["data"];
                    _fbFriendList = ParseFriendsData(list);
                }

                if (EvFacebookGetUserFriendsDidFinish != null)
                {
                    EvFacebookGetUserFriendsDidFinish(result.RawResult);
                }
            }
            else
            {
                OnFbGetFriendsError(EvFacebookGetUserFriendsDidFail, "unknown_error");
            }
        }

        /// <summary>
        /// Public and sent without a login check. The reply is parsed with JsonUtility, not the SDK
        /// dictionary.
        /// </summary>
        public void CallFbGetUserInvitableFriends()
        {
            FB.API("me/invitable_friends", HttpMethod.GET, FbInvitableFriendsDataCallback);
        }

        private void FbInvitableFriendsDataCallback(IResult result)
        {
            // IsNormalResult already raised EvGetInvitableFriendsFailed on failure, so this
            // callback just returns.
            if (!IsNormalResult(result, "FbInvitableFriendsDataCallback", EvGetInvitableFriendsFailed))
                return;

            // JsonUtility matches JSON keys to field names, so the data array fills FbUser.id,
            // name and picture.
            FFriendsGraph parsedResult = UnityEngine.JsonUtility.FromJson<FFriendsGraph>(result.RawResult);
            // The array is replaced only on success; a failed reply leaves the previous list in
            // place.
            _fbInvitableFriendsList = parsedResult.data;
            if (EvGetInvitableFriendsFinished != null)
                EvGetInvitableFriendsFinished(result.RawResult);
        }

        /// <summary>
        /// Static helper that invokes the given event delegate only when it has subscribers.
        /// </summary>
        static void OnFbGetFriendsError(Action<string> callback, string message)
        {
            if (callback != null)
            {
                callback(message);
            }
        }

        /// <summary>
        /// Builds a new list with one FacebookUserProfile per entry, in reply order. Each entry is
        /// cast to a string-keyed dictionary.
        /// </summary>
        static List<FacebookUserProfile> ParseFriendsData(List<object> data)
        {
            var list = new List<FacebookUserProfile>();

            foreach (Dictionary<string, object> entry in data)
            {
                FacebookUserProfile newFriend = new FacebookUserProfile(entry);
                list.Add(newFriend);
            }

            return list;
        }

        /// <summary>
        /// The checks run in order and each failure overwrites the message, so the reported reason
        /// is the last one that matched. For example, an error with an empty RawResult reports
        /// "tag: empty response". A raw "{}" also counts as empty. The callback is invoked at most
        /// once.
        /// </summary>
        bool IsNormalResult(IResult result, string tagStr, Action<string> callback = null)
        {
            bool isNormal = true;
            string message = string.Empty;

            if (result == null)
            {
                // A null result is reported at once and skips the remaining checks.
                message = string.Format("{0}: no response", tagStr);
                isNormal = false;
                if (callback != null)
                    callback(message);
                return isNormal;
            }

            if (!string.IsNullOrEmpty(result.Error))
            {
                message = string.Format("{0}: error={1}", tagStr, result.Error);
                isNormal = false;
            }

            if (result.Cancelled)
            {
                message = string.Format("{0}: cancelled", tagStr);
                isNormal = false;
            }

            if (string.IsNullOrEmpty(result.RawResult) || result.RawResult == "{}")
            {
                message = string.Format("{0}: empty response", tagStr);
                isNormal = false;
            }

            if (!isNormal && callback != null)
                callback(message);
            return isNormal;
        }

        private void CallFBGetTaggableFriendsList()
        {
            // Requests no fields parameter, only the 999 limit, so each entry carries whatever
            // fields the Graph default returns.
            FB.API("/me/taggable_friends?limit=999", HttpMethod.GET, GetTaggableFriendsListCallback);
        }

        private void GetTaggableFriendsListCallback(IResult result)
        {
            if (!string.IsNullOrEmpty(result.Error))
            {
                // this is an error response                        
                if (EvFacebookGetTaggableFriendsDidFail != null)
                {
                    EvFacebookGetTaggableFriendsDidFail(result.Error);
                }
            }
            else if (!string.IsNullOrEmpty(result.RawResult))
            {
                // this is a normal response
                _fbTaggableFriendsList = new List<FacebookUserProfile>();
                // Unlike the other callbacks, the dictionary is used through the SDK's interface
                // type without a cast.
                var dictionary = result.ResultDictionary;

                if (dictionary.ContainsKey("data"))
                {
                    var list = (List<object>)dictionary["data"];
                    // Entries are parsed inline here rather than through ParseFriendsData, with
                    // the same per-entry construction.
                    foreach (Dictionary<string, object> entry in list)
                    {
                        FacebookUserProfile newFriend = new FacebookUserProfile(entry);
                        _fbTaggableFriendsList.Add(newFriend);
                    }
                }

                if (EvFacebookGetTaggableFriendsDidFinish != null)
                {
                    EvFacebookGetTaggableFriendsDidFinish(result.RawResult);
                }
            }
            else
            {
                if (EvFacebookGetTaggableFriendsDidFail != null)
                {
                    EvFacebookGetTaggableFriendsDidFail(null);
                }
            }
        }
        #endregion

        // INVITE FRIENDS -------------------------------------------------------
        #region INVITE FRIENDS
        private void CallFBShowInviteFriendsDialog(string title = null, string message = null)
        {
            var alternateTitle = title;
            var alternateMessage = message;

            // No recipients are passed. The result reaches CallBackInvite, which only logs and
            // raises no C# event.
            FB.AppRequest(
                message: alternateMessage,
                title: alternateTitle,
                callback: CallBackInvite);
        }

        private void CallBackInvite(IResult result)
        {
            // Some platforms return the empty string instead of null.
            if (result == null)
                return;

            // An error is logged twice, once with the error text and once through
            // InviteDialogDidFail with the raw result.
            if (!string.IsNullOrEmpty(result.Error))
            {
                Debug.LogError("InviteDialogDidError: " + result.Error);
                InviteDialogDidFail(result.RawResult);
            }
            else if (result.Cancelled)
            {
                InviteDialogDidFail(result.RawResult);
            }
            else if (string.IsNullOrEmpty(result.RawResult))
            {
                InviteDialogDidFail(result.RawResult);
            }
            else
            {
                InviteDialogDidComplete(result.RawResult);
            }
        }

        void InviteDialogDidComplete(string result)
        {
        }

        void InviteDialogDidFail(string result)
        {
            Debug.LogError("InviteDialogDidFail: " + result);
        }

        public void SendInvitation(string userId, string message, string title)
        {
            // Wraps the single id in a one-element array and uses the overload below.
            SendInvitation(new[] { userId }, message, title);
        }

        public void SendInvitation(IEnumerable<string> userIds, string message, string title)
        {
            // maxRecipients is set to int.MaxValue, so this code sets no limit on the number of
            // recipients.
            FB.AppRequest(
                message: message,
                to: userIds,
                maxRecipients: int.MaxValue,
                title: title,
                callback: InvitationCallback);
        }

        void InvitationCallback(IAppRequestResult result)
        {
            // The app-request result is checked through the generic IResult path; failures go to
            // EvInvitationFailed.
            if (!IsNormalResult(result, "InvitationCallback", EvInvitationFailed))
                return;
            if (EvInvitationFinished != null)
                EvInvitationFinished(result.RawResult);
        }

        #endregion

        // URL POSTING ----------------------------------------------------------
        #region URL POSTING
        private void CallFBFeedPost(string URL)
        {
            // This sets a global SDK share mode, which stays in effect for later share calls.
            FB.Mobile.ShareDialogMode = ShareDialogMode.AUTOMATIC;

            // new Uri throws UriFormatException on an invalid or relative URL before the SDK is
            // called. The title and description are passed empty and the photo as null.
            FB.ShareLink(new Uri(URL), string.Empty, string.Empty, null, FeedPostCallback);
        }

        private void FeedPostCallback(IShareResult result)
        {
            if (!string.IsNullOrEmpty(result.Error))
            {
                Debug.Log("FeedPost: error - " + result.Error);
                if (EvFacebookFeedPostDidFail != null)
                {
                    EvFacebookFeedPostDidFail(result.Error);
                }
            }
            else if (!string.IsNullOrEmpty(result.RawResult))
            {
                Debug.Log("UploadScreenshotCallback: " + result.RawResult);
                if (EvFacebookFeedPostDidFinish != null)
                {
                    EvFacebookFeedPostDidFinish(result.RawResult);
                }
            }
            else
            {
                Debug.Log("UploadScreenshotCallback: unknown error");
                if (EvFacebookFeedPostDidFail != null)
                {
                    EvFacebookFeedPostDidFail(null);
                }
            }
        }
        #endregion

        // IMAGE POSTING --------------------------------------------------------
        #region IMAGE POSTING
        private void CallFBUploadImage(byte[] image, string imageName)
        {

            // Sends a multipart form with the image bytes under "image" and the stored description
            // as "message". Title and caption are not part of the upload.
            WWWForm wwwForm = new WWWForm();
            wwwForm.AddBinaryData("image", image, imageName);
            wwwForm.AddField("message", _feedPostDescription);

            // The success event from UploadScreenshotCallback carries the raw upload reply.
            FB.API("me/photos", HttpMethod.POST, UploadScreenshotCallback, wwwForm);
        }

        private void UploadScreenshotCallback(IResult result)
        {
            if (!string.IsNullOrEmpty(result.Error))
            {
                if (EvFacebookUploadImageDidFail != null)
                {
                    EvFacebookUploadImageDidFail(result.Error);
                }
            }
            else if (!string.IsNullOrEmpty(result.RawResult))
            {
                if (EvFacebookUploadImageDidFinish != null)
                {
                    EvFacebookUploadImageDidFinish(result.RawResult);
                }
            }
            else
            {
                if (EvFacebookUploadImageDidFail != null)
                {
                    EvFacebookUploadImageDidFail(null);
                }
            }
        }
        #endregion

        #region IMAGE INFO
        private void CallRequestImageInfo(string imageId)
        {
            // Fetches the photo node by id. The reply is expected to contain an images list of
            // size variants.
            FB.API("/" + imageId, HttpMethod.GET, RequestImageInfoCallback);
        }

        private void RequestImageInfoCallback(IResult result)
        {
            if (!string.IsNullOrEmpty(result.Error))
            {
                if (EvFacebookUploadImageDidFail != null)
                {
                    EvFacebookUploadImageDidFail(result.Error);
                }
            }
            else if (!string.IsNullOrEmpty(result.RawResult))
            {
                var dictionary = (Dictionary<string, object>)result.ResultDictionary;

                // A value that is not a list gives null through "as", which leads to the failure
                // event below.
                var ImagesCollect = dictionary["images"] as List<object>;

                if (ImagesCollect != null)
                {
                    // Two passes pick the tallest variant. For heights 720, 1080 and 1080 the
                    // first pass finds 1080, and the second shares the first entry with height
                    // 1080.
                    int maxHeight = 0;
                    foreach (Dictionary<string, object> img in ImagesCollect)
                    {
                        int height = Convert.ToInt16(img["height"]);

                        maxHeight = maxHeight < height ? height : maxHeight;
                    }

                    foreach (Dictionary<string, object> img in ImagesCollect)
                    {
                        var height = Convert.ToInt16(img["height"]);

                        if (height == maxHeight)
                        {
                            string source = img["source"] as string;
                            // Shares the stored title, caption (or the fixed fallback) and
                            // description, with the chosen image source as the picture and the app
                            // link as the link.
                            Uri appLink = new Uri(AppConstants.Instance.AppLink_google);
                            FB.FeedShare(string.Empty, appLink, this._feedPostTitle, this._feedPostListCaption ?? "Happy Friends: Amazon Adventure", this._feedPostDescription,
                                 new Uri(source), string.Empty, FeedImagePostCallback);
                            // Returns early so the failure event below fires only when no image
                            // was shared.
                            return;
                        }
                    }
                }



                // Reached when images is missing or not a list, or when the list is empty.
                if (EvFacebookUploadImageDidFail != null)
                {
                    EvFacebookUploadImageDidFail(null);
                }
            }
            else
            {
                if (EvFacebookUploadImageDidFail != null)
                {
                    EvFacebookUploadImageDidFail(null);
                }
            }
        }

        /// <summary>
        /// The feed share outcome is reported through the upload events, so subscribers cannot tell
        /// it apart from the upload step.
        /// </summary>
        private void FeedImagePostCallback(IResult result)
        {
            if (!string.IsNullOrEmpty(result.Error))
            {
                if (EvFacebookUploadImageDidFail != null)
                {
                    EvFacebookUploadImageDidFail(result.Error);
                }
            }
            else if (!string.IsNullOrEmpty(result.RawResult))
            {
                if (EvFacebookUploadImageDidFinish != null)
                {
                    EvFacebookUploadImageDidFinish(result.RawResult);
                }
            }
            else
            {
                if (EvFacebookUploadImageDidFail != null)
                {
                    EvFacebookUploadImageDidFail(null);
                }
            }
        }
        #endregion

        #region LIKE
        public void LikeGroup()
        {
            // Opens the configured group link through Application.OpenURL instead of calling the
            // SDK.
            Application.OpenURL(AppConstants.Instance.FBGameGroupLink);
        }

        private void RequestLikeInfoCallback(IResult result)
        {
        }

        public bool isLikePage()
        {
            return false;
        }
        #endregion
        #endregion // PRIVATE METHODS

        #endregion // METHODS
    }


    /// <summary>
    /// Mirrors the invitable_friends JSON for JsonUtility, which needs [Serializable] to fill
    /// nested types.
    /// </summary>
    [Serializable]
    public class FFriendsGraph
    {
        public FbUser[] data;
    }

    [Serializable]
    public struct FbUser
    {
        public string id;
        public string name;
        public FPicture picture;

        /// <summary>
        /// Reads the url nested under picture.data.
        /// </summary>
        public string PictureUrl { get { return picture.data.url; } }


        public override string ToString()
        {
            return string.Format("id={0}; name={1}; picture={2}", id, name, picture.data.url);
        }
    }

    /// <summary>
    /// Holds one Graph user built from an SDK result dictionary. The properties are read-only and
    /// change only through Init.
    /// </summary>
    public class FacebookUserProfile
    {
        private string _id;
        private string _name;
        private string _email;
        private string _accessToken;
        private string _avatarUrl;
        private bool _avatarIsSilhouette;

        public FacebookUserProfile() { }

        public FacebookUserProfile(Dictionary<string, object> initDict)
        {
            Init(initDict);
        }

        public string Id
        {
            get
            {
                return _id;
            }
        }

        public string Name
        {
            get
            {
                return _name;
            }
        }

        public string Email
        {
            get
            {
                return _email;
            }
        }

        public string AccessToken
        {
            get
            {
                return _accessToken;
            }
        }

        public string AvatarUrl
        {
            get
            {
                return _avatarUrl;
            }
        }

        public bool AvatarIsSilhouette
        {
            get
            {
                return _avatarIsSilhouette;
            }
        }

        /// <summary>
        /// A null dictionary leaves every field as it was. Id, name, email and token are
        /// overwritten on each call, but the avatar fields are set only when picture.data exists,
        /// so a reply without a picture leaves AvatarUrl null and AvatarIsSilhouette false.
        /// </summary>
        public void Init(Dictionary<string, object> initDict)
        {
            if (initDict == null)
            {
                return;
            }

            _id = initDict.GetValueOrDefault<string>("id");
            _name = initDict.GetValueOrDefault<string>("name");
            _email = initDict.GetValueOrDefault<string>("email");
            _accessToken = initDict.GetValueOrDefault<string>("fbAccessToken");

            if (initDict.ContainsKey("picture"))
            {
                // The picture value must be a string-keyed dictionary with a nested data
                // dictionary that holds url and is_silhouette.
                var pktr = (Dictionary<string, object>)initDict["picture"];
                if (pktr.ContainsKey("data"))
                {
                    var pktrdata = (Dictionary<string, object>)pktr["data"];

                    if (pktrdata.ContainsKey("is_silhouette"))
                    {
                        // Convert.ToBoolean accepts the boxed bool that the JSON parser produces.
                        _avatarIsSilhouette = Convert.ToBoolean(pktrdata["is_silhouette"]);
                    }

                    _avatarUrl = pktrdata.GetValueOrDefault<string>("url");
                }
            }
        }

        public string Description()
        {
            // Builds a readable block that uses placeholders for empty values: id "0", name
            // "unknown", "no email" and "no avatar". The access token is left out.
            return "{\n\tid : " + (!string.IsNullOrEmpty(Id) ? Id : "0") + ",\n\tname : " + (!string.IsNullOrEmpty(Name) ? Name : "unknown") + ",\n\temail : " + (!string.IsNullOrEmpty(_email) ? _email : "no email") + ",\n\tavatar_url : " + (!string.IsNullOrEmpty(_avatarUrl) ? _avatarUrl : "no avatar") + ",\n\tsilhouette : " + (_avatarIsSilhouette ? "yes" : "no") + "\n}";
        }
    }

    /// <summary>
    /// The fields are named after the Graph JSON keys is_silhouette and url.
    /// </summary>
    public class FacebookPictureData
    {
        public bool is_silhouette;
        public string url;
    }
}
