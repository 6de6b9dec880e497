// Stands in for UnityEngine.Social and UnityEngine.SocialPlatforms.ILocalUser as NewEntryPoint calls them
// (Social.localUser.Authenticate): with Play Games as the platform, it signs in at once as $GOOGLE_ACCOUNT and calls
// back with success.
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        void Authenticate(Action<bool, string> callback);
    }
}

namespace UnityEngine
{
    public static class Social
    {
        sealed class PlayGamesLocalUser : ILocalUser
        {
            public void Authenticate(Action<bool, string> callback)
            {
                GooglePlayGames.GoogleAccount.SignIn();
                callback?.Invoke(true, string.Empty);
            }
        }

        static readonly ILocalUser _localUser = new PlayGamesLocalUser();

        public static ILocalUser localUser => _localUser;
    }
}
