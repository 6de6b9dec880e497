using Xunit;

// The start: the player program reaches the first screen of a new player, or the lost-connection popup
// when there is no network.
public class StartTests
{
    [Fact]
    public void NewPlayerPassesLoadingIntoTheTutorialGame()
    {
        using var run = new PlayerRun();
        var output = run.Run("wait 30", "screen");
        Assert.Contains("Progress: 50%", output);
        Assert.Contains("Progress: 100%", output);
        Assert.Contains("[GameView]", output);
    }

    [Fact]
    public void PlayerPastTheTutorialReachesHomeWithItsTopBarAndBackStaysThere()
    {
        using var run = new PlayerRun();
        ReturningPlayer.PassTutorial(run);
        var output = run.Run("wait 30", "press DailyLoginView RewardAnim/Buttons/Continue", "wait 3", "back", "wait 2", "screen");
        var screen = output.Substring(output.LastIndexOf("[Top]"));
        Assert.Contains("[Home]", screen);
        Assert.Contains("CoinNumber: ", screen);
        Assert.Contains("EnergyNumber: 5", screen);
        Assert.Contains("StarNumber: 0", screen);
        Assert.DoesNotContain("[ExistPlayerFound]", output);

        // The competitions read back from the cache on this second start are stored again as they came.
        var name = new Jalrarex.Unity.Content.SHA1CacheKeyProvider().GetCacheKey("competitions.json", null);
        using var encrypter = Jalrarex.Encrypting.AesEncrypter.Aes256("CACHE_ENCRYPTION_KEY_PLACEHOLDER");
        using var reader = new System.IO.StreamReader(encrypter.GetInputStream(System.IO.File.OpenRead(System.IO.Path.Combine(run.DataDir, "cache", name))));
        Assert.StartsWith("{", reader.ReadToEnd());
    }

    [Fact]
    public void OfflineStartShowsLostConnection()
    {
        using var run = new PlayerRun { HttpProxy = "http://127.0.0.1:1" };
        var output = run.Run("wait 10", "screen");
        Assert.Contains("[NewLostConnection]", output);
        Assert.Contains("RetryOnly/RetryButton", output);
    }
}
