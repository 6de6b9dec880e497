/*
 * Drives the persistent header and footer bar. OnInit finds every child element by name in a fixed
 * container hierarchy and wires each button to a matching public event, so other code subscribes
 * to events rather than to buttons. UpdateGui rebuilds the visible state on each call from three
 * sources: the current screen id from GUISystem, PlayerProfile (subscription, name, picture,
 * level) and the param dictionary (coin and energy counts, optional XP and progress). It also
 * reads TutorialManager to show blockers and highlights and to disable buttons while the tutorial
 * runs. OnInit must run before UpdateGui, because every field UpdateGui uses is assigned there.
 */
using System;

using System.Collections.Generic;

using MELLENIA.GUI;

using MELLENIA.PlayerProfile;

using UnityEngine;

using UnityEngine.Events;



public class TopView : GuiBaseView

{

    private UIContainer headerContainer;

    private UIContainer footerContainer;

    private UIContainer tutorialBlockers;

    private UIContainer coinsContainer;

    private UIContainer energyContainer;

    private UITextbox textboxPlayerName;

    private UITextbox textboxStarNumber;

    private UITextbox textboxCoinNumber;

    private UITextbox textboxEnergyNumber;

    private UIImage ProfileImage;

    private UIImage Infinity;

    private UIImage defaultHeaderBlocker;

    private UIImage defaultFooterBlocker;

    private UIButton buttonProfile;

    private UIButton buttonCoinAdd;

    private UIButton buttonEnergyAdd;

    private UIButton buttonMyMusic;

    private UIButton buttonBack;

    private UIButton buttonSettings;

    private UIButton buttonStore;

    private UIButton buttonReplay;

    private UIElement MusicHighlight;

    private UIElement CoinHighlight;

    private UnityEngine.UI.Slider progressSlider;

    private Animator Anim;

 	/// <summary>
 	/// Remembers across UpdateGui calls that the replay button was requested on BattleResults. A
 	/// later update without the key therefore keeps the button visible while that screen stays
 	/// current.
 	/// </summary>
 	private bool showReplayButton;



    //header events



    public event Action EvButtonProfilePressed;



    /// <summary>
    /// Elements are found by child name, so these strings must match the hierarchy. Each container
    /// lookup comes before the element lookups that search inside it.
    /// </summary>
    public override void OnInit()

    {

        container = GetComponent<UIContainer>();

        container.Initialise();



        headerContainer = container.GetContainer("Header");



        ProfileImage = headerContainer.GetElement<UIImage>("ProfilePic");



        // The header, coin area and energy area each have a child called "Button". Which one is
        // found depends on the container that is searched.
        buttonProfile = headerContainer.GetElement<UIButton>("Button");

        textboxPlayerName = headerContainer.GetElement<UITextbox>("PlayerName");



        textboxStarNumber = headerContainer.GetElement<UITextbox>("StarNumber");



        UIElement slider = headerContainer.GetElement("ProgressSlider");



        progressSlider = slider.GetComponent<UnityEngine.UI.Slider>();



        coinsContainer = headerContainer.GetContainer("CoinArea");

        textboxCoinNumber = coinsContainer.GetElement<UITextbox>("CoinNumber");

        buttonCoinAdd = coinsContainer.GetElement<UIButton>("Button");



        energyContainer = headerContainer.GetContainer("EnergyArea");

        Infinity = energyContainer.GetElement<UIImage>("Infinity");

        textboxEnergyNumber = energyContainer.GetElement<UITextbox>("EnergyNumber");

        buttonEnergyAdd = energyContainer.GetElement<UIButton>("Button");



        footerContainer = container.GetContainer("Footer");

        buttonMyMusic = footerContainer.GetElement<UIButton>("MyMusicButton");

        buttonSettings = footerContainer.GetElement<UIButton>("SettingsButton");



        buttonBack = footerContainer.GetElement<UIButton>("BackButton");

        buttonStore = footerContainer.GetElement<UIButton>("StoreButton");



        buttonReplay = footerContainer.GetElement<UIButton>("RetryButton");



        tutorialBlockers = container.GetContainer("TutorialBlockers");

        defaultHeaderBlocker = tutorialBlockers.GetElement<UIImage>("DefaultHeaderBlocker");

        defaultFooterBlocker = tutorialBlockers.GetElement<UIImage>("DefaultFooterBlocker");

        MusicHighlight = tutorialBlockers.GetElement<UIElement>("MusicTutorialHighlight");

        CoinHighlight = tutorialBlockers.GetElement<UIElement>("CoinTutorialHighlight");





        // Each listener checks its event for subscribers before raising it, so a press with no
        // subscribers does nothing. The events themselves are declared at the end of the class.
        buttonProfile.AddListener(() =>

        {

            if (EvButtonProfilePressed != null)

            {

                EvButtonProfilePressed();

            }

        });



        buttonCoinAdd.AddListener(() =>

        {

            if (EvButtonCoinAddPressed != null)

            {

                EvButtonCoinAddPressed();

            }

        });



        buttonEnergyAdd.AddListener(() =>

        {

            if (EvButtonEnergyAddPressed != null)

            {

                EvButtonEnergyAddPressed();

            }

        });



        buttonMyMusic.AddListener(() =>

        {

            if (EvButtonMyMusicPressed != null)

            {

                EvButtonMyMusicPressed();

            }

        });



        buttonSettings.AddListener(() =>

        {

            if (EvButtonSettingsPressed != null)

            {

                EvButtonSettingsPressed();

            }

        });



        buttonBack.AddListener(() =>

        {

            if (EvButtonBackPressed != null)

            {

                EvButtonBackPressed();

            }

        });



        buttonStore.AddListener(() =>

        {

            if (EvButtonStorePressed != null)

            {

                EvButtonStorePressed();

            }

        });



        buttonReplay.AddListener(() => 

          {

          if (EvReplayButtonPressed != null) {

          EvReplayButtonPressed(); }

          });
    }



    /// <summary>
    /// Toggles the GameObject when OnInit has not yet assigned container; otherwise visibility goes
    /// through the container. param is not read.
    /// </summary>
    public override void ShowGui(Dictionary<string, object> param = null)

    {

        if (container == null)

        {

            gameObject.SetActive(true);

        }

        else 

        {



            container.Show();

        }

    }



    public override void HideGui()

    {

        if (container == null)

        {

            gameObject.SetActive(false);

        }

        else 

        {

            container.Hide();

        }

    }



    /// <summary>
    /// Expects param to hold "coinsCount" and "energyCount"; "XP" and "progress" are optional. Each
    /// visibility is set in both branches of its test, so the result does not depend on what an
    /// earlier call left showing.
    /// </summary>
    public override void UpdateGui(Dictionary<string, object> param = null)

    {



		// Replay is always shown on ResultsAnswers. On BattleResults it is shown when this call
		// passes the "showReplayButton" key (its value is ignored) or when an earlier call already
		// set the flag. Example: BattleResults with the key shows it, a later BattleResults update
		// without the key still shows it, and a Home update hides it and clears the flag.
		// Returning to BattleResults then needs the key again.
		if ((GUISystem.Instance.CurrentScreenId == "ResultsAnswers") || (GUISystem.Instance.CurrentScreenId == "BattleResults" && ((param != null && param.ContainsKey("showReplayButton")) || showReplayButton) )) {

			showReplayButton = true;

			buttonReplay.Show ();

		} else {

			showReplayButton = false;

			buttonReplay.Hide ();

		}



        if (PlayerProfile.Instance.Subscribed == true)

        {

            Infinity.Show();

            textboxEnergyNumber.Hide();

        }

        else

        {

            Infinity.Hide();

            textboxEnergyNumber.Show();

        }





        textboxPlayerName.SetText(PlayerProfile.Instance.DisplayName);

        // A picture name equal to the default picture's asset name is treated like no picture, and
        // the built-in sprite is set directly. Any other picture is loaded by the content provider
        // and handed to the image through its callback.
        if (!string.IsNullOrEmpty(PlayerProfile.Instance.ProfilePicture) && PlayerProfile.Instance.ProfilePicture != (string)GUILinks.Instance.DefaultProfilePicture.name)

        {

            MELLENIA.Cache.MELLENIAContentProvider.Instance.LoadPlayerIcon(PlayerProfile.Instance.GetPlayerData(), ProfileImage.SetImageCallback);

        }

        else 

        {

            ProfileImage.SetImage(GUILinks.Instance.DefaultProfilePicture);

        }



        textboxCoinNumber.SetText(param["coinsCount"].ToString());

        textboxEnergyNumber.SetText(param["energyCount"].ToString());



        // Only the presence of "XP" matters. The level text comes from PlayerProfile.GetLevel, not
        // from the value passed in.
        if (param.ContainsKey("XP"))

        {

            textboxStarNumber.SetText(PlayerProfile.Instance.GetLevel().ToString());

        }



        if (param.ContainsKey("progress"))

        {

            // The value is unboxed with a float cast, so the caller must pass a boxed float. A
            // boxed double or int throws InvalidCastException here.
            progressSlider.value = (float)param["progress"];

        }



        

        // Settings appears only on the Home screen; every other screen shows Back in its place.
        if (GUISystem.Instance.CurrentScreenId == "Home")

        {

            buttonSettings.Show();

            buttonBack.Hide();

        }

        else

        {

            buttonSettings.Hide();

            buttonBack.Show();

        }



        if (PlayerProfile.Instance.Subscribed == true)

        {

            buttonStore.Hide();

            buttonCoinAdd.Hide();

            buttonEnergyAdd.Hide();

        }

        else

        {

            buttonStore.Show();

            buttonCoinAdd.Show();

            buttonEnergyAdd.Show();

        }



        // During the tutorial both default blockers start shown and both highlights start hidden.
        // The step checks below then swap one blocker for a highlight, and steps that are not
        // listed keep both blockers.
        if (TutorialManager.Instance.IsTutorialActive)

        {

            tutorialBlockers.Show();



            defaultHeaderBlocker.Show();

            defaultFooterBlocker.Show();

            CoinHighlight.Hide();

            MusicHighlight.Hide();



            // On PackSelect or PackLockedPopup the header blocker is lifted and the coin highlight
            // is shown, while the footer stays blocked.
            if (TutorialManager.Instance.IsCurrentStep(TutorialStep.PackSelect) ||

                TutorialManager.Instance.IsCurrentStep(TutorialStep.PackLockedPopup))

            {

                defaultHeaderBlocker.Hide();

                defaultFooterBlocker.Show();

                CoinHighlight.Show();

                MusicHighlight.Hide();

            }



            // On ResultsAnswers the footer blocker is lifted and the music highlight is shown,
            // while the header stays blocked.
            if (TutorialManager.Instance.IsCurrentStep(TutorialStep.ResultsAnswers))

            {

                defaultHeaderBlocker.Show();

                defaultFooterBlocker.Hide();

                MusicHighlight.Show();

                CoinHighlight.Hide();

            }



            // Buttons are disabled as well as covered by the blockers. Replay is not in this list
            // and keeps whatever state it had.
            buttonBack.Enabled = false;

            buttonProfile.Enabled = false;

            buttonStore.Enabled = false;

            buttonMyMusic.Enabled = false;

            buttonSettings.Enabled = false;

            buttonCoinAdd.Enabled = false;

            buttonEnergyAdd.Enabled = false;

        }

        else

        {

            // Hiding the whole blockers container makes the states of the individual blockers and
            // highlights left over from the tutorial irrelevant.
            tutorialBlockers.Hide();



            buttonBack.Enabled = true;

            buttonProfile.Enabled = true;

            buttonStore.Enabled = true;

            buttonMyMusic.Enabled = true;

            buttonSettings.Enabled = true;

            buttonCoinAdd.Enabled = true;

            buttonEnergyAdd.Enabled = true;

        }



    }



    /// <summary>
    /// Raised by the listeners set up in OnInit; subscribers decide what each press does.
    /// </summary>
    public event Action EvButtonCoinAddPressed;

    public event Action EvButtonEnergyAddPressed;

    public event Action EvButtonMyMusicPressed;

    public event Action EvButtonSettingsPressed;

    public event Action EvButtonBackPressed;

    public event Action EvButtonStorePressed;

    public event Action EvReplayButtonPressed;

}
