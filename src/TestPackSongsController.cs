/*
 * Drives a track-browsing screen. On first use it loads all bundles and caches the tracks for
 * levels 1 to 3 of each one, keyed by bundle id and level. It then shows the tracks for the
 * selected pair. Pack and level selections only change the current pair and re-send that pair's
 * cached tracks. Play presses toggle playback through the shared MusicPlayer and follow
 * EvTrackEnded so the view's play state resets. Delete presses stop the track if it is playing,
 * then hand it to a confirmation popup.
 */
using System.Collections.Generic;
using UnityEngine;
using MELLENIA.GUI;
using MELLENIA.Cache;
using MELLENIA.MusicPlayerModule;

public class TestPackSongsController : GuiBaseController
{
    /// <summary>
    /// Builds cache keys as bundleId-level; for example, bundle pop at level 2 gives pop-2.
    /// </summary>
    private const string BundleLevelStringFormat = "{0}-{1}";
    private string currentBundleId;
    private int currentLevel;
    private List<MusicBundle> bundles;
    /// <summary>
    /// Tracks per cache key. It is created in OnInit, so OnInit must run before UpdateGui.
    /// </summary>
    private Dictionary<string, List<TrackData>> tracks;

    #region REST Methods

    /// <summary>
    /// Called only once after Controller is created
    /// </summary>
	public override void OnInit()
    {
        tracks = new Dictionary<string, List<TrackData>>();
    }

    /// <summary>
    /// Called after GUI Screen associated with this controller is opened
    /// </summary>
    /// <param name="param">Parameter.</param>
    public override void OnGuiShown(Dictionary<string, object> param = null)
    {
        // Clearing the bundle id makes UpdateGui select the first bundle at level 1 on every
        // showing.
        currentBundleId = null;
        currentLevel = 0;
        UpdateGui();
    }

    /// <summary>
    /// Called after GUI Screen associated with this controller is closed
    /// </summary>
    public override void OnGuiHidden()
    {
    }

    /// <summary>
    /// Sets up view to proper state based on parameters
    /// </summary>
    /// <param name="param">params to update UI</param>
    public override void UpdateGui(Dictionary<string, object> param = null)
    {
        var parameters = new Dictionary<string, object>();
        
        // Bundles load only while the list is null or empty, and the bundles key is sent only on
        // that loading pass.
        if (bundles == null || bundles.Count == 0)
        {
            //We haven't loaded the bundles yet
            bundles = MELLENIAContentProvider.Instance.GetBundlesWithCategories();
            tracks.Clear();
            for (int i = 0; i < bundles.Count; i++)
            {
                for(int j = 1; j <= 3; j++)
                {
                    var trackData = bundles[i].GetTracksForLevel(j);
                    // Add throws if two bundles share an id, because the key would repeat.
                    tracks.Add(string.Format(BundleLevelStringFormat, bundles[i].bundleId, j), trackData);
                }
            }
           
            parameters.Add("bundles", bundles);
            currentBundleId = bundles[0].bundleId;
            currentLevel = 1;
        }
        else if (string.IsNullOrEmpty(currentBundleId))
        {
            currentBundleId = bundles[0].bundleId;
            currentLevel = 1;
        }
        parameters.Add("bundleId", currentBundleId);
        parameters.Add("bundleLevel", currentLevel);
        // The lookup throws KeyNotFoundException when the current level is outside 1 to 3 or the
        // bundle id was never cached.
        parameters.Add("trackData", tracks[string.Format(BundleLevelStringFormat, currentBundleId, currentLevel)]);
        _view.UpdateGui(parameters);
    }

    // Call back of View associated with this Controller
    public override void SubscribeViewEvents()
    {
        (_view as TestPackSongsView).EvPackSelected += OnPackSelected;
        (_view as TestPackSongsView).EvLevelSelected += OnLevelSelected;
        (_view as TestPackSongsView).EvPlayButtonPressed += OnPlayButtonPressed;
        (_view as TestPackSongsView).EvLoveButtonPressed += OnLoveButtonPressed;
        (_view as TestPackSongsView).EvITunesButtonPressed += OnITunesButtonPressed;
        (_view as TestPackSongsView).EvAmazonButtonPressed += OnAmazonButtonPressed;
        (_view as TestPackSongsView).EvSpotifyButtonPressed += OnSpotifyButtonPressed;
        (_view as TestPackSongsView).EvDeleteButtonPressed += OnBinButtonPressed;
    }

    // Call back of View that are called by the View
    public override void UnsubscribeViewEvents() {
        (_view as TestPackSongsView).EvPackSelected -= OnPackSelected;
        (_view as TestPackSongsView).EvLevelSelected -= OnLevelSelected;
        (_view as TestPackSongsView).EvPlayButtonPressed -= OnPlayButtonPressed;
        (_view as TestPackSongsView).EvLoveButtonPressed -= OnLoveButtonPressed;
        (_view as TestPackSongsView).EvITunesButtonPressed -= OnITunesButtonPressed;
        (_view as TestPackSongsView).EvAmazonButtonPressed -= OnAmazonButtonPressed;
        (_view as TestPackSongsView).EvSpotifyButtonPressed -= OnSpotifyButtonPressed;
        (_view as TestPackSongsView).EvDeleteButtonPressed -= OnBinButtonPressed;
    }

    #endregion

    void OnPackSelected(string bundleId)
    {
        currentBundleId = bundleId;
        UpdateTracks();
    }

    void OnLevelSelected(int level)
    {
        currentLevel = level;
        UpdateTracks();
    }

    /// <summary>
    /// Acts as a toggle: a playing track is stopped first, and the pressed track plays only if it
    /// differs from the one stopped. For example, with A playing, pressing B stops A and plays B;
    /// pressing B again stops B and plays nothing.
    /// </summary>
    void OnPlayButtonPressed(TrackData data)
    {
        TrackData toStop = null;
        if(MusicPlayer.Instance.IsPlaying)
        {
            toStop = MusicPlayer.Instance.CurrentTrack;
            // Detaches the handler before calling OnTrackEnded directly to reset the view. The
            // second removal inside that call does nothing, because removing an absent delegate is
            // a no-op.
            MusicPlayer.Instance.EvTrackEnded -= OnTrackEnded;
            OnTrackEnded(toStop.uniqueId);
            MusicPlayer.Instance.StopCurrentTrack();
            (_view as TestPackSongsView).StopCurrentTrack();
        }
        if(toStop == null || toStop.uniqueId != data.uniqueId)
        {
            // Attached for each play. OnTrackEnded removes it, so handlers do not stack across
            // plays.
            MusicPlayer.Instance.EvTrackEnded += OnTrackEnded;
            MusicPlayer.Instance.PlayTrack(data);
        }
    }

    void OnTrackEnded(string key)
    {
        MusicPlayer.Instance.EvTrackEnded -= OnTrackEnded;
        (_view as TestPackSongsView).StopCurrentTrack();
    }

    void OnBinButtonPressed(TrackData data)
    {
        Debug.LogFormat("My Music Button pressed for track '{0}'", data.name);
        var param = new Dictionary<string, object>();
        param.Add("Track", data);
        // Stops playback only when the track to delete is the current one, and resets the view's
        // play buttons before the confirmation shows.
        if (MusicPlayer.Instance.IsPlaying && MusicPlayer.Instance.CurrentTrack == data)
        {
            MusicPlayer.Instance.StopCurrentTrack();
            (_view as TestPackSongsView).ResetPlayButtons();
        }
        GUISystem.Instance.ShowPopup("ConfirmDeleteTrack", param);
    }

    void OnLoveButtonPressed(TrackData data)
    {
        // Bundles are already loaded, so this only re-sends the current selection and its tracks.
        UpdateGui();
    }

    void OnITunesButtonPressed(TrackData data)
    {
        Debug.LogFormat("Amazon Button pressed for track '{0}'", data.name);
        // Opens the track's iOS download link, while the next handler opens the Android link.
        Application.OpenURL(data.downloadLinkIos);
    }

    void OnAmazonButtonPressed(TrackData data)
    {
        Debug.LogFormat("Amazon Button pressed for track '{0}'", data.name);
        Application.OpenURL(data.downloadLinkAndroid);
    }

    void OnSpotifyButtonPressed(TrackData data)
    {

    }

    #region AppEvents

    // Subscribe to Application events
    public override void SubscribeAppEvents()
    {
        // The loaded event goes straight to the view's handler. _view must stay the same object
        // until UnsubscribeAppEvents, or the removal targets a different delegate.
        MusicPlayer.Instance.EvTrackLoaded += (_view as TestPackSongsView).OnTrackLoaded;
    }

    // Unsubscribe from Application events
    public override void UnsubscribeAppEvents() {
        MusicPlayer.Instance.EvTrackLoaded -= (_view as TestPackSongsView).OnTrackLoaded;
    }

	#endregion

    #region Helper methods

    /// <summary>
    /// Does the same lookup as UpdateGui without defaulting the selection, so currentBundleId and
    /// currentLevel must already form a cached key.
    /// </summary>
    void UpdateTracks()
    {
        var param = new Dictionary<string, object>();
        param.Add("bundleId", currentBundleId);
        param.Add("bundleLevel", currentLevel);
        param.Add("trackData", tracks[string.Format(BundleLevelStringFormat, currentBundleId, currentLevel)]);
        _view.UpdateGui(param);
    }

    #endregion
}
