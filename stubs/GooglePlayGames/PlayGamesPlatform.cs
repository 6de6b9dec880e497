// Stands in for the Google Play Games plugin (GooglePlayGames.PlayGamesPlatform, BasicApi.PlayGamesClientConfiguration)
// as NewEntryPoint, AccountLogin and PlayerProfile call it: the player signs in at once as the account
// $GOOGLE_ACCOUNT (default "player1"), whose display name is the account and whose server auth code is
// "standin-auth:<account>" (the GameSparks server stand-in maps it back to the account).
using System;

namespace GooglePlayGames.BasicApi
{
    public struct PlayGamesClientConfiguration
    {
        public bool RequestServerAuthCode;

        public class Builder
        {
            bool _requestServerAuthCode;
            public Builder RequestServerAuthCode(bool forceRefresh) { _requestServerAuthCode = true; return this; }
            public PlayGamesClientConfiguration Build() => new PlayGamesClientConfiguration { RequestServerAuthCode = _requestServerAuthCode };
        }
    }
}

namespace GooglePlayGames
{
    public class PlayGamesPlatform
    {
        static PlayGamesPlatform _instance;
        BasicApi.PlayGamesClientConfiguration _config;

        public static bool DebugLogEnabled { get; set; }
        public static PlayGamesPlatform Instance => _instance ?? (_instance = new PlayGamesPlatform());

        public static void InitializeInstance(BasicApi.PlayGamesClientConfiguration configuration) { Instance._config = configuration; }
        public static PlayGamesPlatform Activate() => Instance;

        public string GetUserDisplayName() => GoogleAccount.SignedIn ? GoogleAccount.Name : string.Empty;
        public string GetServerAuthCode() => GoogleAccount.SignedIn && _config.RequestServerAuthCode ? GoogleAccount.AuthCode : null;
    }

    // The one Google account of this machine's stand-in phone, shared by Play Games, Social.localUser and the
    // games service plugin.
    internal static class GoogleAccount
    {
        public static string Name
        {
            get
            {
                var name = Environment.GetEnvironmentVariable("GOOGLE_ACCOUNT");
                return string.IsNullOrEmpty(name) ? "player1" : name;
            }
        }
        public static string AuthCode => "standin-auth:" + Name;
        public static bool SignedIn;

        public static void SignIn()
        {
            SignedIn = true;
            UnityEngine.Debug.Log("[Play Games stand-in] signed in as " + Name);
        }
    }
}
