using System;
using System.Linq;
using System.Collections.Generic;

using UnityEngine;

using MELLENIA.Utils;
using MELLENIA.Cache;
using MELLENIA.Callbacks;
using MELLENIA.Constants;
using MELLENIA.PlayerProfile;
using MELLENIA.Advertisement;
using MELLENIA.LocalizationModule;
using MELLENIA.ABTests;

using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using GameSparks.Core;
using GameSparks.Api;

using System.IO;

namespace MELLENIA.BackendConnection
{
    public partial class ServerConnection
    {
        //Add coins request
        private void OnAddCoinsSent(LogEventResponse response)
        {
            if (response.HasErrors)
            {
                if(IsTimeoutError(response.Errors))
                {
                    _creditCoinsRequest.Send(OnAddCoinsSent);
                    OnTimeoutOccured("OnAddCoinsSent", response.Errors);
                    return;
                }

                OnErrorOccured("OnAddCoinsSent", response.Errors);
            }
            else
            {
                Debug.Log("<color=green><b> player coins updated</b></color>");
                Debug.Log("current " + PlayerProfile.PlayerProfile.Instance.Coins);
            }
        }

        //Remove coins request
        public void SendReduceCoinsRequest(int delta)
        {
            _debitCoinsRequest = RequestBuilder.CreateRequest();
            RequestBuilder.SetAppTag(_debitCoinsRequest);
            _debitCoinsRequest.SetEventKey("debitCoins");
            _debitCoinsRequest.SetEventAttribute("amount", delta);
            _debitCoinsRequest.SetDurable(true);
            var request = _debitCoinsRequest;
            request.Send(response => OnReduceCoinsSent(request, response));
        }
        // A timeout resends the request this response answers, not the latest one in _debitCoinsRequest.
        private void OnReduceCoinsSent(LogEventRequest request, LogEventResponse response)
        {
            if (response.HasErrors)
            {
                if (IsTimeoutError(response.Errors))
                {
                    request.Send(retried => OnReduceCoinsSent(request, retried));
                    OnTimeoutOccured("OnRemoveCoinsSent", response.Errors);
                    return;
                }

                OnErrorOccured("OnRemoveCoinsSent", response.Errors);
            }
            else
            {
                Debug.Log("<color=green><b> player coins updated</b></color>");
            }
        }

        // Add xp request
        public void SendXPRequest(int delta)
        {
            _creditXPRequest = RequestBuilder.CreateRequest();
            RequestBuilder.SetAppTag(_creditXPRequest);
            _creditXPRequest.SetEventKey("creditXP");
            _creditXPRequest.SetEventAttribute("amount", delta);
            _creditXPRequest.SetDurable(true);
            _creditXPRequest.Send(OnAddXPSent);
        }

        private void OnAddXPSent(LogEventResponse response)
        {
            if (response.HasErrors)
            {
                if (IsTimeoutError(response.Errors))
                {
                    _creditXPRequest.Send(OnAddXPSent);
                    OnTimeoutOccured("OnAddXPSent", response.Errors);
                    return;
                }

                OnErrorOccured("OnAddXPSent", response.Errors);
            }
            else
            {
                Debug.Log("<color=blue><b> player XP updated</b></color>");
                Debug.Log("current " + PlayerProfile.PlayerProfile.Instance.XP);
            }
        }


        // Get sync config dates
        public void SendSyncDatesRequest(ActionCallback callblack)
        {
            _syncDatesRequestCallback = callblack;
            _syncDatesRequest = RequestBuilder.CreateRequest();
            _syncDatesRequest.SetEventKey("getSyncDates");
            _syncDatesRequest.SetEventAttribute("platform", DefinePlatform());
            _syncDatesRequest.Send(OnSyncDatesResponse);
        }

        private void OnSyncDatesResponse(LogEventResponse response)
        {
            if (response.HasErrors)
            {
                if (IsTimeoutError(response.Errors))
                {
                    _syncDatesRequest.Send(OnSyncDatesResponse);
                    OnTimeoutOccured("OnSyncDatesResponse", response.Errors);
                    return;
                }

                OnErrorOccured("OnSyncDatesResponse", response.Errors);
                if (_syncDatesRequestCallback != null)
                    _syncDatesRequestCallback.Invoke(false, null);
                return;
            }

            try
            {
                ConfigsDatesData scriptData = JsonUtility.FromJson<ConfigsDatesData>(response.JSONString);
                if (_syncDatesRequestCallback != null)
                    _syncDatesRequestCallback.Invoke(true, scriptData);
            }
            catch (System.Exception e)
            {
                Debug.Log("Error Occured while parse player data :" + e);

                ConfigsDatesData data = new ConfigsDatesData();
                data.scriptData = new ConfigDatesScriptsData();

                data.scriptData.syncDate_achivs = Converter.SecondsFromDateUnix(DateTime.UtcNow);
                data.scriptData.syncDate_ads = Converter.SecondsFromDateUnix(DateTime.UtcNow);
                data.scriptData.syncDate_avatars = Converter.SecondsFromDateUnix(DateTime.UtcNow);
                data.scriptData.syncDate_dailyBonus = Converter.SecondsFromDateUnix(DateTime.UtcNow);
                data.scriptData.syncDate_dailyRewards = Converter.SecondsFromDateUnix(DateTime.UtcNow);
                data.scriptData.syncDate_dailyQuests = Converter.SecondsFromDateUnix(DateTime.UtcNow);
                data.scriptData.syncDate_localizations = Converter.SecondsFromDateUnix(DateTime.UtcNow);
                data.scriptData.syncDate_musicBundles = Converter.SecondsFromDateUnix(DateTime.UtcNow);
                data.scriptData.syncDate_quests = Converter.SecondsFromDateUnix(DateTime.UtcNow);
                data.scriptData.syncDate_setting = Converter.SecondsFromDateUnix(DateTime.UtcNow);
                data.scriptData.synDate_music_extended = new List<BundleSyncData>();

                if (_syncDatesRequestCallback != null)
                {
                    _syncDatesRequestCallback.Invoke(true, data);
                }
            }

            _syncDatesRequestCallback = null;
        }

        private static string DefinePlatform()
        {
            string result = string.Empty;

#if UNITY_IOS
            result = "ios";
            return result;
#endif

#if UNITY_ANDROID
            result = "android";

            string ab = Singleton<ABTestManager>.Instance.GetAbTestCase("balanceModel");
            if (ab != "a")
                result = result + "_" + ab;
#endif

            return result;
        }

        // Get content data
        private void OnContentDataResponse(LogEventResponse response)
        {
            if (response.HasErrors)
            {
                if (IsTimeoutError(response.Errors))
                {
                    SendContentDataRequest(_contentDataRequestCallback);
                    OnTimeoutOccured("OnContentDataResponse", response.Errors);

                    return;
                }

                OnErrorOccured("OnContentDataResponse", response.Errors);
                
                _contentDataRequestCallback?.Invoke(new OperationResult<ContentProviderData>(response.GetErrorException()));
            }
            else
            {
                try
                {
                    ContentProviderData scriptData = JsonUtility.FromJson<ContentProviderData>(response.JSONString);

                    Debug.Log("delete cache Data");
                    foreach (MusicBundle data in scriptData.scriptData.bundles)
                    {
                        string path = Path.Combine(MELLENIAContentProvider.Instance.CachePath, data.packArt);

                        if (File.Exists(path))
                        {
                            FileInfo t = new FileInfo(path);
                            File.Delete(path);
                        }
                    }


                    MELLENIAContentProvider.Instance.InitMusicBundles(scriptData);
                    _contentDataRequestCallback?.Invoke(new OperationResult<ContentProviderData>(scriptData));
                }
                catch (System.Exception e)
                {
                    Debug.Log("Error Occured while parse player data :" + e);

                    TextAsset txtAsset = Resources.Load<TextAsset>(PathProvider.GetAbsoluteEmbeddedResourcePath("DefaultConfigs/defaultContentData"));
                    ContentProviderData data = JsonUtility.FromJson<ContentProviderData>(txtAsset.text);
                    txtAsset = null;

                    MELLENIAContentProvider.Instance.InitMusicBundles(data);
                    _contentDataRequestCallback?.Invoke(new OperationResult<ContentProviderData>(data));
                }
            }

            _contentDataRequestCallback = null;
        }

        public void SendContentDataRequest(OperationCallback<IOperationResult<ContentProviderData>> callback)
        {
            _contentDataRequestCallback = callback;

            LogEventRequest request = RequestBuilder.CreateRequest();
            RequestBuilder.SetAppTag(request);
            request.SetEventKey("getConfig");
            request.SetEventAttribute("name", "musicBundles");
            request.SetEventAttribute("platform", DefinePlatform());

            GSRequestData gs = new GSRequestData();
            gs.AddBoolean("minimal", true);

            request.SetEventAttribute("params", gs);
            request.Send(OnContentDataResponse);
        }

        //competitions requests
        public void SendCompetititonsDataRequest(ActionCallback callback)
        {
            _competititonsDataCallback = callback;

            LogEventRequest request = RequestBuilder.CreateRequest();
            request.SetEventKey("getConfig");
            request.SetEventAttribute("name", "brandEvents");
            request.SetEventAttribute("platform", DefinePlatform());
            request.Send(CompetititonsDataResponse);
        }

        private void CompetititonsDataResponse(LogEventResponse response)
        {
            if (response.HasErrors)
            {
                if (IsTimeoutError(response.Errors))
                {
                    SendCompetititonsDataRequest(_competititonsDataCallback);
                    OnTimeoutOccured("CompetititonsDataResponse", response.Errors);
                    return;
                }

                OnErrorOccured("CompetititonsDataResponse", response.Errors);
                _competititonsDataCallback?.Invoke(false, null);
            }
            else
            {
                try
                {
                    _competititonsDataCallback?.Invoke(true, response.ScriptData);
                }
                catch (System.Exception e)
                {
                    Debug.Log("Error Occured while parse competitions data :" + e);

                    _competititonsDataCallback?.Invoke(true, string.Empty);
                }
            }

            _competititonsDataCallback = null;
        }

        //Ads config reqeust
        public void SendAdsConfigRequest(OperationCallback<IOperationResult<AdvertisementConfig>> callback)
        {
            _adsConfigRequestCallback = callback;

            LogEventRequest request = RequestBuilder.CreateRequest();
            request.SetEventKey("getConfig");
            request.SetEventAttribute("name", "ads");
            request.SetEventAttribute("platform", DefinePlatform());
            request.Send(OnAdsConfigResponse);
        }

        private void OnAdsConfigResponse(LogEventResponse response)
        {
            if (response.HasErrors)
            {
                if (IsTimeoutError(response.Errors))
                {
                    SendAdsConfigRequest(_adsConfigRequestCallback);
                    OnTimeoutOccured("OnAdsConfigResponse", response.Errors);
                    return;
                }

                OnErrorOccured("OnAdsConfigResponse", response.Errors);
                _adsConfigRequestCallback?.Invoke(new OperationResult<AdvertisementConfig>(response.GetErrorException()));
            }
            else
            {
                try
                {
                    AdvertisementConfig scriptData = JsonUtility.FromJson<AdvertisementConfig>(response.ScriptData.JSON);
                    _adsConfigRequestCallback?.Invoke(new OperationResult<AdvertisementConfig>(scriptData));
                }
                catch (System.Exception e)
                {
                    Debug.Log("Error Occured while parse ads data :" + e);

                    TextAsset txtAsset = Resources.Load<TextAsset>(PathProvider.GetAbsoluteEmbeddedResourcePath("DefaultConfigs/defaultAdsData"));

                    AdvertisementConfig data = JsonUtility.FromJson<AdvertisementConfig>(txtAsset.text);
                    txtAsset = null;

                    _adsConfigRequestCallback?.Invoke(new OperationResult<AdvertisementConfig>(data));
                }
            }

            _adsConfigRequestCallback = null;
        }

        //Get defined constants request
        public void SendGetConstantsRequest(OperationCallback<IOperationResult<AppContantsData>> callback)
        {
            _constantsDataRequestCallback = callback;

            LogEventRequest request = RequestBuilder.CreateRequest();
            request.SetEventKey("getConfig");
            request.SetEventAttribute("name", "setting");

            GSRequestData data = new GSRequestData();
            data.Add("optimized", true);

            request.SetEventAttribute("params", data);
            request.SetEventAttribute("platform", DefinePlatform());
            request.Send(OnConstantsDataResponse);
        }

        private void OnConstantsDataResponse(LogEventResponse response)
        {
            if (response.HasErrors)
            {
                if (IsTimeoutError(response.Errors))
                {
                    SendGetConstantsRequest(_constantsDataRequestCallback);
                    OnTimeoutOccured("OnConstantsDataResponse", response.Errors);
                    return;
                }

                OnErrorOccured("OnConstantsDataResponse", response.Errors);
                return;
            }

            try
            {
                AppContantsData data = JsonUtility.FromJson<AppContantsData>(response.JSONString);
                _constantsDataRequestCallback?.Invoke(new OperationResult<AppContantsData>(data));
            }
            catch (System.Exception e)
            {
                Debug.Log("Error Occured while parse player data :" + e);

                TextAsset txtAsset = Resources.Load<TextAsset>(PathProvider.GetAbsoluteEmbeddedResourcePath("DefaultConfigs/defaultSettingsData"));

                AppContantsData data = JsonUtility.FromJson<AppContantsData>(txtAsset.text);

                txtAsset = null;
                _constantsDataRequestCallback?.Invoke(new OperationResult<AppContantsData>(data));
            }

            _constantsDataRequestCallback = null;
        }

        //Get Player level data request
        public void GetPlayerLevelRequest(ActionCallback callback)
        {
            _playerLevelDataRequestCallback = callback;

            LogEventRequest request = RequestBuilder.CreateRequest();
            request.SetEventKey("getConfig");
            request.SetEventAttribute("name", "levelInfos");

            GSRequestData data = new GSRequestData();
            data.Add("optimized", true);

            request.SetEventAttribute("params", data);
            request.SetEventAttribute("platform", DefinePlatform());

            request.Send(OnPlayerLevelDataResponse);
        }

        private void OnPlayerLevelDataResponse(LogEventResponse response)
        {
            if (response.HasErrors)
            {
                if (IsTimeoutError(response.Errors))
                {
                    GetPlayerLevelRequest(_playerLevelDataRequestCallback);
                    OnTimeoutOccured("OnConstantsDataResponse", response.Errors);
                    return;
                }

                OnErrorOccured("OnConstantsDataResponse", response.Errors);
                return;
            }

            try
            {
                List<GSData> array = response.ScriptData.GetGSDataList("levels");

                PlayerLevelData[] values = new PlayerLevelData[array.Count];

                for (int i = 0; i < values.Length; i++)
                {
                    values[i] = JsonUtility.FromJson<PlayerLevelData>(array[i].JSON);
                }

                values = values.OrderBy(x => x.level).ToArray();

                _playerLevelDataRequestCallback?.Invoke(true, values);
            }
            catch (System.Exception e)
            {
                Debug.LogError("Error Occured while parse player data :" + e);
            }

            _playerLevelDataRequestCallback = null;
        }

        //Get challenges data request
        public void GetChallengesRequest(ActionCallback callback)
        {
            _challengesDataRequestCallback = callback;

            LogEventRequest request = RequestBuilder.CreateRequest();
            request.SetEventKey("getConfig");
            request.SetEventAttribute("name", "challenges");

            GSRequestData data = new GSRequestData();
            data.Add("optimized", true);

            request.SetEventAttribute("params", data);
            request.SetEventAttribute("platform", DefinePlatform());

            request.Send(OnChallengesDataResponse);
        }

        private void OnChallengesDataResponse(LogEventResponse response)
        {
            if (response.HasErrors)
            {
                if (IsTimeoutError(response.Errors))
                {
                    GetChallengesRequest(_challengesDataRequestCallback);
                    OnTimeoutOccured("OnConstantsDataResponse", response.Errors);
                    return;
                }

                OnErrorOccured("OnConstantsDataResponse", response.Errors);
                return;
            }

            try
            {
                List<GSData> array = response.ScriptData.GetGSDataList("challenges");

                Challenge[] values = new Challenge[array.Count];

                for (int i = 0; i < values.Length; i++)
                {
                    values[i] = JsonUtility.FromJson<Challenge>(array[i].JSON);
                }

                _challengesDataRequestCallback?.Invoke(true, values);
            }
            catch (System.Exception e)
            {
                Debug.Log("Error Occured while parse player data :" + e);
            }

            _challengesDataRequestCallback = null;
        }

        //Get localization request
        public void SendGetLocalizationsRequest(string localizationKey, OperationCallback<IOperationResult<LocalizationResponse>> callback)
        {
            if (localizationKey.Equals("en"))
                localizationKey = "eng";

            _localizationsDataRequestCallback = callback;
            _requstedLocalizationKey = localizationKey;

            LogEventRequest request = RequestBuilder.CreateRequest();
            request.SetEventKey("getConfig");
            request.SetEventAttribute("name", "localizations");

            GSRequestData data = new GSRequestData();
            data.Add("lang", localizationKey);

            request.SetEventAttribute("params", data);
            request.SetEventAttribute("platform", DefinePlatform());
            request.Send(OnLocalizationsDataResponse);
        }

        private void OnLocalizationsDataResponse(LogEventResponse response)
        {
            if (response.HasErrors)
            {
                if (IsTimeoutError(response.Errors))
                {
                    SendGetLocalizationsRequest(_requstedLocalizationKey, _localizationsDataRequestCallback);
                    OnTimeoutOccured("OnLocalizationsDataResponse", response.Errors);
                    return;
                }

                OnErrorOccured("OnLocalizationsDataResponse", response.Errors);
                return;
            }

            try
            {
                LocalizationResponse localizationresponse = JsonUtility.FromJson<LocalizationResponse>(response.JSONString);
                localizationresponse.localizationKey = _requstedLocalizationKey;

                if (localizationresponse.localizationKey.Equals("eng"))
                    localizationresponse.localizationKey = "en";

                    _localizationsDataRequestCallback?.Invoke(new OperationResult<LocalizationResponse>(localizationresponse));
            }
            catch (System.Exception e)
            {
                Debug.Log("Error Occured while parse player data :" + e);

                TextAsset txtAsset = Resources.Load<TextAsset>(PathProvider.GetAbsoluteEmbeddedResourcePath("DefaultConfigs/defaultLocalization"));

                LocalizationResponse localData = JsonUtility.FromJson<LocalizationResponse>(txtAsset.text);

                txtAsset = null;
                localData.localizationKey = _requstedLocalizationKey;
                _localizationsDataRequestCallback?.Invoke(new OperationResult<LocalizationResponse>(localData));
            }

            _localizationsDataRequestCallback = null;
        }

        public void SendConnectFacebookRequest(string accessToken, SimpleCallback callback, bool isAuth = false)
        {
            _connectFacebookCallback = callback;

            Action<AuthenticationResponse> request;

            if (isAuth)
                request = OnAuthFacebookResponse;
            else request = SendConnectFacebookResonce;

            _hadFacebook = !string.IsNullOrEmpty(PlayerProfile.PlayerProfile.Instance.FbId);

            FacebookConnectRequest gsRequest = new FacebookConnectRequest();

            gsRequest.SetAccessToken(accessToken);
            gsRequest.SetSyncDisplayName(true);
            gsRequest.SetDoNotLinkToCurrentPlayer(false);
            gsRequest.SetErrorOnSwitch(false);
            gsRequest.SetSwitchIfPossible(true);
            gsRequest.SetDurable(true);
            gsRequest.Send(request);
        }

        private void OnAuthFacebookResponse(AuthenticationResponse response)
        {
            if (response.HasErrors)
            {
                if (response.Errors.ContainsKey("accessToken"))
                    Debug.LogError("fb connect accessToken " + response.Errors.GetString("accessToken"));
                if (response.Errors.ContainsKey("code"))
                    Debug.LogError("fb connect code " + response.Errors.GetString("code"));
                return;
            }

            CheckRequiredUpdateReqeust(UnitySingleton<NewEntryPoint>.Instance.OnRequiredUpdateResponse, SendConnectFacebookResonce, response);
        }

        private void SendConnectFacebookResonce(AuthenticationResponse response)
        {
            if (response.HasErrors == false)
            {
                if (!string.IsNullOrEmpty(GamesparkUserId) && GamesparkUserId != response.UserId)
                { 
                    GamesparkUserId = response.UserId;

                    _connectFacebookCallback = null;
                    MELLENIAContentProvider.Instance.Delete("profile.json");
                    File.Delete(Application.persistentDataPath + "/recallenge.json");

                    UnitySingleton<NewEntryPoint>.Instance.RestartApplication();
                }
                else
                {
                    GamesparkUserId = response.UserId;
                    SendProfileRequest();
                }
            }
            else
            {
                if (response.Errors.ContainsKey("accessToken"))
                    Debug.LogError("fb connect accessToken " + response.Errors.GetString("accessToken"));
                if (response.Errors.ContainsKey("code"))
                    Debug.LogError("fb connect code " + response.Errors.GetString("code"));
            }

            _connectFacebookCallback?.Invoke();
        }
    }
}
