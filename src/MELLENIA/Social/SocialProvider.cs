/*
 * Handles Facebook and Twitter sign-in, feed posts, the Facebook group "like", friend invitations,
 * and email, SMS and share invites for the game. Most Facebook and Twitter operations follow one
 * pattern: store the caller's callback in a field, subscribe handlers to FacebookModule or
 * TwitterModule events, then start the request. The Facebook login, post and friend-loading
 * handlers remove their subscriptions when they fire, and most of them show a localized "Message"
 * view before calling the stored callback. Each kind of request has one callback field, so
 * starting a second request of that kind before the first finishes replaces the earlier callback.
 */
using MELLENIA.Callbacks;
using MELLENIA.GUI;
using MELLENIA.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using Twitter;
using MELLENIA.PlayerProfile;
using MELLENIA.Constants;
using MELLENIA.LocalizationModule;
using MELLENIA.BackendConnection;
using MELLENIA.SingleAccountLogin;
using UnityEngine;

namespace MELLENIA.Social
{
    /// <summary>
    /// All operations share the callback fields below, so only the most recently started request of
    /// each kind keeps its callback.
    /// </summary>
    public class SocialProvider : Singleton<SocialProvider>
    {
        /// <summary>
        /// Public identifiers for the two networks; this class itself does not read them.
        /// </summary>
        public const string FACEBOOK_SYSTEM_ID = "FB";
        public const string TWITTER_SYSTEM_ID = "TW";

        private const string MELLENIA_GROUP_ID = "YOUR_FACEBOOK_GROUP_ID";

        /// <summary>
        /// Localization keys looked up through Localization.Instance.Get, not the displayed text
        /// itself.
        /// </summary>
        private const string FB_LOAD_FRIENDS_FAILED = "FbLoadFriendsFailed";
        private const string FB_INVITATION_FAILED = "FbInvitationFailed";
        private const string FB_INVITATION_SUCCESS = "FbInvitationSuccess";

        private const string FB_INVITE_TITLE = "FbInviteTitle";
        private const string FB_INVITE_MESSAGE = "FbInviteMessage";

        /// <summary>
        /// Single-slot callbacks: each is overwritten by the next request of its kind.
        /// </summary>
        private OperationCallback<IOperationResult<PlayerProfileData>> _loginCallback;
        private BoolCallback _loadFriendsCallback;
        private BoolCallback _inviteFriendsCallback;
        private SimpleCallback onTwitterLogin;

        /// <summary>
        /// True while FacebookModule holds an active session, whether or not the player profile has
        /// been linked.
        /// </summary>
        public bool IsLoggedInFacebook
        {
            get { return FacebookModule.Instance.IsLoggedIn; }
        }

        /// <summary>
        /// True once the player profile stores a Facebook id, even after LogoutFacebook ends the
        /// session.
        /// </summary>
        public bool IsFacebookConnected
        {
            get { return !String.IsNullOrEmpty(PlayerProfile.PlayerProfile.Instance.FbId); }
        }

        public bool IsTwitterConnected
        {
            get { return !String.IsNullOrEmpty(PlayerProfile.PlayerProfile.Instance.TwId); }
        }

        /// <summary>
        /// Both are needed: a session can exist before AddFacebookToAccount has written FbId, and
        /// FbId stays set after logout.
        /// </summary>
        public bool IsFacebookLoggedInAndConnected
        {
            get { return IsLoggedInFacebook && IsFacebookConnected; }
        }

        /// <summary>
        /// Returns an empty string rather than null when the SDK is not initialized or not logged
        /// in, so callers can test it with String.IsNullOrEmpty.
        /// </summary>
        public string CurrAccessToken
        {
            get
            {
                if (Facebook.Unity.FB.IsInitialized && Facebook.Unity.FB.IsLoggedIn)
                {
                    return Facebook.Unity.AccessToken.CurrentAccessToken.TokenString;
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Also empty when the module has no user profile loaded yet, even during an active
        /// session.
        /// </summary>
        public string FbUserName
        {
            get
            {
                if (Facebook.Unity.FB.IsInitialized && Facebook.Unity.FB.IsLoggedIn)
                {
                    FacebookUserProfile userProfile = FacebookModule.Instance.GetUserProfile();
                    if (userProfile != null)
                    {
                        return userProfile.Name;
                    }
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// The field is copied and cleared before invoking, so a callback that starts a new FBLogin
        /// keeps its new callback, and a second result for the same login finds nothing to call.
        /// </summary>
        private void InvokeLoginCallback(IOperationResult<PlayerProfileData> result)
        {
            var delegateCallback = _loginCallback;
            _loginCallback = null;
            if (delegateCallback != null)
            {
                delegateCallback.Invoke(result);
            }
        }

        /// <summary>
        /// The completion handler only unsubscribes itself, so initialization finishing has no
        /// other effect here.
        /// </summary>
        public void InitSocialNetworks()
        {
            FacebookModule.Instance.Init();
            FacebookModule.Instance.EvFacebookInitializationDidFinish += FacebookOnInitComplete;
        }

        /// <summary>
        /// Stores the callback and subscribes the invitation handlers, then opens the SDK
        /// app-invite dialog with the configured link and image. The dialog's own result goes to
        /// onInviteDone, while the callback runs from OnFbInvitationResult when FacebookModule
        /// raises its invitation events.
        /// </summary>
        public void FBInviteFriends(IEnumerable<string> friendsIds, BoolCallback callback = null)
        {
            _inviteFriendsCallback = callback;

            // subscribe to invitation complete callbacks
            FacebookModule.Instance.EvInvitationFailed += OnFbInvitationFailed;
            FacebookModule.Instance.EvInvitationFinished += OnFbInvitationFinished;

            string inviteMessage = Localization.Instance.Get(FB_INVITE_MESSAGE);
            string inviteTitle = Localization.Instance.Get(FB_INVITE_TITLE);

            Facebook.Unity.FB.Mobile.AppInvite(
                new Uri(AppConstants.Instance.FBInviteURL),
                new Uri(AppConstants.Instance.FBInviteImage),
                onInviteDone
                    );


        }

        /// <summary>
        /// Only logs the raw SDK result; it does not call _inviteFriendsCallback.
        /// </summary>
        private void onInviteDone(Facebook.Unity.IAppInviteResult result)
        {
            Debug.Log("onInviteDone: " + result.RawResult);
            Debug.Log("CHANGE ME!");
        }

        /// <summary>
        /// Shows FacebookModule's invite dialog with the localized title and message; no callback
        /// is stored and no events are subscribed.
        /// </summary>
        public void FBInviteFriends()
        {
            string inviteMessage = Localization.Instance.Get(FB_INVITE_MESSAGE);
            string inviteTitle = Localization.Instance.Get(FB_INVITE_TITLE);
            FacebookModule.Instance.ShowInviteFriendsDialog(inviteTitle, inviteMessage);

        }


        /// <summary>
        /// Cleared after either post outcome, so each post reports at most once.
        /// </summary>
        private BoolCallback _postEndedDelegate = null;

        /// <summary>
        /// Starts the post.
        /// </summary>
        public void FBStartPost(string URL, BoolCallback callback)
        {
            // The two handlers below each remove both subscriptions, so only the first outcome
            // event reaches the callback.
            _postEndedDelegate = callback;

            //subscribe post events
            FacebookModule.Instance.EvFacebookFeedPostDidFail += FacebookFeedPostDidFailed;
            FacebookModule.Instance.EvFacebookFeedPostDidFinish += FacebookFeedPostDidFinish;

            //launch post
            FacebookModule.Instance.FeedPost(URL);

        }

        /// <summary>
        /// Whichever of the three handlers fires removes all three subscriptions. Only the finish
        /// path goes on to link Facebook to the account before the callback runs.
        /// </summary>
        public void FBLogin(OperationCallback<IOperationResult<PlayerProfileData>> callback)
        {
            _loginCallback = callback;

            //subscribe fb login callbacks
            FacebookModule.Instance.EvFacebookLoginDidCancel += FacebookLoginCancelled;
            FacebookModule.Instance.EvFacebookLoginDidFail += FacebookLoginFailed;
            FacebookModule.Instance.EvFacebookLoginDidFinish += FacebookLoginSuccessed;

            //authorize with fb
            FacebookModule.Instance.Login();
        }

        /// <summary>
        /// The handlers are subscribed before the request is made, so a result raised during the
        /// call is not missed.
        /// </summary>
        public void FbCallGetInvitableFriends(BoolCallback callback)
        {
            //subscribe fb get invitable friends callbacks
            FacebookModule.Instance.EvGetInvitableFriendsFailed += OnFacebookGetInvitableFriendsFailed;
            FacebookModule.Instance.EvGetInvitableFriendsFinished += OnFacebookGetInvitableFriendsFinished;

            _loadFriendsCallback = callback;

            //make request
            FacebookModule.Instance.CallFbGetUserInvitableFriends();
        }

        /// <summary>
        /// Ends only the Facebook session; the profile's FbId is untouched, so IsFacebookConnected
        /// stays true.
        /// </summary>
        public void LogoutFacebook()
        {
            if (FacebookModule.Instance.IsLoggedIn)
            {
                FacebookModule.Instance.Logout();
            }
        }


        private ActionCallback _likeCallback;

        /// <summary>
        /// Two paths. With no FbId, it logs in first, and OnFBLoginFromLike calls Like again with
        /// the same callback. With an FbId, it opens the group link and finishes on the next return
        /// to the app.
        /// </summary>
        public void Like(ActionCallback callback = null)
        {
            _likeCallback = callback;
            if (String.IsNullOrEmpty(PlayerProfile.PlayerProfile.Instance.FbId))
            {
                FBLogin(OnFBLoginFromLike);

            }
            else
            {
                // The flag is kept in PlayerPrefs, so it survives the app losing focus while the
                // link is open; OnApplicationFocus treats its presence as a completed like.
                PlayerPrefs.SetInt("likeFacebookState", 1);
                Application.OpenURL(AppConstants.Instance.FBGameGroupLink);

                // This handler removes itself only once it finds the flag.
                NewEntryPoint.EvApplicationFocus += OnApplicationFocus;
            }
        }

        /// <summary>
        /// Uses the same copy-then-clear order as InvokeLoginCallback, so a callback that calls
        /// Like again is not wiped.
        /// </summary>
        private void InvokeLikeCallback(bool success, object data)
        {
            var delegateCallback = _likeCallback;
            _likeCallback = null;
            if (delegateCallback != null)
            {
                delegateCallback.Invoke(success, data);
            }
        }

        /// <summary>
        /// A failed login reports false with null data. On success it re-enters Like, which now
        /// takes the FbId branch if linking succeeded.
        /// </summary>
        private void OnFBLoginFromLike(IOperationResult result)
        {
            if (!result.Success)
            {
                InvokeLikeCallback(false, null);
                return;
            }
            Like(_likeCallback);
        }

        /// <summary>
        /// Deletes the flag first so a later focus event cannot report the like twice, then marks
        /// the profile and reports success with null data.
        /// </summary>
        public void OnLiked()
        {
            PlayerPrefs.DeleteKey("likeFacebookState");

            PlayerProfile.PlayerProfile.Instance.SetFacebookLiked();

            InvokeLikeCallback(true, null);
        }

        /// <summary>
        /// Losing focus (false) is ignored. The check runs only when the player comes back to the
        /// app, for example after returning from the browser opened by Like.
        /// </summary>
        protected void OnApplicationFocus(bool value)
        {
            if (value)
            {
                if (PlayerPrefs.HasKey("likeFacebookState"))
                {
                    NewEntryPoint.EvApplicationFocus -= OnApplicationFocus;
                    OnLiked();
                }
            }


        }


        /// <summary>
        /// Logs the raw result of a group-join request.
        /// </summary>
        void OnFacebookJoinGroup(Facebook.Unity.IGroupJoinResult result)
        {
            UnityEngine.Debug.Log("OnJoinFacebook group result" + result.RawResult);
        }

        /// <summary>
        /// The string argument is ignored. The login result reaches the caller only after
        /// AccountLogin has linked Facebook, through OnAddFacebookToAccount.
        /// </summary>
        private void FacebookLoginSuccessed(string obj)
        {
            FacebookModule.Instance.EvFacebookLoginDidCancel -= FacebookLoginCancelled;
            FacebookModule.Instance.EvFacebookLoginDidFail -= FacebookLoginFailed;
            FacebookModule.Instance.EvFacebookLoginDidFinish -= FacebookLoginSuccessed;
            AccountLogin.Instance.AddFacebookToAccount(OnAddFacebookToAccount);
        }

        /// <summary>
        /// Either way, the result is forwarded to the login callback unchanged. On failure, the
        /// exception message fills the placeholder in the localized "facebookLoginFailed" text.
        /// </summary>
        private void OnAddFacebookToAccount(IOperationResult<PlayerProfileData> result)
        {
            if (!result.Success)
            {
                Dictionary<string, object> data = new Dictionary<string, object>();
                data.Add("messageDescOnly", string.Format(Localization.Instance.Get("facebookLoginFailed"), result.ErrorException.Message));
                GUISystem.Instance.ShowView("Message", data);

                InvokeLoginCallback(result);

                return;
            }
            Dictionary<string, object> dic = new Dictionary<string, object>();
            dic.Add("messageDescOnly", Localization.Instance.Get("facebookLoginSuccess"));

            GUISystem.Instance.ShowView("Message", dic);

            InvokeLoginCallback(result);
        }

        /// <summary>
        /// The module's message is used twice: in the displayed text and as the message of the
        /// exception wrapped in the failed result.
        /// </summary>
        private void FacebookLoginFailed(string obj)
        {
            Dictionary<string, object> dic = new Dictionary<string, object>();
            dic.Add("messageDescOnly", string.Format(Localization.Instance.Get("facebookLoginFailed"), obj));

            GUISystem.Instance.ShowView("Message", dic);

            FacebookModule.Instance.EvFacebookLoginDidCancel -= FacebookLoginCancelled;
            FacebookModule.Instance.EvFacebookLoginDidFail -= FacebookLoginFailed;
            FacebookModule.Instance.EvFacebookLoginDidFinish -= FacebookLoginSuccessed;

            InvokeLoginCallback(new OperationResult<PlayerProfileData>(new Exception(obj)));
        }

        /// <summary>
        /// A cancel reaches the caller the same way as a failure, as a result wrapping an exception
        /// built from the module's message; only the displayed text differs.
        /// </summary>
        private void FacebookLoginCancelled(string obj)
        {
            Dictionary<string, object> dic = new Dictionary<string, object>();
            dic.Add("messageDescOnly", Localization.Instance.Get("facebookLoginCancelled"));

            GUISystem.Instance.ShowView("Message", dic);

            FacebookModule.Instance.EvFacebookLoginDidCancel -= FacebookLoginCancelled;
            FacebookModule.Instance.EvFacebookLoginDidFail -= FacebookLoginFailed;
            FacebookModule.Instance.EvFacebookLoginDidFinish -= FacebookLoginSuccessed;

            InvokeLoginCallback(new OperationResult<PlayerProfileData>(new Exception(obj)));
        }


        /// <summary>
        /// Only detaches itself; nothing else depends on initialization finishing.
        /// </summary>
        private void FacebookOnInitComplete()
        {
            FacebookModule.Instance.EvFacebookInitializationDidFinish -= FacebookOnInitComplete;
        }


        /// <summary>
        /// A finished post counts as successful unless the module's message contains "cancelled".
        /// For example, "post cancelled" gives false. The check is case-sensitive, so "Cancelled"
        /// gives true.
        /// </summary>
        private void FacebookFeedPostDidFinish(string obj)
        {
            UnityEngine.Debug.Log(obj);
            if (_postEndedDelegate != null)
            {
                if (obj.Contains("cancelled"))
                {
                    _postEndedDelegate(false);
                }
                else
                {
                    _postEndedDelegate(true);
                }
            }

            _postEndedDelegate = null;

            FacebookModule.Instance.EvFacebookFeedPostDidFail -= FacebookFeedPostDidFailed;
            FacebookModule.Instance.EvFacebookFeedPostDidFinish -= FacebookFeedPostDidFinish;
        }

        /// <summary>
        /// Any failure reports false, then clears the callback and both subscriptions just as the
        /// finish path does.
        /// </summary>
        private void FacebookFeedPostDidFailed(string obj)
        {
            if (_postEndedDelegate != null)
            {
                _postEndedDelegate(false);

            }
            _postEndedDelegate = null;

            FacebookModule.Instance.EvFacebookFeedPostDidFail -= FacebookFeedPostDidFailed;
            FacebookModule.Instance.EvFacebookFeedPostDidFinish -= FacebookFeedPostDidFinish;
        }

        #region Friends Provider

        /// <summary>
        /// Shows the localized load-failure message, then goes through the shared result path.
        /// </summary>
        private void OnFacebookGetInvitableFriendsFailed(string message)
        {
            Dictionary<string, object> dic = new Dictionary<string, object>();
            dic.Add("messageDescOnly", Localization.Instance.Get(FB_LOAD_FRIENDS_FAILED));
            GUISystem.Instance.ShowView("Message", dic);

            OnFbGetInvatableFriendsResult(false);
        }

        private void OnFacebookGetInvitableFriendsFinished(string message)
        {
            OnFbGetInvatableFriendsResult(true);
        }

        /// <summary>
        /// Unsubscribes both handlers before calling back, so a callback that requests friends
        /// again subscribes fresh handlers.
        /// </summary>
        private void OnFbGetInvatableFriendsResult(bool result)
        {
            FacebookModule.Instance.EvGetInvitableFriendsFailed -= OnFacebookGetInvitableFriendsFailed;
            FacebookModule.Instance.EvGetInvitableFriendsFinished -= OnFacebookGetInvitableFriendsFinished;

            if (_loadFriendsCallback != null)
            {
                _loadFriendsCallback(result);
            }
        }

        private void OnFbInvitationFailed(string message)
        {
            OnFbInvitationResult(false);
        }

        private void OnFbInvitationFinished(string message)
        {
            OnFbInvitationResult(true);
        }

        /// <summary>
        /// Shows the success or failure message picked by result, detaches both handlers, then
        /// reports to the stored callback.
        /// </summary>
        private void OnFbInvitationResult(bool result)
        {
            Dictionary<string, object> dic = new Dictionary<string, object>();
            dic.Add("messageDescOnly", Localization.Instance.Get(result ? FB_INVITATION_SUCCESS : FB_INVITATION_FAILED));
            GUISystem.Instance.ShowView("Message", dic);

            FacebookModule.Instance.EvInvitationFailed -= OnFbInvitationFailed;
            FacebookModule.Instance.EvInvitationFinished -= OnFbInvitationFinished;

            if (_inviteFriendsCallback != null)
            {
                _inviteFriendsCallback(result);
            }
        }

        #endregion

        /// <summary>
        /// The callback runs only on the success path; LoginFailed only logs, so a failed Twitter
        /// login never calls it.
        /// </summary>
        public void LoginTwitter(SimpleCallback callback)
        {
            UnityEngine.Debug.Log("twitter login");
            onTwitterLogin = callback;

            TwitterModule.Instance.EvLogInSucced += LoginSucced;
            TwitterModule.Instance.EvLogInFailed += LoginFailed;


            TwitterModule.Instance.Login();
        }

        /// <summary>
        /// If the profile has no Twitter id yet, the token and secret are sent to the server, then
        /// friends are reloaded, and only then does the callback run. An already connected profile
        /// gets the callback at once.
        /// </summary>
        protected void LoginSucced(string token, string secret)
        {
            UnityEngine.Debug.Log("twitter LoginSucced");
            if (!IsTwitterConnected)
            {
                ServerConnection.Instance.ConnectTwitterRequest(token, secret, OnTwitterConnected);
            }
            else
            {
                if (onTwitterLogin != null)
                {
                    onTwitterLogin();
                }
            }
        }

        protected void LoginFailed()
        {
            UnityEngine.Debug.Log("twitter LoginFailed");
        }

        /// <summary>
        /// Reloads friends right after connecting Twitter; the callback waits for OnFriendsUpdated.
        /// </summary>
        protected void OnTwitterConnected()
        {
            UnityEngine.Debug.Log("twitter OnTwitterConnected");
            ServerConnection.Instance.LoadPlayerFriendsRequest(OnFriendsUpdated);
        }

        protected void OnFriendsUpdated()
        {
            UnityEngine.Debug.Log("twitter OnFriendsUpdated");
            if (onTwitterLogin != null)
            {
                onTwitterLogin();
            }
        }

        /// <summary>
        /// Builds a mailto URI with no recipient. Subject and body are escaped separately, so
        /// '&amp;' or '=' in the localized text cannot break the query.
        /// </summary>
        public void InviteFriendViaEmail()
        {
            string body = MyEscapeURL(Localization.Instance.Get("emailBody"));
            string subject = MyEscapeURL(Localization.Instance.Get("emailSubject"));
            string mail_str = "mailto:?subject=" + subject + "&body=" + body;
            UnityEngine.Application.OpenURL(mail_str);
        }

        /// <summary>
        /// Opens an sms URI with no recipient and the escaped localized body.
        /// </summary>
        public void InviteFriendViaSMS()
        {
            string sms_txt = MyEscapeURL(Localization.Instance.Get("smsBody"));
            string url = "sms:?body=" + sms_txt;
            UnityEngine.Application.OpenURL(url);
        }

        /// <summary>
        /// Only logs.
        /// </summary>
        public void InviteFriendViaGooglePlus()
        {
            UnityEngine.Debug.Log("called g+");
        }

        /// <summary>
        /// Only logs.
        /// </summary>
        public void InviteFriendViaGamecenter()
        {
            UnityEngine.Debug.Log("called GC");
        }

        private string MyEscapeURL(string url)
        {
            return UnityEngine.WWW.EscapeURL(url).Replace("+", "%20");
        }

        /// <summary>
        /// The text is not escaped here because it is passed as plain text to GCM.ShareTextData.
        /// The account user name is appended on its own line after the localized body.
        /// </summary>
        public void ShareMyUserId()
        {
            string subject = Localization.Instance.Get("emailSubject");
            string body = Localization.Instance.Get("emailBody");
            body += "\n My User Id : " + AccountLogin.Instance.UserName;

            GCM.ShareTextData(body, subject);
        }



    }
}
