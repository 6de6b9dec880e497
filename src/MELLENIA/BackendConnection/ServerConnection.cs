#define SINGLE_ENERGY_UPDATE
using System;
using System.Collections.Generic;
using MELLENIA.Advertisement;
using MELLENIA.Cache;
using MELLENIA.Callbacks;
using MELLENIA.Constants;
using MELLENIA.DailyBonuses;
using MELLENIA.Gameplay;
using MELLENIA.IngameIcons;
using MELLENIA.LocalizationModule;
using MELLENIA.PlayerProfile;
using GameSparks.Api.Messages;
using UnityEngine;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using GameSparks.Core;
using System.Linq;
using MELLENIA.Utils;
using DG.Tweening;
using Newtonsoft.Json;
using Debug = UnityEngine.Debug;

namespace MELLENIA.BackendConnection
{
    public partial class ServerConnection
    {
        static ServerConnection _instance;

        private ServerConnection()
        {
        }

        #region BUNDLE BUY

        LogEventRequest _buyBundleRequest;
        public void BuyBundleRequest(string bundleId)
        {
            _buyBundleRequest = RequestBuilder.CreateRequest();
            _buyBundleRequest.SetEventKey("purchaseMusicBundle");
            _buyBundleRequest.SetEventAttribute("bundleId", bundleId);
            _buyBundleRequest.SetDurable(true);
            _buyBundleRequest.Send(OnBundleBought);
        }

        void OnBundleBought(LogEventResponse response)
        {
            if (response.HasErrors)
            {
                if (IsTimeoutError(response.Errors))
                {
                    _buyBundleRequest.Send(OnBundleBought);
                    OnTimeoutOccured("OnBundleBought", response.Errors);
                }
                else
                    OnErrorOccured("OnBundleBought", response.Errors);

                return;
            }

            Debug.Log("<color=green>Bundle Bought</color>");

            _buyBundleRequest = null;
        }
        #endregion

        #region BUNDLE ADD

        LogEventRequest _addBundleRequest;
        public void AddMusicBundle(string bundleId)
        {
            _addBundleRequest = RequestBuilder.CreateRequest();
            _addBundleRequest.SetEventKey("addMusicBundle");
            _addBundleRequest.SetEventAttribute("bundleId", bundleId);
            _addBundleRequest.SetDurable(true);
            _addBundleRequest.Send(OnBundleAdded);
        }

        void OnBundleAdded(LogEventResponse response)
        {
            if (response.HasErrors)
            {
                if (IsTimeoutError(response.Errors))
                {
                    _addBundleRequest.Send(OnBundleAdded);
                    OnTimeoutOccured("OnBundleAdded", response.Errors);
                }
                else
                    OnErrorOccured("OnBundleAdded", response.Errors);

                return;
            }

            Debug.Log("<color=green>Bundle added</color>");

            _addBundleRequest = null;
        }
        #endregion

        #region GET MUSIC BUNDLE

        private SimpleCallback _getMusicBundleContentCallback;
        LogEventRequest _getMusicBundleRequest;

        public void GetMusicBundleContent(string bundleId, SimpleCallback callback = null)
        {
            Debug.Log("<color=red> GetMusicBundleContent " + bundleId + "</color>");

            _getMusicBundleContentCallback = callback;
            _getMusicBundleRequest = RequestBuilder.CreateRequest();
            _getMusicBundleRequest.SetEventKey("getMusicBundle");
            _getMusicBundleRequest.SetEventAttribute("bundleId", bundleId);
            _getMusicBundleRequest.SetEventAttribute("platform", DefinePlatform());
            _getMusicBundleRequest.SetDurable(true);
            _getMusicBundleRequest.Send(GetMusicBundleResponse);
        }

        void GetMusicBundleResponse(LogEventResponse response)
        {
            if (response.HasErrors)
            {
                if (IsTimeoutError(response.Errors))
                {
                    _getMusicBundleRequest.Send(GetMusicBundleResponse);
                    OnTimeoutOccured("GetMusicBundle", response.Errors);
                }
                else
                    OnErrorOccured("GetMusicBundle", response.Errors);
                return;
            }

            _getMusicBundleRequest = null;

            var bundleData = response.ScriptData.GetGSData("bundle");

            MusicBundle bundle = JsonUtility.FromJson<MusicBundle>(bundleData.JSON);

            MELLENIAContentProvider.Instance.OnBundleDataLoadedFromBackend(bundle);

            if (_getMusicBundleContentCallback != null)
                _getMusicBundleContentCallback();
        }
        #endregion

        #region GET MUSIC BUNDLES

        SimpleCallback _getMusicBundlesCallback;
        public void GetMusicBundles(SimpleCallback callback = null)
        {
            Debug.Log("<color=red> GetMusicBundles </color>");

            if (callback != null)
                _getMusicBundlesCallback = callback;

            var request = RequestBuilder.CreateRequest();
            request.SetEventKey("getMusicBundles");
            request.SetDurable(true);
            request.Send(GetMusicBundlesResponse);
        }

        void GetMusicBundlesResponse(LogEventResponse response)
        {
            if (response.HasErrors)
            {
                if (IsTimeoutError(response.Errors))
                {
                    GetMusicBundles();
                    OnTimeoutOccured("GetMusicBundles", response.Errors);
                }
                else
                    OnErrorOccured("GetMusicBundles", response.Errors);
                return;
            }

            var data = response.ScriptData;
            var bundlesSource = data.GetGSDataList("bundles");

            try
            {
                var bundles = bundlesSource.Select((x) => JsonUtility.FromJson<MusicBundle>(x.JSON)).ToList();
                Debug.LogFormat("GetMusicBundles count: {0}", bundles.Count);
                foreach (var bundle in bundles)
                {
                    Debug.LogFormat("Bundle '{0}' categories: {1}", bundle.bundleId, bundle.categories);
                    MELLENIAContentProvider.Instance.OnBundleDataLoadedFromBackend(bundle);
                }
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("Exception: {0}", e.Message);
            }

            if (_getMusicBundlesCallback != null)
                _getMusicBundlesCallback();
        }
        #endregion

        #region COMMON ACCOUNT AUTHENTICATION

        ActionCallback<AuthenticationResponse> _commonLoginCallback;
        string _commonLoginUsername;
        string _commonLoginPassword;

        public void SendCommonAccountLogin(string userName, string password, ActionCallback<AuthenticationResponse> callback)
        {
            _commonLoginUsername = userName;
            _commonLoginPassword = password;
            _commonLoginCallback = callback;

            new AuthenticationRequest().SetPassword(password).SetUserName(userName).Send(OnCommonAuthResponse);
        }

        void InvokeCommonLoginCallback(bool success, AuthenticationResponse result, object data)
        {
            var call = _commonLoginCallback;

            _commonLoginCallback = null;

            if (call != null)
                call(success, result, data);

        }

        void OnCommonAuthResponse(AuthenticationResponse response)
        {
            if (response.HasErrors)
            {
                Debug.LogErrorFormat("Account Auth failed - error JSON:\n\n{0}", response.Errors.JSON);

                if (response.Errors.ContainsKey("DETAILS") && response.Errors.GetString("DETAILS") == "UNRECOGNISED")
                {
                    Debug.LogError("Account Auth failed - Details unrecognised!");

                    InvokeCommonLoginCallback(false, response, "unregistered");
                }
                else if (response.Errors.ContainsKey("authentication") && response.Errors.GetString("authentication") == "NOTAUTHORIZED")
                {
                    Debug.LogError("Account Auth failed - Authenticated not authorized!");
                    InvokeCommonLoginCallback(false, response, "unauth");
                }
                else if (response.Errors.ContainsKey("error") && response.Errors.GetString("error") == "timeout")
                {
                    Debug.LogError("Account Auth failed - timeout error, try again!");
                    SendCommonAccountLogin(_commonLoginUsername, _commonLoginPassword, _commonLoginCallback);
                }
                else
                    InvokeCommonLoginCallback(false, response, string.Empty);

                return;
            }

            GamesparkUserId = response.UserId;
            CheckRequiredUpdateReqeust(NewEntryPoint.Instance.OnRequiredUpdateResponse, OnCommonAuthResponseAfterReqUpdateCheck, response);
        }

        void OnCommonAuthResponseAfterReqUpdateCheck(AuthenticationResponse response)
        {
             InvokeCommonLoginCallback(true, response, null);
        }

        #endregion

        #region GOOGLE PLUS ACCOUNT AUTHENTICATION

        string _googleDisplayName;
        string _googleAuthCode;
        OperationCallback<IOperationResult<PlayerProfileData>> _googlePlayLoginCallback;

        public void SendGooglePlayLogin(string displayName, string authCode, OperationCallback<IOperationResult<PlayerProfileData>> callback)
        {
            _googleDisplayName = displayName;
            _googleAuthCode = authCode;
            _googlePlayLoginCallback = callback;

            new GooglePlayConnectRequest().SetCode(authCode).SetRedirectUri("https://www.gamesparks.com/oauth2callback").SetDisplayName(displayName).Send(OnGooglePlayLoginResponse);
        }

        void InvokeGooglePlayLoginCallback(IOperationResult<PlayerProfileData> result)
        {
            var call = _googlePlayLoginCallback;

            _googlePlayLoginCallback = null;

            if (call != null)
                call(result);
        }

        void OnGooglePlayLoginResponse(AuthenticationResponse response)
        {
            if (response.HasErrors)
            {
                Debug.LogErrorFormat("Account Auth failed - error JSON:\n\n{0}", response.Errors.JSON);

                if (response.Errors.ContainsKey("DETAILS") && response.Errors.GetString("DETAILS") == "UNRECOGNISED")
                {
                    Debug.LogError("Account Auth failed - Details unrecognised!");

                    InvokeGooglePlayLoginCallback(new OperationResult<PlayerProfileData>(response.GetErrorException()));
                }
                else if (response.Errors.ContainsKey("authentication") && response.Errors.GetString("authentication") == "NOTAUTHORIZED")
                {
                    Debug.LogError("Account Auth failed - Authenticated not authorized!");
                    InvokeGooglePlayLoginCallback(new OperationResult<PlayerProfileData>(response.GetErrorException()));
                }
                else if (response.Errors.ContainsKey("error") && response.Errors.GetString("error") == "timeout")
                {
                    Debug.LogError("Account Auth failed - timeout error, try again!");
                    SendGooglePlayLogin(_googleDisplayName, _googleAuthCode, _googlePlayLoginCallback);
                }
                else
                    InvokeGooglePlayLoginCallback(new OperationResult<PlayerProfileData>(response.GetErrorException()));

                return;
            }

            GamesparkUserId = response.UserId;

            CheckRequiredUpdateReqeust(NewEntryPoint.Instance.OnRequiredUpdateResponse,OnGooglePlayLoginResponseAfterReqUpdateCheck,response);
        }

        private void OnGooglePlayLoginResponseAfterReqUpdateCheck(AuthenticationResponse response)
        {
            new AccountDetailsRequest().Send(OnAccountDetailsFromGooglePlayLogin);
        }

        void OnAccountDetailsFromGooglePlayLogin(AccountDetailsResponse response)
        {
            var res = HandleAccountDetailsResponse(response);
            InvokeGooglePlayLoginCallback(res);
        }
        #endregion

        #region COMMON ACCOUNT REGISTRATION

        ActionCallback _commonRegisterCallback;

        public void SendCommonAccountRegister(string username, string password, ActionCallback callback)
        {
            _commonRegisterCallback = callback;

            new ChangeUserDetailsRequest().SetNewPassword(password).SetUserName(username).Send(OnCommonAccountRegister);
        }

        void InvokeCommonRegisterCallback(bool success, object data)
        {
            var call = _commonRegisterCallback;

            _commonRegisterCallback = null;

            if (call != null)
                call(success, data);
        }

        public void OnCommonAccountRegister(ChangeUserDetailsResponse response)
        {
            if (response.HasErrors)
            {
                if (response.Errors.ContainsKey("USERNAME"))
                {
                    InvokeCommonRegisterCallback(false, "taken");
                }
                else if (response.Errors.ContainsKey("authentication") && response.Errors.GetString("authentication") == "NOTAUTHORIZED")
                {
                    InvokeCommonRegisterCallback(false, "unauth");
                }
                else
                    InvokeCommonRegisterCallback(false, string.Empty);

                return;
            }

            InvokeCommonRegisterCallback(true, string.Empty);
        }
        #endregion

        #region COMMON ACCOUNT MERGE

        private ActionCallback _commonMergeCallback;

        #endregion

        #region FACEBOOK CONNECT

        OperationCallback<IOperationResult<PlayerProfileData>> _commonConnectFacebookCallback;
        string _userIDBeforeFacebookConnect;
        int? _xpBeforeFacebookConnect;
        string _tutorialBundleBeforeFacebookConnect;

        public void SendComonConnectFacebookRequest(string accessToken, OperationCallback<IOperationResult<PlayerProfileData>> callback)
  {
            _commonConnectFacebookCallback = callback;
            _userIDBeforeFacebookConnect = PlayerProfile.PlayerProfile.Instance.UserId;
            _xpBeforeFacebookConnect = PlayerProfile.PlayerProfile.Instance.XP;
            _tutorialBundleBeforeFacebookConnect = TutorialManager.Instance.TutorialPackChosen;

            new FacebookConnectRequest().SetAccessToken(accessToken)
                                        .SetSyncDisplayName(true)
                                        .SetDoNotLinkToCurrentPlayer(false)
                                        .SetErrorOnSwitch(false)
                                        .SetSwitchIfPossible(true)
                                        .SetDurable(true)
                                        .Send(OnComonConnectFacebookRequestResponse);
        }

        void InvokeCommonConnectFacebookCallback(IOperationResult<PlayerProfileData> result)
        {
            var call = _commonConnectFacebookCallback;

            _commonConnectFacebookCallback = null;

            if (call != null)
                call(result);
        }

        void OnComonConnectFacebookRequestResponse(AuthenticationResponse response)
        {
                Debug.Log( "fb:: \n " + response.JSONString);
            if (response.HasErrors)
            {
                InvokeCommonConnectFacebookCallback(new OperationResult<PlayerProfileData>(response.GetErrorException()));
                return;
            }
            GamesparkUserId = response.UserId;
            new AccountDetailsRequest().Send(OnAccountDetailsFromFBConnect);
        }

        #endregion

        #region UPDATE FACEBOOK PROFILE PIC REQUEST

        #endregion

        #region UPDATE PLAYER NAME

        private SimpleCallback _updateNameCallback;
        private ChangeUserDetailsRequest _updateNameRequest;

        #endregion

        #region UPDATING PROFILE PIC REQUEST

        LogEventRequest _updateProfilePictureRequest;

        #endregion

        #region PLAYER LOAD REQUEST

        OperationCallback<IOperationResult<PlayerProfileData>> _profileRequestCallback;

        AccountDetailsRequest _accountDetailsRequest;

        #endregion


        #region SET CLIENT DATA


        private ActionCallback _setClientDataCallback;
        private LogEventRequest _setClientDataReqeust;

        #endregion

        #region REQUEST BUY CAPI BUNDLE
        private ActionCallback _sendBoughtBundleDataCallback;
        private LogEventRequest _sendBoughtBundleDataRequest;

        #endregion

        #region SET PUSH NOTE SETTINGS

        private LogEventRequest _setPushNoteSettingsRequest;
        private ActionCallback _setPushNoteCallback;

        #endregion

        #region OTHER PLAYER PROFILE REQUEST

        ActionCallback _otherPlayerCallback;
        string _requestedID;

        #endregion

        #region SEND USER_ENERGY
        private LogEventRequest _updateEnergyRequest;


        #endregion
        #region FRIENDS

        SimpleCallback onFriendUpdatedCallback;

        LogEventRequest _loadPlayerFriendsRequest;


        #endregion

        #region CREDIT DEBIT CURRENCIES
#if SINGLE_ENERGY_UPDATE
        LogEventRequest _creaditDisksRequest;
        LogEventRequest _creditCoinsRequest;
        LogEventRequest _debitCoinsRequest;
        LogEventRequest _creditXPRequest;
#endif
        #endregion


        #region DATA UPDATED


        private ActionCallback _syncDatesRequestCallback;
        private LogEventRequest _syncDatesRequest;

        #endregion

        #region CACHE CONTENT

        private OperationCallback<IOperationResult<ContentProviderData>> _contentDataRequestCallback;

        private ActionCallback _competititonsDataCallback;
        private OperationCallback<IOperationResult<AdvertisementConfig>> _adsConfigRequestCallback;
        private OperationCallback<IOperationResult<MELLENIA.Constants.AppContantsData>> _constantsDataRequestCallback;
        private ActionCallback _playerLevelDataRequestCallback;
        private ActionCallback _challengesDataRequestCallback;
        private OperationCallback<IOperationResult<MELLENIA.DailyBonuses.DailyBonusConfig>> _edbConfigCallback;
        private OperationCallback<IOperationResult<LocalizationResponse>> _localizationsDataRequestCallback;
        private string _requstedLocalizationKey;

        #endregion

        #region START CHALLENGES

        private SimpleCallback _connectFacebookCallback;
        private bool _hadFacebook;

        private LogEventRequest _updateEdbRequest;
        private LogEventRequest _getEdbConfigRequest;

        #endregion

        #region CHALLENGES

        ActionCallback _loadChallengesCallback;
        ActionCallback _startChallengeCallback;
        ActionCallback _completeChallengeCallback;
        ActionCallback _getRandomPlayerCallback;
        List<string> _states;
        PlayerGame _gameToSendResults;
        LogEventRequest _ignoreChallengeReq;

        LogEventRequest _createChallengeRequest;

        LogChallengeEventRequest _setScoreAndCalculateOutcomeRequest;

        ActionCallback _seenChallengeResultCallback;

        LogChallengeEventRequest _seenChallengeResultRequest;

        ActionCallback _acceptChallengeCallback;
        AcceptChallengeRequest _acceptChallengeRequest;
        ActionCallback _declineChallengeCallback;
        LogEventRequest _declineChallengeRequest;
        ActionCallback _acknowledgeDeclineCallback;
        LogEventRequest _acknowledgeDeclineRequest;

        LogChallengeEventRequest _setChallengeCustomMatchStateRequest;
        private SimpleCallback _setChallengeCustomMatchStateCallback;

        #endregion
        #region USER IMAGES

        private Dictionary<string, List<ActionCallback>> _iconLoadedCallBacks = new Dictionary<string, List<ActionCallback>>();
        #endregion


        #region Analytics

        Coroutine analyticsMergeCoroutine;

        LogEventRequest _logMultiAnalyticsRequest;

        #endregion

        #region REQUIRED UPDATE

        System.Action<bool, string> requiredUpdateCallback;
        AuthenticationResponse authResponse;
        System.Action<AuthenticationResponse> authResponseCallback;
        LogEventRequest _reqUpdateRequest;

        #endregion

        #region GET URL REQUEST

        System.Action<string> getGuiUrlCallback;

        #endregion

        #region AVATARS CONFIG REQUEST
        OperationCallback<IOperationResult<IngameIconsConfig>> _avatarsDataRequestCallback;
        #endregion
    }
}
