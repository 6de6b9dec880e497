using System.Linq;
using Xunit;

// Friends: two accounts on one machine (one server stand-in folder) become friends, one found by the ID
// the game gives out (its user name); one opens the other's music, then removes the other.
public class FriendsTests
{
    [Fact]
    public void FoundByNameRequestAcceptedOnHomeThenRemovedFromTheProfile()
    {
        using var a = new PlayerRun { Account = "anna" };
        // Passing a's ServerDir makes bert's requests land in the same players folder as anna's.
        using var b = new PlayerRun(a.ServerDir) { Account = "bert" };
        ReturningPlayer.PassTutorial(a);
        ReturningPlayer.PassTutorial(b);
        // The loved track gives bert something to see in FriendsMusic later; the new name "DJ
        // Crash" is what he should see, while he searches by "anna".
        a.Run(ReturningPlayer.LoveATrackAfterAGame.Concat(new[]
        {
            "press Top Header/Button", "wait 3",
            "press NewProfile EditNameButton", "type NewProfile Input-Name DJ Crash", "press NewProfile AcceptChangesButton", "wait 2",
        }).ToArray());

        var sent = b.Run(ReturningPlayer.ToProfile.Concat(new[]
        {
            "press NewProfile AddFriendButton", "wait 2", "type AddFriendPopup TextMeshPro - InputField nobody", "press AddFriendPopup SEARCH-BUTTON",
            "wait 1", "screen", "type AddFriendPopup TextMeshPro - InputField anna", "press AddFriendPopup SEARCH-BUTTON", "wait 1", "screen",
            "press AddFriendConfirm YES-BUTTON", "wait 1", "screen",
        }).ToArray());
        // One piece per screen printed with the popup open: the failed search, the found player,
        // then the sent request.
        var popups = sent.Split("[AddFriendPopup]").Skip(1).ToArray();
        Assert.Contains("Text: Player not found.", popups[0]);
        Assert.Contains("AddFriendText: Add DJ Crash ?", popups[1]); // found by the ID the game gives out
        Assert.Contains("Text: Friend request sent!", popups[2]);

        // Waiting and pressing Continue gets past the daily login view to Home; homes[0] is before
        // accepting and homes[1] after.
        var accepted = a.Run("wait 30", "press DailyLoginView RewardAnim/Buttons/Continue", "wait 2", "screen",
            "press Home BattleArea/Tabs/ChallengeAFriend/AcceptDeclineArea/AcceptButton", "wait 6", "screen");
        var homes = accepted.Split("[Home]").Skip(1).ToArray();
        Assert.Contains("PlayNowText: bert wants to be your friend.", homes[0]);
        Assert.Contains("TitleText: bert is online", homes[1]);
        // Server ids are "u-" plus the account name, so bert's record now lists anna.
        Assert.Contains("u-anna", ReturningPlayer.ServerPlayer(b)["friends"].AsArray().Select(f => (string)f));

        var removed = b.Run(ReturningPlayer.ToProfile.Concat(new[]
        {
            "press NewProfile FriendsButton", "wait 3", "screen",
            "press BattleCarouselView BattleView/Tabs/AddFriendsTab/FriendsContainer/Friend2/ProfileButton", "wait 3", "screen",
            "press FriendsProfile GameStats/FriendsMusic", "wait 3", "screen",
            "press FriendsMusic Content/MyMusicTrack0/FavouriteButton", "wait 1", "screen", "back", "wait 3",
            "press FriendsProfile ProfileArea/DeleteButton", "wait 1", "press DeleteFriendPopup YES-BUTTON", "wait 2",
        }).ToArray());
        Assert.Contains("FriendName: DJ Crash", removed);
        Assert.Contains("Text-NAME: DJ Crash", removed);
        Assert.Contains("Text-ID: ID: anna", removed);
        // Loving a track of the friend's music redraws the friend's one track, not every row of the list.
        var musicRows = removed.Split("[FriendsMusic]").Skip(1).Select(s => s.Split("buttons: ")[1].Split('\n')[0]).ToArray();
        Assert.Equal(musicRows[0], musicRows[1]);
        // Removing from one side empties the friends list on both records.
        Assert.Empty(ReturningPlayer.ServerPlayer(a)["friends"].AsArray());
        Assert.Empty(ReturningPlayer.ServerPlayer(b)["friends"].AsArray());
    }

    [Fact]
    public void DeclinedOnHomeTheRequestIsGoneAndNobodyIsAFriend()
    {
        using var a = new PlayerRun { Account = "cleo" };
        using var b = new PlayerRun(a.ServerDir) { Account = "dan" };
        ReturningPlayer.PassTutorial(a);
        ReturningPlayer.PassTutorial(b);
        b.Run(ReturningPlayer.ToProfile.Concat(new[]
        {
            "press NewProfile AddFriendButton", "wait 2", "type AddFriendPopup TextMeshPro - InputField cleo", "press AddFriendPopup SEARCH-BUTTON",
            "wait 1", "press AddFriendConfirm YES-BUTTON", "wait 1",
        }).ToArray());

        // Cleo's Home is shown before and after pressing Decline.
        var declined = a.Run("wait 30", "press DailyLoginView RewardAnim/Buttons/Continue", "wait 2", "screen",
            "press Home BattleArea/Tabs/ChallengeAFriend/AcceptDeclineArea/DeclineButton", "wait 6", "screen");
        Assert.Contains("dan wants to be your friend.", declined);
        // The last Home screen no longer offers the request.
        Assert.DoesNotContain("wants to be your friend.", declined.Split("[Home]").Last());
        // A decline leaves no pending request and makes nobody a friend.
        Assert.Empty(ReturningPlayer.ServerPlayer(a)["friendRequests"].AsArray());
        Assert.Empty(ReturningPlayer.ServerPlayer(a)["friends"].AsArray());
        Assert.Empty(ReturningPlayer.ServerPlayer(b)["friends"].AsArray());
    }
}
