/*
 * Shows a purchase confirmation dialog with three panels (coin, pack and energy) in one container.
 * UpdateGui makes one of them visible according to the "PurchaseType" entry of its parameter
 * dictionary. OnInit has to run first: it looks up each panel's elements by name and attaches
 * listeners to the shared No button and to each panel's Yes button. UpdateGui fills the chosen
 * panel's text and stores the bundle or index that the Yes listeners later pass on through the
 * public events. ShowGui runs UpdateGui when given parameters and then shows the dialog.
 */
using MELLENIA;
using MELLENIA.Cache;
using MELLENIA.GUI;
using DG.Tweening;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PurchaseConfirmView : GuiBaseView
{

    /// <summary>
    /// Groups the coin panel's elements with the shortcode last passed to UpdateGui. Like the other
    /// two panel structs it is held in a field, so assignments such as CoinArea.Container = ...
    /// change the field itself rather than a copy.
    /// </summary>
    private struct CoinPurchase
    {
        public UIContainer Container;
        public UITextbox CoinValue;
        public UITextbox CurrencyValue;
        public UIButton YesButton;

        public string Shortcode;
    }

    /// <summary>
    /// Pack panel elements plus the bundle being offered; the Yes listener reads Bundle at click
    /// time, so it reports whatever UpdateGui stored last.
    /// </summary>
    private struct PackPurchase
    {
        public UIContainer Container;
        public UIImage PackImage;
        public UITextbox PackValue;
        public UIButton YesButton;

        public MusicBundle Bundle;
    }

    /// <summary>
    /// Energy panel elements plus index, the value passed to EvYesEnergyButtonPressed when Yes is
    /// pressed.
    /// </summary>
    private struct EnergyPurchase
    {
        public UIContainer Container;
        public UITextbox EnergyValue;
        public UITextbox CoinValue;
        public UIButton YesButton;
        public int index;
    }
    /// <summary>
    /// Expected, boxed, under the "PurchaseType" key of UpdateGui's dictionary; each value selects
    /// the single panel that is visible.
    /// </summary>
    public enum PurchaseType
    {
        Coin,
        Pack,
        Energy
    }

    public UIButton NoButton;

    public PurchaseConfirmView()
    {

    }

    private CoinPurchase CoinArea;
    private PackPurchase PackArea;
    private EnergyPurchase EnergyArea;

     public event Action EvYesCoinButtonPressed;
     public event Action<MusicBundle> EvYesPackButtonPressed;
     public event Action<int> EvYesEnergyButtonPressed;

    public event Action EvNoButtonPressed;

    // Use this for initialization
    public override void OnInit()
    {
        // Must run before UpdateGui, or ShowGui with parameters, because both use the element
        // references looked up here by name.
        container = GetComponent<UIContainer>();// Set Up UI
        container.Initialise();

        NoButton = container.GetElement<UIButton>("NO-BUTTON");
        NoButton.AddListener(() =>
        {
            if (EvNoButtonPressed != null)
            {
                EvNoButtonPressed();
            }
        });

        //coin
        CoinArea.Container = container.GetContainer("CoinPurchase");
        CoinArea.CoinValue = CoinArea.Container.GetElement<UITextbox>("CoinValue");
        CoinArea.CurrencyValue = CoinArea.Container.GetElement<UITextbox>("CurrencyValue");
        CoinArea.YesButton = CoinArea.Container.GetElement<UIButton>("YES-BUTTON");
        CoinArea.YesButton.AddListener(() =>
        {
            if (EvYesCoinButtonPressed != null)
            {
                EvYesCoinButtonPressed();
            }
        });

        //Pack
        PackArea.Container = container.GetContainer("PackPurchase");
        PackArea.PackImage = PackArea.Container.GetElement<UIImage>("PackImage");
        // The pack's price text is the element named "CoinValue" inside the pack container.
        PackArea.PackValue = PackArea.Container.GetElement<UITextbox>("CoinValue");
        PackArea.YesButton = PackArea.Container.GetElement<UIButton>("YES-BUTTON");
        // The lambda captures this, not a copy of PackArea, so it passes the bundle from the most
        // recent UpdateGui call.
        PackArea.YesButton.AddListener(() =>
        {
            if (EvYesPackButtonPressed != null)
            {
                EvPackOnYesPress(PackArea.Bundle);
            }
        });

        //Energy
        EnergyArea.Container = container.GetContainer("EnergyPurchase");
        EnergyArea.EnergyValue = EnergyArea.Container.GetElement<UITextbox>("EnergyValue");
        EnergyArea.CoinValue = EnergyArea.Container.GetElement<UITextbox>("CoinValue");
        EnergyArea.YesButton = EnergyArea.Container.GetElement<UIButton>("YES-BUTTON");
        EnergyArea.YesButton.AddListener(() =>
        {
            if (EvYesEnergyButtonPressed != null)
            {
                EvEnergyOnYesPress(EnergyArea.index);
            }
        });
    }

    public override void UpdateGui(Dictionary<string, object> param = null)
    {
        // param must be non-null and hold "PurchaseType"; a missing key throws
        // KeyNotFoundException. Every case shows one panel and hides the other two.
        switch ((PurchaseType)param["PurchaseType"]) {
            case PurchaseType.Coin: {
                    CoinArea.Container.Show();
                    PackArea.Container.Hide();
                    EnergyArea.Container.Hide();


                    // Unboxing cast: the value must be a boxed int, e.g. 500, which gives
                    // "<sprite=0>500"; a boxed long or a string throws InvalidCastException.
                    int coinV = (int)param["CoinVal"];
                    CoinArea.CoinValue.SetText(string.Format("<sprite=0>{0}", coinV.ToString() ) );
                    string cVal = param["coinCurrencyVal"] as string;
                    CoinArea.CurrencyValue.SetText(cVal);

                    CoinArea.Shortcode = param["ShortCode"] as string;
                }
                break;
            case PurchaseType.Pack: {
                    CoinArea.Container.Hide();
                    PackArea.Container.Show();
                    EnergyArea.Container.Hide();

                    PackArea.Bundle = (MusicBundle)param["Bundle"];
                    PackArea.PackValue.SetText(string.Format("<sprite=0>{0}", PackArea.Bundle.price));
                    // The art arrives through the LoadPackIMG callback, so the image can appear
                    // after the dialog is already visible.
                    MELLENIAContentProvider.Instance.LoadTexture(PackArea.Bundle.packArt, LoadPackIMG);
                }
                break;
            case PurchaseType.Energy: {
                    CoinArea.Container.Hide();
                    PackArea.Container.Hide();
                    EnergyArea.Container.Show();
                    

                    EnergyArea.index = (int)param["index"];
                    // These values are formatted as plain objects, so any type works here, unlike
                    // the int cast in the coin case.
                    EnergyArea.CoinValue.SetText(string.Format("<sprite=0>{0}", param["CoinVal"]));
                    EnergyArea.EnergyValue.SetText(string.Format("<sprite=0>{0}", param["EnergyVal"]));
                }
                break;
            default:
                break;
        
        }
        
    }

    /// <summary>
    /// Applies the parameters before showing, so the panel content is current when it appears;
    /// without a container it falls back to activating the GameObject.
    /// </summary>
    public override void ShowGui(Dictionary<string, object> param = null)
    {
        if(param != null)
        {
            UpdateGui(param);
        }
            
        if (container != null)
        {
            container.Show();
        }
        else
        {
            gameObject.SetActive(true);
        }
    }

    public override void HideGui()
    {

        if (container != null)
        {
            container.Hide();

        }
        else
        {
            gameObject.SetActive(false);

        }
    }

    private void EvPackOnYesPress(MusicBundle bundle)
    {
        if (EvYesPackButtonPressed != null)
        {
            EvYesPackButtonPressed(bundle);
        }
    }

    private void EvEnergyOnYesPress(int index)
    {
        if (EvYesEnergyButtonPressed != null)
        {
            EvYesEnergyButtonPressed(index);
        }
    }

    /// <summary>
    /// Callback for the pack art load; on a null texture it logs the key and leaves the previous
    /// image in place.
    /// </summary>
    private void LoadPackIMG(string key, Texture2D texture)
    {
        if (texture == null)
        {
            Debug.LogErrorFormat("ERROR: Texture failed to load for key '{0}'.", key);
            return;
        }
        PackArea.PackImage.SetImage(texture);
    }
}
