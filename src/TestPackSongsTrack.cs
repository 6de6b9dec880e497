/*
 * A single track row in a pack's song list. Init finds the row's child elements by name under the
 * parent container and hooks up each button. SetData fills in the text, colours and loading state.
 * Button presses are passed on as events that carry trackData, and the play event also carries
 * trackIndex. The plus and close buttons slide a buy panel in or out through a coroutine, and
 * canPressAnimButtons blocks new slides while one is running. Init must run before SetData, Show
 * or any button press, because every element reference is assigned there.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MELLENIA.Cache;
using MELLENIA.PlayerProfile;
using UnityEngine;
using UnityEngine.Events;

public class TestPackSongsTrack : MonoBehaviour
{
    /// <summary>
    /// Duration in seconds of one buy-panel slide, used as the time span of the easing curve.
    /// </summary>
    private const float OpenCloseAnimSpeed = 0.5f;

    #region Events

    /// <summary>
    /// Carries this row's trackIndex along with the data, so the listening view knows which row's
    /// play and pause icons to change.
    /// </summary>
    public event Action<int, TrackData> EvPlayButtonPressed;
    public event Action<TrackData> EvLoveButtonPressed;
    public event Action<TrackData> EvITunesButtonPressed;
    public event Action<TrackData> EvAmazonButtonPressed;
    public event Action<TrackData> EvSpotifyButtonPressed;
    public event Action<TrackData> EvDeleteButtonPressed;

	#endregion

    #region Variables

    /// <summary>
    /// Root of this row, looked up by name in Init. The other elements are found under it, under
    /// buyContainer or under playButCont.
    /// </summary>
    private UIContainer container;
    private UIContainer loadingCont;
    private UIContainer playButCont;
    private UIContainer buyContainer;

    public UIImage imageBackground;
    public UIImage imagePlay;
    public UIImage imagePause;
    public UIImage Favourited;


    private UITextbox textboxIndex;
    private UITextbox textboxTitle;
    private UITextbox textboxArtist;

    private UIButton buttonPlay;
    private UIButton buttonPlus;
    private UIButton buttonBack;
    private UIButton buttonLove;
    private UIButton buttonITunes;
    private UIButton buttonAmazon;
    private UIButton buttonSpotify;
    private UIButton buttonBin;

    /// <summary>
    /// Zero-based row position, shown as trackIndex + 1. The owning view may overwrite it before
    /// calling SetData.
    /// </summary>
    public int trackIndex;
    public TrackData trackData;
    private RectTransform buyRectTransform;

    /// <summary>
    /// Left and right X targets for the buy panel. They are recomputed from this row's
    /// RectTransform each time a slide starts.
    /// </summary>
    private float animateInXPos;
    private float animateOutXPos;
    /// <summary>
    /// Set to false when a slide starts and back to true when the coroutine ends, so plus or close
    /// presses during a slide are ignored.
    /// </summary>
    private bool canPressAnimButtons;
    private bool isPlaying;
    /// <summary>
    /// Read by SetData to choose between the play button container and the loading container. The
    /// owning view sets it before calling SetData.
    /// </summary>
    public bool hasLoaded = false;

    #endregion

    /// <summary>
    /// Caches the element references and attaches a handler to each button. The close, love, store
    /// and delete buttons are looked up inside buyContainer, and the play icons and button inside
    /// playButCont. The row starts with the pause icon and the Spotify button hidden.
    /// </summary>
    public void Init(int index, UIContainer parent, string containerName)
    {
        trackIndex = index;

        container = parent.GetContainer(containerName);
        loadingCont = container.GetContainer("Track-Loading");
        buyContainer = container.GetContainer("TRACK-BUY");
        Favourited = container.GetElement<UIImage>("Favourited");
        playButCont = container.GetContainer("PLAY-BUTTON ");

        textboxIndex = container.GetElement<UITextbox>("TRACK-NUMBER");
        textboxTitle = container.GetElement<UITextbox>("TRACK-TITLE");
        textboxArtist = container.GetElement<UITextbox>("TRACK-ARTIST");

        imagePlay = playButCont.GetElement<UIImage>("ICON-PLAY");
        imagePause = playButCont.GetElement<UIImage>("ICON-PAUSE");

        buttonPlay = playButCont.GetElement<UIButton>("PLAY-BUTTON");
        buttonPlay.AddListener(OnPlayButtonPressed);

        buttonPlus = container.GetElement<UIButton>("PLUS");
        buttonPlus.AddListener(OnPlusButtonPressed);

        buttonBack = buyContainer.GetElement<UIButton>("CLOSE-BUTTON");
        buttonBack.AddListener(OnBackButtonPressed);

        buttonLove = buyContainer.GetElement<UIButton>("MYMUSIC-BUTTON");
        buttonLove.AddListener(OnLoveButtonPressed);

        buttonITunes = buyContainer.GetElement<UIButton>("APPLE-BUTTON");
        buttonITunes.AddListener(OnITunesButtonPressed);

        buttonAmazon = buyContainer.GetElement<UIButton>("AMAZON-BUTTON");
        buttonAmazon.AddListener(OnAmazonButtonPressed);

        buttonSpotify = buyContainer.GetElement<UIButton>("SPOTIFY-BUTTON");
        buttonSpotify.AddListener(OnSpotifyButtonPressed);

        buttonBin = buyContainer.GetElement<UIButton>("Delete-BUTTON");
        buttonBin.AddListener(OnDeleteButtonPressed);

        buyRectTransform = buyContainer.GetComponent<RectTransform>();
        canPressAnimButtons = true;

        imagePause.Hide();

        buttonSpotify.Hide();
    }

    /// <summary>
    /// Reads trackIndex and hasLoaded, so set both first. For example, trackIndex 4 with hasLoaded
    /// false shows "5" and the loading container instead of the play button. isMyMusic true shows
    /// the delete button and selects the grey love colour.
    /// </summary>
    public void SetData(TrackData data, bool isMyMusic = false)
    {
        if (isMyMusic)
        {
            buttonBin.Show();
        }
        else
        {
            buttonBin.Hide();
        }
        trackData = data;
        textboxIndex.SetText((trackIndex + 1).ToString());
        textboxTitle.SetText(data.name);
        textboxArtist.SetText(data.author);
        // SetColour reads trackData, so the field must be assigned before this call.
        SetColour(isMyMusic);
        playButCont.ShowHide(hasLoaded);
        loadingCont.ShowHide(!hasLoaded);
        buttonITunes.Hide();
    }

	/// <summary>
	/// Chooses the love button colour. In My Music it is grey. Otherwise it is red when
	/// PlayerProfile already holds this track's uniqueId, and blue when it does not. The Favourited
	/// image is hidden in every branch.
	/// </summary>
	public void SetColour(bool ismymusic)
	{
		
		if(ismymusic)
		{
			buttonLove.ImageColor = new Color(0.2117647f,0.2117647f,0.2117647f);
			Favourited.Hide();

		}
		else
		{
			Favourited.Hide();
			if(PlayerProfile.Instance.ExistsInMyMusic(trackData.uniqueId))
			{
				buttonLove.ImageColor = new Color(1f, 0f, 0f);

			}
			else
			{
				buttonLove.ImageColor = new Color(0f, 0.5803922f, 1f);
				Favourited.Hide();
			}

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
    /// Passes the flag's current value to both icons and then inverts it, so each call reverses
    /// which icon gets the true argument.
    /// </summary>
    public void SwitchPlayModeIcon()
    {
        imagePlay.ShowHide(isPlaying);
        imagePause.ShowHide(!isPlaying);
        isPlaying = !isPlaying;
    }

    #region Button callbacks

    private void OnPlayButtonPressed()
    {
        if (EvPlayButtonPressed != null)
        {
            EvPlayButtonPressed(trackIndex, trackData);
        }
    }

    private void OnPlusButtonPressed()
    {
        if (canPressAnimButtons)
        {
            StartBuyViewAnim(true, OpenCloseAnimSpeed);
        }
    }

    /// <summary>
    /// Public because the view calls it to close the buy panel when it refills rows. Like the plus
    /// button, it does nothing while a slide is running.
    /// </summary>
    public void OnBackButtonPressed()
    {
        if (canPressAnimButtons)
        {
            StartBuyViewAnim(false, OpenCloseAnimSpeed);
        }
    }

    private void OnLoveButtonPressed()
    {
        if (EvLoveButtonPressed != null)
        {
            EvLoveButtonPressed(trackData);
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

    private void OnSpotifyButtonPressed()
    {

        if (EvSpotifyButtonPressed != null)
        {
            EvSpotifyButtonPressed(trackData);
        }
    }

    private void OnDeleteButtonPressed()
    {

        if (EvDeleteButtonPressed != null)
        {
            EvDeleteButtonPressed(trackData);
        }
    }
    #endregion

    #region Coroutines

    /// <summary>
    /// Moves the panel to the start X first, and shows it only when opening, so it never appears at
    /// its previous position. Each frame sets X from an ease-in-out curve over time seconds. When
    /// opening, X goes from animateOutXPos to animateInXPos.
    /// </summary>
    private IEnumerator BuyViewAnimationRoutine(bool show, float time)
    {
        float start = show ? animateOutXPos : animateInXPos;
        float end = show ? animateInXPos : animateOutXPos;
        buyRectTransform.anchoredPosition = buyRectTransform.anchoredPosition.SetX(start);
        if (show)
        {
            buyContainer.Show();
        }
        AnimationCurve curve = AnimationCurve.EaseInOut(0, start, time, end);
        float t = 0;
        while (t < time)
        {
            t += Time.deltaTime;
            buyRectTransform.anchoredPosition = buyRectTransform.anchoredPosition.SetX(curve.Evaluate(t));
            yield return new WaitForEndOfFrame();
        }
        // The loop ends with t past time, so X is set to end exactly. The panel is hidden only
        // after a closing slide finishes, which keeps it visible while it moves out.
        buyRectTransform.anchoredPosition = buyRectTransform.anchoredPosition.SetX(end);
        if (!show)
        {
            buyContainer.Hide();
        }
        canPressAnimButtons = true;
    }

	#endregion

	#region Functions

	/// <summary>
	/// Targets are half the row width either side of its own X. With anchoredPosition.x 0 and width
	/// 800, the in position is -400 and the out position is 400. Buttons are locked before the
	/// coroutine starts.
	/// </summary>
	private void StartBuyViewAnim(bool show, float time)
    {
        RectTransform rt = GetComponent<RectTransform>();
        animateInXPos = rt.anchoredPosition.x - (rt.rect.width * 0.5f);
        animateOutXPos = rt.anchoredPosition.x + (rt.rect.width * 0.5f);
        canPressAnimButtons = false;
        StartCoroutine(BuyViewAnimationRoutine(show, time));
    }

    #endregion
}
