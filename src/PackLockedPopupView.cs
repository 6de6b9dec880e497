/*
 * Shows a confirmation popup for a locked music bundle, identified by the "bundle" entry of the
 * parameters passed to ShowGui. UpdateGui fills in the price, name and description and loads the
 * pack art asynchronously. Pressing yes slides the cover and description to the centre over one
 * second, then raises the yes event with the bundle. HideGui snaps both back to the positions
 * captured in OnInit, so each opening starts from the layout positions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MELLENIA.Cache;
using MELLENIA.GUI;
using MELLENIA.LocalizationModule;
using MELLENIA.Utils;
using DG.Tweening;
using UnityEngine;

public class PackLockedPopupView : GuiBaseView
{
    #region Private Variables

    private UIContainer PlaylistContainer;
    private UIContainer DescriptionContainer;

    private UIImage PlaylistCover;
    private UITextbox PlaylistCost;
    private UITextbox PlaylistName;
    private UITextbox PlaylistDesc;

    private UIButton YesButton;
    private UIButton NoButton;

    /// <summary>
    /// The bundle last loaded by UpdateGui, and the one the yes event reports.
    /// </summary>
    private MusicBundle bundle;
    /// <summary>
    /// Anchored X positions recorded in OnInit and restored in HideGui, which undoes the slide from
    /// StartAnim.
    /// </summary>
    private float defaultDescriptionXPos = 0;
    private float defaultPackArtXPos = 0;
    #endregion

    #region Events

    public event Action<MusicBundle> EvYesButtonPressed;
    public event Action EvNoButtonPressed;

    #endregion

    #region Init

    public override void OnInit()
    {
        container = GetComponent<UIContainer>();
        container.Initialise();

        YesButton = container.GetElement<UIButton>("YES-BUTTON");
        // Nothing happens when the yes event has no subscriber; otherwise EvOnYesPress starts the
        // slide coroutine.
        YesButton.AddListener(() =>
        {
            if (EvYesButtonPressed != null) EvOnYesPress(bundle);
        });

        NoButton = container.GetElement<UIButton>("NO-BUTTON");
        NoButton.AddListener(() =>
        {
            if (EvNoButtonPressed != null) EvNoButtonPressed();
        });

        PlaylistContainer = container.GetContainer("PLAYLIST");
        PlaylistCover = PlaylistContainer.GetElement<UIImage>("PLAYLIST-COVER");
        PlaylistName = PlaylistContainer.GetElement<UITextbox>("TrackName");
        PlaylistCost = PlaylistContainer.GetElement<UITextbox>("CoinText");

        DescriptionContainer = container.GetContainer("Description");
        PlaylistDesc = DescriptionContainer.GetElement<UITextbox>("DescriptionText");

        defaultPackArtXPos = PlaylistCover.GetComponent<RectTransform>().anchoredPosition.x;
        defaultDescriptionXPos = DescriptionContainer.GetComponent<RectTransform>().anchoredPosition.x;
    }

    #endregion

    #region Methods Overrides

    public override void UpdateGui(Dictionary<string, object> param = null)
    {
        // param must be non-null and hold a string under "bundle". A null param throws
        // NullReferenceException and a missing key throws KeyNotFoundException.
        bundle = MELLENIAContentProvider.Instance.GetBundle((string) param["bundle"]);

        // The price follows a TextMeshPro sprite tag; a price of 250 gives "<sprite=0>250".
        PlaylistCost.SetText(string.Format("<sprite=0>{0}", bundle.price));

        if (UnitySingleton<UILocalisation>.Instance.Enabled)
        {
            PlaylistName.SetLocalisationKey(bundle.bundleId);
            PlaylistName.Localise();

            PlaylistDesc.SetLocalisationKey(bundle.DescriptionLocalisationId);
            PlaylistDesc.Localise();
        }
        else
        {
            PlaylistName.SetText(bundle.Name);
            PlaylistDesc.SetLocalisationKey(bundle.Description);
        }

        // The cover changes in LoadPackIMG once the texture for packArt has loaded.
        MELLENIAContentProvider.Instance.LoadTexture(bundle.packArt, LoadPackIMG);
    }

    public override void ShowGui(Dictionary<string, object> param = null)
    {
        // UpdateGui runs only when parameters are given; with null, the popup shows the bundle
        // loaded before.
        if (param != null)
            UpdateGui(param);

        if (container != null)
            container.Show();
        else
            gameObject.SetActive(true);
    }

    public override void HideGui()
    {
        if (container != null)
        {
            container.Hide();
            PlaylistCover.GetComponent<RectTransform>().DOAnchorPosX(defaultPackArtXPos, 0);
            DescriptionContainer.GetComponent<RectTransform>().DOAnchorPosX(defaultDescriptionXPos, 0);
        }
        else
            gameObject.SetActive(false);
    }

    #endregion

    #region Private

    private void EvOnYesPress(MusicBundle bundle)
    {
        if (EvYesButtonPressed != null)
            StartCoroutine(StartAnim());
    }

    IEnumerator StartAnim()
    {
        // Both elements slide to X 0 over 1 second, and the one-second wait matches that, so the
        // event fires once the slide has ended.
        PlaylistCover.GetComponent<RectTransform>().DOAnchorPosX(0f, 1f);
        DescriptionContainer.GetComponent<RectTransform>().DOAnchorPosX(0f, 1f);
        yield return new WaitForSeconds(1f);
        EvYesButtonPressed(bundle);
    }

    private void LoadPackIMG(string key, Texture2D texture)
    {
        
        // On a failed load the error is logged and the previous cover image stays.
        if (texture == null)
        {
            Debug.LogErrorFormat("ERROR: Texture failed to load for key '{0}'.", key);
            return;
        }
        PlaylistCover.SetImage(texture);
    }
    
    #endregion
}
