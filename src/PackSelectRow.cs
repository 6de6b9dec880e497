/*
 * Builds a fixed pool of 32 pack tiles under one titled row and fills them from a list of bundles,
 * with bought ones first. Init creates and names the tiles before the pack container is
 * initialised, and then each tile binds itself by that name. SetData shows one tile per bundle and
 * hides the unused ones. Tile presses are passed up through EvPackButtonPressed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MELLENIA.Cache;
using MELLENIA.PlayerProfile;
using UnityEngine;
using MELLENIA.Utils;

public class PackSelectRow : MonoBehaviour
{
    public event Action<string> EvPackButtonPressed;

    const string PackNameFormat = "PackSelectItem{0}";

    /// <summary>
    /// Upper limit on tiles per row; bundles beyond it are not shown.
    /// </summary>
    const int MaxNumOfPacks = 32;

    UIContainer container;
    UIContainer packsContainer;

    UITextbox textboxTitle;

    PackSelectItem[] packs;

    Vector2 PacksDefaultPos;
    
    public void Init(UIContainer parent, string name, PackSelectItem itemPrefab)
    {
        container = parent.GetContainer(name);
        container.Initialise();

        textboxTitle = container.GetElement<UITextbox>("Title");
        packsContainer = container.GetContainer("Packs");
        // Saved so SetData can put the pack strip back at its starting position each time the row
        // is refilled.
        PacksDefaultPos = packsContainer.GetComponent<RectTransform>().anchoredPosition; 

        packs = new PackSelectItem[MaxNumOfPacks];

        for (int i = 0; i < MaxNumOfPacks; i++)
        {
            PackSelectItem packCopy = Instantiate(itemPrefab) as PackSelectItem;
            packCopy.name = string.Format(PackNameFormat, i);
            packCopy.transform.SetParent(packsContainer.transform);
            packCopy.transform.localScale = Vector3.one;

            packCopy.EvPackButtonPressed += OnPackButtonPressed;

            packs[i] = packCopy;
        }

        // Runs only after every copy is parented and named, and the Init loop below then looks
        // each copy up by that same name.
        packsContainer.Initialise();

        for (int i = 0; i < MaxNumOfPacks; i++)
        {
            packs[i].Init(packsContainer, string.Format(PackNameFormat, i));
        }
    }

    public void SetData(string locKey, List<MusicBundle> bundles)
    {
        if (UILocalisation.Instance.Enabled)
        {
            textboxTitle.SetLocalisationKey(locKey);
            textboxTitle.Localise();
        }
        else
        {
            // Without localisation the key is shown as the title text as it stands.
            textboxTitle.SetText(locKey);
        }

        //list bought music bundles first
        var sortedBundles = 
            from bundle in bundles
            orderby !PlayerProfile.Instance.IsBoughtBundleActive(bundle.bundleId)
            select bundle;

        // Sorting on the negated flag puts false (bought and active) before true, and LINQ orderby
        // is stable, so [A unbought, B bought, C unbought] becomes [B, A, C]. Only the local
        // reference is replaced, so the caller's list keeps its order.
        bundles = sortedBundles.ToList();

        // With 40 bundles only the first 32 after sorting are shown; with 5, tiles 5 to 31 are
        // hidden by the next loop.
        int count = Mathf.Min(MaxNumOfPacks, bundles.Count);

        for (int i = 0; i < count; i++)
        {
            packs[i].SetData(bundles[i], PlayerProfile.Instance.IsBoughtBundleActive(bundles[i].bundleId));
            packs[i].Show();
        }

        for (int i = count; i < MaxNumOfPacks; i++)
        {
            packs[i].Hide();
        }

        packsContainer.GetComponent<RectTransform>().anchoredPosition = PacksDefaultPos;
    }

    public void Show()
    {
        container.Show();
    }

    public void Hide()
    {
        container.Hide();
    }

    void OnPackButtonPressed(string bundleId)
    {
        if (EvPackButtonPressed != null)
        {
            EvPackButtonPressed(bundleId);
        }
    }
}
