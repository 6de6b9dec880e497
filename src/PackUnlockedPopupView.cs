/*
 * Plays an animated reveal when a pack is unlocked: the cover and its border grow and rise, a
 * flare and a white flash fire, then the unlocked text, pack name, light and close button fade in.
 * OnInit finds the panel's children, and InitialiseAnim caches the Image, CanvasGroup and
 * RectTransform components that SetDefaults and UnlockAnim drive. ShowGui and HideGui return
 * everything to its starting state through SetDefaults. UpdateGui fills the name and cover from
 * the "bundle" id, sends an analytics event and starts the timed sequence.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MELLENIA;
using MELLENIA.Analytics;
using MELLENIA.Cache;
using MELLENIA.GUI;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class PackUnlockedPopupView : GuiBaseView
{
    /// <summary>
    /// Raised when the close button is pressed; closing the popup is left to subscribers.
    /// </summary>
    public event Action EvCloseButtonPressed;

	/// <summary>
	/// Pairs a fade handle with the transform that is scaled alongside it.
	/// </summary>
	private struct CGRect
	{
		public CanvasGroup CG;
		public RectTransform transform;
	}
	private struct ImageRect
	{
		public Image image;
		public RectTransform transform;
	}

	/// <summary>
	/// Opaque white and zero-alpha white, the two ends of the nova flash.
	/// </summary>
	private readonly Color DefaultSolidCol = new Color(1f, 1f, 1f, 1f);
	private readonly Color DefaultHiddenCol = new Color(1f, 1f, 1f, 0f);
	/// <summary>
	/// Starting position of the playlist group, captured once so SetDefaults can undo the upward
	/// move.
	/// </summary>
	private Vector2 DefaultPackPos;

    private UIButton CloseButton;

	private UIContainer _panel;
	private UIContainer _playlistCont;
	private UIImage _light;
	private UIImage _panelNova;
	private UIImage _packBorder;
	private UIImage _cover;
	private UITextbox _packUnlockedText;
	private UITextbox _packName;

	private UIElement packBurst;
	private UIElement packSun;
	private UIElement Flare;

	private Image Panel;
	private Image light;
	private Image mainPanel;
	private Image panelNova;
	private ImageRect packBorder;

	private CanvasGroup Buttons;
	private CGRect packName;
	private CGRect packUnlockedText;
	
	private RectTransform playlistCont;
	private RectTransform cover;

    #region GUI Callbacks

    public override void OnInit()
    {
        container = GetComponent<UIContainer>();
        container.Initialise();

        var panel = container.GetContainer("Panel");
        _panel = panel;

        CloseButton = panel.GetElement<UIButton>("CloseButton");
        CloseButton.AddListener(OnCloseButtonPressed);

		_light = panel.GetElement<UIImage>("Light");
		_panelNova = panel.GetElement<UIImage>("PanelNova");
		_packUnlockedText = panel.GetElement<UITextbox>("PackUnlockedText");

		var playList = panel.GetContainer("Playlist");
		_playlistCont = playList;
		_cover = playList.GetElement<UIImage>("Cover");
		_packName = playList.GetElement<UITextbox>("PlaylistName");
		_packBorder = playList.GetElement<UIImage>("PackBorder");


		packBurst = panel.GetElement<UIElement>("PackBurst");
		packSun = panel.GetElement<UIElement>("SunParticle");
		Flare = panel.GetElement<UIElement>("Flare");

		InitialiseAnim();
	}
    #endregion

	#region Button callbacks

	void OnCloseButtonPressed()
    {
        
        if (EvCloseButtonPressed != null)
        {
            StopCoroutine(UnlockAnim());
            EvCloseButtonPressed();
        }
    }
    #endregion

    #region Update gui

    void InitialiseAnim()
	{
		Panel = _panel.GetComponent<Image>();
		light = _light.GetComponent<Image>();
		Buttons = CloseButton.GetComponent<CanvasGroup>();
		mainPanel = _panel.GetComponent<Image>();
		panelNova = _panelNova.GetComponent<Image>();

		//playlist stuff
		playlistCont = _playlistCont.GetComponent<RectTransform>();
		DefaultPackPos = playlistCont.anchoredPosition;
		packBorder.image = _packBorder.GetComponent<Image>();
		packBorder.transform = _packBorder.GetComponent<RectTransform>();
		cover = _cover.GetComponent<RectTransform>();

		packUnlockedText.CG = _packUnlockedText.GetComponent<CanvasGroup>();
		packUnlockedText.transform = _packUnlockedText.GetComponent<RectTransform>();

		packName.CG = _packName.GetComponent<CanvasGroup>();
		packName.transform = _packName.GetComponent<RectTransform>();
	}

	void SetDefaults()
	{
		// The panel starts at about 82% opacity, and the light starts with its tint at zero alpha;
		// zero-duration DOScale and DOFade calls snap the scales and the border alpha back.
		Panel.color = new Color(1f, 1f, 1f, 1f - 0.1764706f);
		light.color = new Color(0.7028302f, 0.974762f, 1f, 0);
		Buttons.alpha = 0;
		panelNova.color = DefaultHiddenCol;
		playlistCont.anchoredPosition = DefaultPackPos;
		packBorder.transform.DOScale(1, 0);
		packBorder.image.DOFade(0, 0);
		// Border fill goes to 0 so UnlockAnim can draw it back to full.
		packBorder.image.fillAmount = 0;
		packUnlockedText.CG.alpha = 0;
		packUnlockedText.transform.DOScale(3, 0);
		cover.DOScale(1, 0);
		packName.CG.alpha = 0;
		packBurst.Hide();
		packSun.Hide();
		Flare.Hide();
	}

    /// <summary>
    /// Here "bundle" is an id string resolved through the content provider. The animation starts on
    /// every call, with or without a bundle.
    /// </summary>
    public override void UpdateGui(Dictionary<string, object> param = null)
    {
        if (param != null)
        {
			if (param.ContainsKey("bundle"))
			{
				var bundle = MELLENIAContentProvider.Instance.GetBundle((string)param["bundle"]);

				if (UILocalisation.Instance.Enabled)
				{
					_packName.SetLocalisationKey(bundle.bundleId);
					_packName.Localise();
				}
				else
				{
					_packName.SetText(bundle.Name);
				}

				MELLENIAContentProvider.Instance.LoadTexture(bundle.packArt, _cover.SetImageCallback);

				// The whole parameter dictionary is sent as the analytics event data.
				AnalyticsManager.Instance.TrackEvent(EventsList.unlock_bundle, param);
			}
        }

		StartCoroutine(UnlockAnim());
	}

	public override void ShowGui(Dictionary<string, object> param = null)
	{
		// Before OnInit has set container, the popup only activates its GameObject and skips the
		// reset.
		if (container == null)
		{
			gameObject.SetActive(true);
			return;
		}

		container.Show();
		SetDefaults();
		   
	}

	public override void HideGui()
	{
		if (container != null)
		{
			container.Hide();
		  
			SetDefaults();
			return;
		}
		gameObject.SetActive(false);

	}
	#endregion

	#region enumerators

	/// <summary>
	/// Runs on fixed waits totalling about 3.67 s: the panel fades out and the border fades in, the
	/// pack grows and rises, the flare and flash fire, the text and light fade in, the particles
	/// appear, and finally the close button fades in.
	/// </summary>
	IEnumerator UnlockAnim()
    {
		Panel.DOFade(0,0.5f);
		packBorder.image.DOFade(1, 0.5f);

		yield return new WaitForSeconds(0.5f);

		// Border fill, the growth to 1.3 scale and the 100 unit lift each take 1.5 s, so they are
		// still moving when the flare shows 1 s later.
		packBorder.image.DOFillAmount(1, 1.5f);
		packBorder.transform.DOScale(1.3f,1.5f);
		
		cover.DOScale(1.3f, 1.5f);

		playlistCont.DOAnchorPosY(DefaultPackPos.y + 100, 1.5f);

		yield return new WaitForSeconds(1f);

		//Activate flare
		Flare.Show();
		yield return new WaitForSeconds(0.083f);

		// The nova flashes to opaque white in 0.083 s, then fades out over 0.167 s while the
		// border fades away.
		panelNova.DOColor(DefaultSolidCol, 0.083f);
		yield return new WaitForSeconds(0.083f);
		panelNova.DOColor(DefaultHiddenCol, 0.167f);
		packBorder.image.DOFade(0f, 0.5f);

		yield return new WaitForSeconds(0.667f);

		//unlock text
		packUnlockedText.transform.DOScale(1, 0.5f);
		packUnlockedText.CG.DOFade(1f, 0.5f);
		packName.CG.DOFade(1f,0.5f);

		light.DOFade(1, 0.5f);
		
		yield return new WaitForSeconds(0.5f);

		// The burst and sun appear once the text has faded in; at the end the burst and flare are
		// hidden, while the sun stays until SetDefaults hides it.
		packBurst.Show();
		packSun.Show();

		yield return new WaitForSeconds(0.333f);

		Buttons.DOFade(1, 0.5f);
		
		yield return new WaitForSeconds(0.5f);
		packBurst.Hide();
		Flare.Hide();
		yield return null;
	}
	#endregion
}
