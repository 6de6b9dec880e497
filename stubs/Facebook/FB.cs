// Stands in for the Facebook SDK (Facebook.Unity) as FacebookModule, SocialProvider and ServerConnection call it:
// Init succeeds; login succeeds as a stand-in account with no friends, named $FACEBOOK_ACCOUNT, else $GOOGLE_ACCOUNT,
// else "player1", with access token "standin-fb:<account>"; Graph calls answer plain JSON built from that account
// (me, friend lists: empty, photo upload and photo info); app requests, shares and invites succeed and are logged.
// Callbacks come on a later frame. As the SDK keeps its session on the device, a login lasts across restarts (its
// permissions kept in a file in persistentDataPath) until LogOut.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using StandIns;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void InitDelegate();
    public delegate void HideUnityDelegate(bool isUnityShown);
    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum HttpMethod { GET, POST, DELETE }
    public enum ShareDialogMode { AUTOMATIC, NATIVE, WEB, FEED }

    public interface IResult
    {
        string Error { get; }
        IDictionary<string, object> ResultDictionary { get; }
        string RawResult { get; }
        bool Cancelled { get; }
    }
    public interface IGraphResult : IResult { }
    public interface ILoginResult : IResult { }
    public interface IAppRequestResult : IResult { }
    public interface IShareResult : IResult { }
    public interface IAppInviteResult : IResult { }
    public interface IGroupJoinResult : IResult { }

    public class AccessToken
    {
        public static AccessToken CurrentAccessToken { get; internal set; }
        public string TokenString { get; internal set; }
        public string UserId { get; internal set; }
        public IEnumerable<string> Permissions { get; internal set; }
    }

    public static class FB
    {
        sealed class Result : IGraphResult, ILoginResult, IAppRequestResult, IShareResult, IAppInviteResult, IGroupJoinResult
        {
            public Result(JObject body, string error = null)
            {
                RawResult = body.ToString(Formatting.None);
                ResultDictionary = MiniJSON.Json.Deserialize(RawResult) as Dictionary<string, object>;
                Error = error;
            }
            public string Error { get; }
            public IDictionary<string, object> ResultDictionary { get; }
            public string RawResult { get; }
            /// <summary>
            /// Always false, because no dialog is shown here; in the SDK, a user closing the login
            /// or share dialog gives a cancelled result.
            /// </summary>
            public bool Cancelled => false;
        }

        static readonly Dictionary<string, string> _photos = new Dictionary<string, string>();
        static int _posts;

        public static bool IsInitialized { get; private set; }
        public static bool IsLoggedIn => AccessToken.CurrentAccessToken != null;
        /// <summary>
        /// This is a fixed value here; the SDK reports the Graph API version that its build
        /// targets.
        /// </summary>
        public static string GraphApiVersion => "v3.1";

        static string Account
        {
            get
            {
                var name = Environment.GetEnvironmentVariable("FACEBOOK_ACCOUNT");
                if (string.IsNullOrEmpty(name)) name = Environment.GetEnvironmentVariable("GOOGLE_ACCOUNT");
                return string.IsNullOrEmpty(name) ? "player1" : name;
            }
        }

        // A stable numeric id for the account, as Facebook user ids are numeric strings.
        static string AccountId
        {
            get
            {
                ulong hash = 14695981039346656037UL;
                foreach (var c in Account) hash = (hash ^ c) * 1099511628211UL;
                return (100000000000000UL + hash % 900000000000000UL).ToString();
            }
        }

        static void Later<T>(FacebookDelegate<T> callback, Result result) where T : IResult
        {
            ServicePump.Later(1, () => callback?.Invoke((T)(IResult)result));
        }

        static string NextId() => AccountId + "_" + (++_posts);

        static string SessionFile => System.IO.Path.Combine(Application.persistentDataPath, "facebook-standin-session.txt");

        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null)
        {
            IsInitialized = true;
            if (System.IO.File.Exists(SessionFile))
                AccessToken.CurrentAccessToken = new AccessToken
                {
                    TokenString = "standin-fb:" + Account, UserId = AccountId,
                    Permissions = System.IO.File.ReadAllText(SessionFile).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries),
                };
            ServicePump.Later(1, () => onInitComplete?.Invoke());
        }

        public static void ActivateApp() => Debug.Log("[Facebook stand-in] app activated");

        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null) => LogIn(permissions, callback);
        public static void LogInWithPublishPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null) => LogIn(permissions, callback);

        static void LogIn(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            var granted = new List<string>(AccessToken.CurrentAccessToken?.Permissions ?? Enumerable.Empty<string>());
            granted.AddRange((permissions ?? Enumerable.Empty<string>()).Where(p => !granted.Contains(p)));
            var token = new AccessToken { TokenString = "standin-fb:" + Account, UserId = AccountId, Permissions = granted };
            AccessToken.CurrentAccessToken = token;
            System.IO.File.WriteAllText(SessionFile, string.Join(",", granted));
            Debug.Log("[Facebook stand-in] logged in as " + Account + " (" + string.Join(", ", granted) + ")");
            Later(callback, new Result(new JObject
            {
                ["access_token"] = token.TokenString,
                ["user_id"] = token.UserId,
                ["granted_permissions"] = new JArray(granted)
            }));
        }

        public static void LogOut()
        {
            AccessToken.CurrentAccessToken = null;
            System.IO.File.Delete(SessionFile);
            Debug.Log("[Facebook stand-in] logged out");
        }

        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, WWWForm formData = null)
        {
            Debug.Log("[Facebook stand-in] graph " + method + " " + query);
            Later(callback, Graph(query, method, formData));
        }

        static Result Graph(string query, HttpMethod method, WWWForm formData)
        {
            if (!IsLoggedIn)
                return Error("An active access token must be used to query information about the current user.", 2500);
            var q = query.Split(new[] { '?' }, 2);
            var path = q[0].Trim('/');
            var fields = new List<string>();
            if (q.Length > 1)
                foreach (var arg in q[1].Split('&'))
                    if (arg.StartsWith("fields=")) fields.AddRange(arg.Substring(7).Split(','));

            if (method == HttpMethod.GET && path == "me")
            {
                var me = new JObject();
                // Only id, name, email and picture are filled in, and email is given even without
                // the email permission; the Graph API returns other valid fields such as
                // first_name and leaves out email unless that permission is granted.
                foreach (var field in fields.Count > 0 ? fields : new List<string> { "id", "name" })
                {
                    if (field == "id") me["id"] = AccountId;
                    else if (field == "name") me["name"] = Account;
                    else if (field == "email") me["email"] = Account + "@example.com";
                    else if (field == "picture") me["picture"] = new JObject { ["data"] = new JObject { ["is_silhouette"] = true, ["url"] = "https://graph.facebook.com/" + AccountId + "/picture" } };
                }
                return new Result(me);
            }
            if (method == HttpMethod.GET && (path == "me/friends" || path == "me/invitable_friends" || path == "me/taggable_friends"))
                return new Result(new JObject { ["data"] = new JArray(), ["summary"] = new JObject { ["total_count"] = 0 } });
            if (method == HttpMethod.POST && path == "me/photos")
            {
                // formData is not read, so any POST to me/photos succeeds, while the Graph API
                // needs an image in the upload.
                var id = NextId();
                _photos[id] = Account;
                return new Result(new JObject { ["id"] = id, ["post_id"] = id });
            }
            // A stored photo answers with one image of zero width and height, where the Graph API
            // gives the image's real sizes.
            if (method == HttpMethod.GET && _photos.ContainsKey(path))
                return new Result(new JObject
                {
                    ["id"] = path,
                    ["images"] = new JArray { new JObject { ["height"] = 0, ["width"] = 0, ["source"] = "https://graph.facebook.com/" + path + "/picture" } }
                });
            return Error("Unsupported " + method.ToString().ToLowerInvariant() + " request: " + query, 100);
        }

        static Result Error(string message, int code) =>
            new Result(new JObject { ["error"] = new JObject { ["message"] = message, ["type"] = "GraphMethodException", ["code"] = code } }, message);

        public static void AppRequest(string message, IEnumerable<string> to = null, int? maxRecipients = null, string title = "", FacebookDelegate<IAppRequestResult> callback = null)
        {
            // maxRecipients is ignored and no dialog opens, so the result only echoes to; the SDK
            // opens a dialog for the user to send the request.
            var recipients = new JArray((to ?? Enumerable.Empty<string>()).ToArray());
            Debug.Log("[Facebook stand-in] app request \"" + title + "\": \"" + message + "\" to " + recipients.ToString(Formatting.None));
            Later(callback, new Result(new JObject { ["request"] = NextId(), ["to"] = recipients }));
        }

        public static void ShareLink(Uri contentURL = null, string contentTitle = "", string contentDescription = "", Uri photoURL = null, FacebookDelegate<IShareResult> callback = null)
        {
            Debug.Log("[Facebook stand-in] share link " + contentURL);
            Later(callback, new Result(new JObject { ["postId"] = NextId() }));
        }

        public static void FeedShare(string toId = "", Uri link = null, string linkName = "", string linkCaption = "", string linkDescription = "", Uri picture = null, string mediaSource = "", FacebookDelegate<IShareResult> callback = null)
        {
            Debug.Log("[Facebook stand-in] feed share \"" + linkName + "\" " + link + " picture " + picture);
            Later(callback, new Result(new JObject { ["postId"] = NextId() }));
        }

        public static class Mobile
        {
            /// <summary>
            /// This value is only stored and nothing here reads it, whereas the SDK uses it to
            /// choose the share dialog.
            /// </summary>
            public static ShareDialogMode ShareDialogMode { get; set; }

            public static void AppInvite(Uri appLinkUrl, Uri previewImageUrl = null, FacebookDelegate<IAppInviteResult> callback = null)
            {
                Debug.Log("[Facebook stand-in] app invite " + appLinkUrl);
                Later(callback, new Result(new JObject { ["didComplete"] = true }));
            }
        }
    }
}
