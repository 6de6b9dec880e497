/*
 * Shows a grid of ImageCount profile pictures, keeps one as the current selection and reports its
 * index through EvOnPicSelected when the confirm button is tapped. OnInit resolves the containers
 * Image1 to Image11 under Content and wires each button to OnImageSelected with its own index.
 * UpdateGui resets the selection to the first picture and loads textures: slot 0 gets the "FB"
 * texture or a default picture depending on a profile flag, and slots 1 to 10 get keys
 * ProfileImage1 to ProfileImage10.
 */
using System;
using System.Collections.Generic;
using MELLENIA.Cache;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class SetProfilePicView : MELLENIA.GUI.GuiBaseView
{
    private const int ImageCount = 11;

    private UIContainer ContentCont;

    private Images[] images;

    private UIButton closeButton;
    private UIButton setSelectedButton;
    
    /// <summary>
    /// Valid values run from 0 to ImageCount - 1; this is the value the confirm button reports.
    /// </summary>
    private int selectedIndex;

    struct Images
    {
        public UIContainer container;
        public UIButton button;
        public UIImage Selected;
        public UIImage image;
    }

    public SetProfilePicView()
    {
    }

    public event Action<int> EvOnPicSelected;

    public event Action EvOnCloseButtonPressed;

    public override void OnInit()
    {
        container = GetComponent<UIContainer>();
        container.Initialise();

        closeButton = container.GetElement<UIButton>("BackButton");
        closeButton.AddListener(() =>
        {
            if (EvOnCloseButtonPressed != null)
            {
                EvOnCloseButtonPressed();
            }
        });

        setSelectedButton = container.GetElement<UIButton>("SetSelectedButton");
        setSelectedButton.AddListener(() =>
        {
           if (EvOnPicSelected != null)
           {
               EvOnPicSelected(selectedIndex);
           }
        });

        ContentCont = container.GetContainer("Content");
        images = new Images[ImageCount];
        for (int i = 0; i < ImageCount; i++)
        {
            // Per-iteration copy, so each listener passes its own slot rather than the loop
            // variable's final value.
            int index = i;
            // Container names are one-based: slot 0 reads Image1 and slot 10 reads Image11.
            images[i].container = ContentCont.GetContainer(string.Format("Image{0}", i + 1));
            images[i].button = images[i].container.GetElement<UIButton>("Button");
            images[i].button.AddListener(() =>
            {
                OnImageSelected(index);
            });
            images[i].Selected = images[i].container.GetElement<UIImage>("Selected");
            images[i].image = images[i].container.GetElement<UIImage>("Image");
        }
    }
    
    public override void ShowGui(Dictionary<string, object> param = null)
    {
        if (container == null)
        {
            gameObject.SetActive(true);
            return;
        }
        container.Show();
    }

    public override void HideGui()
    {
        if (container == null)
        {
            gameObject.SetActive(false);
            return;
        }
        container.Hide();
    }

    public override void UpdateGui(Dictionary<string, object> param = null)
    {
        // Every refresh starts with the first picture selected, whatever was chosen before.
        selectedIndex = 0;
        OnImageSelected(selectedIndex);
     
        if (MELLENIA.PlayerProfile.PlayerProfile.Instance.FacebookLoginRewardReceived)
        {
            MELLENIAContentProvider.Instance.LoadTexture("FB", images[0].image.SetImageCallback);
        }
        else
        {
            images[0].image.SetImage(MELLENIA.Utils.UnitySingleton<MELLENIA.GUI.GUILinks>.Instance.DefaultProfilePicture);
        }
        
        for (int i = 1; i < images.Length; i++)
        {
            MELLENIAContentProvider.Instance.LoadTexture(string.Format("ProfileImage{0}", i), images[i].image.SetImageCallback);    
        }
    }

    public void OnImageSelected(int index)
    {
        // Hiding every marker before showing one leaves a single selection marker visible.
        ClearAllSelectedIcons();
        selectedIndex = index;
        images[index].Selected.Show();
    }

    void ClearAllSelectedIcons()
    {
        for (int i = 0; i < ImageCount; i++)
        {
            images[i].Selected.Hide();
        }
    }
    
    void OnSetDefault()
    {
    }

    void OnSetSelected()
    {
    }
}
