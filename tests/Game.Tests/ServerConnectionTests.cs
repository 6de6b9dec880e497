using System;
using MELLENIA.BackendConnection;
using MELLENIA.Cache;
using MELLENIA.Callbacks;
using MELLENIA.Constants;
using MELLENIA.PlayerProfile;
using UnityEngine;
using Xunit;

// The game's ServerConnection against the GameSparks server stand-in (one new account in its own folders): the login,
// the configs and the player's client data come back in the shapes the game's handlers parse.
public class ServerConnectionTests : IDisposable
{
    readonly InProcessGame game = new InProcessGame();

    public void Dispose() => game.Dispose();

    static T Wait<T>(ref T result) where T : class => InProcessGame.Wait(ref result);

    [Fact]
    public void LoginAndConfigsReturnWhatTheHandlersParse()
    {
        var server = ServerConnection.Instance;
        IOperationResult<PlayerProfileData> login = null;
        server.SendGooglePlayLogin("Tester", "standin-auth:tester", r => login = r);
        Assert.True(Wait(ref login).Success);
        Assert.Equal(server.GamesparkUserId, login.Result.userId);
        Assert.False(string.IsNullOrEmpty(login.Result.scriptData.userName));
        Assert.False(string.IsNullOrEmpty(login.Result.scriptData.pwd));
        Assert.NotNull(login.Result.scriptData.pushNoteSettings);

        IOperationResult<AppContantsData> settings = null;
        server.SendGetConstantsRequest(r => settings = r);
        Assert.Equal("guiSkin_default_android", Wait(ref settings).Result.scriptData.settings.GUISkinShortCodeAndroid);

        IOperationResult<ContentProviderData> content = null;
        server.SendContentDataRequest(r => content = r);
        var starter = Wait(ref content).Result.scriptData.bundles.Find(b => b.bundleId == "01_starter_pack");
        Assert.NotEmpty(starter.level1.tracks);

        // The client data the game stores comes back on the next profile request.
        object sent = null;
        server.SendProfileData(new ClientData { UserId = server.GamesparkUserId, DisplayName = "Tester" }, (ok, r) => sent = ok);
        Assert.Equal(true, Wait(ref sent));
        IOperationResult<PlayerProfileData> profile = null;
        server.SendProfileRequest(r => profile = r);
        Assert.Equal("Tester", Wait(ref profile).Result.scriptData.GetClientData().DisplayName);
    }
}
