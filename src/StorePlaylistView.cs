/*
 * One pack tile in a store list: Init binds it to a named child container, and SetData fills in
 * name and price, loads the pack art and wires the tap to EvPackButtonPressed. Init must come
 * before SetData, and the tile is shown only once its texture arrives.
 */
using System;
using MELLENIA.Cache;
using MELLENIA.Utils;
using UnityEngine;
using UnityEngine.Events;

public class StorePlaylistView : MonoBehaviour
{
    private UIContainer container;

    private UIButton packButton;

    private UITextbox nameTextbox;
    private UITextbox costTextbox;

    private MusicBundle bundle;

    public StorePlaylistView()
    {
    }

    public event Action<MusicBundle> EvPackButtonPressed;

    public void Init(UIContainer playlistContainer, string name)
    {
        container = playlistContainer.GetContainer(name);

        nameTextbox = container.GetElement<UITextbox>("TRACK DESCRIPTION");
        costTextbox = container.GetElement<UITextbox>("Text");
        packButton = container.GetElement<UIButton>("COVER");
    }

    public void SetData(MusicBundle b)
    {
        bundle = b;

        if (UILocalisation.Instance.Enabled)
        {
            nameTextbox.SetLocalisationKey(b.bundleId);
            nameTextbox.Localise();
        }
        else
        {
            nameTextbox.SetText(b.Name);
        }

        // discountDueDate is in Unix seconds; the discount applies only while it is above zero and
        // the due date is still ahead in UTC. With price 100, discountPrice 80 and a due date
        // tomorrow the label reads 80; after that date it reads 100.
        DateTime discountDueDate = Converter.DateTimeFormSecondsUnix(bundle.discountDueDate);
        string priceString = bundle.discountPrice > 0 && discountDueDate > DateTime.UtcNow
                             ? bundle.discountPrice.ToString()
                             : bundle.price.ToString();

        costTextbox.SetText(priceString);

        MELLENIAContentProvider.Instance.LoadTexture(bundle.packArt, LoadBundleTexture);

        packButton.AddListener(() =>
        {
            if (EvPackButtonPressed != null)
            {
                EvPackButtonPressed(bundle);
            }
        });
    }

    void LoadBundleTexture(string key, Texture2D texture)
    {
        // A failed load is logged and the tile is not shown by this method.
        if (texture == null)
        {
            Debug.LogErrorFormat("ERROR: Texture failed to load for key '{0}'.", key);
            return;
        }
        packButton.Image.SetImage(texture);

        Show();
    }

    public void Show()
    {
        container.Show();
    }

    public void Hide()
    {
        container.Hide();
    }
}
