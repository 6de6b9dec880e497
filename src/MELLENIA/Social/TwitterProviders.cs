/*
 * Provides the Twitter sign-in, posting and follow checks as MonoBehaviours, so the API calls can
 * run as coroutines. The base class holds the events TwitterModule subscribes to and a follow
 * check shared by subclasses. The Android subclass signs in with a PIN: it fetches a request
 * token, opens the authorization page, shows a popup for the PIN, and exchanges the PIN for an
 * access token.
 */
using UnityEngine;

namespace MELLENIA.Social
{
	public abstract class ITwitterProvider : MonoBehaviour
	{
		public abstract void Init();
		public abstract void Login(string token, string secret);
        public abstract void Tweet(string message, string urlLink = null, string imageFileName = null, Twitter.AccessTokenResponse response = null);

		public event System.Action<string, string> EvLogInSucced;
		public event System.Action EvLogInFailed;
		public event System.Action EvPostSucced;
		public event System.Action EvPostFailed;

		protected void FireEvLogInSucced(string token, string secret)
		{
			if (EvLogInSucced != null)
			{
				EvLogInSucced(token, secret);
			}
		}

		/// <summary>
		/// EvLogInFailed takes no arguments, so the error text goes no further than here.
		/// </summary>
		protected void FireEvLogInFailed(string error)
		{
			if (EvLogInFailed != null)
			{
				EvLogInFailed();
			}
		}

		protected void FireEvPostSucced()
		{
			if (EvPostSucced != null)
			{
				EvPostSucced();
			}
		}

		protected void FireEvPostFailed()
		{
			if (EvPostFailed != null)
			{
				EvPostFailed();
			}
		}

        /// <summary>
        /// Runs the check as a coroutine on this component, using the consumer pair and user tokens
        /// in response; callback receives whether the user follows targetId.
        /// </summary>
        public void HaveFriend(Twitter.AccessTokenResponse response, string targetId, System.Action<bool> callback)
        {
            StartCoroutine(Twitter.API.CheckIfHasFriendWithId(response.ConsumerToken, response.ConsumerSecret, response, targetId, callback));
        }

		/// <summary>
		/// Unity calls this on focus changes. Regaining focus with state 3, set after the account
		/// page was opened, triggers a follow recheck.
		/// </summary>
		private void OnApplicationFocus(bool value)
		{
			if (value)
			{
				if (PlayerPrefs.HasKey("followTwitterState"))
				{
					if (PlayerPrefs.GetInt("followTwitterState") == 3)
					{
						TwitterModule.Instance.CheckIfFollowd();
					}
				}
			}
		}
	}

	public class TwitterProviderAndroid : ITwitterProvider
	{
		/// <summary>
		/// The request token is kept from Login until the PIN arrives, because GetAccessToken needs
		/// its Token.
		/// </summary>
		private Twitter.RequestTokenResponse m_RequestTokenResponse;
		private Twitter.AccessTokenResponse m_AccessTokenResponse;
		string token, secret;

		public override void Init()
		{
		}

		public override void Login(string token, string secret)
		{
			this.token = token;
			this.secret = secret;
			StartCoroutine(Twitter.API.GetRequestToken(token, secret, OnRequestTokenCallback));
		}

		private void OnRequestTokenCallback(bool success, Twitter.RequestTokenResponse response)
		{
			if (success)
			{
				m_RequestTokenResponse = response;
				Twitter.API.OpenAuthorizationPage(response.Token);
				// The popup receives OnPinEntered under "callback", along with a delegate to
				// report whether the PIN worked.
				GUI.GUISystem.Instance.ShowPopup("TwitterPin", new System.Collections.Generic.Dictionary<string, object> { { "callback", new System.Action<bool, string, System.Action<bool>>(OnPinEntered) } });
			}
			else
			{
				FireEvLogInFailed("Login canceled");
			}
		}

		/// <summary>
		/// Held across the access-token coroutine so OnAccessTokenCallback can report the PIN
		/// result back to the popup.
		/// </summary>
		System.Action<bool> onPinCheckedCallback = null;

		private void OnPinEntered(bool cancel, string pin, System.Action<bool> onPinChecked)
		{
			onPinCheckedCallback = onPinChecked;

			if (cancel)
			{
				FireEvLogInFailed("Login canceled");
			}
			else
			{
				StartCoroutine(Twitter.API.GetAccessToken(token, secret, m_RequestTokenResponse.Token, pin, OnAccessTokenCallback));
			}
		}

		/// <summary>
		/// On success, the login event fires before the popup is told. On failure, only the popup
		/// hears false, and no login-failed event fires.
		/// </summary>
		private void OnAccessTokenCallback(bool success, Twitter.AccessTokenResponse response)
		{
			if (success)
			{
				m_AccessTokenResponse = response;
				FireEvLogInSucced(response.Token, response.TokenSecret);
			}

			if (onPinCheckedCallback != null)
			{
				onPinCheckedCallback(success);
			}
		}

		public override void Tweet(string message, string urlLink = null, string imageFileName = null, Twitter.AccessTokenResponse response = null)
		{
			// response carries both the app consumer pair and the user token pair. The result goes
			// to OnPostTweet, which raises the matching post event.
			StartCoroutine(Twitter.API.PostTweet(message, response.ConsumerToken, response.ConsumerSecret, response, OnPostTweet));
		}

		private void OnPostTweet(bool success) {
			if (success) {
				FireEvPostSucced();
			} else {
				FireEvPostFailed();
			}
		}
	}
}
