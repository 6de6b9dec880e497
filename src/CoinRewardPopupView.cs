/*
 * Drives a popup that plays a timed coin-reward reveal, then shows the reward panel and its
 * buttons. OnInit caches the elements, forwards the three button clicks to public Action events,
 * and collapses the panel to zero scale. UpdateGui chooses which buttons appear from the tutorial
 * state and the parameters, sets the coin amount, and starts the reveal coroutine. Both the
 * coroutine and UpdateGui call resetAnim first, so every run starts from the same hidden state.
 * The coroutine steps through tweens with fixed waits and starts a second coroutine that flips
 * through the gift sprite frames.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MELLENIA.GUI;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class CoinRewardPopupView : GuiBaseView
{

    //coin reward text
    private UITextbox RewardText;
    /// <summary>
    /// Uses only the amount, formatted as a plain number.
    /// </summary>
    private const string RewardTextFormat = "{0}";

    //container for animations
    private UIContainer animation;

    //animation particles
    private UIElement particle1;
    private UIElement particle2;
    private UIElement particle3;

    //popup panel
    private UIContainer panel;
    private RectTransform panelRect;

    //exit popup
    private UIButton CloseButton;
    private UIButton TutClosebutton;
    private UIButton DoubleCoins;

    /// <summary>
    /// Listeners subscribe to these; each button's handler checks for null, so a click with no
    /// subscriber does nothing.
    /// </summary>
    public Action EvCloseButtonPressed;
    public Action EvTutCloseButtonPressed;
    public Action EvDoubleCoinsPressed;

    //references for the coin animations
    private DailyRewardAnims CoinAnim;
    public Sprite[] CoinSprites;
    public Sprite[] energySprites;
    public Sprite[] GiftSprites;

    public override void OnInit()
    {
        container = GetComponent<UIContainer>();
        container.Initialise();

        //set up animation references
        animation = container.GetContainer("Animation"); 
        CoinAnim = new DailyRewardAnims();
        RewardText = animation.GetElement<UITextbox>("CoinRewardText");

        //set up popup panel references
        panel = container.GetContainer("Panel");
        panelRect = panel.GetComponent<RectTransform>();


        CloseButton = panel.GetElement<UIButton>("CLOSE-BUTTON");
        // Wraps the event in a lambda, so subscribers added after OnInit are still called.
        CloseButton.AddListener(() => { if (EvCloseButtonPressed != null) EvCloseButtonPressed(); });

        TutClosebutton = panel.GetElement<UIButton>("TutCloseButton");
        TutClosebutton.AddListener(() => { if (EvTutCloseButtonPressed != null) EvTutCloseButtonPressed(); });

        DoubleCoins = panel.GetElement<UIButton>("DoubleButton");
        DoubleCoins.AddListener(() => { if (EvDoubleCoinsPressed!=null) EvDoubleCoinsPressed(); });

        particle1 = animation.GetElement<UIElement>("P- REWARD PLACEMENT small");
        particle2 = animation.GetElement<UIElement>("P- REWARD PLACEMENT 2");
        particle3 = animation.GetElement<UIElement>("P- REWARD FLARE 444");

        //collapse the popup panel
        panelRect.DOScale(0, 0);

    }

    /// <summary>
    /// The tutorial branch shows only the tutorial close button, and outside the tutorial the
    /// normal close and double buttons appear.
    /// </summary>
    public override void UpdateGui(Dictionary<string, object> param = null)
    {
        resetAnim();
        if (TutorialManager.Instance.IsTutorialActive)
        {
            TutClosebutton.Show();
            CloseButton.Hide();
            DoubleCoins.Hide();
        }  
        else
        {
            TutClosebutton.Hide();
            CloseButton.Show();
            DoubleCoins.Show();
        }

        if (param != null && param.ContainsKey("coinsCount"))
        {
            // The value must be a boxed int; any other type makes the cast throw
            // InvalidCastException.
            RewardText.SetText(string.Format(RewardTextFormat, ((int)param["coinsCount"]).ToString()));
        }
        // Checked after the tutorial branch, so an already doubled reward hides the double button
        // whichever branch ran.
        if (param != null && param.ContainsKey("Doubled"))
        {
            DoubleCoins.Hide();
        }
        
        StartCoroutine(PlayCoinRewardAnim(true));
    }

    void Update()
    {
        if ((Input.GetKeyDown(KeyCode.KeypadEnter)))
        {
            // Pressing keypad Enter replays the whole reveal, starting another coroutine each
            // time.
            StartCoroutine(PlayCoinRewardAnim(true));
        }
    }

    public override void ShowGui(Dictionary<string, object> param = null)
    {
        if (null == container)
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
        if (null == container)
        {
            gameObject.SetActive(false);
        }
        else
        {
            container.Hide();
        }
    }

    /// <summary>
    /// Puts every animated part back to its start state: hidden alpha, zero fills and scales,
    /// hidden particles, and the gift animation back at frame 0.
    /// </summary>
    void resetAnim()
    {
        Color col = new Color(1, 1, 1, 1);
        Color hiddenCol = new Color(1, 1, 1, 0);

        CoinAnim.giftAnim.play = false;


        panelRect.DOScale(0f, 0f);

        particle1.Hide();
        particle2.Hide();
        particle3.Hide();

        CoinAnim.circle.color = hiddenCol;
        CoinAnim.coinPanel.color = hiddenCol;
        // Resets only the alpha to 0 and keeps the grey RGB, so the later fades change opacity
        // alone.
        CoinAnim.darkPanel.color = new Color(0.6509434f, 0.6509434f, 0.6509434f, 0f);
        CoinAnim.coinFade.color = new Color(1, 0.8584476f, 0, 0f);
        CoinAnim.coinHighlight.image.color = new Color(1, 0.8584476f, 0, 0f);
        CoinAnim.giftBoxFlat.color = hiddenCol;
        CoinAnim.borderTop.fillAmount = 0;
        CoinAnim.borderBot.fillAmount = 0;
        CoinAnim.coinRewardText.transform.DOScale(2, 0);
        CoinAnim.giftBoxOpen.color = hiddenCol;

        CoinAnim.largeCoinIcon.transform.DOScale(0, 0);
        CoinAnim.largeEnergyIcon.transform.DOScale(0, 0);

        CoinAnim.whiteOut.image.color = new Color(0.6509434f, 0.6509434f, 0.6509434f, 0f);
        CoinAnim.whiteOut.transform.DOScale(0.78f, 0f);
        CoinAnim._CoinRewardText.Hide();

        CoinAnim.coinRewardText.canvas.alpha = 0;
        CoinAnim.CoinParticles.Hide();
        CoinAnim.EnergyParticles.Hide();

        CoinAnim.giftAnim.element.Hide();
        // Resets the frame counter so that StartGiftAnim plays the frames again from the first
        // one.
        CoinAnim.giftAnim.currentFrame = 0;

        animation.Show();
    }


    #region full anim test 

    /// <summary>
    /// Timed reveal in which each wait lets the preceding tweens finish or overlap; the waits add
    /// up to about 3.97 seconds before the panel scales up and the reward text fades in.
    /// </summary>
    IEnumerator PlayCoinRewardAnim(bool isCoin)
    {
        Color solidcol = new Color(1, 1, 1, 1);
        Color hiddenCol = new Color(1, 1, 1, 0);

        resetAnim();

        Sequence initialSequence = DOTween.Sequence();

        particle1.Show();
        yield return(new WaitForSeconds(0.3f));

        CoinAnim.coinPanel.DOColor(new Color(1, 1, 1, 0.25f), 0.25f);
        CoinAnim.circle.DOColor(solidcol, 0.25f);
        CoinAnim.darkPanel.DOColor(new Color(0.6509434f, 0.6509434f, 0.6509434f, 1f), 0.25f);
        yield return(new WaitForSeconds(0.25f));

        CoinAnim.giftBoxFlat.DOColor(solidcol, 0.5f);

        CoinAnim.borderTop.DOFillAmount(1f, 0.5f);
        CoinAnim.borderBot.DOFillAmount(1f, 0.5f);
        CoinAnim.darkPanel.DOColor(new Color(0.6509434f, 0.6509434f, 0.6509434f, 0f), 0.5f);
        yield return(new WaitForSeconds(0.5f));

        CoinAnim.giftAnim.element.Show();
        // Runs beside this coroutine, so the gift frames play during the next waits.
        StartCoroutine(StartGiftAnim());

        CoinAnim.giftBoxFlat.DOColor(hiddenCol, 0.167f);

        yield return(new WaitForSeconds(0.5f));

        CoinAnim.whiteOut.image.DOColor(solidcol, 0.417f);
        CoinAnim.whiteOut.transform.DOScale(1.1f, 0.417f);

        yield return(new WaitForSeconds(0.5f));

        CoinAnim.giftAnim.element.Hide();
        CoinAnim.darkPanel.DOColor(new Color(0.6509434f, 0.6509434f, 0.6509434f, 1f), 0.667f);

        particle2.Show();
        yield return(new WaitForSeconds(1f));

        // Together with the wait before it and the one after it, this holds for 1.667 seconds in
        // total while particle2 plays.
        yield return(new WaitForSeconds(0.167f));

        yield return(new WaitForSeconds(0.5f));

        CoinAnim.whiteOut.transform.DOScale(0.8f, 0.417f);
        CoinAnim.whiteOut.image.DOColor(hiddenCol, 0.833f);
        CoinAnim.coinFade.DOColor(new Color(1, 0.8584476f, 0f, 0.43f), 0.733f);

        CoinAnim.coinHighlight.image.DOColor(new Color(1, 0.8584476f, 0f, 0.43f), 0.417f);

        yield return(new WaitForSeconds(0.167f));

        CoinAnim.giftBoxOpen.color = hiddenCol;

        yield return(new WaitForSeconds(0.083f));
        CoinAnim.largeCoinIcon.transform.DOScale(0.85f, 0f);
        CoinAnim.largeCoinIcon.image.enabled = true;

        particle3.Show();
        // Scales the panel from 0 up to 0.7 over 0.7 seconds, bringing the buttons into view.
        panelRect.DOScale(0.7f, 0.7f);
        CoinAnim._CoinRewardText.Show();
        CoinAnim.coinRewardText.canvas.DOFade(1f, 1.083f);
    }

    /// <summary>
    /// Shows one gift frame about every 0.019 seconds until currentFrame reaches the frame count;
    /// for example, 30 frames take about 0.57 seconds.
    /// </summary>
    IEnumerator StartGiftAnim()
    {
        while (CoinAnim.giftAnim.currentFrame != CoinAnim.giftAnim.frames.Length)
        {
            CoinAnim.giftAnim.outputRenderer.sprite =
                CoinAnim.giftAnim.frames[CoinAnim.giftAnim.currentFrame];
            CoinAnim.giftAnim.currentFrame++;
            yield return(new WaitForSeconds(0.019f));
        }
    }
    #endregion
}
