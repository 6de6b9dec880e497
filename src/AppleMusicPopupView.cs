/*
 * Shows a track popup for an external music service. UpdateGui fills in the artist, title and
 * album art from a TrackData entry and swaps the play and pause icons, while each button press is
 * forwarded as a parameterless event for a listener to handle. State changes arrive only through
 * the param dictionary, where "trackData" is the only key whose value is read; the other keys only
 * need to be present. Show and hide toggle the container directly, or the whole game object when
 * there is no container.
 */
using MELLENIA.GUI;
using UnityEngine.UI;
using System.Collections.Generic;
using MELLENIA.Cache;

public class AppleMusicPopupView : GuiBaseView
{
    UIImage albumArt;
    UIImage imagePlay;
    UIImage imagePause;

    UIButton playTrackButton;
    UIButton addToPlaylistButton;
    UIButton openInAppleMusicButton;
    UIButton openItunesLink;

    UIButton closeButton;
    
    UITextbox artistName;
    UITextbox trackName;

    public event System.Action EvPlayTrackPressed;
    public event System.Action EvAddToPlaylistPressed;
    public event System.Action EvOpenInAppleMusicPressed;
    public event System.Action EvOpenInItunes;
    public event System.Action EvOnCloseButtonPressed;

    public override void OnInit()
    {
        container = GetComponent<UIContainer>();
        container.Initialise();
        artistName = container.GetElement<UITextbox>("ArtistName");
        trackName = container.GetElement<UITextbox>("TrackTitle");

        albumArt = container.GetElement<UIImage>("AlbumArt");

        // The play button is its own sub-container holding both icons and the clickable element.
        UIContainer playButton = container.GetContainer("PlayButton");
        imagePlay = playButton.GetElement<UIImage>("PlayIcon");
        imagePause = playButton.GetElement<UIImage>("PauseIcon");

        playTrackButton = playButton.GetElement<UIButton>("Button");
        playTrackButton.AddListener(OnPlayTrackButtonPressed);

        // The call-to-action buttons are bound by numbered names: 2 raises the add-to-playlist
        // event, 3 the open-in-app event and 4 the link event.
        addToPlaylistButton = container.GetElement<UIButton>("CTAButton2");
        addToPlaylistButton.AddListener(OnAddToPlaylistButtonPressed);

        openInAppleMusicButton = container.GetElement<UIButton>("CTAButton3");
        openInAppleMusicButton.AddListener(OnOpenInAppleMusicPressed);

        openItunesLink = container.GetElement<UIButton>("CTAButton4");
        openItunesLink.AddListener(OnOpenInItunesPressed);

        closeButton = container.GetElement<UIButton>("CloseButton");
        closeButton.AddListener(() => { if (EvOnCloseButtonPressed != null) EvOnCloseButtonPressed(); });
    }
    
    public override void UpdateGui(Dictionary<string, object> param = null)
    {
        if (param != null && param.ContainsKey("trackData"))
        {
            TrackData track = param["trackData"] as TrackData;
            artistName.SetText(track.author);
            trackName.SetText(track.name);
            // Artwork is fetched by its code and set through the image callback once the provider
            // delivers it.
            MELLENIAContentProvider.Instance.LoadTexture(track.albumArtworkCode, albumArt.SetImageCallback);
        }

        if(param != null && param.ContainsKey("appleMusicPlaying"))
        {
            imagePlay.Hide();
            imagePause.Show();
        }

        // This check runs after the playing check, so if both keys are present the play icon ends
        // up shown.
        if (param != null && param.ContainsKey("appleMusicStopping"))
        {
            imagePlay.Show();
            imagePause.Hide();
        }
    }
    public override void ShowGui(Dictionary<string, object> param = null)
    {
        if (container == null)
        {
            gameObject.SetActive(true);
        }
        else
        {
            container.Show();
            // With no parameters UpdateGui changes nothing, so the popup reopens with the track
            // and icon state left from the previous update.
            UpdateGui();
        }
    }

    public override void HideGui()
    {
        if (container == null)
        {
            // Mirrors ShowGui's fallback: without a container the whole object is deactivated.
            gameObject.SetActive(false);
        }
        else
        {
            container.Hide();
        }
    }

    /// <summary>
    /// The press only raises an event; the icon swap waits for a later UpdateGui with
    /// "appleMusicPlaying" or "appleMusicStopping".
    /// </summary>
    void OnPlayTrackButtonPressed()
    {
        if(EvPlayTrackPressed != null)
        {
            EvPlayTrackPressed();
        }
    }

    void OnAddToPlaylistButtonPressed()
    {
        if(EvAddToPlaylistPressed != null)
        {
            EvAddToPlaylistPressed();
        }
    }

    void OnOpenInAppleMusicPressed()
    {
        if(EvOpenInAppleMusicPressed != null)
        {
            EvOpenInAppleMusicPressed();
        }
    }

    void OnOpenInItunesPressed()
    {
        if(EvOpenInItunes != null)
        {
            EvOpenInItunes();
        }
    }
}
