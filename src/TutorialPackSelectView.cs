/*
 * Shows six fixed music packs for the tutorial's pack choice and raises EvOnPackPressed with the
 * bundle behind the pressed cover. OnInit builds the slots from the children PackSelectItem1 to
 * PackSelectItem6. UpdateGui loads the bundles by fixed ids from the content provider and fills
 * each slot with art, name and price. Until the first UpdateGui the bundles array holds nulls, so
 * a press before then passes null. UpdateGui also tells the Top view to show the tutorial header.
 */
using System;

using System.Collections.Generic;

using MELLENIA.Cache;

using MELLENIA.Gameplay;

using MELLENIA.GUI;

using MELLENIA.Utils;

using UnityEngine.Events;

using UnityEngine;



public class TutorialPackSelectView : GuiBaseView

{

    public event System.Action<MusicBundle> EvOnPackPressed;



    /// <summary>
    /// Pack is a struct, so the loop in OnInit writes through packs[i] directly. Copying an element
    /// to a local and setting its fields would change only the copy.
    /// </summary>
    struct Pack



    {

        public UIContainer container;

        public UIContainer coincontainer;

        public UIButton packimage;

        public UITextbox packname;

        public UITextbox cointext;

    }



    const string PackNameFormat = "PackSelectItem{0}";

    const int numOfPacks = 6;



    Pack[] packs;

    MusicBundle[] bundles;



    public override void OnInit()

    {

        container = GetComponent<UIContainer>();

        container.Initialise();



        packs = new Pack[numOfPacks];



        for (int i = 0; i < numOfPacks; ++i)

        {

            //copy i in scope so lambda function gets correct value

            int index = i;

            // Slots are numbered from 1 in the hierarchy: i = 0 looks up "PackSelectItem1".
            packs[i].container = container.GetContainer(string.Format(PackNameFormat, i + 1));

            packs[i].packimage = packs[i].container.GetElement<UIButton>("Cover");

            packs[i].packimage.AddListener(() => { OnPackButtonPressed(index); });

            packs[i].packname = packs[i].container.GetElement<UITextbox>("TrackName");

            packs[i].coincontainer = packs[i].container.GetContainer("CoinsContainer");

            packs[i].cointext = packs[i].coincontainer.GetElement<UITextbox>("Text");

        }

        bundles = new MusicBundle[numOfPacks];

    }



    public override void UpdateGui(Dictionary<string, object> param = null)

    {

        bundles[0] = MELLENIAContentProvider.Instance.GetBundle("16_10s");



        bundles[1] = MELLENIAContentProvider.Instance.GetBundle("17_00s");



        bundles[2] = MELLENIAContentProvider.Instance.GetBundle("13_90s");



        bundles[3] = MELLENIAContentProvider.Instance.GetBundle("14_80s");



        bundles[4] = MELLENIAContentProvider.Instance.GetBundle("22_rock");



        bundles[5] = MELLENIAContentProvider.Instance.GetBundle("24_pop");



        // Slot i shows bundles[i], and OnPackButtonPressed uses the same index. The order of the
        // assignments above therefore decides which bundle each cover raises.
        for (int i = 0; i < numOfPacks; ++i)

        {

            MELLENIAContentProvider.Instance.LoadTexture(bundles[i].packArt, packs[i].packimage.Image.SetImageCallback);



            // With localisation on, the bundle id serves as the localisation key for the pack
            // name.
            if (UnitySingleton<UILocalisation>.Instance.Enabled)

            {

                packs[i].packname.SetLocalisationKey(bundles[i].bundleId);

                packs[i].packname.Localise();

            }

            else

            {

                packs[i].packname.SetText(bundles[i].Name);

            }

            packs[i].cointext.SetText(bundles[i].GetCurrentPrice().ToString());

        }



        Dictionary<string, object> parameters = new Dictionary<string, object>();

        parameters.Add("ShowTutorialHeader", true);

        GUISystem.Instance.UpdateView("Top", parameters);

    }



    public override void ShowGui(Dictionary<string, object> param = null)

    {

        if (container == null)

        {

            gameObject.SetActive(true);

        }

        else

        {

            container.Show();



            DefaultStartUpAnim();

        }

    }



    public override void HideGui()

    {

        // Unlike ShowGui, this does not check container and always runs the close animation.
        DefaultCloseDownAnim();

    }



    private void OnPackButtonPressed(int index)

    {

        if (EvOnPackPressed != null) {

            EvOnPackPressed(bundles[index]);

        }

    }

}
