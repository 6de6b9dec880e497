/*
 * Shows one pack tile on the home screen: its cover, its name, and either a star count or a coin
 * price. Init binds the elements inside the given container and links the cover button. Each call
 * to SetData stores the bundle and ownership and starts an asynchronous cover load. The cover
 * button stays hidden until SetCoverImage receives a texture. Pressing it raises
 * EvPlayButtonPressed with the stored bundle and ownership.
 */
using System;
using MELLENIA.Cache;
using MELLENIA.PlayerProfile;
using MELLENIA.Utils;
using UnityEngine;
using UnityEngine.Events;

public class HomePlaylistItem
{
    public UIContainer container;
    private UIContainer starContainer;
    private UIContainer coinContainer;
    private UIButton buttonCover;
    private UIButton buttonCoverFade;
    private UIImage imageTimer;
    private UIImage imageLock;
    private UITextbox textboxName;
    private UITextbox textboxStars;
    private UITextbox textboxCoins;

    private MusicBundle bundleData;

    private bool isOwned;

    /// <summary>
    /// The stars are shown against a fixed total, so 4 stars displays as 4/9.
    /// </summary>
    private const string StarFormat = "{0}/9";
    private const string CoinFormat = "{0}";

    public event Action<MusicBundle, bool> EvPlayButtonPressed;

    public HomePlaylistItem()
    {

    }

    /// <summary>
    /// The container is used as given, not looked up by name.
    /// </summary>
    public void Init(UIContainer cont)
    {
        container = cont;

        // (Menu_Home_Item_Cover
        buttonCover = container.GetElement<UIButton>("Cover");

        // (Menu_Home_Item_Pack_Stars - Image - Holds the stars and text
        starContainer = container.GetContainer("Stars");
        textboxStars = starContainer.GetElement<UITextbox>("Text");

        // (Menu_Home_Item_Pack_Coins
        coinContainer = container.GetContainer("Coins");
        textboxCoins = coinContainer.GetElement<UITextbox>("Text");

        // (Menu_Home_Item_Pack_PackName_Text
        textboxName = container.GetElement<UITextbox>("Name");

        buttonCover.AddListener(OnCoverButtonPressed);
    }

    // Sets the data for the normal packs item
    public void SetData(MusicBundle bundle, bool owned)
    {
        bundleData = bundle;
        isOwned = owned;

        buttonCover.Show();

        // The cover is shown and then hidden at once. It stays hidden until SetCoverImage gets a
        // non-null texture, so a tile never shows the previous bundle's art.
        buttonCover.Hide();
        MELLENIAContentProvider.Instance.LoadTexture(bundle.packArt, SetCoverImage);

        // Owned packs show the player's stars and unowned packs show their price; exactly one of
        // the two is visible.
        starContainer.ShowHide(owned);
        coinContainer.ShowHide(!owned);

        if (UILocalisation.Instance.Enabled)
        {
            textboxName.SetLocalisationKey(bundle.bundleId);
            textboxName.Localise();
        }
        else
        {
            textboxName.SetText(bundle.Name);
        }
        textboxStars.SetText(string.Format(StarFormat, PlayerProfile.Instance.GetStarCountForBundle(bundle.bundleId)));
        // The current price comes from the bundle, so a price of 250 displays as 250.
        textboxCoins.SetText(string.Format(CoinFormat, bundle.GetCurrentPrice()));
    }

    // Called back once we have loaded the cover image for the bundle
    private void SetCoverImage(string key, Texture2D texture)
    {
        // A null texture keeps the cover hidden.
        if (texture == null)
        {
            return;
        }
        buttonCover.Image.SetImage(texture);
        buttonCover.Show();
    }

    // Brings the container into view
    public void Show()
    {
        container.Show();
    }

    // Hides the container from view
    public void Hide()
    {
        container.Hide();
    }

    // When the user clicks on a bundle cover
    private void OnCoverButtonPressed()
    {
        if (EvPlayButtonPressed != null)
        {
            EvPlayButtonPressed(bundleData, isOwned);
        }
    }
}
