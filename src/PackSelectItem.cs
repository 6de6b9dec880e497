/*
 * Shows one music bundle as a tile. Init binds the child UI elements once; SetData fills them for
 * a bundle and starts loading its cover art. A press on the cover is raised as EvPackButtonPressed
 * with that bundle's id. Init must run before SetData, Show or Hide, since they all use the fields
 * it sets.
 */
using System;
using UnityEngine;
using TMPro;
using MELLENIA.Cache;
using MELLENIA.PlayerProfile;
using MELLENIA.Utils;

public class PackSelectItem : MonoBehaviour
{
    public event Action<string> EvPackButtonPressed;

    /// <summary>
    /// A star count of 5 gives "5/9".
    /// </summary>
    const string StarsFormat = "{0}/9";
    const string CoinsFormat = "{0}";

    UIContainer container;
    UIContainer starsContainer;
    UIContainer coinsContainer;
    UIButton buttonCover;
    UIImage imageCoverFade;
    UIImage imageTimer;
    UIImage imageLock;
    UITextbox textboxTrackName;
    UITextbox textboxStars;
    UITextbox textboxCoins;

    /// <summary>
    /// Set by SetData and read when the cover is pressed, so a press reports the bundle most
    /// recently shown.
    /// </summary>
    string bundleId;

    public void Init(UIContainer parent, string name)
    {
        container = parent.GetContainer(name);
        container.Initialise();

        buttonCover = container.GetElement<UIButton>("Cover");
        buttonCover.AddListener(OnPackButtonPressed);

        textboxTrackName = container.GetElement<UITextbox>("TrackName");

        starsContainer = container.GetContainer("StarsContainer");
        textboxStars = starsContainer.GetElement<UITextbox>("Text");

        coinsContainer = container.GetContainer("CoinsContainer");
        textboxCoins = coinsContainer.GetElement<UITextbox>("Text");
    }

    public void SetData(MusicBundle bundle, bool owned)
    {
        bundleId = bundle.bundleId;
        // The cover stays hidden until its texture arrives; SetupCoverImage shows it again.
        buttonCover.Hide();

        if (UILocalisation.Instance.Enabled)
        {
            // With localisation on, the bundle id itself is used as the key; otherwise the
            // bundle's Name is shown as plain text.
            textboxTrackName.SetLocalisationKey(bundle.bundleId);
            textboxTrackName.Localise();
        }
        else
        {
            textboxTrackName.SetText(bundle.Name);
        }

        // Owned bundles show their star count and the others show their current price, so only one
        // of the two containers is visible.
        starsContainer.ShowHide(owned);
        coinsContainer.ShowHide(!owned);

        textboxStars.SetText(string.Format(StarsFormat, PlayerProfile.Instance.GetStarCountForBundle(bundleId)));
        textboxCoins.SetText(string.Format(CoinsFormat, bundle.GetCurrentPrice()));

        MELLENIAContentProvider.Instance.LoadTexture(bundle.packArt, (key, texture) => SetupCoverImage(key, texture));
    }

    void SetupCoverImage(string key, Texture2D texture)
    {
        // A failed load leaves the cover hidden and only logs the key.
        if (texture == null)
        {
            Debug.LogErrorFormat("Pack Select Item - Cover Image texture is null: '{0}'", key);
            return;
        }

        buttonCover.Image.SetImage(texture);        
        buttonCover.Show();
    }

    public void Show()
    {
        container.Show();
    }

    public void Hide()
    {
        container.Hide();
    }

    void OnPackButtonPressed()
    {
        if (EvPackButtonPressed != null)
        {
            EvPackButtonPressed(bundleId);
        }
    }
}
