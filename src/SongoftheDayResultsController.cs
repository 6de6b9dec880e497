/*
 * Results screen for a song-of-the-day game that lets the player preview, save and buy the round's
 * tracks. OnGuiShown passes its parameters to the view, then records the current game's bundle id
 * for saving tracks. Play presses toggle the preview: a press stops whatever is playing, and it
 * starts the pressed track unless that track was the one playing. EvTrackEnded is subscribed only
 * while a preview started here is playing.
 */
using System.Collections.Generic;
using UnityEngine;
using MELLENIA.Cache;
using MELLENIA.MusicPlayerModule;
using MELLENIA.Gameplay;
using MELLENIA.PlayerProfile;
using MELLENIA.GUI;
using MELLENIA.Utils;

public class SongoftheDayResultsController : GuiBaseController
{
    private string bundleId;

    public SongoftheDayResultsController()
    {
        
    }

    public override void OnInit()
    {
       
    }

    public override void OnGuiShown(Dictionary<string, object> param = null)
    {
        UpdateGui(param);

        // Read after the view update, from the game currently held by GameplayModule.
        bundleId = Singleton<GameplayModule>.Instance.CurrentGame.bundleId;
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
        (_view as SongoftheDayResultsView).EvBuyButtonPressed += OnBuyButtonPressed;
        (_view as SongoftheDayResultsView).EvPlayButtonPressed += OnPlayButtonPressed;
        (_view as SongoftheDayResultsView).EvMyMusicButtonPressed += OnMyMusicButtonPressed;
        (_view as SongoftheDayResultsView).EvAmazonButtonPressed += OnAmazonButtonPressed;
        (_view as SongoftheDayResultsView).EvITunesButtonPressed += OnITunesButtonPressed;
    }

    public override void UnsubscribeViewEvents()
    {
        (_view as SongoftheDayResultsView).EvBuyButtonPressed -= OnBuyButtonPressed;
        (_view as SongoftheDayResultsView).EvPlayButtonPressed -= OnPlayButtonPressed;
        (_view as SongoftheDayResultsView).EvMyMusicButtonPressed -= OnMyMusicButtonPressed;
        (_view as SongoftheDayResultsView).EvAmazonButtonPressed -= OnAmazonButtonPressed;
        (_view as SongoftheDayResultsView).EvITunesButtonPressed -= OnITunesButtonPressed;
    }


    private void OnBuyButtonPressed(MusicBundle bundle)
    {        
        var newParams = new Dictionary<string, object>();
        // The popup receives only the bundle id, not the bundle object.
        newParams.Add("bundle", bundle.bundleId);
        GUISystem.Instance.ShowPopup("LockedPackPopup", newParams);
    }

    private void OnPlayButtonPressed(TrackData data)
    {
        TrackData currentTrack = null;
        // A playing track is stopped first. OnTrackEnded is called by hand, after its subscription
        // is removed, so the view resets its playing state.
        if (Singleton<MusicPlayer>.Instance.IsPlaying)
        {
            currentTrack = Singleton<MusicPlayer>.Instance.CurrentTrack;

            Singleton<MusicPlayer>.Instance.EvTrackEnded -= OnTrackEnded;
            OnTrackEnded(currentTrack.uniqueId);

            Singleton<MusicPlayer>.Instance.StopCurrentTrack();
        }

        // Starts the pressed track unless it was the one just stopped, so a second press on the
        // same track acts as stop. Tracks are matched by uniqueId.
        if (currentTrack == null || currentTrack.uniqueId != data.uniqueId)
        {
            Singleton<MusicPlayer>.Instance.EvTrackEnded += OnTrackEnded;
            Singleton<MusicPlayer>.Instance.PlayTrack(data);
        }
    }

    private void OnTrackEnded(string key)
    {
        // The subscription lasts one play only; it is added again each time a preview starts.
        Singleton<MusicPlayer>.Instance.EvTrackEnded -= OnTrackEnded;
        (_view as SongoftheDayResultsView).StopCurrentTrack();
    }

    private void OnMyMusicButtonPressed(TrackData data)
    {
        Debug.LogFormat("My Music Button pressed for track '{0}'", data.name);

        // Toggles the track in My Music, saving it together with the bundle id recorded in
        // OnGuiShown.
        if (!PlayerProfile.Instance.ExistsInMyMusic(data.uniqueId))
        {
            PlayerProfile.Instance.AddToMyMusic(data, bundleId);
        }
        else
        {
            PlayerProfile.Instance.RemoveFromMyMusic(data.uniqueId);

            // The casts make this a reference comparison, so playback is stopped only when the
            // player holds this same TrackData instance.
            if (Singleton<MusicPlayer>.Instance.IsPlaying && (object)Singleton<MusicPlayer>.Instance.CurrentTrack == (object)data)
            {
                (_view as SongoftheDayResultsView).StopCurrentTrack();
                Singleton<MusicPlayer>.Instance.StopCurrentTrack();
            }
        }

        (_view as SongoftheDayResultsView).SetLoveButtonColours();
    }

    private void OnAmazonButtonPressed(TrackData data)
    {
        Debug.LogFormat("Amazon Button pressed for track '{0}'", data.name);

        // This button opens the track's Android download link.
        Application.OpenURL(data.downloadLinkAndroid);
    }

    private void OnITunesButtonPressed(TrackData data)
    {
        Debug.LogFormat("iTunes Button pressed for track '{0}'", data.name);

        // This button opens the track's iOS download link.
        Application.OpenURL(data.downloadLinkIos);
    }

    public override void SubscribeAppEvents()
    {
        
    }

    public override void UnsubscribeAppEvents()
    {
       
    }
}
