/*
 * Binds one track row to its child UI elements and fills it from a player track looked up in the
 * content provider. Init must run before SetData, Show or Hide, since it resolves every element by
 * name inside the parent container. Button presses are raised as events carrying the row's index,
 * track data or player track, and only when something has subscribed. SwitchPlayModeIcon keeps a
 * local play/pause flag that flips on each call.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using DG.Tweening;
using MELLENIA.Cache;
using MELLENIA.PlayerProfile;

public class MyMusicTrack : MonoBehaviour
{
    private UIContainer container;
    private UIContainer loadingCont;
    private UIContainer buyButtonCont;

    public UIImage imageBackground;
    public UIImage fade;
    public UIImage imagePlay;
    public UIImage imagePause;
    public UIImage imageSpinner;
    public UIImage imageApple;
    public UIImage imageAndroid;
    public UIImage Favourited;
    public UIImage imageMinus;
    public UIImage albumArt;

    private UITextbox textboxTitle;
    private UITextbox textboxArtist;

    private UIButton buttonPlay;
    private UIButton buttonCTA;
    private UIButton buttonFavourite;
    private UIButton buttonBin;

    /// <summary>
    /// Position of this row in its list, set by Init and sent back with the play event.
    /// </summary>
    public int trackIndex;
    public TrackData trackData;
    public PlayerTrack playerTrack;
    private bool isPlaying = false;

    public event Action<int, TrackData> EvPlayButtonPressed;
    public event Action<PlayerTrack> EvLoveButtonPressed;
    public event Action<TrackData> EvITunesButtonPressed;
    public event Action<TrackData> EvAmazonButtonPressed;
    public event Action<TrackData> EvDeleteButtonPressed;

    /// <summary>
    /// Looks up this row's container by name in the parent, then each child element inside it, and
    /// wires the buttons to the private handlers.
    /// </summary>
    public void Init(int index, UIContainer parent, string containerName)
    {
        trackIndex = index;

        container = parent.GetContainer(containerName);

        Favourited = container.GetElement<UIImage>("Favourited");
        fade = container.GetElement<UIImage>("Fade");
        textboxTitle = container.GetElement<UITextbox>("SongTitle");
        textboxArtist = container.GetElement<UITextbox>("Artist");
        albumArt = container.GetElement<UIImage>("AlbumImage");
        imagePlay = container.GetElement<UIImage>("PlayIcon");
        imagePause = container.GetElement<UIImage>("PauseIcon");
        imageSpinner = container.GetElement<UIImage>("Spinner");

        buttonPlay = container.GetElement<UIButton>("PlayButton");
        buttonPlay.AddListener(OnPlayButtonPressed);

        buttonFavourite = container.GetElement<UIButton>("FavouriteButton");
        buttonFavourite.AddListener(OnLoveButtonPressed);

        imageMinus = container.GetElement<UIImage>("MinusIcon");

        buttonBin = container.GetElement<UIButton>("DeleteButton");
        buttonBin.AddListener(OnDeleteButtonPressed);

        buyButtonCont = container.GetContainer("BuyNowButton");

        buttonCTA = buyButtonCont.GetElement<UIButton>("CTAButton");

        imageAndroid = buyButtonCont.GetElement<UIImage>("AndroidIcon");
        imageApple = buyButtonCont.GetElement<UIImage>("AppleIcon");

        // Starts with the buy button and Android icon shown and the Apple icon hidden; SetData
        // later decides whether the buy button shows.
        buyButtonCont.Show();
        imageAndroid.Show();
        imageApple.Hide();

        // The call-to-action button raises the Amazon event.
        buttonCTA.AddListener(() => { 
             OnAmazonButtonPressed();
        });

        imagePause.Hide();
        imageSpinner.Hide();
    }

    /// <summary>
    /// Resolves track data from the bundle id and track code; if the track is missing, the row is
    /// hidden and left with its earlier contents.
    /// </summary>
    public void SetData(PlayerTrack data, bool isMyMusic = false)
    {
        playerTrack = data;

        trackData = MELLENIAContentProvider.Instance.GetBundle(playerTrack.bundleId).GetTrack(playerTrack.code);
        if (trackData == null)
        {
            Debug.LogErrorFormat("MyMusicTrack - Track data for bundle '{0}' and track '{1}' is null!", playerTrack.bundleId, playerTrack.code);
            Hide();
            return;
        }

        // Delete, favourite and minus controls appear only in My Music mode.
        if (isMyMusic)
        {
            buttonBin.Show();
            buttonFavourite.Show();
            imageMinus.Show();
        }
        else
        {
            buttonBin.Hide();
            buttonFavourite.Hide();
            imageMinus.Hide();
        }

        textboxTitle.SetText(trackData.name);
        textboxArtist.SetText(trackData.author);
        MELLENIAContentProvider.Instance.LoadTexture(trackData.albumArtworkCode, albumArt.SetImageCallback);
   
        SetColour(isMyMusic);
        ShowHideFade(false);

        // The buy button is shown only when the track has a non-empty Android download link.
        buyButtonCont.ShowHide(!string.IsNullOrEmpty(trackData.downloadLinkAndroid));
    }

    /// <summary>
    /// The favourite marker shows only in My Music mode and only when the track is marked
    /// favourite.
    /// </summary>
    public void SetColour(bool ismymusic)
    {
        if (ismymusic)
        {
            if (playerTrack.isFavorite)
            {
                Favourited.Show();
            }
            else
            {
                Favourited.Hide();
            }
        }
        else
        {
            Favourited.Hide();
        }
    }

    public void Show()
    {
        container.Show();
    }

    public void Hide()
    {
        container.Hide();
    }

    /// <summary>
    /// The flag starts false, so the first call hides the play icon, shows pause and sets the flag
    /// true; the next call reverses this.
    /// </summary>
    public void SwitchPlayModeIcon()
    {
        imagePlay.ShowHide(isPlaying);
        imagePause.ShowHide(!isPlaying);
        isPlaying = !isPlaying;
    }


    private void OnPlayButtonPressed()
    {
        if (EvPlayButtonPressed != null)
        {
            EvPlayButtonPressed(trackIndex, trackData);
        }
    }

    private void OnLoveButtonPressed()
    {
        if (EvLoveButtonPressed != null)
        {
            EvLoveButtonPressed(playerTrack);
        }
    }

    private void OnITunesButtonPressed()
    {
        if (EvITunesButtonPressed != null)
        {
            EvITunesButtonPressed(trackData);
        }
    }

    private void OnAmazonButtonPressed()
    {
        if (EvAmazonButtonPressed != null)
        {
            EvAmazonButtonPressed(trackData);
        }
    }

    private void OnDeleteButtonPressed()
    {
        if (EvDeleteButtonPressed != null)
        {
            EvDeleteButtonPressed(trackData);
        }
    }

    public void ShowHideFade(bool show)
    {
        fade.ShowHide(show);
    }
}
