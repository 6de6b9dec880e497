/*
 * Drives a charts screen with a horizontal strip of playlist covers and two leaderboard tabs,
 * global and friends. OnInit builds fixed pools of playlist and player widgets once and hides them
 * all. UpdateGui then fills or hides pool slots from whichever keys the parameter dictionary
 * carries. Pressing a cover, or passing a "bundleId", starts a coroutine that enlarges that cover,
 * swaps the blurred background art and tweens the strip to bring the cover into view. CenterPlayer
 * and CenterFriendsPlayer scroll a leaderboard list to a given rank once layout has settled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using GameSparks.Core;
using UnityEngine;
using UnityEngine.UI;
using MELLENIA.Cache;
using MELLENIA.PlayerProfile;
using MELLENIA.Utils;

public class MyChartsView : MELLENIA.GUI.GuiBaseView
{
    /// <summary>
    /// Size of the playlist pool built in OnInit; UpdateGui shows no more bundles than this.
    /// </summary>
    private const int MaxNumOfPlaylists = 128;

    /// <summary>
    /// Size of each leaderboard pool, global and friends; entries past this count are not shown.
    /// </summary>
    private const int MaxNumOfPlayers = 25;

    private const int RequestedItemsNum = 15;

    /// <summary>
    /// Name given to each pooled playlist; Init later looks up each widget's container by this same
    /// name, so both uses must stay in step.
    /// </summary>
    private const string PlaylistNameFormat = "MyChartsPlaylist{0}";

    private const string PlayerNameFormat = "MyChartsPlayer{0}";

    public MyChartsPlaylist playlistPrefab;
    public MyChartsPlayer playerPrefab;

    private UIContainer ScrollContainer;

    private UIContainer playlistContainer;

    private UIContainer globalContainer;

    private UIContainer globalPlayersScrollContainer;

    private UIContainer globalPlayersContainer;

    private UIContainer friendsContainer;

    private UIContainer friendPlayersScrollContainer;

    private UIContainer friendPlayersContainer;

    private UIButton buttonGlobal;

    private UIButton buttonFriends;

    private UIImage imageGlobalTopCol;

    private UIImage imageGlobalBotCol;

    private UIImage imageFriendsTopCol;

    private UIImage imageFriendsBotCol;

    private UITextbox NoLBData;

    /// <summary>
    /// Pooled widgets, created once in OnInit and reused on each update by showing or hiding slots.
    /// </summary>
    private MyChartsPlaylist[] playlists;

    private MyChartsPlayer[] globalPlayers;

    private MyChartsPlayer[] friendPlayers;

    /// <summary>
    /// Stored as struct fields, not properties, so the assignments in OnInit write straight into
    /// these values and not into copies.
    /// </summary>
    private TopPlayers Pos1;
    private TopPlayers Pos2;
    private TopPlayers Pos3;

    private ScrollRect ScrollCharts;

    private RectTransform ChartsMaskTransform;

    private ScrollRect globalScrollRect;

    private RectTransform globalVPRect;

    private ScrollRect friendsScrollRect;

    private RectTransform friendsVPRect;

    private UIImage BlurPackArt;

    /// <summary>
    /// Anchored positions recorded in OnInit; the Center coroutines restore the player lists to
    /// these when no scrolling is needed.
    /// </summary>
    private Vector2 globalPlayerContainerDefault;

    private Vector2 friendPlayerContainerDefault;

    private Vector2 playlistContainerDefault;

    /// <summary>
    /// Channels are written as 0–255 values divided by 255, as Unity Color expects 0–1 floats.
    /// </summary>
    private Color DefaultCol = new Color(0f, 148f / 255f, 1f);
    private Color DefaultTopCol = new Color(37f / 255f, 183f / 255f, 226f / 255f);
    private Color DefaultBotCol = new Color(64 / 255f, 86f / 255f, 217f / 255f);

    private Color SelectedCol = new Color(1f, 166f / 255f, 0f);
    private Color SelectedTopCol = new Color(1f, 182f/255f, 37f/255f);
    private Color SelectedBotCol = new Color(1f, 127f / 255f, 0f);

    public event Action<string> EvPlaylistButtonPressed;

    /// <summary>
    /// Order matters for each pool: every instance is created, named and parented first, the
    /// container's Initialise runs after that, and only then is each instance's Init called with
    /// the same formatted name.
    /// </summary>
    public override void OnInit()
    {
        container = GetComponent<UIContainer>();
        container.Initialise();

        BlurPackArt = container.GetElement<UIImage>("PackArtBG");

        ScrollContainer = container.GetContainer("Scroll View");
        ChartsMaskTransform = ScrollContainer.GetContainer("Viewport").GetComponent<RectTransform>();
        ScrollCharts = ScrollContainer.GetComponent<ScrollRect>();
        playlistContainer = ScrollContainer.GetContainer("Viewport").GetContainer("Playlists");
        playlistContainerDefault = playlistContainer.GetComponent<RectTransform>().anchoredPosition;

        playlists = new MyChartsPlaylist[MaxNumOfPlaylists];
        for (int i = 0; i < MaxNumOfPlaylists; ++i)
        {
            MyChartsPlaylist playist = Instantiate(playlistPrefab);
            playist.name = string.Format(PlaylistNameFormat, i);
            // SetParent keeps the world transform by default, which can change the local scale
            // under a scaled canvas, so the scale is set back to one.
            playist.transform.SetParent(playlistContainer.transform);
            playist.transform.localScale = Vector3.one;
            playist.EvCoverButtonPressed += OnPlaylistButtonPressed;
            playlists[i] = playist;
        }
        // Runs only after all 128 covers are in place, so the Init calls below find each child by
        // name.
        playlistContainer.Initialise();
        for (int i = 0; i < MaxNumOfPlaylists; ++i)
        {
            playlists[i].Init(playlistContainer, string.Format(PlaylistNameFormat, i));
            playlists[i].Hide();
        }

        globalContainer = container.GetContainer("Global");

        NoLBData = globalContainer.GetElement<UITextbox>("NoLBData");

        // Each of the three podium slots resolves the same child names inside its own Pos
        // container.
        Pos1.container = globalContainer.GetContainer("Pos1");
        Pos1.Name = Pos1.container.GetElement<UITextbox>("FriendName");
        Pos1.Score = Pos1.container.GetElement<UITextbox>("score");
        Pos1.Number = Pos1.container.GetElement<UITextbox>("NUMBER");
        Pos1.Picture = Pos1.container.GetElement<UIImage>("FriendProfilePic");

        Pos2.container = globalContainer.GetContainer("Pos2");
        Pos2.Name = Pos2.container.GetElement<UITextbox>("FriendName");
        Pos2.Score = Pos2.container.GetElement<UITextbox>("score");
        Pos2.Number = Pos2.container.GetElement<UITextbox>("NUMBER");
        Pos2.Picture = Pos2.container.GetElement<UIImage>("FriendProfilePic");

        Pos3.container = globalContainer.GetContainer("Pos3");
        Pos3.Name = Pos3.container.GetElement<UITextbox>("FriendName");
        Pos3.Score = Pos3.container.GetElement<UITextbox>("score");
        Pos3.Number = Pos3.container.GetElement<UITextbox>("NUMBER");
        Pos3.Picture = Pos3.container.GetElement<UIImage>("FriendProfilePic");

        globalPlayersScrollContainer = globalContainer.GetContainer("Player Scroll View");
        globalVPRect = globalPlayersScrollContainer.GetContainer("Viewport").GetComponent<RectTransform>();
        globalScrollRect = globalPlayersScrollContainer.GetComponent<ScrollRect>();
        globalPlayersContainer = globalPlayersScrollContainer.GetContainer("Viewport").GetContainer("Players");
        globalPlayerContainerDefault = globalPlayersContainer.GetComponent<RectTransform>().anchoredPosition;

        globalPlayers = new MyChartsPlayer[MaxNumOfPlayers];
        for (int i = 0; i < MaxNumOfPlayers; ++i)
        {
            MyChartsPlayer player = Instantiate(playerPrefab);
            player.name = string.Format(PlayerNameFormat, i);
            player.transform.SetParent(globalPlayersContainer.transform);
            player.transform.localScale = Vector3.one;
            globalPlayers[i] = player;
        }
        globalPlayersContainer.Initialise();
        for (int i = 0; i < MaxNumOfPlayers; ++i)
        {
            globalPlayers[i].Init(globalPlayersContainer, string.Format(PlayerNameFormat, i));
            globalPlayers[i].Hide();
        }

        friendsContainer = container.GetContainer("Friends");
        friendPlayersScrollContainer = friendsContainer.GetContainer("Player Scroll View");
        friendsVPRect = friendPlayersScrollContainer.GetContainer("Viewport").GetComponent<RectTransform>();
        friendsScrollRect = friendPlayersScrollContainer.GetComponent<ScrollRect>();
        friendPlayersContainer = friendPlayersScrollContainer.GetContainer("Viewport").GetContainer("Players");
        friendPlayerContainerDefault = friendPlayersContainer.GetComponent<RectTransform>().anchoredPosition;

        friendPlayers = new MyChartsPlayer[MaxNumOfPlayers];
        for (int i = 0; i < MaxNumOfPlayers; ++i)
        {
            MyChartsPlayer player = Instantiate(playerPrefab);
            player.name = string.Format(PlayerNameFormat, i);
            player.transform.SetParent(friendPlayersContainer.transform);
            player.transform.localScale = Vector3.one;
            friendPlayers[i] = player;
        }
        friendPlayersContainer.Initialise();
        for (int i = 0; i < MaxNumOfPlayers; ++i)
        {
            friendPlayers[i].Init(friendPlayersContainer, string.Format(PlayerNameFormat, i));
            friendPlayers[i].Hide();
        }

        buttonGlobal = container.GetElement<UIButton>("GlobalButton");
        buttonGlobal.AddListener(OnGlobalButtonPressed);
        imageGlobalTopCol = container.GetElement<UIImage>("GlobalTopCol");
        imageGlobalBotCol = container.GetElement<UIImage>("GlobalBotCol");
        buttonFriends = container.GetElement<UIButton>("FriendsButton");
        buttonFriends.AddListener(OnFriendsButtonPressed);
        imageFriendsTopCol = container.GetElement<UIImage>("FriendsTopCol");
        imageFriendsBotCol = container.GetElement<UIImage>("FriendsBotCol");
    }

    /// <summary>
    /// If OnInit has not yet set the container, this only activates the GameObject and skips the
    /// tab and animation setup.
    /// </summary>
    public override void ShowGui(Dictionary<string, object> param = null)
    {
        if (container == null)
        {
            gameObject.SetActive(true);
            return;
        }

        container.Show();
        // Each time the screen opens it starts on the global tab.
        globalContainer.Show();
        friendsContainer.Hide();

        DefaultStartUpAnim();
    }

    public override void HideGui()
    {
        DefaultCloseDownAnim();
    }

    /// <summary>
    /// Each recognised key is handled on its own, so a caller can refresh just one section; a key
    /// that is absent leaves that section as it was.
    /// </summary>
    public override void UpdateGui(Dictionary<string, object> param = null)
    {
        if (param != null && param.ContainsKey("bundles"))
        {
            List<MusicBundle> bundles = param["bundles"] as List<MusicBundle>;

            int i = 0;
            // The first loop fills slots up to the smaller of the pool size and the list length,
            // and the second hides the rest; with 5 bundles, slots 0–4 are shown and 5–127 are
            // hidden.
            for (int iMax = Mathf.Min(MaxNumOfPlaylists, bundles.Count); i < iMax; ++i)
            {
                playlists[i].SetData(bundles[i]);
                playlists[i].Show();
            }

            for (int iMax = MaxNumOfPlaylists; i < iMax; ++i)
            {
                playlists[i].Hide();
            }
        }

        if (param != null && param.ContainsKey("data"))
        {
            List<MELLENIA.PlayerProfile.LeaderboardEntry> playerData = param["data"] as List<MELLENIA.PlayerProfile.LeaderboardEntry>;

            int i = 0;
            for (int iMax = Mathf.Min(MaxNumOfPlayers, playerData.Count); i < iMax; ++i)
            {
                globalPlayers[i].SetData(playerData[i]);
                globalPlayers[i].Show();
            }

            for (int iMax = MaxNumOfPlayers; i < iMax; ++i)
            {
                globalPlayers[i].Hide();
            }
        }

        // Fills the three podium slots: with 2 entries Pos1 and Pos2 are shown and Pos3 is hidden,
        // and with none the "no data" text is shown and all three are hidden.
        if (param != null && param.ContainsKey("Top3List"))
        {
            List<MELLENIA.PlayerProfile.LeaderboardEntry> playerData = param["Top3List"] as List<MELLENIA.PlayerProfile.LeaderboardEntry>;

            if(playerData.Count > 0)
            {
                NoLBData.Hide();

                if (playerData.Count >= 1)
                {
                    Pos1.container.Show();

                    Pos1.Name.SetText(playerData[0].UserName);
                    Pos1.Number.SetText(playerData[0].Rank.ToString());
                    Pos1.Score.SetText(playerData[0].Score.ToString());

                    // A custom icon is loaded through the content provider only when the name is
                    // set and differs from the default picture's name; in every other case the
                    // default sprite is applied at once.
                    if (playerData[0].ProfilePicture != null && playerData[0].ProfilePicture != string.Empty && playerData[0].ProfilePicture != MELLENIA.Utils.UnitySingleton<MELLENIA.GUI.GUILinks>.Instance.DefaultProfilePicture.name)
                    {
                        MELLENIAContentProvider.Instance.LoadPlayerIcon(playerData[0].GetPlayerData(), Pos1.Picture.SetImageCallback);
                    }
                    else
                    {
                        Pos1.Picture.SetImage(MELLENIA.Utils.UnitySingleton<MELLENIA.GUI.GUILinks>.Instance.DefaultProfilePicture);
                    }
                       
                    
                }
                else
                {
                    Pos1.container.Hide();
                }
                    

                if (playerData.Count > 1)
                {
                    Pos2.container.Show();

                    Pos2.Name.SetText(playerData[1].UserName);
                    Pos2.Number.SetText(playerData[1].Rank.ToString());
                    Pos2.Score.SetText(playerData[1].Score.ToString());

                    if (playerData[1].ProfilePicture != null && playerData[1].ProfilePicture != string.Empty && playerData[1].ProfilePicture != MELLENIA.Utils.UnitySingleton<MELLENIA.GUI.GUILinks>.Instance.DefaultProfilePicture.name)
                    {
                        MELLENIAContentProvider.Instance.LoadPlayerIcon(playerData[1].GetPlayerData(), Pos2.Picture.SetImageCallback);
                    }
                    else
                    {
                        Pos2.Picture.SetImage(MELLENIA.Utils.UnitySingleton<MELLENIA.GUI.GUILinks>.Instance.DefaultProfilePicture);
                    }
                }
                else
                {
                    Pos2.container.Hide();
                }

                    
                // Pos3 is filled only when the list holds exactly three entries.
                if(playerData.Count == 3)
                {
                    Pos3.container.Show();
                    
                    Pos3.Name.SetText(playerData[2].UserName);
                    Pos3.Number.SetText(playerData[2].Rank.ToString());
                    Pos3.Score.SetText(playerData[2].Score.ToString());

                    if (playerData[2].ProfilePicture != null && playerData[2].ProfilePicture != string.Empty && playerData[2].ProfilePicture != MELLENIA.Utils.UnitySingleton<MELLENIA.GUI.GUILinks>.Instance.DefaultProfilePicture.name)
                    {
                        MELLENIAContentProvider.Instance.LoadPlayerIcon(playerData[2].GetPlayerData(), Pos3.Picture.SetImageCallback);
                    }
                    else
                    {
                        Pos3.Picture.SetImage(MELLENIA.Utils.UnitySingleton<MELLENIA.GUI.GUILinks>.Instance.DefaultProfilePicture);
                    }
                }
                else
                {
                    Pos3.container.Hide();
                }
                   
            }
            else
            {
                NoLBData.Show();
                Pos1.container.Hide();
                Pos2.container.Hide();
                Pos3.container.Hide();
            }
        }
        
        if (param != null && param.ContainsKey("friends"))
        {
            List<MELLENIA.PlayerProfile.LeaderboardEntry> friends = param["friends"] as List<MELLENIA.PlayerProfile.LeaderboardEntry>;

            int i = 0;
            for (int iMax = Mathf.Min(MaxNumOfPlayers, friends.Count); i < iMax; ++i)
            {
                friendPlayers[i].SetData(friends[i]);
                friendPlayers[i].Show();
            }

            for (int iMax = MaxNumOfPlayers; i < iMax; ++i)
            {
                friendPlayers[i].Hide();
            }
        }

        // Particles on every cover are turned off before the chosen pack is centred.
        if (param != null && param.ContainsKey("bundleId"))
        {
            HideAllParticles();
            StartCoroutine(CenterSelectedPack((string)param["bundleId"]));
        }
    }

    /// <summary>
    /// Does nothing unless something has subscribed; when it acts, it centres the pressed cover,
    /// forwards the bundle id and switches to the global tab.
    /// </summary>
    private void OnPlaylistButtonPressed(string bundleId)
    {
        if (EvPlaylistButtonPressed != null)
        {
            HideAllParticles();
            StartCoroutine(CenterSelectedPack(bundleId));
            EvPlaylistButtonPressed(bundleId);

            globalContainer.Show();
            friendsContainer.Hide();
        }
    }

    private void OnGlobalButtonPressed()
    {
        globalContainer.Show();
        friendsContainer.Hide();
    }

    private void OnFriendsButtonPressed()
    {
        globalContainer.Hide();
        friendsContainer.Show();
    }

    /// <summary>
    /// One flag drives both tabs in mirror image: the tab that is showing gets the Selected colours
    /// and the other tab gets the Default ones.
    /// </summary>
    private void SetButtonColours(bool globalShowing)
    {
        buttonGlobal.Image.Color = globalShowing ? SelectedCol : DefaultCol;
        imageGlobalTopCol.Color = globalShowing ? SelectedTopCol : DefaultTopCol;
        imageGlobalBotCol.Color = globalShowing ? SelectedBotCol : DefaultBotCol;

        buttonFriends.Image.Color = globalShowing ? DefaultCol : SelectedCol;
        imageFriendsTopCol.Color = globalShowing ? DefaultTopCol : SelectedTopCol;
        imageFriendsBotCol.Color = globalShowing ? DefaultBotCol : SelectedBotCol;
    }

    private void HideAllParticles()
    {
        foreach(MyChartsPlaylist p in playlists)
        {
            p.EnableDisableParticles(false);
        }
    }

    /// <summary>
    /// Waits one frame first so that layout has placed the shown player widgets before their
    /// positions are read.
    /// </summary>
    public IEnumerator CenterPlayer(long rank)
    {
        yield return null;

        // Ranks 1–3 sit on the podium, so the list is only put back at its saved start position.
        if(rank > 3)
        {
            MyChartsPlayer player = globalPlayers.Find(p => p.LeaderboardPosition == rank);
            // Half the viewport height less a fixed 161 units is subtracted later so that the
            // player ends up partway down the view instead of at the top edge.
            float containerCenterOffset = (globalVPRect.rect.height / 2) - 161f;
            // The container-to-player offset is measured in the scroll rect's local space; moving
            // the container by this offset brings the player to the container's current spot.
            Vector2 posInScrollView = globalScrollRect.GetComponent<RectTransform>().InverseTransformPoint(globalPlayersContainer.GetComponent<RectTransform>().position)
                                    - globalScrollRect.GetComponent<RectTransform>().InverseTransformPoint(player.GetComponent<RectTransform>().position);
            // Only the vertical position changes; x keeps the container's current anchored x.
            posInScrollView.x = globalPlayersContainer.GetComponent<RectTransform>().anchoredPosition.x;
            globalPlayersContainer.GetComponent<RectTransform>().anchoredPosition = new Vector2(posInScrollView.x, posInScrollView.y - containerCenterOffset);
        }
        else
        {
            globalPlayersContainer.GetComponent<RectTransform>().anchoredPosition = globalPlayerContainerDefault;
        }
    }

    /// <summary>
    /// Same steps as CenterPlayer, applied to the friends list, its viewport and its saved default
    /// position.
    /// </summary>
    public IEnumerator CenterFriendsPlayer(long rank)
    {
        yield return null;

        if (rank > 3)
        {
            MyChartsPlayer player = friendPlayers.Find(p => p.LeaderboardPosition == rank);
            float containerCenterOffset = (friendsVPRect.rect.height / 2) - 161f;
            Vector2 posInScrollView = friendsScrollRect.GetComponent<RectTransform>().InverseTransformPoint(friendPlayersContainer.GetComponent<RectTransform>().position)
                                    - friendsScrollRect.GetComponent<RectTransform>().InverseTransformPoint(player.GetComponent<RectTransform>().position);
            posInScrollView.x = friendPlayersContainer.GetComponent<RectTransform>().anchoredPosition.x;
            friendPlayersContainer.GetComponent<RectTransform>().anchoredPosition = new Vector2(posInScrollView.x, posInScrollView.y - containerCenterOffset);
        }
        else
        {
            friendPlayersContainer.GetComponent<RectTransform>().anchoredPosition = friendPlayerContainerDefault;
        }
    }

    /// <summary>
    /// Starts a frame later so that shown and hidden covers have been laid out, then resets every
    /// cover's size so that only the chosen one ends up enlarged.
    /// </summary>
    private IEnumerator CenterSelectedPack(string id)
    {
        yield return null;

        for (int i = 0; i < playlists.Length; ++i)
        {
            playlists[i].SetOriginalSize();
        }

        MyChartsPlaylist newPlaylist = playlists.Find(p => p.BundleID == id);

        // The bundle list is read again here to find which pool slots hold the last three bundles.
        List<MusicBundle> bundles = MELLENIAContentProvider.Instance.GetBundlesWithCategories();

        float modifier;
        // For one of the last three covers, the cover is aligned near the right edge of the mask
        // (mask width 1000 and cover width 300 give 1000 − 150 − 16 = 834); any other cover gets
        // half its width plus 16, which gives 166 for the same cover.
        if (playlists[bundles.Count - 1] == newPlaylist || playlists[bundles.Count - 2] == newPlaylist || playlists[bundles.Count - 3] == newPlaylist)
        {
            modifier = ChartsMaskTransform.rect.width - (newPlaylist.GetScaleWidth() / 2f) - 16f;
        }
        else
        {
            modifier = (newPlaylist.GetScaleWidth() / 2f) + 16f;
        }

        newPlaylist.ScaleUp();

        // Forces the layout group to place the enlarged cover now, so the position read below
        // already includes the new size.
        Canvas.ForceUpdateCanvases();
        playlistContainer.GetComponent<HorizontalLayoutGroup>().SetLayoutHorizontal();

        // The blurred background fades out over 0.5 s, the new pack art is requested, and the
        // background fades back in over another 0.5 s before the strip moves.
        BlurPackArt.GetComponent<RawImage>().DOFade(0f, 0.5f);
        yield return new WaitForSeconds(0.5f);

        MELLENIAContentProvider.Instance.LoadTexture(MELLENIAContentProvider.Instance.GetBundle(id).packArt, BlurPackArt.SetImageCallback);
        BlurPackArt.GetComponent<RawImage>().DOFade(1f, 0.5f);
        yield return new WaitForSeconds(0.5f);

        // Horizontal offset between the strip and the chosen cover in scroll-rect space; y keeps
        // the strip's current anchored y.
        Vector2 posInScrollView = ScrollCharts.GetComponent<RectTransform>().InverseTransformPoint(playlistContainer.GetComponent<RectTransform>().position) - ScrollCharts.GetComponent<RectTransform>().InverseTransformPoint(newPlaylist.GetComponent<RectTransform>().position);
        posInScrollView.y = playlistContainer.GetComponent<RectTransform>().anchoredPosition.y;

        // Tweens the strip over one second to the offset plus the modifier worked out above.
        playlistContainer.GetComponent<RectTransform>().DOAnchorPos(new Vector2(posInScrollView.x + modifier, posInScrollView.y), 1);
    }

    /// <summary>
    /// Groups the UI parts of one podium slot, filled from the Pos1–Pos3 containers in OnInit.
    /// </summary>
    private struct TopPlayers
    {
        public UIContainer container;
        public UITextbox Name;
        public UITextbox Score;
        public UITextbox Number;
        public UIImage Picture;
    }
}
