/*
 * Slides a banner in and out once for each completed challenge it receives. UpdateGui takes a
 * Dictionary<string, int> from "ChallengesCompleted" and starts a coroutine if the dictionary has
 * entries. For each entry, the coroutine uses the key as the localisation key and the value as the
 * amount token, slides the panel in to x = -64, holds, then slides it out to x = -2000. When every
 * entry has been shown, it hides the popup by name. ShowGui snaps the panel off-screen first, so
 * the first slide-in starts from there.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

using MELLENIA.GUI;

public class ChallengeBannerView : GuiBaseView

{

    
    float screenwidth;

    UIContainer panel;

    UIImage baseColour;


    UITextbox challengeText;

    RectTransform panelTransform;

    Dictionary<string, int> ChallengeMessages;
    const string challengeFormat = "{0}";


    public override void OnInit()
    {

        GameObject tempcanvas = GameObject.Find("Canvas");
        screenwidth = (tempcanvas.GetComponent<RectTransform>()).anchoredPosition.x;

        container = this.GetComponent<UIContainer>();
        container.Initialise();

        panel = container.GetContainer("Panel");
        panelTransform = panel.GetComponent<RectTransform>();

        baseColour = panel.GetElement<UIImage>("BaseColour");
        challengeText = panel.GetElement<UITextbox>("ChallengeText");

    }

    public override void UpdateGui(Dictionary<string, object> param = null)
    {

        if (param != null && param.ContainsKey("ChallengesCompleted"))
        {

            ChallengeMessages = param["ChallengesCompleted"] as Dictionary<string, int>;

            // Each entry takes 0.5 s to slide in, 4 s held, and 0.8 s waiting after the slide-out,
            // so three entries keep the banner busy for about 14.4 s.
            if (ChallengeMessages.Count > 0)
            {
                StartCoroutine(ShowBanner());
            }
            


        }
    }

    
    IEnumerator ShowBanner()
    {
        foreach (KeyValuePair<string,int> message in ChallengeMessages)
        {
            
            // Clearing the tokens first stops the previous entry's amount from carrying over to
            // the next message.
            challengeText.ResetLocalisationTokens();
            challengeText.SetLocalisationToken(UILocalisation.TokenType.Amount, message.Value.ToString(), false);
            challengeText.SetLocalisationKey(message.Key);
            challengeText.Localise();
            AnimIn();
            yield return new WaitForSeconds(4f);
            AnimOut();
            yield return new WaitForSeconds(0.8f);

        }

        // The popup is hidden only after the loop has shown every entry.
        GUISystem.Instance.HidePopup("ChalllengeBanner");
        


    }

    public override void ShowGui(Dictionary<string, object> param = null)
    {
        if (container == null)
        {
            gameObject.SetActive(true);
            return;
        }

        container.Show();
        // A duration of 0 moves the panel off-screen immediately rather than animating it.
        panelTransform.DOAnchorPosX(-2000, 0, false);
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

    void AnimIn()
    {
        panelTransform.DOAnchorPosX(-64, 0.5f, false);

    }

    void AnimOut()
    {

        panelTransform.DOAnchorPosX(-2000, 0.5f, false);
    }
}
