using System.Linq;
using System.Text.Json.Nodes;
using Xunit;

// My Music: tracks loved on the results of a game are listed, favourites first, and one is deleted;
// the list is kept in the client data on the server stand-in.
public class MyMusicTests
{
    [Fact]
    public void LovedAfterAGameListedFavouriteFirstAndDeleted()
    {
        using var run = new PlayerRun();
        ReturningPlayer.PassTutorial(run);
        var output = run.Run(ReturningPlayer.LoveATrackAfterAGame.Concat(new[]
        {
            "press ResultsAnswers AnswersSubview/Content/ResultsTrack2/PlusButton", "wait 1",
            "press Top Footer/MyMusicButton", "wait 3", "screen",
            "press MyMusic Content/MyMusicTrack1/FavouriteButton", "wait 1", "screen",
            "press MyMusic Content/MyMusicTrack1/DeleteButton", "wait 1", "press ConfirmDeleteTrack YES-BUTTON", "wait 2", "screen",
        }).ToArray());

        var lists = output.Split("[MyMusic]").Skip(1)
            .Select(s => s.Split('[')[0].Split('\n').Where(l => l.StartsWith("  SongTitle: ")).ToArray()).ToArray();
        Assert.Equal(2, lists[0].Length);
        Assert.Equal(new[] { lists[0][1], lists[0][0] }, lists[1]);
        Assert.Equal(new[] { lists[0][1] }, lists[2]);
        var clientData = JsonNode.Parse((string)ReturningPlayer.ServerPlayer(run)["scriptData"]["clientData"]);
        var tracks = clientData["myMusicTracks"].AsArray();
        Assert.Single(tracks);
        Assert.True((bool)tracks[0]["isFavorite"]);

        // A saved track that its pack no longer holds keeps its row hidden.
        var missing = tracks[0].DeepClone();
        missing["code"] = "no_such_track";
        missing["uniqueId"] = "no_such_track";
        tracks.Add(missing);
        var player = ReturningPlayer.ServerPlayer(run);
        player["scriptData"]["clientData"] = clientData.ToJsonString();
        System.IO.File.WriteAllText(System.IO.Path.Combine(run.ServerDir, "players", "u-" + run.Account + ".json"), player.ToJsonString());
        output = run.Run("wait 30", "press Top Footer/MyMusicButton", "wait 3", "screen");
        var screen = output.Split("[MyMusic]").Last();
        Assert.Contains(lists[2][0], screen);
        Assert.DoesNotContain("Content/MyMusicTrack1/", screen);
    }
}
