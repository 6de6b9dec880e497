/*
 * Shows an energy shop popup with two fixed slots. The labels come from AppConstants, not from the
 * update parameters. OnInit finds Cost1/Cost2 and EnergyButton1/EnergyButton2 in the
 * "EnergyButtons" container and binds each button to raise EvEnergyButtonPressed with its slot
 * index. The subscriber must map index 0 to the little purchase and index 1 to the large one, to
 * match the labels UpdateGui writes. The close button only raises EvCloseButtonPressed.
 */
using MELLENIA.GUI;
using System.Collections.Generic;
using System;

using MELLENIA.Constants;

public class BuyEnergyPopupView : GuiBaseView
{
    private const int NumOfEnergyPurchaseTypes = 2;
    public event System.Action<int> EvEnergyButtonPressed;
    public event System.Action EvCloseButtonPressed;

    struct BuyButton
    {
        public UIButton button;
        public UITextbox costTextbox;
        public string shortCode;
    }

    struct EnergyArea
    {
        public UIContainer container;
        public BuyButton[] buyButtons;
    }

    private EnergyArea energyArea;
    private UIButton CloseButton;

    public override void OnInit()
    {
        container = this.GetComponent<UIContainer>();
        container.Initialise();

        energyArea.container = container.GetContainer("EnergyButtons");
        energyArea.buyButtons = new BuyButton[NumOfEnergyPurchaseTypes];
        for (int i = 0; i < NumOfEnergyPurchaseTypes; i++)
        {
            // Each lambda captures its own copy of the index, since the for-loop variable is
            // shared across iterations.
            int index = i;

            energyArea.buyButtons[i].costTextbox = energyArea.container.GetElement<UITextbox>(string.Format("Cost{0}", i + 1));
            energyArea.buyButtons[i].button = energyArea.container.GetElement<UIButton>(string.Format("EnergyButton{0}", i + 1));
            energyArea.buyButtons[i].button.AddListener(()=> { if (EvEnergyButtonPressed != null) { EvEnergyButtonPressed(index); } });
        }

        CloseButton = container.GetElement<UIButton>("CLOSE-BUTTON");
        CloseButton.AddListener(() => { if (EvCloseButtonPressed != null) { EvCloseButtonPressed(); } });
    }

    public override void UpdateGui(Dictionary<string, object> param = null)
    {
        // UpdateGui ignores param and writes slot 0 from the little energy constants. Each price
        // is prefixed with a "<sprite=0>" tag.
        energyArea.buyButtons[0].button.Textbox.SetText(string.Format("{0}", AppConstants.Instance.LittleEnergyCount.ToString()));
        energyArea.buyButtons[0].costTextbox.SetText(string.Format("<sprite=0>{0}", AppConstants.Instance.LittleEnergyPrice.ToString()));

        // Slot 1 uses the large energy constants, matching index 1 in EvEnergyButtonPressed.
        energyArea.buyButtons[1].button.Textbox.SetText(string.Format("{0}", AppConstants.Instance.LargeEnergyCount.ToString()));
        energyArea.buyButtons[1].costTextbox.SetText(string.Format("<sprite=0>{0}", AppConstants.Instance.LargeEnergyPrice.ToString()));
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

}
