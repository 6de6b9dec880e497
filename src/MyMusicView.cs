/*
 * Shows the player's saved tracks as a list of rows. OnInit creates a fixed pool of 128 rows under
 * the "Content" container, and UpdateGui fills the first N rows with data and hides the rest. Row
 * button presses come back through the handlers here, and most are ignored while LoadingTrack is
 * set. A play press stops and unloads whatever MusicPlayer.Instance is playing. If the chosen
 * track is not loaded, LoadTrack starts loading it and a coroutine shows a spinner until
 * OnTrackLoaded clears trackToLoad; only then is EvPlayButtonPressed raised. currentTrackIndex
 * marks the row whose pause icon is shown, and -1 means none.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MELLENIA;
using MELLENIA.GUI;
using MELLENIA.MusicPlayerModule;
using DG.Tweening;
using UnityEngine;

public class MyMusicView : GuiBaseView
{
    public const bool TEMP_AddPlayedSongsToMyMusic = true;
	
	public event Action EvPlayAllButtonPressed;
	public event Action<string> EvMusicStopped;
	public event Action<MELLENIA.Cache.TrackData> EvPlayButtonPressed;
	public event Action<MELLENIA.PlayerProfile.PlayerTrack> EvLoveButtonPressed;
	public event Action<MELLENIA.Cache.TrackData> EvITunesButtonPressed;
	public event Action<MELLENIA.Cache.TrackData> EvAmazonButtonPressed;
	public event Action<MELLENIA.Cache.TrackData> EvSpotifyButtonPressed;
	public event Action<MELLENIA.Cache.TrackData> EvDeleteButtonPressed;

	/// <summary>
	/// The list from the last "data" update; play and load handlers index it by row, so row i shows
	/// trackData[i].
	/// </summary>
	private List<MELLENIA.PlayerProfile.PlayerTrack> trackData;

	/// <summary>
	/// The scroll content position captured in OnInit, restored on every ShowGui so the list
	/// reopens at its start.
	/// </summary>
	private Vector2 MusicListDefaultPos;

    private UIContainer tracksContainer;
    private MyMusicTrack[] tracks;
    public MyMusicTrack trackPrefab;
    /// <summary>
    /// Size of the row pool; a list with more tracks than this is cut to its first 128.
    /// </summary>
    private const int MaxNumOfTracks = 128;

    private const string TrackNameFormat = "MyMusicTrack{0}";

    /// <summary>
    /// Code of the track being awaited; HasTrackLoaded keeps its spinner running while this is
    /// non-empty.
    /// </summary>
    private string trackToLoad;
    private MELLENIA.PlayerProfile.PlayerTrack trackToLoadTD;

    // Track Views
    private UIButton buttonAdd;

    /// <summary>
    /// Row currently showing the pause icon, or -1 for none.
    /// </summary>
    private int currentTrackIndex;
	private int currentNumberofTracks;
    public bool LoadingTrack;
	public bool LoadedTracks;
	public bool TrackStopped;
	private int trackPlaying;
    
    /// <summary>
    /// Colour components are given on a 0–255 scale and divided into Unity's 0–1 range, so 144
    /// becomes about 0.565 grey with full alpha.
    /// </summary>
    private readonly Color AltTrackBGColor = new Color(144, 144, 144, 255) / 255;

	public override void OnInit()
	{
	    container = GetComponent<UIContainer>();
		container.Initialise();
        tracksContainer = container.GetContainer("Content");

		MusicListDefaultPos = tracksContainer.GetComponent<RectTransform>().anchoredPosition;

		tracks = new MyMusicTrack[MaxNumOfTracks];
		// Rows are created and parented first, then the container is initialised, then each row's
		// Init receives that container.
		for (var i = 0; i < MaxNumOfTracks; i++)
		{
            MyMusicTrack go = Instantiate(trackPrefab) as MyMusicTrack;
            // Passing false keeps the prefab's local layout values instead of preserving its world
            // position.
            go.transform.SetParent(tracksContainer.transform, false);
            go.name = string.Format(TrackNameFormat, i);
			tracks[i] = go;
        }

        tracksContainer.Initialise();
        for (var i = 0; i < MaxNumOfTracks; i++)
        {
            MyMusicTrack track = tracks[i];
            track.Init(i, tracksContainer, string.Format(TrackNameFormat, i));
            track.EvPlayButtonPressed += OnPlayButtonPressed;
            track.EvLoveButtonPressed += OnLoveButtonPressed;
            track.EvITunesButtonPressed += OnITunesButtonPressed;
            track.EvAmazonButtonPressed += OnAmazonButtonPressed;
            track.EvDeleteButtonPressed += OnBinButtonPressed;
            // Every row starts hidden until UpdateGui gives it data.
            track.Hide();
        }
  }
    public override void ShowGui(Dictionary<string, object> param = null)
    {
        // With no container this only activates the GameObject, skipping the scroll reset and the
        // opening animation.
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
        if (container != null)
        {
            // Closing the view stops playback, unloads all tracks and clears album art on the
            // filled rows.
            if (MusicPlayer.Instance.IsPlaying)
            {
                MusicPlayer.Instance.StopCurrentTrack();
            }
			MusicPlayer.Instance.UnloadTracks();
			ClearImages();
        }

        DefaultCloseDownAnim();
    }

	private void ClearImages()
	{
		if(tracks != null)
		{
			for(int i = 0; i < currentNumberofTracks; i++)
			{
				tracks[i].albumArt.ClearImage();
			}
		}
		Debug.Log("Cleared " + currentNumberofTracks + " Images");
		// Clears the loading flag so row buttons respond again after the view is closed.
		LoadingTrack = false;
	}

    public override void UpdateGui(Dictionary<string, object> param = null)
    {
        if (param != null && param.ContainsKey("DeletedTrack"))
        {
            // A "DeletedTrack" key only lowers the count; if "data" is passed too, the count is
            // then set again from that list.
            ReduceCount();
        }
		if (param != null && param.ContainsKey("data"))
        {
			trackData = param["data"] as List<MELLENIA.PlayerProfile.PlayerTrack>;
			// For example, 150 tracks fill rows 0–127 and hide none; 5 tracks fill rows 0–4 and
			// hide rows 5–127.
			var numTracks = Mathf.Min(trackData.Count, MaxNumOfTracks);
			currentNumberofTracks = numTracks;
            for (int i = 0; i < numTracks; i++)
            {
				tracks[i].trackIndex = i;
                tracks[i].Show();
				tracks[i].SetData(trackData[i], true);
            }
            for (int i = numTracks; i < MaxNumOfTracks; i++)
            {
                tracks[i].Hide();
            }
        }
        else if (tracks != null)
        {
            // Without data, tracks.Length is 128, so every row is shown with whatever it last
            // held.
            var numTracks = Mathf.Min(tracks.Length, MaxNumOfTracks);
			currentNumberofTracks = tracks.Length;
            for (int i = 0; i < numTracks; i++)
            {
                tracks[i].Show();
            }
            for (int i = numTracks; i < MaxNumOfTracks; i++)
            {
                tracks[i].Hide();
            }
        }
		// Every update ends with all rows showing the play icon and no current row.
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
			// Fades out only the rows counted as filled.
			tracks[i].GetComponent<MyMusicTrack>().ShowHideFade(false);
        }
    }

	private void OnPlayButtonPressed(int index, MELLENIA.Cache.TrackData data)
	{
		if (!LoadingTrack)
		{
			ResetPlayButtons();
			MELLENIA.Cache.TrackData currentTrackNew = null;
			// A playing track is stopped and unloaded first, so pressing the row of the playing
			// track (same uniqueId) just stops it.
			if(MusicPlayer.Instance.IsPlaying)
			{
				currentTrackNew = MusicPlayer.Instance.CurrentTrack;
				MusicPlayer.Instance.StopCurrentTrack();
				ResetPlayButtons();
				MusicPlayer.Instance.UnloadTrack(currentTrackNew.code);
				Debug.Log("Unloaded : " + currentTrackNew.code);
			}
			if (currentTrackNew == null || currentTrackNew.uniqueId != data.uniqueId)
			{
				// Without a listener, nothing is loaded or played.
				if (EvPlayButtonPressed != null)
				{
					// An unloaded track goes through LoadTrack, which raises the event later; a
					// loaded one plays at once and swaps its icon to pause.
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

	private void OnLoveButtonPressed(MELLENIA.PlayerProfile.PlayerTrack data)
	{
		if (!LoadingTrack)
		{
			// A love press also stops playback.
			MusicPlayer.Instance.StopCurrentTrack();
			ResetPlayButtons();
			if (EvLoveButtonPressed != null)
			{
				EvLoveButtonPressed(data);
			}
		}
	}

	private void OnITunesButtonPressed(MELLENIA.Cache.TrackData data)
	{
		if (!LoadingTrack)
		{
			if (EvITunesButtonPressed != null)
			{
				EvITunesButtonPressed(data);
			}
		}
	}

	private void OnAmazonButtonPressed(MELLENIA.Cache.TrackData data)
	{
		if (EvAmazonButtonPressed != null)
		{
			EvAmazonButtonPressed(data);
		}
	}

	private void OnSpotifyButtonPressed(MELLENIA.Cache.TrackData data)
	{
		if (EvSpotifyButtonPressed != null)
		{
			EvSpotifyButtonPressed(data);
		}
	}

	private void OnBinButtonPressed(MELLENIA.Cache.TrackData data)
	{
		if (!LoadingTrack)
		{
			if (EvDeleteButtonPressed != null)
			{
				// Playback is stopped only when a delete listener exists.
				MusicPlayer.Instance.StopCurrentTrack();
				EvDeleteButtonPressed(data);
			}
		}
	}

	public void StopCurrentTrack()
	{
		if (currentTrackIndex == -1)
		{
			return;
		}
		tracks[currentTrackIndex].imagePause.Hide();
		tracks[currentTrackIndex].imagePlay.Show();
		currentTrackIndex = -1;
	}

	public void ResetPlayButtons()
	{
		// Resets all 128 rows, hidden ones included, and hides any spinner.
		int count = Mathf.Min(tracks.Length, MaxNumOfTracks);
		for (int i = 0; i < count; i++)
		{
			tracks[i].imagePlay.Show();
			tracks[i].imagePause.Hide();
			tracks[i].imageSpinner.Hide();
		}
	}

	private void OnMusicStopped(string id)
	{
		// Unsubscribes itself, so it handles a single track end.
		MusicPlayer.Instance.EvTrackEnded -= OnMusicStopped;
		StopCurrentTrack();
		ResetPlayButtons();
	}

	void LoadTrack(List<MELLENIA.PlayerProfile.PlayerTrack> data, int index, MELLENIA.Cache.TrackData trackData)
	{
		// If the track is not loaded, its code goes into trackToLoad, and HasTrackLoaded waits
		// until OnTrackLoaded clears it. If it is already loaded, trackToLoad stays empty, so the
		// coroutine finishes on its first check. In that case, First finds the row with a matching
		// uniqueId and throws InvalidOperationException if there is none.
		if (data != null)
		{
			if (trackToLoad == null && trackToLoadTD == null)
			{
				trackToLoad = string.Empty;
				trackToLoadTD = new MELLENIA.PlayerProfile.PlayerTrack();
			}
			trackToLoad = string.Empty;
			trackToLoadTD = new MELLENIA.PlayerProfile.PlayerTrack();
			if (!MusicPlayer.Instance.IsLoaded(data[index].code))
			{
				trackToLoad = data[index].code;
				trackToLoadTD = data[index];
			}
			else
			{
				MyMusicTrack track = tracks.First(x => x.playerTrack.uniqueId == data[index].uniqueId);
				track.SetData(data[index], true);
			}
			MusicPlayer.Instance.LoadTrack(data[index].code);
			StartCoroutine(HasTrackLoaded(trackData, index));
		}
	}

	public void OnTrackLoaded(string key)
	{
		Debug.Log("OnTrackLoaded" + key);
		// Clears the pending code whatever key arrives, so any load callback ends the wait.
		trackToLoad = string.Empty;
	}

	IEnumerator HasTrackLoaded(MELLENIA.Cache.TrackData data, int index)
	{
		tracks[index].imagePlay.Hide();
		tracks[index].imagePause.Hide();
		tracks[index].imageSpinner.Show();
		LoadingTrack = true;
		// Rotating by -7200 degrees over 20 seconds gives 20 clockwise turns at 360 degrees per
		// second. FastBeyond360 allows the rotation to pass 360 degrees.
		tracks[index].imageSpinner.GetComponent<RectTransform>().DORotate(new Vector3(0f, 0f, -7200f), 20f, RotateMode.FastBeyond360);

		while (!string.IsNullOrEmpty(trackToLoad))
		{
			// Checks once per frame.
			yield return null;
		}
		// Kills the spin tween, which is otherwise still running if the load ended within its 20
		// seconds.
		tracks[index].imageSpinner.GetComponent<RectTransform>().DOKill();
		tracks[index].imageSpinner.Hide();
		tracks[index].imagePause.Show();
		LoadingTrack = false;
		if (EvPlayButtonPressed != null)
		{
			// Raised only after loading, so the listener starts playback of a loaded track.
			EvPlayButtonPressed(data);
		}
	}
}
