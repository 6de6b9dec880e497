/*
 * Drives the saved-tracks screen: it shows the profile's track list with favorites first and
 * handles the per-track play, favorite, delete and store-link buttons. Toggling a favorite
 * rewrites the profile entry and then calls UpdateGui. UpdateGui re-sorts the list and stores it
 * back on the profile before sending it to the view under "data". Playback goes through the
 * MusicPlayer singleton. While app events are subscribed, its track-loaded event goes straight to
 * the view.
 */
using System.Collections.Generic;
using System.Linq;
using MELLENIA;
using MELLENIA.GUI;
using MELLENIA.Cache;
using MELLENIA.Utils;
using MELLENIA.MusicPlayerModule;
using MELLENIA.PlayerProfile;

public class MyMusicController : GuiBaseController
{
    #region methods

    public MyMusicController() { }

    public override void OnInit()
    {
        
    }

    public override void OnGuiShown(Dictionary<string, object> param = null)
    {
        UpdateGui();
    }

    public override void OnGuiHidden()
    {
    }

    public override void UpdateGui(Dictionary<string, object> param = null)
    {
        var updateParam = new Dictionary<string, object>();

        // OrderBy on !isFavorite puts favorites first because false sorts before true; the sort is
        // stable, so tracks keep their existing order within each group. Writing the result back
        // makes the profile's order match what the view shows.
        List<PlayerTrack> sortedTracks = PlayerProfile.Instance.MyMusicTracks.OrderBy(o => !o.isFavorite).ToList();
        PlayerProfile.Instance.MyMusicTracks = sortedTracks;

        updateParam.Add("data", sortedTracks);

        _view.UpdateGui(updateParam);
    }

    #endregion

    #region event subscription

    public override void SubscribeViewEvents()
    {
        (_view as MyMusicView).EvPlayButtonPressed += OnPlayButtonPressed;
        (_view as MyMusicView).EvLoveButtonPressed += OnLoveButtonPressed;
        (_view as MyMusicView).EvITunesButtonPressed += OnITunesButtonPressed;
        (_view as MyMusicView).EvAmazonButtonPressed += OnAmazonButtonPressed;
        (_view as MyMusicView).EvSpotifyButtonPressed += OnSpotifyButtonPressed;

        (_view as MyMusicView).EvDeleteButtonPressed += OnBinButtonPressed;
    }

    public override void UnsubscribeViewEvents()
    {
        (_view as MyMusicView).EvPlayButtonPressed -= OnPlayButtonPressed;
        (_view as MyMusicView).EvLoveButtonPressed -= OnLoveButtonPressed;
        (_view as MyMusicView).EvITunesButtonPressed -= OnITunesButtonPressed;
        (_view as MyMusicView).EvAmazonButtonPressed -= OnAmazonButtonPressed;
        (_view as MyMusicView).EvSpotifyButtonPressed -= OnSpotifyButtonPressed;

        (_view as MyMusicView).EvDeleteButtonPressed -= OnBinButtonPressed;
    }
    
    private void OnPlayButtonPressed(TrackData data)
    {
        // Each press adds one EvTrackEnded subscription, and OnTrackEnded removes one when it
        // fires, so the view's play state is reset after the track finishes.
        MusicPlayer.Instance.EvTrackEnded += OnTrackEnded;
        MusicPlayer.Instance.PlayTrack(data, false);
    }

    void OnTrackEnded(string key)
    {
        MusicPlayer.Instance.EvTrackEnded -= OnTrackEnded;
        (_view as MyMusicView).StopCurrentTrack();
    }

    private void OnBinButtonPressed(TrackData data)
    {
        UnityEngine.Debug.LogFormat("My Music Button pressed for track '{0}'", data.name);

        var param = new Dictionary<string, object>();
        param.Add("Track", data);

        // Playback is stopped, and the play buttons reset, only when the track being deleted is
        // the one currently playing.
        if (MusicPlayer.Instance.IsPlaying && MusicPlayer.Instance.CurrentTrack == data)
        {
            MusicPlayer.Instance.StopCurrentTrack();
            (_view as MyMusicView).ResetPlayButtons();
        }

        GUISystem.Instance.ShowPopup("ConfirmDeleteTrack", param);
    }

    private void OnLoveButtonPressed(PlayerTrack data)
    {
        // Both branches remove the entry by uniqueId and re-add the same object with the flag
        // flipped; UpdateGui then re-sorts, so the track moves into its new group.
        if (data.isFavorite)                                    // Remove track from favorites
        {
            PlayerProfile.Instance.RemoveFromMyMusic(data.uniqueId);

            data.isFavorite = false;
            PlayerProfile.Instance.AddToMyMusic(data);
        }
        else                                                    // Add track to favorites
        {
            PlayerProfile.Instance.RemoveFromMyMusic(data.uniqueId);

            data.isFavorite = true;
            PlayerProfile.Instance.AddToMyMusic(data);
        }

        UpdateGui();
    }

    private void OnITunesButtonPressed(TrackData data)
    {
        UnityEngine.Debug.LogFormat("Apple Button pressed for track '{0}'", data.name);

        var param = new Dictionary<string, object>();
        param.Add("trackData", data);

        GUISystem.Instance.ShowPopup("AppleMusicPopup", param);
    }

    private void OnAmazonButtonPressed(TrackData data)
    {
        var param = new Dictionary<string, object>();
        param.Add("trackData", data);

        GUISystem.Instance.ShowPopup("AppleMusicPopup", param);
    }

    private void OnSpotifyButtonPressed(TrackData data)
    {
        
    }

    #endregion

    #region app events
    public override void SubscribeAppEvents()
    {
        // Attaches the view's own handler directly; unsubscribing must happen while _view is the
        // same instance, or the handler stays attached.
        MusicPlayer.Instance.EvTrackLoaded += (_view as MyMusicView).OnTrackLoaded;
    }

    public override void UnsubscribeAppEvents()
    {
        MusicPlayer.Instance.EvTrackLoaded -= (_view as MyMusicView).OnTrackLoaded;
    }
    #endregion
}
