/*
 * Runs a tutorial popup with two steps, and saves the current step in PlayerPrefs under
 * "BattleTutComplete" so it persists between sessions. OnInit looks up the texts and buttons and
 * forwards each button click to a public event. UpdateGui reads the saved step and chooses which
 * text and buttons are visible. If the player has already received the Facebook login reward, it
 * skips the connect step. Any other step ends the tutorial: it closes the popup and navigates to
 * the battle carousel on its challenges target. OnInit must run first, because UpdateGui and
 * ChangeTutorialStep use the elements it fetches.
 */
using MELLENIA.GUI;
using UnityEngine;


public class BattleTutorialMessageView : GuiBaseView
{
    public event System.Action EvSkipButtonPressed;
    public event System.Action EvAddFriendButtonPressed;
    public event System.Action EvConnectButtonPressed;
    public event System.Action EvExitButtonPressed;
    public ChallengeTutorialSteps currentStep;
    UITextbox fbText, challengeText;
    UIButton skipButton, addFriendButton, mainmenuButton, connectButton;

    public override void OnInit()
    {
        container = this.GetComponent<UIContainer>();
        container.Initialise();
        fbText = container.GetElement<UITextbox>("FBText");
        challengeText = container.GetElement<UITextbox>("ChallengeText");
        skipButton = container.GetElement<UIButton>("Skip");
        // The null check means a click with no subscriber does nothing.
        skipButton.AddListener(() => { if (EvSkipButtonPressed != null) { EvSkipButtonPressed(); } });
        connectButton = container.GetElement<UIButton>("ConnectToFB");
        connectButton.AddListener(() => { if (EvConnectButtonPressed != null) { EvConnectButtonPressed(); } });
        addFriendButton = container.GetElement<UIButton>("AddFriend");
        addFriendButton.AddListener(() => { if (EvAddFriendButtonPressed != null) { EvAddFriendButtonPressed(); } });
        mainmenuButton = container.GetElement<UIButton>("Exit");
        mainmenuButton.AddListener(() => { if (EvExitButtonPressed != null) { EvExitButtonPressed(); } });
        currentStep = ChallengeTutorialSteps.ConnectToFB;
    }

    public override void UpdateGui(System.Collections.Generic.Dictionary<string, object> param = null)
    {
        
        // The saved value replaces the step that OnInit set, so that initial assignment only lasts
        // until the first UpdateGui.
        currentStep = (ChallengeTutorialSteps)PlayerPrefs.GetInt("BattleTutComplete");
        if (currentStep == ChallengeTutorialSteps.ConnectToFB)
        {
            if (MELLENIA.PlayerProfile.PlayerProfile.Instance.FacebookLoginRewardReceived)
            {
                // The nested UpdateGui reads the advanced step back from PlayerPrefs, so this
                // check does not fire again; the return stops this outer call from laying out the
                // screen a second time.
                ChangeTutorialStep();
            
                return;
            }
        }  

        if (currentStep == ChallengeTutorialSteps.ConnectToFB) /* connect to face book*/
        {
            fbText.Show();
            challengeText.Hide();
            connectButton.Show();
            skipButton.Show();
            mainmenuButton.Hide();
            addFriendButton.Hide();
          

        }
        else if (currentStep == ChallengeTutorialSteps.AddFriends)
        {
            fbText.Hide();
            challengeText.Show();
            connectButton.Hide();
            skipButton.Hide();
            mainmenuButton.Show();
            addFriendButton.Show();
           

        }
        else
        {
            // Any value other than the two handled steps ends up here, whether it is Complete or
            // any other stored integer.
            CompleteTutorial();
        }
    }

    public void ChangeTutorialStep()
    {
        // This adds one to the enum's underlying integer. From AddFriends, the next value is not
        // one of the two handled steps, so the nested UpdateGui reaches CompleteTutorial.
        currentStep = ++currentStep;
        PlayerPrefs.SetInt("BattleTutComplete", (int)currentStep);
        UpdateGui(null);
    }

    private void CompleteTutorial()
    {
        // The step is stored as Complete no matter which path led here.
        PlayerPrefs.SetInt("BattleTutComplete", (int)ChallengeTutorialSteps.Complete);
        GUISystem.Instance.HidePopup("BattleTutorialPopup");
        System.Collections.Generic.Dictionary<string, object> param = new System.Collections.Generic.Dictionary<string, object>();
        param.Add("BattleCarouselTarget", GUISystem.SimulationState.CHALLENGES);
        GUISystem.Instance.NavigateAnim("BattleCarouselView", param, false, false);
    }

    public override void ShowGui(System.Collections.Generic.Dictionary<string, object> param = null)
    {
        // Before OnInit has assigned container, the popup is shown by activating the GameObject
        // itself.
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
}
