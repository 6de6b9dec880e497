// Stands in for the Twitter OAuth client (Twitter.API; the token response types are in src/Twitter) as
// TwitterProviders calls it: a stand-in account named $TWITTER_ACCOUNT, else $GOOGLE_ACCOUNT, else "player1", signs in
// (any PIN), follows nobody, and tweets are logged. Each call is a coroutine that answers on the next frame.
using System;
using System.Collections;
using UnityEngine;

namespace Twitter
{
    public static class API
    {
        static string Account
        {
            get
            {
                var name = Environment.GetEnvironmentVariable("TWITTER_ACCOUNT");
                if (string.IsNullOrEmpty(name)) name = Environment.GetEnvironmentVariable("GOOGLE_ACCOUNT");
                return string.IsNullOrEmpty(name) ? "player1" : name;
            }
        }

        public static IEnumerator GetRequestToken(string consumerKey, string consumerSecret, Action<bool, RequestTokenResponse> callback)
        {
            yield return null;
            callback(true, new RequestTokenResponse { Token = "standin-request-" + Guid.NewGuid().ToString("N"), TokenSecret = Guid.NewGuid().ToString("N") });
        }

        public static void OpenAuthorizationPage(string requestToken) =>
            Application.OpenURL("https://api.twitter.com/oauth/authorize?oauth_token=" + requestToken);

        public static IEnumerator GetAccessToken(string consumerKey, string consumerSecret, string requestToken, string pin, Action<bool, AccessTokenResponse> callback)
        {
            yield return null;
            callback(true, new AccessTokenResponse
            {
                Token = "standin-tw:" + Account,
                TokenSecret = Guid.NewGuid().ToString("N"),
                UserId = Account,
                ScreenName = Account,
                ConsumerToken = consumerKey,
                ConsumerSecret = consumerSecret
            });
        }

        public static IEnumerator PostTweet(string text, string consumerKey, string consumerSecret, AccessTokenResponse response, Action<bool> callback)
        {
            yield return null;
            Debug.Log("[Twitter stand-in] @" + response.ScreenName + " tweets: " + text);
            callback(true);
        }

        public static IEnumerator CheckIfHasFriendWithId(string consumerKey, string consumerSecret, AccessTokenResponse response, string friendId, Action<bool> callback)
        {
            yield return null;
            callback(false);
        }
    }
}
