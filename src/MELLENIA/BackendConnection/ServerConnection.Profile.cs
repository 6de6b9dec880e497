/*
 * Sends the player's profile-related requests to the GameSparks backend and handles the replies:
 * display name, account details, client data sync, bought bundles, push settings, picture, another
 * player's profile, energy, friends and currency credits. Most public methods store their request
 * and callback in instance fields and send the request. Most response handlers then resend that
 * same stored request on a timeout, report other errors, and hand the stored callback its outcome,
 * clearing the field first. Client data goes through a local sync file: SendProfileData writes it
 * before sending, a successful reply deletes it, and SendProfileRequest pushes any leftover file
 * before it fetches account details. Each request kind has only one field, so a second call made
 * before the reply arrives replaces the pending callback.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using GameSparks;
using GameSparks.Core;
using GameSparksRT = global::GameSparks.RT;
using MELLENIA.PlayerProfile;
using MELLENIA.Callbacks;
using MELLENIA.Cache;
using MELLENIA.DailyBonuses;
using GameSparks.Api.Responses;
using GameSparks.Api.Requests;
using Facebook.Unity;
using System.Text;
using MELLENIA.Utils;
using System.IO.Compression;
using System.Security.Cryptography;
using ICSharpCode.SharpZipLib.Zip;

namespace MELLENIA.BackendConnection 
{
	public partial class ServerConnection
	{
		/// <summary>
		/// Raised by SendUpdatePlayerName as soon as the request is sent, not when the server
		/// confirms the change.
		/// </summary>
		public event Action OnNameChange;

		/// <summary>
		/// If Twitter authentication resolves to a different user than the current GamesparkUserId,
		/// the whole profile is reloaded with no callback. For the same user, only the friends list
		/// is refreshed. twitterCallback runs at the end whatever the outcome. On the same-user
		/// path it is also passed to the friends load, which calls it again when the friends
		/// arrive.
		/// </summary>
		private void OnConnectTwitter(AuthenticationResponse response)
		{
			Debug.Log(" on twitter connected " + response.JSONString);

			if (!response.HasErrors)
			{
				// GamesparkUserId is only compared here and is not updated from the response.
				if (response.UserId != GamesparkUserId)
					SendProfileRequest(null);
				else
					LoadPlayerFriendsRequest(twitterCallback);
			}
			else
			{
				if (response.Errors.ContainsKey("accessToken"))
					Debug.LogError("tw connect accessToken " + response.Errors.GetString("accessToken"));

				if (response.Errors.ContainsKey("code"))
					Debug.LogError("tw connect code " + response.Errors.GetString("code"));
			}

			if (twitterCallback != null)
				twitterCallback();
		}

		/// <summary>
		/// Creates the shared instance lazily on first access; every later access returns the same
		/// object.
		/// </summary>
		public static ServerConnection Instance 
		{
			get
			{
				if (_instance == null)
					_instance = new ServerConnection ();

				return _instance;
			}
		}

		public bool IsAuthenticated
		{
			get;
			private set;
		}

		public string GamesparkUserId
		{
			get { return _gamesparkUserId; }
			// Logs only when the id actually changes, so assigning the same id again is silent.
			private set
			{
				if (value != _gamesparkUserId)
				{
					_gamesparkUserId = value;
					Debug.LogFormat("<b><color=#c7ff00>UserID</color>: {0}</b>", _gamesparkUserId);
				}
			}
		}

		//update player name
		public void SendUpdatePlayerName(string name, SimpleCallback callback = null)
		{
			// The callback and request are kept in fields so OnPlayerNameUpdated can resend the
			// same request after a timeout and then report completion.
			_updateNameCallback = callback;
			_updateNameRequest = new ChangeUserDetailsRequest();
			_updateNameRequest.SetDisplayName(name);
			_updateNameRequest.SetDurable(true);
			_updateNameRequest.Send(OnPlayerNameUpdated);

            // Fires right after sending, so listeners see the change even if the server later
            // rejects it.
            if (OnNameChange != null)
                OnNameChange();
		}
		/// <summary>
		/// On a timeout the request is resent and the callback stays stored for the retry's reply.
		/// On any other error the callback is never invoked and stays stored until the next
		/// SendUpdatePlayerName replaces it.
		/// </summary>
		private void OnPlayerNameUpdated(ChangeUserDetailsResponse response)
		{
			if (response.HasErrors)
			{
				if (IsTimeoutError(response.Errors))
				{
					_updateNameRequest.Send(OnPlayerNameUpdated);
					OnTimeoutOccured("OnPlayerNameUpdated", response.Errors);
					return;
				}

				OnErrorOccured("OnPlayerNameUpdated", response.Errors);
				return;
			}

			if (_updateNameCallback != null)
				_updateNameCallback();

			// Cleared so that a later reply cannot run the same callback again.
			_updateNameCallback = null;
		}

		//Request Player data
		public void SendProfileRequest(OperationCallback<IOperationResult<PlayerProfileData>> callback = null)
		{
			// The callback is held until OnAccountDetailsResponse gets a successful reply, even if
			// a client data sync runs first.
			_profileRequestCallback = callback;
			_accountDetailsRequest = new AccountDetailsRequest();

			// A leftover sync file means an earlier SendProfileData never got a successful reply.
			// In that case the file is pushed first and OnSyncClientDataCompleted requests the
			// account details afterwards, so the server holds the latest client data before the
			// profile is read.
			bool needGetAccountData = true;

			try
			{
				if (File.Exists(SyncClientDataFilePath))
				{
					string str = File.ReadAllText(SyncClientDataFilePath, Encoding.UTF8);
					ClientData data = JsonUtility.FromJson<ClientData>(str);
					// A file written for another user is deleted. Throwing sends control to the
					// catch block with the flag still true, so account details are requested
					// directly.
					if (data.UserId != GamesparkUserId)
					{
						File.Delete(SyncClientDataFilePath);
						throw new InvalidOperationException(string.Format("User Id \"{0}\" from the client data does not match with current GameSpark User Id: \"{1}\". The sync file was removed.", data.UserId, GamesparkUserId));
					}

					// SendProfileData drops any queued setClientData entries and rewrites this
					// same file before it sends.
					SendProfileData(data, OnSyncClientDataCompleted);

					needGetAccountData = false;
				}
			}
			catch (Exception exc)
			{
				Debug.LogException(exc);
			}

			if (needGetAccountData)
				_accountDetailsRequest.Send(OnAccountDetailsResponse);
		}

		/// <summary>
		/// Runs on both success and failure, so the profile fetch always follows a sync attempt.
		/// </summary>
		void OnSyncClientDataCompleted(bool success, object data)
		{
			if (success)
			{
				Debug.LogFormat("Synchronization of the client data succeed: {0}", data);
			}
			else
			{
				Debug.LogErrorFormat("Synchronization of the client data failed: {0}", data);
			}

			_accountDetailsRequest.Send(OnAccountDetailsResponse);
		}

		/// <summary>
		/// Builds the result for the profile callback, with side effects along the way. It starts a
		/// friends reload, installs the daily bonus save data, and copies location and Facebook id
		/// into the profile. Any exception during parsing becomes a failed result instead of
		/// propagating.
		/// </summary>
		private IOperationResult<PlayerProfileData> HandleAccountDetailsResponse(AccountDetailsResponse response)
		{
			IOperationResult<PlayerProfileData> result = null;

			if (response.HasErrors)
			{
				result = new OperationResult<PlayerProfileData>(response.GetErrorException());
			}
			else
			{
				try
				{
					PlayerProfileData profileData = JsonUtility.FromJson<PlayerProfileData>(response.JSONString);

					String logMessage = " <color=#c7ff00><b>Profile user id</b></color> " + response.UserId;
					Debug.Log(logMessage);

					profileData.isRealProfile = true;

					// Called without a callback, which replaces any callback an earlier
					// LoadPlayerFriendsRequest stored in onFriendUpdatedCallback.
					LoadPlayerFriendsRequest();

					ClientData clientData = null;

					if(response.ScriptData != null && response.ScriptData.ContainsKey("clientData"))
					{
						clientData = JsonUtility.FromJson<ClientData>(response.ScriptData.GetString("clientData"));

						profileData.scriptData.SetClientData(clientData);
					}

					DailyBonusPlayerSave dailyBonuseData = null;
					if (response.ScriptData != null && response.ScriptData.ContainsKey("dailyBonus"))
					{
						dailyBonuseData = JsonUtility.FromJson <DailyBonusPlayerSave>(response.ScriptData.GetString("dailyBonus"));
					}

					// Called even when the reply has no dailyBonus entry, in which case the module
					// receives null.
					Singleton<DailyBonusesModule>.Instance.SetSaveData(dailyBonuseData);

					// If the response has no Location, the resulting exception turns the whole
					// result into a failure, even though parsing already succeeded.
					profileData.city = response.Location.City;
					profileData.country = response.Location.Country;
					string fbId = null;

					// With no external ids, FbId ends up null.
					if (response.ExternalIds != null)
						fbId = response.ExternalIds.GetString("FB");

					profileData.FbId = fbId;
					if (clientData != null)
						clientData.Fbid = fbId;

					result = new OperationResult<PlayerProfileData>(profileData);
				}
				catch (Exception exc)
				{
					Debug.Log("Error Occured while parse player data :" + exc);
					result = new OperationResult<PlayerProfileData>(exc);
				}
			}

			return result;
		}
		private void OnAccountDetailsResponse(AccountDetailsResponse response)
		{
			// On a timeout the request is resent and the callback kept. On any other error the
			// callback is not invoked and stays stored.
			if (response.HasErrors)
			{
				if (IsTimeoutError(response.Errors))
				{
					_accountDetailsRequest.Send(OnAccountDetailsResponse);
					OnTimeoutOccured("OnAccountDetailsResponce", response.Errors);
				}
				else
				{
					OnErrorOccured("OnAccountDetailsResponce", response.Errors);
				}

				return;
			}

			// The callback is taken and the field cleared before the result is built. A callback
			// that calls SendProfileRequest again can therefore store its own callback without it
			// being wiped here.
			var accountDetailsCallback = _profileRequestCallback;
			_profileRequestCallback = null;

			var playerProfileResult = HandleAccountDetailsResponse(response);

			if (accountDetailsCallback != null)
				accountDetailsCallback(playerProfileResult);
		}

		//Send bought bundles
		public void SendBoughtBundleData(BoughtBundleData boughtBundleData, ActionCallback callback)
		{
			// Only one callback is held. On a timeout it waits for the resent request, otherwise
			// it receives false or true with the response.
			_sendBoughtBundleDataCallback = callback;

			_sendBoughtBundleDataRequest = RequestBuilder.CreateRequest();
			_sendBoughtBundleDataRequest.SetEventKey("setBoughtBundleData");
			_sendBoughtBundleDataRequest.SetEventAttribute("bundleData", boughtBundleData.ToGSRequestData());
			_sendBoughtBundleDataRequest.SetDurable(true);
			_sendBoughtBundleDataRequest.Send(OnSentBoughtBundleData);
		}
		private void OnSentBoughtBundleData(LogEventResponse response)
		{
			if (response.HasErrors)
			{
				if (IsTimeoutError(response.Errors))
				{
					_sendBoughtBundleDataRequest.Send(OnSentBoughtBundleData);
					OnTimeoutOccured("OnSentBoughtBundleData", response.Errors);
				}
				else
				{
					OnErrorOccured("OnSentBoughtBundleData", response.Errors);

					if (_sendBoughtBundleDataCallback != null)
					{
						var callback = _sendBoughtBundleDataCallback;
						_sendBoughtBundleDataCallback = null;
						callback(false, response);
					}
				}

				return;
			}
			else
			{
				if (_sendBoughtBundleDataCallback != null)
				{
					var callback = _sendBoughtBundleDataCallback;
					_sendBoughtBundleDataCallback = null;
					callback(true, response);
				}
			}
		}

		//Send client data
		public static string SyncClientDataFilePath
		{
			get
			{
				// Built once from the content provider's cache path and kept in a static field, so
				// every instance uses the same file.
				if (_syncClientDataFilePath == null)
					_syncClientDataFilePath = Path.Combine(MELLENIAContentProvider.Instance.CachePath, "sync_clientdata.json");

				return _syncClientDataFilePath;
			}
		}

		private void AbortSendClientData()
		{
			// The pending entries are copied into a list first, so removing queue entries does not
			// disturb the enumeration.
			var pendingRequests = new List<GSRequest>(GS.Instance.DurableQueueEntries);

			for (int nIter = 0; nIter < pendingRequests.Count; ++nIter)
			{
				var request = pendingRequests[nIter];

				// Only queued setClientData events are dropped, so an older, unsent copy of client
				// data cannot reach the server after a newer one.
				if (request.GetString("eventKey") == "setClientData")
				{
					GS.Instance.RemoveDurableQueueEntry(request);
				}
			}

			try
			{
				File.Delete(SyncClientDataFilePath);
			}
			catch (Exception exc)
			{
				Debug.LogException(exc);
			}
		}

		public void SendProfileData(ClientData data, ActionCallback callback = null)
		{
			// Data belonging to another user is never sent; the callback gets false with null
			// data.
			if (data.UserId != GamesparkUserId)
			{
				Debug.LogWarningFormat("User Id \"{0}\" from the client data does not match with current GameSpark User Id: \"{1}\". The request was aborted.", data.UserId, GamesparkUserId);
				if (callback != null)
					callback(false, null);
				return;
			}

			// This must run before the file is written, because AbortSendClientData deletes the
			// sync file and would otherwise remove the new data.
			AbortSendClientData();

			var dataStr = JsonUtility.ToJson(data);
			try
			{
				// The file stays on disk until a successful reply deletes it, so an interrupted
				// sync is resent by the next SendProfileRequest. A failed write is only logged,
				// and the request is still sent.
				File.WriteAllText(SyncClientDataFilePath, dataStr, Encoding.UTF8);
			}
			catch (Exception exc)
			{
				Debug.LogException(exc);
			}

			_setClientDataCallback = callback;

			_setClientDataReqeust = RequestBuilder.CreateRequest();
			RequestBuilder.SetAppTag(_setClientDataReqeust);
			_setClientDataReqeust.SetEventKey("setClientData");
			_setClientDataReqeust.SetEventAttribute("clientData", dataStr);
			_setClientDataReqeust.SetDurable(true);
			_setClientDataReqeust.Send(SendProfileDataResponse);
		}
		private void SendProfileDataResponse(LogEventResponse response)
		{
			// Only a successful reply deletes the sync file. After a non-timeout error the file
			// remains, so the data is pushed again on the next profile request.
			if (response.HasErrors)
			{
				if (IsTimeoutError(response.Errors))
				{
					_setClientDataReqeust.Send(SendProfileDataResponse);
					OnTimeoutOccured("SendProfileDataResponse", response.Errors);
				}
				else
				{
					OnErrorOccured("SendProfileDataResponse", response.Errors);

					if (_setClientDataCallback != null)
					{
						var callback = _setClientDataCallback;
						_setClientDataCallback = null;
						callback(false, response);
					}
				}

				return;
			}

			Debug.Log("<color=green><b> SendProfileDataResponse success </b></color>");

			try
			{
				File.Delete(SyncClientDataFilePath);
			}
			catch (Exception exc)
			{
				Debug.LogException(exc);
			}

			if (_setClientDataCallback != null)
			{
				var callback = _setClientDataCallback;
				_setClientDataCallback = null;
				callback(true, response);
			}
		}

		//push notification setting request
		public void SendPushNoteSettings(PushNotificationSettings pushNoteSettings, ActionCallback callback = null)
		{
			// The four notification flags are sent as one nested object under pushNoteSettings.
			var pushNoteSettingsData = new GSRequestData();
            pushNoteSettingsData.AddBoolean("songOfTheDay", pushNoteSettings.songOfTheDay);
			pushNoteSettingsData.AddBoolean("challengeReceived", pushNoteSettings.challengeReceived);
            pushNoteSettingsData.AddBoolean("newSongPacks", pushNoteSettings.newSongPacks);
            pushNoteSettingsData.AddBoolean("friendRequestReceived", pushNoteSettings.friendRequestReceived);

			_setPushNoteCallback = callback;

			_setPushNoteSettingsRequest = RequestBuilder.CreateRequest();
			_setPushNoteSettingsRequest.SetEventKey("setPushNoteSettings");
			_setPushNoteSettingsRequest.SetEventAttribute("pushNoteSettings", pushNoteSettingsData);
			_setPushNoteSettingsRequest.SetDurable(true);
			_setPushNoteSettingsRequest.Send(SendPushNoteSettingsResponse);
		}
		private void SendPushNoteSettingsResponse(LogEventResponse response)
		{
			if (response.HasErrors)
			{
				if (IsTimeoutError(response.Errors))
				{
					_setPushNoteSettingsRequest.Send(SendPushNoteSettingsResponse);
					OnTimeoutOccured("SendPushNoteSettingsResponse", response.Errors);
				}
				else
				{
					OnErrorOccured("SendPushNoteSettingsResponse", response.Errors);
					// The request field is cleared only once a final outcome is known. On a
					// timeout it is kept so the same request can be resent.
					_setPushNoteSettingsRequest = null;

					if (_setPushNoteCallback != null)
					{
						var callback = _setPushNoteCallback;
						_setPushNoteCallback = null;
						callback(false, response);
					}
				}

				return;
			}

			Debug.Log("<color=green><b> SendPushNoteSettingsResponse success </b></color>");
			_setPushNoteSettingsRequest = null;
			if (_setPushNoteCallback != null)
			{
				var callback = _setPushNoteCallback;
				_setPushNoteCallback = null;
				callback(true, response);
			}
		}


		//Send profile picture
		public void SendProfilePicture(string picture)
		{
			// Sent as a durable event with no callback; the reply is only logged.
			_updateProfilePictureRequest = RequestBuilder.CreateRequest();
			_updateProfilePictureRequest.SetEventKey("updateProfilePicture");

			GSRequestData profilePicture = new GSRequestData();

			_updateProfilePictureRequest.SetEventAttribute("profilePicture", picture);
			_updateProfilePictureRequest.SetDurable(true);
			_updateProfilePictureRequest.Send(SendProfilePictureResponse);
		}
		private void SendProfilePictureResponse(LogEventResponse response)
		{
			if (response.HasErrors)
			{
				if (IsTimeoutError(response.Errors))
				{
					_updateProfilePictureRequest.Send(SendProfilePictureResponse);
					OnTimeoutOccured("SendProfilePictureResponse", response.Errors);
				}
				else
				{
					OnErrorOccured("SendProfilePictureResponse", response.Errors);
				}

				return;
			}

			Debug.Log("<color=green><b> SendProfilePictureResponse success </b></color>");
		}

		//Sent other player profile request
		internal void GetOtherPlayerProfile(string id, ActionCallback callback)
		{
            // The requested id is kept because the reply's profile gets its UserId from this
            // field. A second call before the reply arrives replaces both the id and the callback.
            _requestedID = id;
            _otherPlayerCallback = callback;

			var friendProfileRequest = RequestBuilder.CreateRequest();
			friendProfileRequest.SetEventKey("getFriendProfile");
            friendProfileRequest.SetEventAttribute("friendId", id);
            friendProfileRequest.Send(OnOtherPlayerProfileResponse);
		}
        private void OnOtherPlayerProfileResponse(LogEventResponse response)
        {
            // There is no HasErrors check and no retry. Any failure while reading the script data
            // lands in the catch block and reports false with null.
            try
            {
                var bundlesList = response.ScriptData.GetGSDataList("bundles");
                var bundles = new List<BoughtBundleData>();

                foreach (var bundle in bundlesList)
                {
                    // Missing bundle fields default to 0 and false.
                    var activeDue = bundle.GetInt("activeDue");
                    var isActive = bundle.GetBoolean("isActive");
                    var isBought = bundle.GetBoolean("isBought");

                    BoughtBundleData data = new BoughtBundleData()
                    {
                        bundleId = bundle.GetString("bundleId"),
                        activeDue = activeDue.HasValue ? activeDue.Value : 0,
                        isActive = isActive.HasValue ? isActive.Value : false,
                        isBought = isBought.HasValue ? isBought.Value : false,
                    };

                    bundles.Add(data);
                }

                var profile = JsonUtility.FromJson<ClientData>(response.ScriptData.GetString("profile"));

                // A reply without a readable profile still yields an empty ClientData. Name, id
                // and XP are then filled in below.
                if (profile == null)
                {
                    Debug.LogError("OnOtherPlayerProfileResponse - profileData is null, creating new...");
                    profile = new ClientData();
                }

                // The server's userName and xp and the requested id override whatever the embedded
                // profile contained.
                profile.UserName = response.ScriptData.GetString("userName");
                profile.UserId = _requestedID;

                var xp = response.ScriptData.GetInt("xp");
                profile.XP = xp.HasValue ? xp.Value : 0;

                var otherPlayerData = new OtherPlayerResponseData
                {
                    bundles = bundles,
                    profile = profile
                };

                if (_otherPlayerCallback != null)
                    _otherPlayerCallback(true, otherPlayerData);
            }
            catch (Exception exc)
            {
                Debug.LogError(exc);

                if (_otherPlayerCallback != null)
                    _otherPlayerCallback(false, null);
            }
        }

        //Send energy update
		public void SendEnergyUpdate(EnergyData data)
		{
			// This request is not marked durable. The two energy numbers are nested under the
			// energy attribute.
			_updateEnergyRequest = RequestBuilder.CreateRequest();
            RequestBuilder.SetAppTag(_updateEnergyRequest);
            _updateEnergyRequest.SetEventKey("updateEnergy");
			GSRequestData energeData = new GSRequestData();
			energeData.AddNumber("energyValue", data.energyValue);
			energeData.AddNumber("nextRegenerationTime", data.nextRegenerationTime);
			_updateEnergyRequest.SetEventAttribute("energy", energeData);
			_updateEnergyRequest.Send(OnEnergyUpdateResponse);
		}
		private void OnEnergyUpdateResponse(LogEventResponse response)
		{
			if (response.HasErrors)
			{
				if (IsTimeoutError(response.Errors))
				{
					_updateEnergyRequest.Send(OnEnergyUpdateResponse);
					OnTimeoutOccured("OnEnergyUpdateResponse", response.Errors);
				}
				else
				{
					OnErrorOccured("OnEnergyUpdateResponse", response.Errors);
				}

				return;
			}

			Debug.Log("ENERGY UPDATED");
		}


		//load player friends
		public void LoadPlayerFriendsRequest(SimpleCallback onFriendUpdatedCallback = null)
		{
			// Storing the callback replaces any earlier pending one, including with null.
			this.onFriendUpdatedCallback = onFriendUpdatedCallback;

            _loadPlayerFriendsRequest = RequestBuilder.CreateRequest();
            _loadPlayerFriendsRequest.SetEventKey("getPlayerFriends");
            _loadPlayerFriendsRequest.Send(OnLoadFriendsResponse);
        }

        private void OnLoadFriendsResponse(LogEventResponse response)
        {
            if (response.HasErrors)
            {
                if (IsTimeoutError(response.Errors))
                {
                    _loadPlayerFriendsRequest.Send(OnLoadFriendsResponse);
                    OnTimeoutOccured("OnLoadFriendsResponse", response.Errors);
                }
                else
                {
                    OnErrorOccured("OnLoadFriendsResponse", response.Errors);
                }

                return;
            }

            // A fresh list is built and handed over in full, replacing the player's friends rather
            // than merging with them.
            var updatedFriendsList = new List<PlayerFriend>();

            var rawFriendsList = response.ScriptData.GetGSDataList("friendsList");

            foreach (var friendData in rawFriendsList)
            {
                var friend = new PlayerFriend();

                friend.DisplayName = friendData.GetString("displayName");
                friend.FacebookId = friendData.GetString("fbId");
                friend.TwitterId = friendData.GetString("twId");

                friend.ProfilePicture = friendData.GetString("avatar");

                friend.UserId = friendData.GetString("uid");

                friend.online = friendData.GetBoolean("online").Value;

                // A missing xp becomes 0 and a missing removable flag becomes false.
                var xp = friendData.GetInt("xp");
                friend.XP = xp.HasValue ? xp.Value : 0;

                var removable = friendData.GetBoolean("removable");
                friend.removable = removable.HasValue ? removable.Value : false;

                updatedFriendsList.Add(friend);
            }

            PlayerProfile.PlayerProfile.Instance.UpdatePlayerFriends(updatedFriendsList);

            // The callback runs only after a successful reply; after an error it stays stored.
            if (onFriendUpdatedCallback != null)
                onFriendUpdatedCallback();
        }

		public void RemoveFromFriendsRequest(string userId)
		{
			// Not durable and not retried; the reply is only logged, and the local friends list is
			// not changed here.
			var removeFriendRequest = RequestBuilder.CreateRequest();
			removeFriendRequest.SetEventKey("removeFriend");
			removeFriendRequest.SetEventAttribute("friendId", userId);
			removeFriendRequest.Send(OnRemoveFromFriendsResonse);
		}
		private void OnRemoveFromFriendsResonse(LogEventResponse response)
		{
			Debug.Log(response.JSONString);
		}



		//adding disks request
		public void SendAddDiscsRequest(int delta)
		{
			// The amount is sent as given, so a negative delta is passed through unchanged. The
			// request is durable, and a timeout resends the same request.
			_creaditDisksRequest = RequestBuilder.CreateRequest();
			_creaditDisksRequest.SetEventKey("creditDisks");
			_creaditDisksRequest.SetEventAttribute("amount", delta);
			_creaditDisksRequest.SetDurable(true);
			_creaditDisksRequest.Send((response) => OnAddDiscsSent(response));
		}
		private void OnAddDiscsSent(LogEventResponse response)
		{
			if (response.HasErrors)
			{
				if (IsTimeoutError(response.Errors))
				{
					_creaditDisksRequest.Send(OnAddDiscsSent);
					OnTimeoutOccured("OnAddDiscsSent", response.Errors);
				}
				else
				{
					OnErrorOccured("OnAddDiscsSent", response.Errors);
				}

				return;
			}

			Debug.Log("<color=green><b> player scores updated</b></color>");
		}

		//Adding coins request
		public void SendAddCoinsRequest(int delta)
		{
			// Mirrors SendAddDiscsRequest, but for coins and with the app tag applied before
			// sending.
			_creditCoinsRequest = RequestBuilder.CreateRequest();
			RequestBuilder.SetAppTag(_creditCoinsRequest);
			_creditCoinsRequest.SetEventKey("creditCoins");
			_creditCoinsRequest.SetEventAttribute("amount", delta);
			_creditCoinsRequest.SetDurable(true);
			_creditCoinsRequest.Send(OnAddCoinsSent);
		}
	}
}
