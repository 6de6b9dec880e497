/*
 * Connects the current game user to a Twitter account so the game can post tweets and check
 * whether the user follows the game's account, prompting a follow if not. The sign-in is saved in
 * PlayerPrefs together with the backend user id that made it, and it is wiped when a different
 * backend user is active. Tweet, Follow and CheckIfFollowd either use the saved token pair or
 * start Login and hold their request until OnLogInSucced replays it. Setup must run first, because
 * it creates the provider that every network call goes through and wires its events here. A
 * "followTwitterState" int in PlayerPrefs carries follow progress across calls and app focus
 * changes.
 */
using MELLENIA.PlayerProfile;
using System.Collections.Generic;
using UnityEngine;

namespace MELLENIA.Social
{
	public class TwitterModule : MELLENIA.Utils.Singleton<TwitterModule>
	{
		private static string appToken = "YOUR_TWITTER_CONSUMER_KEY";
		private static string appSecret = "YOUR_TWITTER_CONSUMER_SECRET";

		private ITwitterProvider _currentProvider = null;
		/// <summary>
		/// PlayerPrefs key names for the saved sign-in: the backend user id that signed in, and the
		/// user token pair returned by the provider.
		/// </summary>
		private const string TW_USER_ID = ".asd,fnl3iu4y984chfdjals;f;fadklnjfyg";
		private const string TW_USER_OAUTH_TOKEN = "x1ie433gt3014m30n9ar5emo348uvf";
		private const string TW_USER_SECRET = ";asodfa8q39348f109384fh103948f";

		/// <summary>
		/// Account checked by HaveFriend; the URL is opened when that check says the user does not
		/// follow it.
		/// </summary>
		private static string MELLENIAUserId = "YOUR_TWITTER_ACCOUNT_ID";
		private static string MELLENIAAccountUrl = "https://social.example/gamestudio";

		/// <summary>
		/// A pending tweet held while sign-in runs; an empty tweetToTweet means nothing is pending.
		/// </summary>
		private System.Action<bool> tweetCallback = null;
		private string tweetToTweet = string.Empty;
		private string tweetUrlLink = null;
		private string tweetImageFileName = null;

		/// <summary>
		/// Set when a follow request had to start Login, so that OnLogInSucced re-enters Follow.
		/// </summary>
		private bool isGoingToFollow = false;
		private Callbacks.ActionCallback _followCallback = null;
		public TwitterModule()
		{
		}

		public event System.Action<string, string> EvLogInSucced;
		public event System.Action EvLogInFailed;
		public event System.Action EvPostSucced;
		public event System.Action EvPostFailed;

		public void Login()
		{
            _currentProvider.Login(appToken, appSecret);
		}

        public void Tweet(string message, string urlLink = null, string imageFileName = null, System.Action<bool> tweetCallback = null)
        {
            // The saved tokens belong to the backend user who signed in. If another user is now
            // active, all three keys are dropped so the check below forces a new login.
            if (PlayerPrefs.HasKey(TW_USER_ID) && PlayerPrefs.GetString(TW_USER_ID) != BackendConnection.ServerConnection.Instance.GamesparkUserId)
            {
                PlayerPrefs.DeleteKey(TW_USER_ID);
                PlayerPrefs.DeleteKey(TW_USER_OAUTH_TOKEN);
                PlayerPrefs.DeleteKey(TW_USER_SECRET);
            }

            // With no stored sign-in, the message, link, image and callback are held until
            // OnLogInSucced replays them.
            if (!PlayerPrefs.HasKey(TW_USER_ID))
            {
                this.tweetCallback = tweetCallback;
                tweetToTweet = message;
                tweetUrlLink = urlLink;
                tweetImageFileName = imageFileName;
                Login();
            }
            else
            {
                // Only one result callback is held, so a second Tweet before the first post
                // finishes replaces it.
                this.tweetCallback = tweetCallback;

                Twitter.AccessTokenResponse response = new Twitter.AccessTokenResponse
                {
                    Token = PlayerPrefs.GetString(TW_USER_OAUTH_TOKEN),
                    TokenSecret = PlayerPrefs.GetString(TW_USER_SECRET),
                    ConsumerToken = appToken,
                    ConsumerSecret = appSecret
                };
                _currentProvider.Tweet(message, urlLink, imageFileName, response);
            }
        }

		public void Follow(Callbacks.ActionCallback callback = null)
		{
			// Stored before either branch so it survives the login round trip, when OnLogInSucced
			// passes it back into Follow.
			_followCallback = callback;

            Debug.LogError("set callback " + (callback == null));

			if (PlayerPrefs.HasKey(TW_USER_ID) && PlayerPrefs.GetString(TW_USER_ID) != BackendConnection.ServerConnection.Instance.GamesparkUserId)
			{
				PlayerPrefs.DeleteKey(TW_USER_ID);
				PlayerPrefs.DeleteKey(TW_USER_OAUTH_TOKEN);
				PlayerPrefs.DeleteKey(TW_USER_SECRET);
			}

			if (!PlayerPrefs.HasKey(TW_USER_ID))
			{
				// State 1 marks a follow waiting on login, 2 a check started by Follow, and 3 a
				// check to repeat or finish after the account page was opened.
				PlayerPrefs.SetInt("followTwitterState", 1);
				this.isGoingToFollow = true;
				Login();
			}
			else
			{
				PlayerPrefs.SetInt("followTwitterState", 2);
				this.isGoingToFollow = false;

				Twitter.AccessTokenResponse response = new Twitter.AccessTokenResponse
				{
					Token = PlayerPrefs.GetString(TW_USER_OAUTH_TOKEN),
					TokenSecret = PlayerPrefs.GetString(TW_USER_SECRET),
					ConsumerToken = appToken,
					ConsumerSecret = appSecret
				};

				_currentProvider.HaveFriend(response, MELLENIAUserId, IsFollowingResponse);
			}
		}

		/// <summary>
		/// Clears the field before invoking, so each stored callback runs at most once, even if it
		/// starts another follow.
		/// </summary>
		private void InvokeFollowCallback(bool success, object data)
		{
			var callback = _followCallback;
			_followCallback = null;
			if(callback != null)
			{
				callback(success, data);
			}
		}

		/// <summary>
		/// Works like Follow but sets state 3, so a negative answer does not open the account page.
		/// On the login path, OnLogInSucced calls Follow, which sets state 2, so that path ends
		/// like Follow.
		/// </summary>
		public void CheckIfFollowd()
		{
			if (PlayerPrefs.HasKey(TW_USER_ID) && PlayerPrefs.GetString(TW_USER_ID) != BackendConnection.ServerConnection.Instance.GamesparkUserId)
			{
				PlayerPrefs.DeleteKey(TW_USER_ID);
				PlayerPrefs.DeleteKey(TW_USER_OAUTH_TOKEN);
				PlayerPrefs.DeleteKey(TW_USER_SECRET);
			}

			if (!PlayerPrefs.HasKey(TW_USER_ID))
			{
				PlayerPrefs.SetInt("followTwitterState", 3);
				this.isGoingToFollow = true;
				Login();
			}
			else
			{
				PlayerPrefs.SetInt("followTwitterState", 3);
				this.isGoingToFollow = false;

				Twitter.AccessTokenResponse response = new Twitter.AccessTokenResponse
				{
					Token = PlayerPrefs.GetString(TW_USER_OAUTH_TOKEN),
					TokenSecret = PlayerPrefs.GetString(TW_USER_SECRET),
					ConsumerToken = appToken,
					ConsumerSecret = appSecret
				};

				_currentProvider.HaveFriend(response, MELLENIAUserId, IsFollowingResponse);
			}
		}

		/// <summary>
		/// With state 2 and true, the key is removed, the profile is marked and the callback gets
		/// true. With state 2 and false, state becomes 3 and the account page opens. When the app
		/// regains focus, the provider calls CheckIfFollowd, and its answer under state 3 removes
		/// the key in both cases but marks and calls back only on true.
		/// </summary>
		protected void IsFollowingResponse(bool value)
		{
			if (PlayerPrefs.HasKey("followTwitterState"))
			{
				if (PlayerPrefs.GetInt("followTwitterState") == 2)
				{
					if (value)
					{						
						PlayerPrefs.DeleteKey("followTwitterState");

						PlayerProfile.PlayerProfile.Instance.SetTwitterFollowed();

						InvokeFollowCallback(true, null);
					}
					else
					{
						PlayerPrefs.SetInt("followTwitterState", 3);

						Application.OpenURL(MELLENIAAccountUrl);
					}
				}
				else if (PlayerPrefs.GetInt("followTwitterState") == 3)
				{
					PlayerPrefs.DeleteKey("followTwitterState");

					if (value)
					{
						PlayerProfile.PlayerProfile.Instance.SetTwitterFollowed();

						InvokeFollowCallback(true, null);
					}
				}
			}
		}

		/// <summary>
		/// Replaces any existing provider with a new GameObject carrying TwitterProviderAndroid,
		/// subscribes the handlers below and calls Init.
		/// </summary>
		public void Setup()
		{
			if (_currentProvider != null)
			{
				GameObject.Destroy(_currentProvider.gameObject);

				_currentProvider.EvPostFailed -= OnPostFailed;

				_currentProvider = null;
			}

			_currentProvider = new GameObject().AddComponent<TwitterProviderAndroid>();
			_currentProvider.name = "TwitterModule";

			_currentProvider.EvLogInSucced += OnLogInSucced;
			_currentProvider.EvLogInFailed += OnLogInFailed;
			_currentProvider.EvPostSucced += OnPostSucced;
			_currentProvider.EvPostFailed += OnPostFailed;

			_currentProvider.Init();
		}

		private void OnLogInSucced(string token, string secret)
		{
			// Saved under the current backend user so that Tweet, Follow and CheckIfFollowd can
			// spot a user change later.
			PlayerPrefs.SetString(TW_USER_ID, BackendConnection.ServerConnection.Instance.GamesparkUserId);
			PlayerPrefs.SetString(TW_USER_OAUTH_TOKEN, token);
			PlayerPrefs.SetString(TW_USER_SECRET, secret);

			if (!string.IsNullOrEmpty(this.tweetToTweet))
			{
				// The message is cleared before the replay so it is sent only once. With the keys
				// now saved, Tweet takes the posting branch.
				string pendingMessage = this.tweetToTweet;
				this.tweetToTweet = string.Empty;
				Tweet(pendingMessage, this.tweetUrlLink, this.tweetImageFileName, this.tweetCallback);
			}

			if (isGoingToFollow)
			{
				// Follow now finds the saved keys, sets state 2 and runs the check.
				Follow(_followCallback);
			}

			if (EvLogInSucced != null)
			{
				EvLogInSucced(token, secret);
			}
		}

		private void OnLogInFailed()
		{
			if (EvLogInFailed != null)
			{
				EvLogInFailed();
			}
		}

		/// <summary>
		/// Shows a localized message view, then reports true to the held tweet callback and raises
		/// EvPostSucced.
		/// </summary>
		private void OnPostSucced()
		{
			Dictionary<string, object> properties = new Dictionary<string, object>();
			properties.Add("messageDescOnly", LocalizationModule.Localization.Instance.Get("tweetSuccess"));
			GUI.GUISystem.Instance.ShowView("Message", properties);

			if (this.tweetCallback != null)
			{
				this.tweetCallback(true);
			}

			if (EvPostSucced != null)
			{
				EvPostSucced();
			}
		}

		/// <summary>
		/// Mirrors OnPostSucced with the failure text and false.
		/// </summary>
		private void OnPostFailed()
		{
			Dictionary<string, object> properties = new Dictionary<string, object>();
			properties.Add("messageDescOnly", LocalizationModule.Localization.Instance.Get("tweetFailed"));
			GUI.GUISystem.Instance.ShowView("Message", properties);

			if (this.tweetCallback != null)
			{
				this.tweetCallback(false);
			}

			if (EvPostFailed != null)
			{
				EvPostFailed();
			}
		}
	}
}
