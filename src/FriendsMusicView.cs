/*
 * Shows a friend's song list as a pool of 128 pre-built rows and plays those songs through the
 * MusicPlayer singleton. OnInit creates and wires every row once. UpdateGui fills rows from a
 * List<PlayerTrack> and hides the rest. Row button events come back into the handlers here and are
 * raised again as this view's own events. A song that is not yet loaded goes through LoadTrack,
 * which asks the player to load it and starts HasTrackLoaded; that coroutine shows a spinner until
 * OnTrackLoaded empties trackToLoad, then raises EvPlayButtonPressed, with currentTrackIndex and
 * LoadingTrack as the state these steps share.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using MELLENIA.PlayerProfile;
using MELLENIA;
using MELLENIA.GUI;
using MELLENIA.Analytics;
using DG.Tweening;
using MELLENIA.MusicPlayerModule;
using MELLENIA.Cache;

public class FriendsMusicView : GuiBaseView
{
    public MyMusicTrack trackPrefab;

    /// <summary>
    /// Fixed size of the row pool; lists longer than this are cut to their first 128 entries in
    /// UpdateGui.
    /// </summary>
    private const int MaxNumOfTracks = 128;
    private const string TrackNameFormat = "MyMusicTrack{0}";

    private const string TitleFormat = "{0} Songs";
    private UIContainer disabledButtonCont;
    private UIContainer tracksContainer;
    private UITextbox Title;
    private MyMusicTrack[] tracks;
    private List<PlayerTrack> trackData;
    /// <summary>
    /// Code of the song being loaded; HasTrackLoaded keeps waiting while this is non-empty, and
    /// OnTrackLoaded empties it.
    /// </summary>
    private string trackToLoad;
    private PlayerTrack trackToLoadTD;
    private UIButton PlayAllButton;
    private UIButton buttonAdd;
    /// <summary>
    /// Row whose icon shows pause; StopCurrentTrack treats -1 as no row.
    /// </summary>
    private int currentTrackIndex;
    private int currentNumberofTracks;
    public bool LoadingTrack = false;
    public bool LoadedTracks = false;
    public bool TrackStopped = false;
    private int trackPlaying;

    /// <summary>
    /// Position of the list captured in OnInit and restored by ShowGui, so each opening starts from
    /// that same position.
    /// </summary>
    private Vector2 MusicListDefaultPos;

    public event System.Action<TrackData> EvPlayButtonPressed;
    public event System.Action<PlayerTrack> EvLoveButtonPressed;
    public event System.Action<TrackData> EvITunesButtonPressed;
    public event System.Action<TrackData> EvAmazonButtonPressed;
    public event System.Action<TrackData> EvSpotifyButtonPressed;

    public override void OnInit()
    {
        container = GetComponent<UIContainer>();
        container.Initialise();
        tracksContainer = container.GetContainer("Content");
        MusicListDefaultPos = tracksContainer.GetComponent<RectTransform>().anchoredPosition;
        tracks = new MyMusicTrack[MaxNumOfTracks];
        // All 128 rows are instantiated and parented before tracksContainer.Initialise runs, and
        // each row's Init, which takes that container, is called only afterwards in the second
        // loop.
        for (int i = 0; i < MaxNumOfTracks; ++i)
        {
            MyMusicTrack track = Instantiate<MyMusicTrack>(trackPrefab);
            track.transform.SetParent(tracksContainer.transform, false);
            track.name = string.Format(TrackNameFormat, i);
            tracks[i] = track;
        }
        tracksContainer.Initialise();
        
        for(int i = 0; i < MaxNumOfTracks; ++i)
        {
            var track = tracks[i];
            track.Init(i, tracksContainer, string.Format(TrackNameFormat, i));
            track.EvPlayButtonPressed += OnPlayButtonPressed;
            track.EvLoveButtonPressed += OnLoveButtonPressed;
            track.EvITunesButtonPressed += OnITunesButtonPressed;
            track.EvAmazonButtonPressed += OnAmazonButtonPressed;
            // Every row starts hidden; UpdateGui decides which ones become visible.
            track.Hide();
        }
    }

    public override void ShowGui(Dictionary<string, object> param = null)
    {
        // Without a container the view is only activated, with no scroll reset or start-up
        // animation.
        if (!container)
        {
            gameObject.SetActive(true);
            return;
        }

        container.Show();
        tracksContainer.GetComponent<RectTransform>().anchoredPosition = MusicListDefaultPos;
        DefaultStartUpAnim();
    }

    public override void HideGui()
    {
        // Closing stops playback, unloads every loaded track and clears album art; ClearImages
        // also resets LoadingTrack, so a load left unfinished does not block play presses after
        // the view is shown again.
        if (container != null)
        {
            if (MusicPlayer.Instance.IsPlaying)
                MusicPlayer.Instance.StopCurrentTrack();

            MusicPlayer.Instance.UnloadTracks();

            ClearImages();
        }

        DefaultCloseDownAnim();
    }

    private void ClearImages()
    {
        if (tracks != null)
        {
            // Only rows below currentNumberofTracks are cleared, which are the rows UpdateGui last
            // filled.
            for (int i = 0; i < currentNumberofTracks; i++)
            {
                tracks[i].albumArt.ClearImage();
            }
        }
        Debug.Log("Cleared " + currentNumberofTracks + " Images");
        LoadingTrack = false;
    }

    public override void UpdateGui(Dictionary<string, object> param = null)
    {
        // "DeletedTrack" lowers the count by one before any "data" key in the same dictionary is
        // handled, and "data" then replaces the count with the new list length.
        if (param != null && param.ContainsKey("DeletedTrack"))
        {
            ReduceCount();
        }

        if (param != null && param.ContainsKey("data"))
        {
            trackData = param["data"] as List<PlayerTrack>;
            // Example: 5 tracks gives length 5, so rows 0–4 are shown and filled and rows 5–127
            // hidden; 200 tracks gives 128 and no row is hidden.
            int length = Mathf.Min(trackData.Count, MaxNumOfTracks);
            currentNumberofTracks = length;
            for (int i = 0; i < length; ++i)
            {
                tracks[i].trackIndex = i;
                tracks[i].Show();
                tracks[i].SetData(trackData[i], true);
            }
            for (int i = length; i < MaxNumOfTracks; ++i)
            {
                tracks[i].Hide();
            }
        }
        else if (tracks != null)
        {
            int length = Mathf.Min(currentNumberofTracks, MaxNumOfTracks);
            // With no new data only the rows covered by the current count are shown again, and
            // the count is kept.
            currentNumberofTracks = length;
            for (int i = 0; i < length; ++i)
            {
                tracks[i].Show();
            }
            for (int i = length; i < MaxNumOfTracks; ++i)
            {
                tracks[i].Hide();
            }
        }
        // After any update no row shows pause and currentTrackIndex is back at -1.
        StopCurrentTrack();
        ResetPlayButtons();
    }

    public void ReduceCount()
    {
        currentNumberofTracks--;
    }

    private void OnCloseButtonPressed()
    {
        for (int i = 0; i < currentNumberofTracks; i++)
        {
            tracks[i].GetComponent<MyMusicTrack>().ShowHideFade(false);
        }
    }

    private void OnPlayButtonPressed(int index, TrackData data)
    {
        // Presses are ignored while a load is pending, since HasTrackLoaded keeps LoadingTrack set
        // until the load finishes.
        if (!LoadingTrack)
        {
            ResetPlayButtons();

            TrackData td = null;
            // Whatever is playing is stopped and unloaded first, even when the press is on a
            // different row.
            if (MusicPlayer.Instance.IsPlaying)
            {
                td = MusicPlayer.Instance.CurrentTrack;
                MusicPlayer.Instance.StopCurrentTrack();
                ResetPlayButtons();
                MusicPlayer.Instance.UnloadTrack(td.code);
                Debug.Log("Unloaded : " + td.code);
            }
            // Pressing the row whose song was playing only stops it, acting as a toggle; any other
            // row goes on to start its song, but only when EvPlayButtonPressed has a subscriber.
            if (td == null || td.uniqueId != data.uniqueId)
            {
                if (EvPlayButtonPressed != null)
                {
                    // An unloaded song goes through LoadTrack and the coroutine, which raises the
                    // event later; a loaded one raises it at once and switches that row to the
                    // pause icon.
                    if (!MusicPlayer.Instance.IsLoaded(data.code))
                    {
                        LoadTrack(trackData, index, data);
                    }
                    else
                    {
                        EvPlayButtonPressed(data);
                        tracks[index].imagePlay.Hide();
                        tracks[index].imagePause.Show();
                    }
                    currentTrackIndex = index;
                }
            }
        }
    }

    private void OnLoveButtonPressed(PlayerTrack data)
    {
        MusicPlayer.Instance.StopCurrentTrack();
        ResetPlayButtons();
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

    public void StopCurrentTrack()
    {
        // With no row marked this does nothing.
        if (currentTrackIndex == -1)
            return;

        tracks[currentTrackIndex].imagePause.Hide();
        tracks[currentTrackIndex].imagePlay.Show();
        currentTrackIndex = -1;
    }

    public void ResetPlayButtons()
    {
        // tracks always holds MaxNumOfTracks entries, so every row, hidden or not, is reset.
        int length = Mathf.Min(tracks.Length, MaxNumOfTracks);
        for (int i = 0; i < length; ++i)
        {
            tracks[i].imagePlay.Show();
            tracks[i].imagePause.Hide();
        }
    }

    private void OnMusicStopped(string id)
    {
        // Unsubscribes itself, so each subscription reacts to one end of track only.
        MusicPlayer.Instance.EvTrackEnded -= OnMusicStopped;
        StopCurrentTrack();
        ResetPlayButtons();
    }

    private void LoadTrack(List<PlayerTrack> data, int index, TrackData trackData)
    {
        if (data != null)
        {
            if (trackToLoad == null && trackToLoadTD == null)
            {
                trackToLoad = string.Empty;
                trackToLoadTD = new PlayerTrack();
            }
            trackToLoad = string.Empty;
            trackToLoadTD = new PlayerTrack();
            // Only an unloaded song sets trackToLoad to its code, making the coroutine wait;
            // otherwise trackToLoad stays empty and the coroutine finishes before its first yield.
            if (!MusicPlayer.Instance.IsLoaded(data[index].code))
            {
                trackToLoad = data[index].code;
                trackToLoadTD = data[index];
            }
            else
            {
                // For a loaded song the row holding the same uniqueId gets its data set again;
                // First throws if no row matches.
                var ourVersion = tracks.First(x => x.playerTrack.uniqueId == data[index].uniqueId);
                ourVersion.SetData(data[index], true);
            }
            MusicPlayer.Instance.LoadTrack(data[index].code);
            StartCoroutine(HasTrackLoaded(trackData, index));
        }
    }

    public void OnTrackLoaded(string key)
    {
        Debug.Log("OnTrackLoaded" + key);
        // Emptying trackToLoad is what lets HasTrackLoaded leave its wait loop.
        trackToLoad = string.Empty;
    }

    System.Collections.IEnumerator HasTrackLoaded(TrackData data, int index)
    {
        // These steps run at once inside StartCoroutine, before the first yield.
        tracks[index].imagePlay.Hide();
        tracks[index].imagePause.Hide();
        tracks[index].imageSpinner.Show();
        LoadingTrack = true;
        // Rotating -7200 degrees over 20 seconds with FastBeyond360 turns the spinner 20 full
        // times; DOKill stops it when the wait ends.
        tracks[index].imageSpinner.GetComponent<RectTransform>().DORotate(new Vector3(0, 0, -7200f), 20, RotateMode.FastBeyond360);
        // Polls once per frame with no time limit.
        while (!string.IsNullOrEmpty(trackToLoad))
        {
            yield return null;
        }
        tracks[index].imageSpinner.GetComponent<RectTransform>().DOKill();
        tracks[index].imageSpinner.Hide();
        tracks[index].imagePause.Show();
        LoadingTrack = false;
        // The play event is raised only after the row shows pause and LoadingTrack is cleared.
        if(EvPlayButtonPressed != null)
        {
            EvPlayButtonPressed(data);
        }
    }
}
