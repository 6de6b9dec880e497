/*
 * Shows a coin shop popup with six fixed slots. OnInit finds Cost1–Cost6 and
 * CoinButton1–CoinButton6 inside the "CoinButtons" container, records that container's anchored
 * position, and binds each button to its slot index. UpdateGui takes a list of virtual goods,
 * removes those tagged "powerup", reverses the order, and fills up to six slots. A button press
 * reports the coin cost, price and short code of its slot, read from the goods list kept by the
 * most recent UpdateGui.
 */
using MELLENIA.GUI;
using MELLENIA.PlayerProfile;
using MELLENIA.Purchases;
using System.Collections.Generic;
using System;
using UnityEngine;

public class BuyCoinsPopupView : GuiBaseView
{
    private const int NumOfCoinPurchaseTypes = 6;
    public event System.Action<int, string, string> EvCoinButtonPressed;
    public event System.Action EvCloseButtonPressed;

    struct BuyButton
    {
        public UIButton button;
        public UITextbox costTextbox;
        public string shortCode;
    }

    struct CoinArea
    {
        public UIContainer container;
        public BuyButton[] buyButtons;
    }

    private CoinArea coinArea;
    private Vector2 CoinAreaDefaultPos;
    private UIButton CloseButton;

    List<VirtualGood> goods;


    public override void OnInit()
    {
        container = this.GetComponent<UIContainer>();
        container.Initialise();

        coinArea.container = container.GetContainer("CoinButtons");
        CoinAreaDefaultPos = coinArea.container.GetComponent<RectTransform>().anchoredPosition;
        coinArea.buyButtons = new BuyButton[NumOfCoinPurchaseTypes];
        for (int i = 0; i < NumOfCoinPurchaseTypes; i++)
        {
            // A per-iteration copy is needed because a C# for-loop variable is shared across
            // iterations; without it every listener would receive 6.
            int index = i;

            coinArea.buyButtons[i].costTextbox = coinArea.container.GetElement<UITextbox>(string.Format("Cost{0}", i + 1));
            coinArea.buyButtons[i].button = coinArea.container.GetElement<UIButton>(string.Format("CoinButton{0}", i + 1));
            coinArea.buyButtons[i].button.AddListener(() => { OnCoinButtonPressed(index); });
        }

        CloseButton = container.GetElement<UIButton>("CLOSE-BUTTON");
        CloseButton.AddListener(() => { if (EvCloseButtonPressed != null) { EvCloseButtonPressed(); } });
    }

    public override void UpdateGui(Dictionary<string, object> param = null)
    {
        // The param dictionary must contain a "data" key. If the value is not a List<VirtualGood>,
        // the as cast yields null and the update stops.
        goods = param["data"] as List<VirtualGood>;

        if (goods == null)
        {
            return;
        }

        goods = goods.FindAll(vg => vg.tags != "powerup");

        // After reversing, a filtered list [A, B, C] becomes [C, B, A], so C fills the first slot.
        goods.Reverse();

        if (goods == null || goods.Count == 0)
        {
            return;
        }

        // For example, with four goods only slots 1–4 are rewritten. Slots 5 and 6 keep their
        // earlier text and short codes, and their presses fail the index check in
        // OnCoinButtonPressed.
        int amount = Mathf.Min(NumOfCoinPurchaseTypes, goods.Count);

        for (int i = 0; i < amount; i++)
        {
            // The button label shows the coin amount (currency1Cost), while the separate textbox
            // shows the price string.
            coinArea.buyButtons[i].button.Textbox.SetText(string.Format("{0}", goods[i].currency1Cost));
            coinArea.buyButtons[i].costTextbox.SetText(goods[i].price);
            coinArea.buyButtons[i].shortCode = goods[i].shortCode;
        }

        // The position recorded in OnInit is restored here, so every refresh starts with the coin
        // area at its original offset.
        coinArea.container.GetComponent<RectTransform>().anchoredPosition = CoinAreaDefaultPos;
    }

    public override void ShowGui(Dictionary<string, object> param = null)
    {
        if (container != null)
        {
            container.Show();
        }
        else
        {
            this.gameObject.SetActive(true);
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
            this.gameObject.SetActive(false);
        }
    }

    private void OnCoinButtonPressed(int index)
    {
        if (EvCoinButtonPressed != null && goods != null && index < goods.Count)
        {
            // Looks up price and coin cost in goods by slot, so a slot beyond goods.Count is
            // ignored.
            EvCoinButtonPressed(goods[index].currency1Cost, goods[index].price, coinArea.buyButtons[index].shortCode);
        }
    }
}
