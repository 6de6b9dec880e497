/*
 * Loads and shows leaderboards for one music bundle: the player's own rank, the top three, a
 * window of ranks near the player, and friends' ranks. UpdateGui and the playlist button both
 * start the same three server requests. Each response pushes its own keyed partial update ("data",
 * "Top3List", "friends") to the view. The own-rank, window and top-three requests are wrapped by
 * IfCurrentRequest, so their responses from an earlier bundle selection are ignored.
 * currentBundleId, PlayerRank and the two lists are shared state written by these asynchronous
 * callbacks.
 */
using System.Collections.Generic;
using System.Linq;
using MELLENIA;
using MELLENIA.GUI;
using MELLENIA.Cache;
using MELLENIA.BackendConnection;
using MELLENIA.PlayerProfile;
using MELLENIA.Utils;

public class MyChartsController : GuiBaseController
{
    #region methods
    /// <summary>
    /// Cleared when a new lookup starts and filled by UpdateLeaderboardData, which replaces the
    /// reference with a rank-sorted copy on each response.
    /// </summary>
    private List<LeaderboardEntry> currentLeaderboard;
    private List<LeaderboardEntry> Top3List;

    private string currentBundleId;

    /// <summary>
    /// Rank from the player's own lookup, set to 0 when that lookup returns no row; handed to
    /// MyChartsView.CenterPlayer after each window update.
    /// </summary>
    private long PlayerRank;

    /// <summary>
    /// Counter that each SearchMyPosition bumps; IfCurrentRequest compares against it to discard
    /// responses from older lookups.
    /// </summary>
    private int leaderboardRequestId;

    public MyChartsController()
    {
    }

    public override void OnInit()
    {
        currentLeaderboard = new List<LeaderboardEntry>(25);
        Top3List = new List<LeaderboardEntry>(3);
    }

    public override void OnGuiShown(Dictionary<string, object> param = null)
    {
        if (param != null && param.ContainsKey("bundleId"))
        {
            UpdateGui(param);
        }
        else
        {
            UpdateGui();
        }
    }

    public override void OnGuiHidden()
    {
    }

    public override void UpdateGui(Dictionary<string, object> param = null)
    {
        var updateParam = new Dictionary<string, object>();

        List<MusicBundle> bundles = MELLENIA.Cache.MELLENIAContentProvider.Instance.GetBundlesWithCategories();

        updateParam.Add("bundles", bundles);

        // An explicit bundleId takes priority; otherwise the first bundle is used, so the bundle
        // list must not be empty in that case.
        if (param != null && param.ContainsKey("bundleId"))
        {
            currentBundleId = (string)param["bundleId"];
            updateParam.Add("bundleId", param["bundleId"]);
        }
        else
        {
            currentBundleId = bundles[0].bundleId;
            updateParam.Add("bundleId", bundles[0].bundleId);
        }

        // SearchMyPosition must run first because it bumps leaderboardRequestId and GetTop3's
        // guard captures the id afterwards; in the reverse order the top-three response would
        // count as stale and be dropped.
        SearchMyPosition(currentBundleId);
        GetTop3(currentBundleId);
        SendFriendsLBRequest(currentBundleId);
        
        _view.UpdateGui(updateParam);
    }

    private void UpdateLeaderboard()
    {
        currentLeaderboard.Clear();

        // Used when the player is in the top three or has no rank: asks for rows starting at 3,
        // with 22 (25 - 3) as the second argument.
        ServerConnection.Instance.LoadLeaderBoardData(3, 25 - 3, false, currentBundleId,
            IfCurrentRequest(new MELLENIA.Callbacks.ResultCallback(UpdateLeaderboardData)));
    }

    private void SearchMyPosition(string bundleID)
    {
        currentLeaderboard.Clear();

        ++leaderboardRequestId;
        ServerConnection.Instance.LoadOnlyMeLeaderBoardData(bundleID, IfCurrentRequest(new MELLENIA.Callbacks.ResultCallback(DetermineFullRequest)));
    }

    private MELLENIA.Callbacks.ResultCallback IfCurrentRequest(MELLENIA.Callbacks.ResultCallback callback)
    {
        // The id is captured when the callback is wrapped, and the wrapper forwards only if no
        // newer SearchMyPosition has run. For example, a request made under id 4 is discarded if
        // the user picks another bundle (id 5) before it returns.
        int requestId = leaderboardRequestId;
        return new MELLENIA.Callbacks.ResultCallback((sender, success, result) =>
        {
            if (requestId == leaderboardRequestId)
            { callback(sender, success, result); }
        });
    }

    private void DetermineFullRequest(object sender, bool success, object result)
    {
        if (!success)
        { return; }

        List<LeaderboardEntry> list = result as List<LeaderboardEntry>;
        if(list != null && list.Count > 0)
        {
            PlayerRank = list[0].Rank;

            UnityEngine.Debug.Log("Player Rank = " + list[0].Rank);

            if(list[0].Rank < 3)                                                          // Player is on top3. Send regular request
            {
                UpdateLeaderboard();
                
            }
            else if(list[0].Rank != 0)
            {
                int from;

                // Ranks below 19 start the window at 3, right after the top three; higher ranks
                // start 15 above the player, so rank 40 gives from = 25. Both formulas give 3 at
                // rank 18 (18 - 15 = 3), so from never falls below 3.
                if(list[0].Rank < 19)
                {
                    from = 3;
                }
                else
                {
                    from = (int)list[0].Rank - 15;
                }
                var to = 25;

                currentLeaderboard.Clear();

                ServerConnection.Instance.LoadLeaderBoardData(from, to, false, currentBundleId, 
                    IfCurrentRequest(new MELLENIA.Callbacks.ResultCallback(UpdateLeaderboardData)));
            }
        }
        else
        {
            // A failed cast or an empty list means the player has no rank, so the default window
            // is loaded and PlayerRank becomes 0; an unsuccessful response has already returned
            // above.
            UpdateLeaderboard();
            PlayerRank = 0;
        }
    }

    private void GetTop3(string BundleID)
    {
        Top3List.Clear();

        ServerConnection.Instance.LoadLeaderBoardData(0, 3, false, currentBundleId,
            IfCurrentRequest(new MELLENIA.Callbacks.ResultCallback(UpdateTop3Data)));
    }

    private void UpdateLeaderboardData(object sender, bool success, object result)
    {
        if (!success)
        { return; }
        
        List<LeaderboardEntry> list = result as List<LeaderboardEntry>;
        // Rows are appended and then sorted by Rank into a new list, so the view gets them in rank
        // order whatever order the server uses.
        currentLeaderboard.AddRange(list);
        
        currentLeaderboard = currentLeaderboard.OrderBy(x => x.Rank).ToList();
        
        var updateParam = new Dictionary<string, object>();
        updateParam.Add("data", currentLeaderboard);
        _view.UpdateGui(updateParam);

        // Centering uses PlayerRank from the latest own-rank lookup, which is 0 when the player
        // was not found.
        StartCoroutine((_view as MyChartsView).CenterPlayer(PlayerRank));
    }

    private void UpdateTop3Data(object sender, bool success, object result)
    {
        if (!success)
        { return; }

        List<LeaderboardEntry> list = result as List<LeaderboardEntry>;
        Top3List.AddRange(list);

        Top3List = Top3List.OrderBy(x => x.Rank).ToList();

        var updateParam = new Dictionary<string, object>();
        updateParam.Add("Top3List", Top3List);
        _view.UpdateGui(updateParam);

   
    }

    private void SendFriendsLBRequest(string bundleID)
    {
        currentBundleId = bundleID;

        // Friend ids are read from the local profile at the moment the request is sent.
        List<string> friendIds = PlayerProfile.Instance.Friends.Select(f => f.UserId).ToList();

        ServerConnection.Instance.LoadMELeaderBoardData(true, bundleID, new MELLENIA.Callbacks.ResultCallback(OnFriendsDataLoaded), false, friendIds);
    }

    private void OnFriendsDataLoaded(object sender, bool success, object result)
    {
        if (!success)
        { return; }

        List<LeaderboardEntry> list = result as List<LeaderboardEntry>;

        list = list.OrderBy(x => x.Rank).ToList();

        var updateParam = new Dictionary<string, object>();
        updateParam.Add("friends", list);
        _view.UpdateGui(updateParam);
    }

    #endregion

    #region event subscription

    public override void SubscribeViewEvents()
    {
        (_view as MyChartsView).EvPlaylistButtonPressed += OnPlaylistButtonPressed;
    }

    public override void UnsubscribeViewEvents()
    {
        (_view as MyChartsView).EvPlaylistButtonPressed -= OnPlaylistButtonPressed;
    }

    private void OnPlaylistButtonPressed(string bundleId)
    {
        // Runs the same three requests as UpdateGui, in the same order for the same reason, but
        // the bundle list is not sent to the view again.
        currentBundleId = bundleId;
        
        SearchMyPosition(currentBundleId);
        GetTop3(currentBundleId);
        SendFriendsLBRequest(currentBundleId);
    }

    private void OnBackButtonPressed()
    {
        GUISystem.Instance.NavigateBack();
    }

    #endregion

    #region app events
    public override void SubscribeAppEvents()
    {
    }

    public override void UnsubscribeAppEvents()
    {
    }
    #endregion
}
