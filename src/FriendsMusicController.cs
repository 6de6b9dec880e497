/*
 * Screen listing a friend's music tracks, with play, love and store buttons for each track.
 * Playing subscribes to the MusicPlayer singleton's track-ended event for that play, and the
 * handler unsubscribes when it fires and tells the view to stop its current track. Love toggles
 * the track in the player's own music list and stops playback if the removed track is the one
 * playing. While app events are subscribed, the player's track-loaded event goes directly to a
 * handler on the view.
 */
using MELLENIA.Cache;
using MELLENIA.GUI;
using MELLENIA.MusicPlayerModule;
using MELLENIA.PlayerProfile;
using MELLENIA.Utils;
using System.Collections.Generic;
using UnityEngine;

public class FriendsMusicController : GuiBaseController
{
    public FriendsMusicController()
    {

    }

    public override void OnInit()
    {

    }

    public override void OnGuiShown(Dictionary<string, object> param = null)
    {
        UpdateGui(param);
    }

    public override void OnGuiHidden()
    {

    }

    public override void UpdateGui(Dictionary<string, object> param = null)
    {
        _view.UpdateGui(param);
    }

    public override void SubscribeViewEvents()
    {
        (_view as FriendsMusicView).EvPlayButtonPressed += OnPlayButtonPressed;
        (_view as FriendsMusicView).EvLoveButtonPressed += OnLoveButtonPressed;
        (_view as FriendsMusicView).EvITunesButtonPressed += OnITunesButtonPressed;
        (_view as FriendsMusicView).EvAmazonButtonPressed += OnAmazonButtonPressed;
        (_view as FriendsMusicView).EvSpotifyButtonPressed += OnSpotifyButtonPressed;
    }

    public override void UnsubscribeViewEvents()
    {
        (_view as FriendsMusicView).EvPlayButtonPressed -= OnPlayButtonPressed;
        (_view as FriendsMusicView).EvLoveButtonPressed -= OnLoveButtonPressed;
        (_view as FriendsMusicView).EvITunesButtonPressed -= OnITunesButtonPressed;
        (_view as FriendsMusicView).EvAmazonButtonPressed -= OnAmazonButtonPressed;
        (_view as FriendsMusicView).EvSpotifyButtonPressed -= OnSpotifyButtonPressed;
    }
      
    private void OnPlayButtonPressed(TrackData data)
    {
        // The handler removes itself when it runs, so each press adds one subscription that lasts
        // until one track-ended event.
        Singleton<MusicPlayer>.Instance.EvTrackEnded += OnTrackEnded;
        Singleton<MusicPlayer>.Instance.PlayTrack(data, false);
    }

    private void OnTrackEnded(string key)
    {
        Singleton<MusicPlayer>.Instance.EvTrackEnded -= OnTrackEnded;
        (_view as FriendsMusicView).StopCurrentTrack();
    }

    private void OnLoveButtonPressed(PlayerTrack data)
    {
        Debug.LogFormat("My Music Button pressed for track '{0}'", data.uniqueId);
        if (!PlayerProfile.Instance.ExistsInMyMusic(data.uniqueId))
            PlayerProfile.Instance.AddToMyMusic(data);
        else
        {
            PlayerProfile.Instance.RemoveFromMyMusic(data.uniqueId);
            // Playback stops only when something is playing and the current track's code matches
            // the removed track's code; other removals leave playback alone.
            if (Singleton<MusicPlayer>.Instance.IsPlaying && Singleton<MusicPlayer>.Instance.CurrentTrack.code == data.code)
            {
                Singleton<MusicPlayer>.Instance.StopCurrentTrack(null);
                (_view as FriendsMusicView).ResetPlayButtons();
            }
        }
        UpdateGui();
    }

    private void OnITunesButtonPressed(TrackData data)
    {
        Dictionary<string, object> param = new Dictionary<string, object>();
        param.Add("trackData", data);
        // The iTunes button opens no link here; it shows the AppleMusic popup with the track under
        // the trackData key.
        GUISystem.Instance.ShowPopup(GuiPopup.AppleMusicPopup, param);
    }

    private void OnAmazonButtonPressed(TrackData data)
    {
        Debug.LogFormat("Amazon Button pressed for track '{0}'", data.name);
        // The Amazon button opens the track's Android download link directly.
        Application.OpenURL(data.downloadLinkAndroid);
    }

    private void OnSpotifyButtonPressed(TrackData data)
    {

    }

    public override void SubscribeAppEvents()
    {
        // The view's own method is attached, so the removal in UnsubscribeAppEvents matches only
        // while _view is the same instance.
        Singleton<MusicPlayer>.Instance.EvTrackLoaded += (_view as FriendsMusicView).OnTrackLoaded;
    }

    public override void UnsubscribeAppEvents()
    {
        Singleton<MusicPlayer>.Instance.EvTrackLoaded -= (_view as FriendsMusicView).OnTrackLoaded;
    }


}
