/*
 * Pack-and-track browser view. OnInit clones fixed pools of 128 pack rows and 128 track rows from
 * prefabs, initialises each one by name and hides it. UpdateGui then shows and fills as many rows
 * as the supplied data needs and hides the rest. Row events are passed on through the view's own
 * events, and the play handler also swaps icons and records the playing row. Rows whose tracks
 * MusicPlayer has not loaded keep their loading indicator until OnTrackLoaded reports their code.
 * OnInit must run first, because it creates the arrays and element references the other methods
 * use.
 */
using System;
using System.Collections.Generic;
using MELLENIA.Cache;
using MELLENIA.GUI;
using MELLENIA.MusicPlayerModule;
using MELLENIA.PlayerProfile;
using MELLENIA.Utils;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

public class TestPackSongsView : GuiBaseView
{
    /// <summary>
    /// Pool sizes. Entries beyond these counts in the bundle or track lists are never shown.
    /// </summary>
    private const int MaxPacks = 128;
    private const int MaxTracksPerPack = 128;

    private const string PackNameFormat = "Pack{0}";
    private const string TrackNameFormat = "Track{0}";

    #region Events

    public event Action<string> EvPackSelected;
    public event Action<int> EvLevelSelected;
    public event Action<TrackData> EvPlayButtonPressed;
    public event Action<TrackData> EvLoveButtonPressed;
    public event Action<TrackData> EvITunesButtonPressed;
    public event Action<TrackData> EvAmazonButtonPressed;
    public event Action<TrackData> EvSpotifyButtonPressed;
    public event Action<TrackData> EvDeleteButtonPressed;

    #endregion

    #region Inspector variables

    /// <summary>
    /// Prefabs cloned into the pools, followed by the colours UpdateGui applies to the selected and
    /// unselected level buttons and their two bars.
    /// </summary>
    [SerializeField]
    private TestPackSongsPack packPrefab;
    [SerializeField]
    private TestPackSongsTrack trackPrefab;
    [SerializeField]
    private Color activeButtonColor;
    [SerializeField]
    private Color activeTopColColor;
    [SerializeField]
    private Color activeBotColColor;
    [SerializeField]
    private Color inactiveButtonColor;
    [SerializeField]
    private Color inactiveTopColColor;
    [SerializeField]
    private Color inactiveBotColColor;

    #endregion

    #region Variables

    private UIContainer packContainer;
    private UIContainer trackContainer;

    private UIButton buttonLevel1;
    private UIButton buttonLevel2;
    private UIButton buttonLevel3;
    private UIImage imageLevel1TopCol;
    private UIImage imageLevel1BotCol;
    private UIImage imageLevel2TopCol;
    private UIImage imageLevel2BotCol;
    private UIImage imageLevel3TopCol;
    private UIImage imageLevel3BotCol;

    private TestPackSongsPack[] packs;
    private TestPackSongsTrack[] tracks;
    /// <summary>
    /// Number of packs shown by the last "bundles" update. It bounds the particle loop for
    /// "bundleId", and ShowGui resets it to 0.
    /// </summary>
    private int currentPackCount;
    /// <summary>
    /// Index of the row showing its pause icon. StopCurrentTrack sets it to -1 to mean no row is
    /// playing.
    /// </summary>
    private int currentTrackIndex;

    /// <summary>
    /// Codes of tracks still waiting to load. tracksToLoadTD holds the matching TrackData that is
    /// handed to MusicPlayer. Both lists are created on the first LoadAllTracks call.
    /// </summary>
    private List<string> tracksToLoad;
    private List<TrackData> tracksToLoadTD;

    #endregion

    public override void OnInit()
    {
        container = GetComponent<UIContainer>();
        container.Initialise();

        packs = new TestPackSongsPack[MaxPacks];
        tracks = new TestPackSongsTrack[MaxTracksPerPack];

        packContainer = container.GetContainer("Packs");
        for (int i = 0; i < MaxPacks; i++)
        {
            TestPackSongsPack pack = Instantiate(packPrefab);
            // Passing false to SetParent keeps the prefab's local layout instead of preserving its
            // world position.
            pack.transform.SetParent(packContainer.transform, false);
            pack.name = string.Format(PackNameFormat, i);
            packs[i] = pack;
        }
        // Initialise runs only after every clone has been parented and named, and the Init loop
        // that looks packs up by those names comes after it. The same order is used for tracks
        // below.
        packContainer.Initialise();
        for (int i = 0; i < MaxPacks; i++)
        {
            packs[i].Init(packContainer, string.Format(PackNameFormat, i));
            packs[i].EvCoverButtonPressed += OnCoverButtonPressed;
            packs[i].Hide();
        }

        // Each level button raises EvLevelSelected with its own fixed number from 1 to 3.
        buttonLevel1 = container.GetElement<UIButton>("Level1Button");
        buttonLevel1.AddListener(() =>
        {
            if (EvLevelSelected != null)
            {
                EvLevelSelected(1);
            }
        });
        buttonLevel2 = container.GetElement<UIButton>("Level2Button");
        buttonLevel2.AddListener(() =>
        {
            if (EvLevelSelected != null)
            {
                EvLevelSelected(2);
            }
        });
        buttonLevel3 = container.GetElement<UIButton>("Level3Button");
        buttonLevel3.AddListener(() =>
        {
            if (EvLevelSelected != null)
            {
                EvLevelSelected(3);
            }
        });
        imageLevel1TopCol = container.GetElement<UIImage>("Level1TopCol");
        imageLevel1BotCol = container.GetElement<UIImage>("Level1BotCol");
        imageLevel2TopCol = container.GetElement<UIImage>("Level2TopCol");
        imageLevel2BotCol = container.GetElement<UIImage>("Level2BotCol");
        imageLevel3TopCol = container.GetElement<UIImage>("Level3TopCol");
        imageLevel3BotCol = container.GetElement<UIImage>("Level3BotCol");

        trackContainer = container.GetContainer("Tracks");
        for (int i = 0; i < MaxTracksPerPack; i++)
        {
            TestPackSongsTrack track = Instantiate(trackPrefab);
            string trackName = string.Format(TrackNameFormat, i);
            track.transform.SetParent(trackContainer.transform, false);
            track.name = trackName;
            tracks[i] = track;
        }
        trackContainer.Initialise();
        for (int i = 0; i < MaxTracksPerPack; i++)
        {
            string trackName = string.Format(TrackNameFormat, i);
            tracks[i].Init(i, trackContainer, trackName);
            tracks[i].EvPlayButtonPressed += OnPlayButtonPressed;
            tracks[i].EvLoveButtonPressed += OnLoveButtonPressed;
            tracks[i].EvITunesButtonPressed += OnITunesButtonPressed;
            tracks[i].EvAmazonButtonPressed += OnAmazonButtonPressed;
            tracks[i].EvSpotifyButtonPressed += OnSpotifyButtonPressed;
            tracks[i].EvDeleteButtonPressed += OnBinButtonPressed;

            tracks[i].Hide();
        }

    }

    /// <summary>
    /// When the container exists, showing it also resets currentPackCount to 0, so a "bundleId"
    /// update before the next "bundles" update changes no pack.
    /// </summary>
    public override void ShowGui(Dictionary<string, object> param = null)
    {
        if (!container)
        {
            gameObject.SetActive(true);
        }
        else
        {
            container.Show();
            currentPackCount = 0;
        }


    }

    public override void HideGui()
    {
        if (!container)
        {
            gameObject.SetActive(false);
        }
        else
        {
            container.Hide();
        }

    }

    /// <summary>
    /// Each key is handled on its own, and several can arrive in one call. They are processed in
    /// the order bundles, bundleId, bundleLevel, trackData. For example, 3 bundles shows packs 0 to
    /// 2, hides packs 3 to 127 and sets currentPackCount to 3.
    /// </summary>
    public override void UpdateGui(Dictionary<string, object> param = null)
    {
        if (param != null && param.ContainsKey("bundles"))
        {
            List<MusicBundle> mb = param["bundles"] as List<MusicBundle>;
            int packCount = Mathf.Min(MaxPacks, mb.Count);
            for (int i = 0; i < packCount; i++)
            {
                packs[i].SetData(mb[i]);
                packs[i].Show();
            }

            for (int i = packCount; i < MaxPacks; i++)
            {
                packs[i].Hide();
            }
            currentPackCount = packCount;
        }

        if (param != null && param.ContainsKey("bundleId"))
        {
            string bundle = param["bundleId"] as string;

            for (int i = 0; i < currentPackCount; i++)
            {
                // Turns on particles only for the shown pack whose BundleID matches, and turns
                // them off on every other shown pack.
                packs[i].EnableDisableParticles(packs[i].BundleID == bundle);
            }
        }

        // Only the matching level gets the active colours, and it is disabled so it cannot be
        // selected again. With value 2, button 2 is active and disabled while buttons 1 and 3 are
        // inactive and enabled. A value outside 1 to 3 leaves all three inactive and enabled.
        if (param != null && param.ContainsKey("bundleLevel"))
        {
            int value = (int)param["bundleLevel"];
            buttonLevel1.ImageColor = (value == 1 ? activeButtonColor : inactiveButtonColor);
            imageLevel1TopCol.Color = (value == 1 ? activeTopColColor : inactiveTopColColor);
            imageLevel1BotCol.Color = (value == 1 ? activeBotColColor : inactiveBotColColor);
            buttonLevel2.ImageColor = (value == 2 ? activeButtonColor : inactiveButtonColor);
            imageLevel2TopCol.Color = (value == 2 ? activeTopColColor : inactiveTopColColor);
            imageLevel2BotCol.Color = (value == 2 ? activeBotColColor : inactiveBotColColor);
            buttonLevel3.ImageColor = (value == 3 ? activeButtonColor : inactiveButtonColor);
            imageLevel3TopCol.Color = (value == 3 ? activeTopColColor : inactiveTopColColor);
            imageLevel3BotCol.Color = (value == 3 ? activeBotColColor : inactiveBotColColor);
            buttonLevel1.Enabled = (value != 1);
            buttonLevel2.Enabled = (value != 2);
            buttonLevel3.Enabled = (value != 3);
        }

        if (param != null && param.ContainsKey("trackData"))
        {
            List<TrackData> data = param["trackData"] as List<TrackData>;
            int num = Math.Min(data.Count, tracks.Length);

            for (int i = 0; i < num; i++)
            {
                // Every filled row is reset to unloaded and refilled. LoadAllTracks then marks the
                // rows whose tracks MusicPlayer already holds.
                tracks[i].trackIndex = i;
                tracks[i].hasLoaded = false;
                tracks[i].SetData(data[i], false);
                tracks[i].Show();
                // Starts a closing slide so a buy panel left open is hidden. If a slide is already
                // running on that row, the call is ignored.
                tracks[i].OnBackButtonPressed();
            }

            for (int i = num; i < tracks.Length; i++)
            {
                tracks[i].Hide();
            }
            ResetPlayButtons();

            LoadAllTracks(data);
        }
    }

    #region Listeners

    private void OnCoverButtonPressed(string bundleId)
    {
        if (EvPackSelected != null)
        {
            EvPackSelected(bundleId);
        }
    }

    /// <summary>
    /// The icons are swapped and the index recorded only when something listens to
    /// EvPlayButtonPressed.
    /// </summary>
    private void OnPlayButtonPressed(int index, TrackData data)
    {
        if (EvPlayButtonPressed != null)
        {
            tracks[index].imagePlay.Hide();
            tracks[index].imagePause.Show();
            EvPlayButtonPressed(data);
            currentTrackIndex = index;
        }
    }

    private void OnLoveButtonPressed(TrackData data)
    {
        if (EvLoveButtonPressed != null)
        {
            EvLoveButtonPressed(data);
        }
    }

    private void OnITunesButtonPressed(TrackData data)
    {
        if (EvITunesButtonPressed != null)
        {
            EvITunesButtonPressed(data);
        }
    }

    private void OnAmazonButtonPressed(TrackData data)
    {
        if (EvAmazonButtonPressed != null)
        {
            EvAmazonButtonPressed(data);
        }
    }

    private void OnSpotifyButtonPressed(TrackData data)
    {
        if (EvSpotifyButtonPressed != null)
        {
            EvSpotifyButtonPressed(data);
        }
    }
    private void OnBinButtonPressed(TrackData data)
    {
        if (EvDeleteButtonPressed != null)
        {
            EvDeleteButtonPressed(data);
        }
    }

    #endregion

    #region Functions

    /// <summary>
    /// Switches the currently playing track back to a Play symbol
    /// </summary>
    public void StopCurrentTrack()
    {
        // -1 means no row is playing, so a second call returns without changing any icons.
        if (currentTrackIndex == -1)
        {
            return;
        }

        tracks[currentTrackIndex].imagePause.Hide();
        tracks[currentTrackIndex].imagePlay.Show();
        currentTrackIndex = -1;
    }

    /// <summary>
    /// key is a track code. It is removed from the pending list, and the first row holding that
    /// code stops showing its loading indicator.
    /// </summary>
    public void OnTrackLoaded(string key)
    {

        Debug.Log("OnTrackLoaded" + key);
        tracksToLoad.Remove(key);
        RemoveLoadingBlocker(key);
    }

    /// <summary>
    /// Searches the rows in order and updates only the first one whose trackData.code equals key.
    /// The row's data is applied again with isMyMusic true, which also shows its delete button and
    /// the grey love colour.
    /// </summary>
    private void RemoveLoadingBlocker(string key)
    {
        for (int i = 0; i < tracks.Length; i++)
        {
            if (tracks[i].trackData.code == key)
            {
                tracks[i].hasLoaded = true;
                tracks[i].SetData(tracks[i].trackData, true);
                return;
            }
        }
    }

    public void ResetPlayButtons()
    {
        // tracks is allocated with MaxTracksPerPack entries, so this equals tracks.Length and
        // every pooled row is reset.
        int numTracks = Mathf.Min(tracks.Length, MaxTracksPerPack);
        for (int i = 0; i < numTracks; i++)
        {
            tracks[i].imagePlay.Show();
            tracks[i].imagePause.Hide();
        }
    }

    /// <summary>
    /// Splits the data into two groups. Tracks that are not loaded yet go into the pending lists.
    /// For tracks already loaded, every row with the same uniqueId is marked loaded right away.
    /// Both lists are cleared on each call, so only the current data's pending tracks remain.
    /// </summary>
    private void LoadAllTracks(List<TrackData> data)
    {
        if (data != null)
        {
            if (tracksToLoad == null && tracksToLoadTD == null)
            {
                tracksToLoad = new List<string>();
                tracksToLoadTD = new List<TrackData>();
            }
            tracksToLoad.Clear();
            tracksToLoadTD.Clear();
            foreach (var item in data)
            {
                if (!MusicPlayer.Instance.IsLoaded(item.code))
                {
                    tracksToLoad.Add(item.code);
                    tracksToLoadTD.Add(item);
                }
                else
                {
                    for (int i = 0; i < tracks.Length; i++)
                    {
                        if (tracks[i].trackData.uniqueId == item.uniqueId)
                        {
                            tracks[i].hasLoaded = true;
                            tracks[i].SetData(item, true);

                        }
                    }
                }
            }

            // Called even when the pending list is empty.
            MusicPlayer.Instance.LoadAllTracks(tracksToLoadTD);
        }
    }
    #endregion
}
