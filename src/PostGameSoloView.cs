/*
 * Plays the solo post-game results screen: a timed intro, a score count-up that brings in up to
 * three stars, then either a tutorial overlay or the XP and coin reward reveal, and finally an
 * exit animation. OnInit looks up every child by name and caches its components through
 * InitialiseAnim, so it must run before UpdateGui. UpdateGui stores the results, resets every
 * animated value and starts the StartAnim coroutine, which chains ScoreAnim, PlayRewardsAnim and
 * Exit. Button presses lead back to listeners through the public events and delegates, and
 * EvAnimationEnded fires once the exit tween's half second has passed.
 */
using MELLENIA.GUI;
using MELLENIA.Gameplay;
using MELLENIA.Utils;
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PostGameSoloView : GuiBaseView
{
    #region animationStuff

    /// <summary>
    /// Pairs the transform and image of one animated graphic so position, scale and colour tweens
    /// can reach both parts.
    /// </summary>
    public struct MultiCompOBJ
    {
        public RectTransform Transform;
        public UnityEngine.UI.Image Image;
    }

    public struct ScoreComps
    {
        public RectTransform Transform;
        public CanvasGroup CG;
        public UITextbox Textbox;
    }

    /// <summary>
    /// Each star keeps its own pulse ring, which flashes and expands after the star lands.
    /// </summary>
    public struct StarsComp
    {
        public MultiCompOBJ Pulse;
        public RectTransform Transform;
        public UIContainer container;
        public Image Image;
    }

    /// <summary>
    /// Starts as an empty instance from OnInit, so an UpdateGui without results replays the
    /// animation with default values.
    /// </summary>
    private GameplayResultsContainerData resultsData;

    private struct TutorialArea
    {
        public UIContainer container;
        public UITextbox title;
        public UITextbox message;
        public UITextbox xpToNextLevel;
        public UIButton okButton;
    }

    private TutorialArea tutArea;
    public event System.Action EvOnTutOkButtonPressed;

    public event System.Action EvAnimationEnded;

    private UIContainer animationCont;
    private UITextbox _Hiscore;
    private UIImage _darkFade;
    private UIImage _circlePulse;
    private UIImage _darkCircle;
    private UIImage _topFill;
    private UIImage _botFill;

    /// <summary>
    /// Indexed 0 to 2 as left, middle and right, with the start and end positions below set to
    /// match. Because these are structs, per-star fields can only be assigned in place through the
    /// array element, as InitialiseAnim does.
    /// </summary>
    private StarsComp[] Stars = new StarsComp[3];

    private MultiCompOBJ DarkFade;
    private MultiCompOBJ CirclePulse;
    private MultiCompOBJ DarkCircle;
    private MultiCompOBJ TopFill;
    private MultiCompOBJ BotFill;

    private ScoreComps Score;
    private ScoreComps HIScore;

    /// <summary>
    /// Tweening an image's colour between these two keeps it white and fades only its alpha.
    /// </summary>
    private Color DefaultSolidCol = new Color(1f, 1f, 1f, 1f);
    private Color DefaultHiddenCol = new Color(1f, 1f, 1f, 0f);

    private bool ScoreAnimPlaying;
    private bool Star1AnimPlayed;
    private bool Star2AnimPlayed;
    private bool Star3AnimPlayed;

    private UIContainer _rewardContainer;
    private UIContainer _XPArea;
    private UIContainer _CoinArea;
    private UIContainer _buttonArea;

    private UIElement xpParticle;
    private UIElement coinParticle;

    private struct RewardComp
    {
        public RectTransform transform;
        public CanvasGroup CG;
    }

    private UIButton closeButton;
    private UIButton doubleCoinsButton;
    private UITextbox xpValue;
    private UITextbox coinValue;

    private RewardComp XPArea;
    private RewardComp CoinArea;
    private RewardComp ButtonArea;

    public System.Action EvCloseButtonPressed;
    public System.Action EvDoubleCoinsPressed;

    #endregion

    /// <summary>
    /// Each lookup goes by child name, so renaming an object in the prefab breaks the matching line
    /// here.
    /// </summary>
    public override void OnInit()
    {
        container = gameObject.GetComponent<UIContainer>();
        container.Initialise();

        tutArea.container = container.GetContainer("TutorialOverlay");
        tutArea.title = tutArea.container.GetElement<UITextbox>("Title");
        tutArea.message = tutArea.container.GetElement<UITextbox>("Message");
        tutArea.xpToNextLevel = tutArea.container.GetElement<UITextbox>("XPAmountText");
        tutArea.okButton = tutArea.container.GetElement<UIButton>("OkButton");
        tutArea.okButton.AddListener(() =>
            { 
            OnTutOkButtonPressed();
        });

        animationCont = container.GetContainer("Animation");
        _darkFade = animationCont.GetElement<UIImage>("DarkFade");
        _circlePulse = animationCont.GetElement<UIImage>("CirclePulse");
        _darkCircle = animationCont.GetElement<UIImage>("DarkCircle");
        _Hiscore = animationCont.GetElement<UITextbox>("HISCORE");
        _topFill = animationCont.GetElement<UIImage>("TopFill");
        _botFill = animationCont.GetElement<UIImage>("BotFill");
        Score.Textbox = animationCont.GetElement<UITextbox>("ScoreText");

        // Gets containers "Star1" to "Star3". Their transform and image are read later in
        // InitialiseAnim.
        for (int i = 0; i < 3; i++)
        {
            Stars[i].container = animationCont.GetContainer("Star" + (i + 1));
        }

        resultsData = new GameplayResultsContainerData();

        _rewardContainer = container.GetContainer("RewardAnim");
        _XPArea = _rewardContainer.GetContainer("XPArea");
        xpParticle = _XPArea.GetElement<UIElement>("Particle");
        xpValue = _XPArea.GetElement<UITextbox>("TextValue");

        _CoinArea = _rewardContainer.GetContainer("CoinArea");
        coinParticle = _CoinArea.GetElement<UIElement>("Particle");
        coinValue = _CoinArea.GetElement<UITextbox>("TextValue");

        _buttonArea = _rewardContainer.GetContainer("Buttons");
        closeButton = _buttonArea.GetElement<UIButton>("CloseButton");
        closeButton.AddListener(OnClosePressed);
        doubleCoinsButton = _buttonArea.GetElement<UIButton>("DoubleButton");
        doubleCoinsButton.AddListener(OnDoubleCoinsPressed);


        InitialiseAnim();
    }

    /// <summary>
    /// If the "resultsData" entry holds any other type, the as cast leaves resultsData null.
    /// </summary>
    public override void UpdateGui(Dictionary<string, object> param = null)
    {
        if (param != null)
        {
            if (param.ContainsKey("resultsData"))
            {
                resultsData = param["resultsData"] as GameplayResultsContainerData;
               
                xpValue.SetText(resultsData.XP.ToString());
                coinValue.SetText(resultsData.Coins.ToString());
            }
        }
        // The sound and animation start on every call, even when no results were passed.
        SoundEffectController.Instance.PlaySFX(SoundEffectController.SoundEffects.gameplayPointsResults, 1f);
        StartCoroutine(StartAnim());
    }

    public override void ShowGui(Dictionary<string, object> param = null)
    {
        // A view with no UIContainer is toggled through its GameObject. Otherwise the tutorial
        // overlay is hidden on each show, because StartAnim reveals it only at the end of a
        // tutorial run.
        if (container == null)
        {
            gameObject.SetActive(true);
        }
        else
        {
            container.Show();
            tutArea.container.Hide();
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
    /// Caches the Unity components behind each UI element once, so the tweens can target them
    /// directly. Only components that the element actually carries are found.
    /// </summary>
    private void InitialiseAnim()
    {
        HIScore.CG = _Hiscore.GetComponent<CanvasGroup>();
        HIScore.Transform = _Hiscore.GetComponent<RectTransform>();
        DarkFade.Image = _darkFade.GetComponent<Image>();
        DarkFade.Transform = _darkFade.GetComponent<RectTransform>();
        CirclePulse.Image = _circlePulse.GetComponent<Image>();
        CirclePulse.Transform = _circlePulse.GetComponent<RectTransform>();
        DarkCircle.Image = _darkCircle.GetComponent<Image>();
        DarkCircle.Transform = _darkCircle.GetComponent<RectTransform>();
        TopFill.Image = _topFill.GetComponent<Image>();
        TopFill.Transform = _topFill.GetComponent<RectTransform>();
        BotFill.Image = _botFill.GetComponent<Image>();
        BotFill.Transform = _botFill.GetComponent<RectTransform>();
        for (int i = 0; i < 3; i++)
        {
            Stars[i].Transform = Stars[i].container.GetComponent<RectTransform>();
            Stars[i].Image = Stars[i].container.GetComponent<Image>();
            Stars[i].Pulse.Transform = animationCont.GetElement<UIImage>(string.Format("Pulse{0}", i + 1)).GetComponent<RectTransform>();
            Stars[i].Pulse.Image = animationCont.GetElement<UIImage>(string.Format("Pulse{0}", i + 1)).GetComponent<Image>();
        }
        Score.Transform = Score.Textbox.GetComponent<RectTransform>();
        Score.CG = Score.Textbox.GetComponent<CanvasGroup>();

        XPArea.CG = _XPArea.GetComponent<CanvasGroup>();
        XPArea.transform = _XPArea.GetComponent<RectTransform>();
        CoinArea.CG = _CoinArea.GetComponent<CanvasGroup>();
        CoinArea.transform = _CoinArea.GetComponent<RectTransform>();
        ButtonArea.CG = _buttonArea.GetComponent<CanvasGroup>();
        ButtonArea.transform = _buttonArea.GetComponent<RectTransform>();

    }

    /// <summary>
    /// Snaps everything to its starting pose, because DOScale with a zero duration applies at once.
    /// This lets the whole sequence replay cleanly on each UpdateGui. Stars start three times
    /// larger, transparent and offset outward from their final slots.
    /// </summary>
    private void SetDefaultAnimValues()
    {
        //values we use
        Score.Textbox.SetText("0");
        Score.CG.alpha = 0f;
        Score.Transform.DOScale(1f, 0f);
        HIScore.Transform.DOScale(3f, 0f);
        HIScore.CG.alpha = 0f;

        TopFill.Transform.DOScale(1f, 0f);
        TopFill.Image.color = DefaultSolidCol;
        TopFill.Image.fillAmount = 0f;
        BotFill.Transform.DOScale(1f, 0f);
        BotFill.Image.color = DefaultSolidCol;
        BotFill.Image.fillAmount = 0f;

        DarkFade.Image.color = DefaultHiddenCol;
        DarkFade.Transform.DOScale(1f, 0f);

        DarkCircle.Image.color = DefaultHiddenCol;
        DarkCircle.Transform.DOScale(1.4f, 0f);

        CirclePulse.Image.color = DefaultHiddenCol;
        CirclePulse.Transform.DOScale(1f, 0f);

        Stars[0].Transform.DOScale(3f, 0f);
        Stars[0].Transform.anchoredPosition = new Vector2(-765f, 849f);
        Stars[0].Image.color = DefaultHiddenCol;
        Stars[0].Pulse.Image.color = DefaultHiddenCol;
        Stars[0].Pulse.Transform.DOScale(1, 0f);

        Stars[1].Transform.DOScale(3f, 0f);
        Stars[1].Transform.anchoredPosition = new Vector2(0f, 1091f);
        Stars[1].Image.color = DefaultHiddenCol;
        Stars[1].Pulse.Image.color = DefaultHiddenCol;
        Stars[1].Pulse.Transform.DOScale(1, 0f);

        Stars[2].Transform.DOScale(3f, 0f);
        Stars[2].Transform.anchoredPosition = new Vector2(765f, 849f);
        Stars[2].Image.color = DefaultHiddenCol;
        Stars[2].Pulse.Image.color = DefaultHiddenCol;
        Stars[2].Pulse.Transform.DOScale(1, 0f);

        // Clearing these flags allows ScoreAnim to trigger each star again on a replay.
        Star1AnimPlayed = false;
        Star2AnimPlayed = false;
        Star3AnimPlayed = false;

        ButtonArea.CG.alpha = 0;
        CoinArea.CG.alpha = 0;
        CoinArea.transform.DOScale(3f, 0f);
        coinParticle.Hide();

        XPArea.CG.alpha = 0;
        XPArea.transform.DOScale(3f, 0f);
        xpParticle.Hide();

        // The double-coins button is hidden once it is pressed, so it is restored here for the
        // next run.
        doubleCoinsButton.Show();
    }

    /// <summary>
    /// Waits add up to a fixed timeline from the start of the call: fills begin at 0.2 s, the dark
    /// circle at 0.25 s, the dark fade at 0.767 s, the score and pulse at 1.017 s, and the count-up
    /// at 1.1 s. The high-score check follows at 2.1 s and the tutorial or reward branch at 3.1 s.
    /// </summary>
    private IEnumerator StartAnim()
    {
        SetDefaultAnimValues();

        yield return new WaitForSeconds(0.2f);
        // Both fills run to half, presumably so the top and bottom halves meet.
        TopFill.Image.DOFillAmount(0.5f, 0.9f);
        BotFill.Image.DOFillAmount(0.5f, 0.9f);

        yield return new WaitForSeconds(0.05f);
        DarkCircle.Image.DOColor(DefaultSolidCol, 0.817f);

        yield return new WaitForSeconds(0.517f);
        DarkFade.Image.DOColor(new Color(1f, 1f, 1f, 0.55f), 0.333f);
        DarkFade.Transform.DOScale(1.44648f, 0.333f);

        yield return new WaitForSeconds(0.25f);
        Score.CG.DOFade(1f, 0.083f);
        CirclePulse.Image.DOColor(DefaultSolidCol, 0.083f);

        yield return new WaitForSeconds(0.083f);
        // The pulse grows to three times its size while fading out, and the dark circle fades out
        // slowly beneath it.
        CirclePulse.Image.DOColor(DefaultHiddenCol, 0.517f);
        CirclePulse.Transform.DOScale(3, 0.517f);
        DarkCircle.Image.DOColor(DefaultHiddenCol, 1.833f);

        // Star thresholds come from the current level on GameplayModule, so that level must be set
        // when the screen plays.
        StartCoroutine(ScoreAnim(resultsData.TotalDiscs, GameplayModule.Instance.CurrentMusicBundleLevel.starValue1, GameplayModule.Instance.CurrentMusicBundleLevel.starValue2, GameplayModule.Instance.CurrentMusicBundleLevel.starValue3));

        yield return new WaitForSeconds(1f);
        if (resultsData.NewHighScore)
        {
            HIScore.CG.DOFade(1, .5f);
            HIScore.Transform.DOScale(1, 0.5f);
        }

        yield return new WaitForSeconds(1f);
        if (TutorialManager.Instance.IsTutorialActive)
        {
            tutArea.container.Show();
            // Shows "0/" followed by the XP needed for the level returned by GetNextLevelXP(3).
            tutArea.xpToNextLevel.SetText(string.Format("0/{0}", XPManager.Instance.GetNextLevelXP(3)));
        }
        else
        {
            // The reward reveal runs only outside the tutorial. In a tutorial run the screen stops
            // at the overlay until its OK button is handled elsewhere.
            StartCoroutine(PlayRewardsAnim());
        }
    }

    /// <summary>
    /// Mathf.Lerp clamps t to 1, so the count reaches newPoints after one second, while the loop
    /// runs two seconds in all. For example, with newPoints 500 and t at 0.4 the label shows 200,
    /// since the int cast truncates. Thresholds are checked every frame, so a score that jumps past
    /// several thresholds in one frame starts several stars together.
    /// </summary>
    private IEnumerator ScoreAnim(int newPoints, int Star1, int Star2, int Star3)
    {
        float t = 0;
        while (t < 2f)
        {
            t += Time.deltaTime;
            int score = (int)Mathf.Lerp(0, newPoints, t);
            Score.Textbox.SetText(score.ToString());
            // The first threshold brings in the middle star (Star2AnimIn) and the second brings in
            // the left one. The sounds follow threshold order: the middle star plays the level-one
            // sound and the left star the level-two sound.
            if (score >= Star1)
            {
                if (Star1AnimPlayed == false)
                {
                    Star1AnimPlayed = true;
                    Star2AnimIn();
                }
            }
            if (score >= Star2)
            {
                if (Star2AnimPlayed == false)
                {
                    Star2AnimPlayed = true;
                    Star1AnimIn();
                }
            }
            if (score >= Star3)
            {
                if (Star3AnimPlayed == false)
                {
                    Star3AnimPlayed = true;
                    Star3AnimIn();
                }
            }
            yield return null;
        }
        // Writes the exact final value, because the last frame's interpolation may have been
        // truncated or skipped.
        Score.Textbox.SetText(newPoints.ToString());
        t = 0;
        // Holds for three more seconds before clearing ScoreAnimPlaying.
        while (t < 3f)
        {
            t += Time.deltaTime;
            yield return null;
        }
        ScoreAnimPlaying = false;
        yield return null;
    }

    private void Star1AnimIn()
    {
        // The star flies from its offset start to its slot while shrinking to normal size and
        // fading in, all over 0.583 s. The pulse then flashes in 0.033 s and expands to three
        // times its size while fading over 0.333 s.
        Sequence S = DOTween.Sequence();
        S.Append(Stars[0].Transform.DOAnchorPos(new Vector2(-371f, 407f), 0.583f));
        S.Join(Stars[0].Transform.DOScale(1f, 0.583f));
        S.Join(Stars[0].Image.DOColor(DefaultSolidCol, 0.583f));
        S.Append(Stars[0].Pulse.Image.DOColor(DefaultSolidCol, 0.033f));
        S.Append(Stars[0].Pulse.Transform.DOScale(3f, 0.333f));
        S.Join(Stars[0].Pulse.Image.DOColor(DefaultHiddenCol, 0.333f));
        S.Play();
        // The sound is delayed by the length of the flight so that it plays as the star lands.
        SoundEffectController.Instance.PlayDelayedSFX(SoundEffectController.SoundEffects.gameplayStarLevel2, 0.583f);
    }

    private void Star2AnimIn()
    {
        Sequence S = DOTween.Sequence();
        S.Append(Stars[1].Transform.DOAnchorPos(new Vector2(0f, 534f), 0.583f));
        S.Join(Stars[1].Transform.DOScale(1f, 0.583f));
        S.Join(Stars[1].Image.DOColor(DefaultSolidCol, 0.583f));
        S.Append(Stars[1].Pulse.Image.DOColor(DefaultSolidCol, 0.033f));
        S.Append(Stars[1].Pulse.Transform.DOScale(3f, 0.333f));
        S.Join(Stars[1].Pulse.Image.DOColor(DefaultHiddenCol, 0.333f));
        S.Play();
        SoundEffectController.Instance.PlayDelayedSFX(SoundEffectController.SoundEffects.gameplayStarLevel1, 0.583f);
    }

    private void Star3AnimIn()
    {
        Sequence S = DOTween.Sequence();
        S.Append(Stars[2].Transform.DOAnchorPos(new Vector2(371f, 407f), 0.583f));
        S.Join(Stars[2].Transform.DOScale(1f, 0.583f));
        S.Join(Stars[2].Image.DOColor(DefaultSolidCol, 0.583f));
        S.Append(Stars[2].Pulse.Image.DOColor(DefaultSolidCol, 0.033f));
        S.Append(Stars[2].Pulse.Transform.DOScale(3f, 0.333f));
        S.Join(Stars[2].Pulse.Image.DOColor(DefaultHiddenCol, 0.333f));
        S.Play();
        SoundEffectController.Instance.PlayDelayedSFX(SoundEffectController.SoundEffects.gameplayStarLevel3, 0.583f);
    }

    /// <summary>
    /// XP appears first, then coins a second later, each shrinking from three times its size while
    /// fading in over one second. Its particle shows once the area has settled.
    /// </summary>
    private IEnumerator PlayRewardsAnim()
    {
        XPArea.CG.DOFade(1f, 1f);
        XPArea.transform.DOScale(1f, 1f);
        yield return new WaitForSeconds(1f);
        xpParticle.Show();
        CoinArea.CG.DOFade(1f, 1f);
        CoinArea.transform.DOScale(1f, 1f);
        yield return new WaitForSeconds(1f);
        coinParticle.Show();
        yield return new WaitForSeconds(0.5f);
        // Outside the tutorial, the buttons fade in and the screen waits for a press. Inside it,
        // the screen goes straight to the exit animation.
        if (!TutorialManager.Instance.IsTutorialActive)
        {
            ButtonArea.CG.DOFade(1f, 0.7f); //closearea
        }
        else
        {
            StartCoroutine(Exit());
        }
    }

    /// <summary>
    /// Meant to be called with the new coin total after OnDoubleCoinsPressed has reset the coin
    /// area to hidden. It replays only the coin entrance.
    /// </summary>
    public void PlayDoubleCoinAnim(int coins)
    {
        coinValue.SetText(coins.ToString());
        StartCoroutine(DoubleCoinAnim());
    }

    private IEnumerator DoubleCoinAnim()
    {
        CoinArea.CG.DOFade(1f, 1f);
        CoinArea.transform.DOScale(1f, 1f);
        yield return new WaitForSeconds(1f);
        coinParticle.Show();
    }

    /// <summary>
    /// Every tween is joined, so they all start together and the sequence lasts 0.5 s, the length
    /// Exit waits for. The stars fly further outward than their start slots, to ±1422 and 1814.
    /// </summary>
    private void ExitAnim()
    {
        Sequence S = DOTween.Sequence();
        S.Append(DarkFade.Transform.DOScale(3f, 0.5f));
        S.Join(DarkFade.Image.DOColor(DefaultHiddenCol, 0.2f));
        S.Join(Score.Transform.DOScale(3f, 0.5f));
        S.Join(Score.CG.DOFade(0f, 0.5f));
        S.Join(HIScore.CG.DOFade(0f, 0.5f));

        S.Join(TopFill.Image.DOColor(DefaultHiddenCol, 0.5f));
        S.Join(TopFill.Transform.DOScale(3f, 0.5f));

        S.Join(BotFill.Image.DOColor(DefaultHiddenCol, 0.5f));
        S.Join(BotFill.Transform.DOScale(3f, 0.5f));

        S.Join(Stars[0].Transform.DOAnchorPos(new Vector2(-1422f, 1295f), 0.5f));
        S.Join(Stars[0].Transform.DOScale(3f, 0.5f));
        S.Join(Stars[0].Image.DOColor(DefaultHiddenCol, 0.5f));
        S.Join(Stars[1].Transform.DOAnchorPos(new Vector2(0f, 1814f), 0.5f));
        S.Join(Stars[1].Transform.DOScale(3f, 0.5f));
        S.Join(Stars[1].Image.DOColor(DefaultHiddenCol, 0.5f));
        S.Join(Stars[2].Transform.DOAnchorPos(new Vector2(1422f, 1295f), 0.5f));
        S.Join(Stars[2].Transform.DOScale(3f, 0.5f));
        S.Join(Stars[2].Image.DOColor(DefaultHiddenCol, 0.5f));

        S.Join(ButtonArea.CG.DOFade(0f, 0.5f));
        S.Join(CoinArea.CG.DOFade(0f, 0.5f));
        S.Join(XPArea.CG.DOFade(0f, 0.5f));
        S.Play();
    }

    /// <summary>
    /// The reset and the button hide happen only when a listener is attached. They hide the coin
    /// area so that the listener's PlayDoubleCoinAnim call animates it back in.
    /// </summary>
    private void OnDoubleCoinsPressed()
    {
        if (EvDoubleCoinsPressed != null)
        {
            CoinArea.CG.alpha = 0;
            CoinArea.transform.DOScale(3f, 0f);
            coinParticle.Hide();
            doubleCoinsButton.Hide();
            EvDoubleCoinsPressed();
        }
    }

    /// <summary>
    /// The delegate acts only as a gate here. The end of the exit is reported through
    /// EvAnimationEnded, raised by Exit.
    /// </summary>
    private void OnClosePressed()
    {
        if (EvCloseButtonPressed != null)
        {
            StartCoroutine(Exit());
        }
    }

    /// <summary>
    /// The 0.5 s wait matches the length of the ExitAnim sequence, so listeners hear about the end
    /// only after the tweens have finished.
    /// </summary>
    private IEnumerator Exit()
    {
        ExitAnim();
        yield return new WaitForSeconds(0.5f);
        OnAnimEnded();
    }

    private void OnAnimEnded()
    {
        if (EvAnimationEnded != null)
        {
            EvAnimationEnded();
        }
    }

    /// <summary>
    /// Fired by the tutorial overlay's OK button, which was wired in OnInit. Nothing is raised when
    /// no listener is attached.
    /// </summary>
    void OnTutOkButtonPressed()
    {
        if (EvOnTutOkButtonPressed != null)
        {
            EvOnTutOkButtonPressed();
        }
    }
}
