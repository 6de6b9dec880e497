/*
 * Signs the player in to the game backend with a stored or freshly generated username/password
 * pair, and links the account to Facebook, Google Play or email credentials. StartLogin reads the
 * pair for the currently selected server type, then either logs in or creates a device account,
 * registers the new pair and logs in. The current pair is kept in _loginCredentials and written to
 * PlayerPrefs whenever it changes. Each asynchronous operation keeps its caller's callback in a
 * field until the server response handler hands the final result back through a matching Invoke
 * method.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using UnityEngine;
using GameSparks.Api.Responses;

using MELLENIA.Callbacks;
using MELLENIA.Utils;
using MELLENIA.PlayerProfile;
using MELLENIA.BackendConnection;
using MELLENIA.Social;



namespace MELLENIA.SingleAccountLogin
{
	public class AccountLogin : Singleton<AccountLogin>
	{
		/// <summary>
		/// 32 symbols, so a random byte modulo 32 picks an index 0–31; for example byte 75 gives 75
		/// % 32 = 11, which is 'C'.
		/// </summary>
		private const string PASS_CHARS = "0123456789BCDEFGHJKMNPQRSTUVWXYZ";
		
		/// <summary>
		/// Indexed by (int)GameServerSettings.SelectedType, so each server type reads and writes
		/// its own PlayerPrefs slot; for example a type cast to 2 uses the third entry.
		/// </summary>
		private readonly static string[] USERNAME_KEYS =
		{
			null,
			"f5fc69059b0e4932b95b6ee06d189e48",
			"c18db5c454314cd9aa56397e9995ea76",
			"6d550572cd7b7d3b47da9bbe9dfec9a5"
		};
		
		private readonly static string[] PASSWORD_KEYS =
		{
			null,
			"6e9e0f05c0a2478bb5d8d15637f9faad",
			"9f7d000dd7f5423aad54e7ddacbed44c",
			"3bbdaba5612af73e73acd7db90b0ab39"
		};
		
		private const string DATA_UPDATED_KEY = "99d93293d212664f53f1a9bc599ab695";

		/// <summary>
		/// Pending callers for the Facebook-link and email-update operations; each is cleared once
		/// its response is handled.
		/// </summary>
		private OperationCallback<IOperationResult<PlayerProfileData>> _connectFBCallback;
		
		
		private ActionCallback _loginCallback;
		private ActionCallback _newLoginCallback;

        private ActionCallback _updateDetailsCallback;
		
		private LoginCredentials _loginCredentials;
		private LoginCredentials _newLoginCredentials;
		private Action<bool, string> _newDataCallback;
		
		private OperationCallback<IOperationResult<PlayerProfileData>> _googlePlayLoginCallback;

        /// <summary>
        /// Null until a credential pair has been read, generated or received from the server.
        /// </summary>
        public string UserName
        {
            get { return _loginCredentials != null ? _loginCredentials.UserName : null;}
        }
		
		/// <summary>
		/// If no pair is stored, a random one is generated and saved before any request, so the
		/// later register and login calls always have credentials to send. The callback is stored
		/// and reused if the login must restart after a failure.
		/// </summary>
		public void StartLogin(ActionCallback callback)
		{
			_loginCallback = callback;
			Debug.Log("DEVLOG001 - AccountLogin.StartLogin - Read Login Credentials!");
			_loginCredentials = ReadLoginCredentials();
			
			if (_loginCredentials == null)
			{
				GenerateRandomLoginCredentials();
				Debug.Log("DEVLOG006 - AccountLogin.StartLogin - Generated new login credentials!");
				
				
				ServerConnection.Instance.SendDeviceAuthRequest(OnDeviceAccountCreated);
			}
			else
			{
				ServerConnection.Instance.SendCommonAccountLogin(_loginCredentials.UserName, _loginCredentials.Password, OnAccountLoginResponse);
			}
		}

		/// <summary>
		/// Registration follows even when the device auth request fails; that failure is only
		/// logged.
		/// </summary>
		private void OnDeviceAccountCreated(bool success, AuthenticationResponse result, object data)
		{
			if (!success)
			{
				Debug.LogWarningFormat("DeviceAccountCreated failed: {0}", result.JSONString);
			}
			
			StartRegister();
		}

		/// <summary>
		/// The field is cleared before the call, so the callback fires at most once, and a new
		/// login started from inside it keeps its own callback.
		/// </summary>
		private void InvokeLoginCallback(bool success, object data)
		{
			var callback = _loginCallback;
			_loginCallback = null;
			
			if (callback != null)
			{
				callback(success, data);
			}
		}

		#region connect FB

		/// <summary>
		/// Fails at once if the Facebook session is missing, without contacting the server;
		/// otherwise the current access token is sent to attach Facebook to the account.
		/// </summary>
		public void AddFacebookToAccount(OperationCallback<IOperationResult<PlayerProfileData>> callback)
		{
			_connectFBCallback = callback;
			
			if (!Singleton<SocialProvider>.Instance.IsLoggedInFacebook)
			{
				InvokeConnectFBCallback(new OperationResult<PlayerProfileData>(new Exception("You are not logged in Facebook.")));
				return;
			}
			
			ServerConnection.Instance.SendComonConnectFacebookRequest(Singleton<SocialProvider>.Instance.CurrAccessToken, OnFacebookAttached);
		}

		private void InvokeConnectFBCallback(IOperationResult<PlayerProfileData> result)
		{
			var callback = _connectFBCallback;
			_connectFBCallback = null;
			
			if (callback != null)
			{
				callback(result);
			}
		}

		#endregion
		
		private void StartRegister()
		{
			ServerConnection.Instance.SendCommonAccountRegister(_loginCredentials.UserName, _loginCredentials.Password, OnAccountRegisterResponse);
		}

		/// <summary>
		/// The update runs only while the stored int flag is 0, which is also the default when the
		/// flag has never been set.
		/// </summary>
		public void TryUpdatePlayerInfo()
		{
			if (PlayerPrefs.GetInt("DATA_UPDATED_KEY", 0) == 0)
			{
				UpdatePublicPlayerInfo();
			}
		}

		public void UpdatePublicPlayerInfo()
		{
			ServerConnection.Instance.UpdatePublicPlayerData(UserName, PlayerProfile.PlayerProfile.Instance.DisplayName, PlayerProfile.PlayerProfile.Instance.FbId, PlayerProfile.PlayerProfile.Instance.ProfilePicture);
		}


		public void InviteFriend(string id)
		{
			ServerConnection.Instance.SendFriendRequestRequest(id, InviteFriendResponse);
		}

		public void LoadFriendRequests()
		{
			
			ServerConnection.Instance.GetFriendRequests(null);
		}
		
		/// <summary>
		/// The new pair is held aside and only replaces the saved credentials once the server
		/// confirms the change, so a failed update leaves the old login intact.
		/// </summary>
		public void SetEmailCredentials(string email, string password, Action<bool, string> onRegistrationResponse)
		{
			_newLoginCredentials = new LoginCredentials(email, password);
			_newDataCallback = onRegistrationResponse;
			
			ServerConnection.Instance.UpdateLoginPassword(_newLoginCredentials.UserName, _newLoginCredentials.Password, OnEmailCredsSettedUp);
		}

		/// <summary>
		/// The pending pair and callback are cleared on both outcomes, so a later
		/// SetEmailCredentials starts clean.
		/// </summary>
		private void OnEmailCredsSettedUp(bool isSuccess, object loadedData)
		{
			if (isSuccess)
			{
				_loginCredentials = _newLoginCredentials;
				WriteLoginCredentials();
				
				if (_newDataCallback != null)
				{
					_newDataCallback(true, null);
				}
			}
			else
			{
				if (_newDataCallback != null)
				{
					_newDataCallback(false, null);
				}
			}
			
			_newLoginCredentials = null;
			_newDataCallback = null;
		}
		
		/// <summary>
		/// A null current pair removes the stored slot instead of writing, keeping PlayerPrefs in
		/// step with _loginCredentials.
		/// </summary>
		private void WriteLoginCredentials()
		{
			if (_loginCredentials != null)
			{
				WriteLoginCredentials(_loginCredentials);
			}
			else
			{
				DeleteLoginCredentials(false);
			}
		}
		
		private void GenerateRandomLoginCredentials()
		{
			_loginCredentials = GenerateLoginCredentials();
			WriteLoginCredentials();
			
		}

		/// <summary>
		/// On failure the saved pair is deleted and StartLogin runs again with the same callback;
		/// with the slot empty, that call generates a fresh pair and registers a new account.
		/// </summary>
		private void OnAccountLoginResponse(bool success, AuthenticationResponse result, object data)
		{
			if (!success)
			{
				Debug.LogError("Account login failed, deleting credentials and register new account...");
				DeleteLoginCredentials(false);
				StartLogin(_loginCallback);
				return;
			}
			
			// Friend requests are fetched only after a successful login, before the caller is
			// told.
			LoadFriendRequests();
			
			InvokeLoginCallback(true, null);
		}
		
		/// <summary>
		/// An "unauth" failure discards the pair and restarts the whole login; any other failure is
		/// passed to the caller with the server's data.
		/// </summary>
		private void OnAccountRegisterResponse(bool isSuccess, object loadedData)
		{	
			if (isSuccess)
			{
				ServerConnection.Instance.SendCommonAccountLogin(_loginCredentials.UserName, _loginCredentials.Password, OnAccountLoginResponse);
			}
			else
			{
                Debug.LogWarningFormat("AccountRegister failed: {0}", loadedData.ToString());

                if (loadedData.ToString() == "unauth")
                {
                	DeleteLoginCredentials(false);
                    StartLogin(_loginCallback);
                }
                else
                {
                    InvokeLoginCallback(false, loadedData);
                }
			}
		}

		/// <summary>
		/// On success the server returns the account's username and password in scriptData; these
		/// replace the local pair, are saved, and the profile is rebuilt from the returned data
		/// before the caller is told. A response without a username is reported as a failure, and
		/// the local pair is kept.
		/// </summary>
		private void OnFacebookAttached(IOperationResult<PlayerProfileData> result)
		{
			if (!result.Success)
			{
				InvokeConnectFBCallback(result);
				return;
			}
			
			
			var data = result.Result;
			var userName = data != null ? data.scriptData.userName : null;
			var pwd = data != null ? data.scriptData.pwd : null;
			LoginCredentials newCredentials = null;
			
			if (!String.IsNullOrEmpty(userName))
			{
				newCredentials = new LoginCredentials(userName, pwd);
			}
			
			
			if (newCredentials == null)
			{
				InvokeConnectFBCallback(new OperationResult<PlayerProfileData>(new Exception("Invalid player credentials")));
				return;
			}
			
			
			
			_loginCredentials = newCredentials;
			WriteLoginCredentials();
			PlayerProfile.PlayerProfile.Instance.ResetProfile();
			
			PlayerProfile.PlayerProfile.Instance.Init(result.Result);
			
			
			
			InvokeConnectFBCallback(result);
		}
		
		/// <summary>
		/// Sends the profile and friends requests independently; the profile is reset and reloaded
		/// only when its request succeeds.
		/// </summary>
		private void ReloadUserData()
		{
			ServerConnection.Instance.SendProfileRequest(result =>
			{
				if (result.Success)
				{
					PlayerProfile.PlayerProfile.Instance.ResetProfile();
					PlayerProfile.PlayerProfile.Instance.Init(result.Result);
				}
			});

			ServerConnection.Instance.LoadPlayerFriendsRequest(() => {
				Debug.Log("loaded friends");
			});
		}
		
		private void InviteFriendResponse(bool isSuccess, object loadedData)
		{
		}

		#region setters

		/// <summary>
		/// Nine bytes from the cryptographic generator each map to one PASS_CHARS symbol. Since 256
		/// is a multiple of 32, each symbol is hit by exactly 8 byte values.
		/// </summary>
		private static string GenerateRandomPassword()
		{
			var result = string.Empty;
			var bytes = new byte[9];
			
			using (var rng = new RNGCryptoServiceProvider())
			{
				rng.GetBytes(bytes);
			}
			
			for (int i = 0; i < 9; i++)
			{
				result += PASS_CHARS[bytes[i] % PASS_CHARS.Length];
			}
			
			return result;
		}
		
		/// <summary>
		/// Twelve symbols picked with Unity's Random; the int Range overload excludes its upper
		/// bound, so indices stay 0–31.
		/// </summary>
		private static string GenerateRandomName()
		{
			var result = string.Empty;
			
			for (int i = 0; i < 12; i++)
			{
				result += PASS_CHARS[UnityEngine.Random.Range(0, PASS_CHARS.Length)];
			}
			
			return result;
		}
		
		private static LoginCredentials GenerateLoginCredentials()
		{
			return new LoginCredentials(GenerateRandomName(), GenerateRandomPassword());
		}

		/// <summary>
		/// Writes to the slots of the currently selected server type and saves at once, so the pair
		/// persists even if the app stops right after.
		/// </summary>
		private static void WriteLoginCredentials(LoginCredentials credentials)
		{
			if (credentials == null)
			{
				throw new ArgumentNullException("credentials");
			}
			
			PlayerPrefs.SetString(USERNAME_KEYS[(int)GameServerSettings.SelectedType], credentials.UserName);
			PlayerPrefs.SetString(PASSWORD_KEYS[(int)GameServerSettings.SelectedType], credentials.Password);
			PlayerPrefs.Save();
		}
		
		/// <summary>
		/// Keychain credentials take precedence; otherwise PlayerPrefs is used, and a missing or
		/// empty username there means no credentials (null), whatever the password slot holds.
		/// </summary>
		private static LoginCredentials ReadLoginCredentials()
		{
			var keychainCredentials = ReadKeychainLoginCredentials();
			if (keychainCredentials != null)
			{
				Debug.Log("DEVLOG003 - AccountLogin.ReadLoginCredentials() - Keychain credentials NOT NULL, continue on as planned.");
				return keychainCredentials;
			}
			
			var username = PlayerPrefs.GetString(USERNAME_KEYS[(int)GameServerSettings.SelectedType], null);
			var pwd = PlayerPrefs.GetString(PASSWORD_KEYS[(int)GameServerSettings.SelectedType], null);
			
			Debug.Log("DEVLOG004 - AccountLogin.ReadLoginCredentials() - Keychain credentials ARE NULL, pull from PlayerPrefs.");
			
			
			if (!String.IsNullOrEmpty(username))
			{
				return new LoginCredentials(username, pwd);
			}
			
			Debug.Log("DEVLOG005 - AccountLogin.ReadLoginCredentials() - PlayerPrefs credentials also null. UGH.");
			
			
			return null;
		}
		
		private static LoginCredentials ReadKeychainLoginCredentials()
		{
			string username = null;
			string pwd = null;
			
			if (String.IsNullOrEmpty(username))
			{
				return null;
			}
			
			if (pwd == null)
			{
				pwd = String.Empty;
			}
			
			return new LoginCredentials(username, pwd);
		}
		
		public static bool IsKeychainContainsLoginCredentials()
		{
			return ReadKeychainLoginCredentials() != null;
		}

		/// <summary>
		/// Only the slots of the currently selected server type are removed; other server types
		/// keep their credentials.
		/// </summary>
		public static void DeleteLoginCredentials(bool keepKeychainCredentials)
		{
			PlayerPrefs.DeleteKey(USERNAME_KEYS[(int)GameServerSettings.SelectedType]);
			PlayerPrefs.DeleteKey(PASSWORD_KEYS[(int)GameServerSettings.SelectedType]);
			
			
			PlayerPrefs.Save();
		}
		
		/// <summary>
		/// Clears every PlayerPrefs entry, including the credentials of all server types, then
		/// deletes each file and, recursively, each subdirectory under the persistent data folder.
		/// </summary>
		public static void DeletePlayerData(bool keepKeychainCredentials)
		{
			PlayerPrefs.DeleteAll();
			PlayerPrefs.Save();

			var di = new DirectoryInfo(Application.persistentDataPath);
			{
				foreach (var file in di.GetFiles())
				{
					file.Delete();
				}
				foreach (var dir in di.GetDirectories())
				{
					dir.Delete(true);
				}
			}
		}
		#endregion
		#region google play & IOS game center
		
		/// <summary>
		/// The display name and server auth code are read from the Play Games platform, which
		/// therefore needs an active sign-in before this call.
		/// </summary>
		public void StartLoginGooglePlay(OperationCallback<IOperationResult<PlayerProfileData>> callback)
		{
			_googlePlayLoginCallback = callback;
            string playerName = GooglePlayGames.PlayGamesPlatform.Instance.GetUserDisplayName();
            string serverAuthCode = GooglePlayGames.PlayGamesPlatform.Instance.GetServerAuthCode();

            ServerConnection.Instance.SendGooglePlayLogin(playerName, serverAuthCode, OnGooglePlayLoginResponse);
        }

        /// <summary>
        /// Mirrors the Facebook link: the returned username and password become the saved pair and
        /// the profile is rebuilt. It also loads friend requests before reporting success.
        /// </summary>
        private void OnGooglePlayLoginResponse(IOperationResult<PlayerProfileData> result)
        {   
            if (!result.Success)
            {
                Debug.LogError("Google Play login failed.");
                InvokeGooglePlayLoginCallback(result);
                return;
            }

            var data = result.Result;
            var userName = data != null ? data.scriptData.userName : null;
            var pwd = data != null ? data.scriptData.pwd : null;
            LoginCredentials newCredentials = null;
            
            if (!String.IsNullOrEmpty(userName))
            {
                newCredentials = new LoginCredentials(userName, pwd);
            }
            
            
            if (newCredentials == null)
            {
               
                InvokeGooglePlayLoginCallback(new OperationResult<PlayerProfileData>(new Exception("Invalid player credentials")));
                return;
            }
            
            
            
            _loginCredentials = newCredentials;
            WriteLoginCredentials();
            PlayerProfile.PlayerProfile.Instance.ResetProfile();
            
            PlayerProfile.PlayerProfile.Instance.Init(result.Result);
            LoadFriendRequests();
            
            InvokeGooglePlayLoginCallback(result);
        }


        /// <summary>
        /// Clears the stored callback before invoking it, so each Google Play login reports once.
        /// </summary>
        private void InvokeGooglePlayLoginCallback(IOperationResult<PlayerProfileData> data)
        {
            var callback = _googlePlayLoginCallback;
            _googlePlayLoginCallback = null;

            if(callback != null)
            {
                callback(data);
            }
        }
		#endregion


	}
	
	/// <summary>
	/// Immutable pair; the username must be non-empty, while the password may be null or empty.
	/// </summary>
	public class LoginCredentials
	{
		private readonly string _username;
		private readonly string _password;
		
		public LoginCredentials(string username, string password)
		{			
			if (string.IsNullOrEmpty(username))
			{
				throw new ArgumentException("username is null or empty");
			}
			
			_username = username;
			_password = password;

		}
		
		public string UserName
		{
			get {return _username; }
		}
		
		public string Password
		{
			get { return _password;}
		}
	}
}
