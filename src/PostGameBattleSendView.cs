/*
 * Plays the post-game results sequence: a counting score with up to three stars, XP and coin
 * reward panels with close and double-coins buttons, and, after close, a send animation that shows
 * the second player's profile picture. OnInit looks up the named UI children once and caches their
 * Image, RectTransform and CanvasGroup components in small structs. UpdateGui takes the results
 * and player data, resets every animated piece to its start state and launches the StartAnim
 * coroutine, which runs ScoreAnim and then PlayRewardsAnim on a fixed timeline of waits and
 * DOTween tweens. Pressing close runs ExitAnim and then SendAnim, which raises EvAnimationEnded
 * and resets everything for the next showing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MELLENIA.Cache;
using MELLENIA.Gameplay;
using MELLENIA.GUI;
using MELLENIA.Utils;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class PostGameBattleSendView : GuiBaseView
{
    /// <summary>
    /// Raised by OnAnimEnded at the very end of SendAnim, about 5.85 s after close is pressed: 0.5
    /// s of exit plus 5.35 s of send timeline.
    /// </summary>
    public event Action EvAnimationEnded;

    /// <summary>
    /// Groups the score text with the CanvasGroup used to fade it and the RectTransform used to
    /// scale it, filled in by InitialiseScoreAnim.
    /// </summary>
    public struct ScoreComps
    {
        public UITextbox Textbox;

        public CanvasGroup CG;

        public RectTransform Transform;
    }

    /// <summary>
    /// Pairs an Image with its RectTransform so that colour or fill tweens and scale or position
    /// tweens can address the same UI piece.
    /// </summary>
    public struct MultiCompOBJ
    {
        public Image Image;

        public RectTransform Transform;
    }

    /// <summary>
    /// One star slot. OnInit looks up container and InitialiseScoreAnim fills the rest. Image is
    /// the filled star that flies in, EmptyStar is the outline shown from the start of StartAnim,
    /// and Pulse is the ring that flashes after the star lands.
    /// </summary>
    public struct StarsComp
    {
        public UIContainer container;

        public Image Image;

        public RectTransform Transform;

        public MultiCompOBJ Pulse;

        public Image EmptyStar;
    }

    /// <summary>
    /// CanvasGroup for fading and RectTransform for scaling one reward panel: XP, coins or buttons.
    /// </summary>
    private struct RewardComp
    {
        public CanvasGroup CG;

        public RectTransform transform;
    }

    /// <summary>
    /// Unity components for the send animation, taken from the SendAnimElements lookups in
    /// InitialiseSendAnim.
    /// </summary>
    public struct SendAnimComponents
    {
        public CanvasGroup PlayerPanel;

        public UIElement Particles;

        public MultiCompOBJ PlayerWhiteFade;

        public MultiCompOBJ PostBlastFirst;

        public MultiCompOBJ PostBlastLast;

        public MultiCompOBJ PostCircle;

        public Image PostTopFill;

        public Image PostBotFill;

        public RawImage OpponentProfile;
    }

    /// <summary>
    /// Raw UI lookups from the "SendAnimation" container, made in OnInit.
    /// </summary>
    public struct SendAnimElements
    {
        public UIElement _Particles;

        public UIContainer playerpanelcont;

        public UIImage _playerPanel;

        public UIImage _playerWhiteFade;

        public UIImage _postBlastFirst;

        public UIImage _postBlastLast;

        public UIImage _postTopFill;

        public UIImage _postBotFill;

        public UIImage _postCircle;
    }

    /// <summary>
    /// UpdateGui replaces this only when it is given both keys. Until then it is the empty instance
    /// created in OnInit, and StartAnim and PlayRewardsAnim read their totals from it.
    /// </summary>
    private GameplayResultsContainerData resultsData;
    private GameplayPlayersPanelData currentPlayerData;

    private UIContainer animationCont;

    private UIImage _darkFade;

    private UIImage _circlePulse;

    private UIImage _darkCircle;

    private UIImage _topFill;

    private UIImage _botFill;

    private MultiCompOBJ DarkFade;

    private MultiCompOBJ CirclePulse;

    private MultiCompOBJ DarkCircle;

    private MultiCompOBJ TopFill;

    private MultiCompOBJ BotFill;

    private ScoreComps Score;

    private bool ScoreAnimPlaying = false;

    /// <summary>
    /// Guards OnClosePressed so the exit and send coroutines start once per showing; UpdateGui
    /// clears it.
    /// </summary>
    private bool closePressed = false;

    /// <summary>
    /// Fixed at three slots, and the code indexes 0 to 2 directly. Because this is an array,
    /// Stars[i].Field = ... writes into the element in place; with a List of these structs that
    /// assignment would not compile.
    /// </summary>
    private StarsComp[] Stars = new StarsComp[3];

    /// <summary>
    /// Latches so each star's fly-in plays at most once per score count; SetDefaultScoreAnimValues
    /// clears all three.
    /// </summary>
    private bool Star1AnimPlayed = false;

    private bool Star2AnimPlayed = false;

    private bool Star3AnimPlayed = false;

    /// <summary>
    /// White at full and at zero alpha; tweening between the two fades a piece in or out without
    /// changing its tint.
    /// </summary>
    private Color DefaultSolidCol = new Color(1, 1, 1, 1);

    private Color DefaultHiddenCol = new Color(1, 1, 1, 0);

    private UIContainer SendAnimCont;

    private SendAnimElements _sendAnim;

    private SendAnimComponents sendAnim;

    private UIContainer _rewardContainer;

    private UIContainer _XPArea;

    private UIContainer _CoinArea;

    private UIContainer _buttonArea;

    private RewardComp XPArea;

    private RewardComp CoinArea;

    private RewardComp ButtonArea;

    private UIElement xpParticle;

    private UIElement coinParticle;

    private UIButton closeButton;

    private UIButton doubleCoinsButton;

    private UITextbox xpValue;

    private UITextbox coinValue;

    /// <summary>
    /// Public delegate fields rather than events. EvDoubleCoinsPressed must be set for the
    /// double-coins button to do anything.
    /// </summary>
    public Action EvCloseButtonPressed;

    public Action EvDoubleCoinsPressed;

    /// <summary>
    /// Looks up every named child once; these names must exist in the hierarchy. The lookups must
    /// come before InitialiseSendAnim and InitialiseScoreAnim, which call GetComponent on the
    /// results.
    /// </summary>
    public override void OnInit()
    {
        container = GetComponent<UIContainer>();
        container.Initialise();

        animationCont = container.GetContainer("Animation");
        _darkFade = animationCont.GetElement<UIImage>("DarkFade");
        _circlePulse = animationCont.GetElement<UIImage>("CirclePulse");
        _darkCircle = animationCont.GetElement<UIImage>("DarkCircle");
        _topFill = animationCont.GetElement<UIImage>("TopFill");
        _botFill = animationCont.GetElement<UIImage>("BotFill");
        Score.Textbox = animationCont.GetElement<UITextbox>("ScoreText");

        // Stars are containers named Star1 to Star3. Their Pulse and EmptyStar images are found
        // later by the same 1-based suffix.
        for (int i = 0; i < 3; i++)
        {
            Stars[i].container = animationCont.GetContainer($"Star{i + 1}");
        }
        resultsData = new GameplayResultsContainerData();

        SendAnimCont = container.GetContainer("SendAnimation");
        _sendAnim._Particles = SendAnimCont.GetElement<UIElement>("Particles");
        _sendAnim.playerpanelcont = SendAnimCont.GetContainer("PlayerBase");
        _sendAnim._playerPanel = _sendAnim.playerpanelcont.GetElement<UIImage>("OpponentProfilePic");
        _sendAnim._playerWhiteFade = SendAnimCont.GetElement<UIImage>("WhiteFade");
        _sendAnim._postBlastFirst = SendAnimCont.GetElement<UIImage>("PostBlastFirst");
        _sendAnim._postBlastLast = SendAnimCont.GetElement<UIImage>("PostBlastLast");
        _sendAnim._postTopFill = SendAnimCont.GetElement<UIImage>("PostTopFill");
        _sendAnim._postBotFill = SendAnimCont.GetElement<UIImage>("PostBotFill");
        _sendAnim._postCircle = SendAnimCont.GetElement<UIImage>("PostCircle");

        _rewardContainer = container.GetContainer("RewardAnim");
        _XPArea = _rewardContainer.GetContainer("XPArea");
        xpParticle = _XPArea.GetElement<UIElement>("Particle");
        xpValue = _XPArea.GetElement<UITextbox>("TextValue");
        _CoinArea = _rewardContainer.GetContainer("CoinArea");
        coinParticle = _CoinArea.GetElement<UIElement>("Particle");
        coinValue = _CoinArea.GetElement<UITextbox>("TextValue");
        _buttonArea = _rewardContainer.GetContainer("Buttons");
        closeButton = _buttonArea.GetElement<UIButton>("CloseButton");
        // Button handlers are attached here, once for each OnInit call.
        closeButton.AddListener(OnClosePressed);
        doubleCoinsButton = _buttonArea.GetElement<UIButton>("DoubleButton");
        doubleCoinsButton.AddListener(OnDoubleCoinsPressed);

        // Both initialisers read the fields filled above, so they must run last.
        InitialiseSendAnim();
        InitialiseScoreAnim();
    }

    /// <summary>
    /// New data is taken only when both keys are present. With a null param or a missing key, the
    /// previous results and profile picture are kept, but the view is still reset and the whole
    /// sequence restarts. A value of another type becomes null through the as-cast and then throws
    /// on the next line.
    /// </summary>
    public override void UpdateGui(Dictionary<string, object> param = null)
    {
        if (param != null)
        {
            if (param.ContainsKey("resultsData") && param.ContainsKey("playerData"))
            {
                resultsData = param["resultsData"] as GameplayResultsContainerData;
                currentPlayerData = param["playerData"] as GameplayPlayersPanelData;
                xpValue.SetText(resultsData.XP.ToString());
                coinValue.SetText(resultsData.ToString());

                // The content provider load runs only for a non-empty picture name that differs
                // from the default sprite's name; in every other case the default picture is set
                // directly.
                string twoPic = currentPlayerData.playerTwoProfilePicture;
                if (twoPic != null && twoPic != string.Empty && twoPic != GUILinks.Instance.DefaultProfilePicture.name)
                {
                    var _playerData = currentPlayerData.GetPlayerTwoData();

                    // The loaded texture reaches the panel through a callback rather than inline.
                    MELLENIAContentProvider.Instance.LoadPlayerIcon(_playerData, new AssetLoadingCallback<Texture2D>(_sendAnim._playerPanel.SetImageCallback));
                }
                else
                    _sendAnim._playerPanel.SetImage(GUILinks.Instance.DefaultProfilePicture);
            }
        }

        // Both animation sets are reset before StartAnim, so a replay begins from the hidden state
        // whatever a previous run left behind.
        SetDefaultSendAnimValues();
        SetDefaultScoreAnimValues();

        // Re-enables the close handler for this showing.
        closePressed = false;
        StartCoroutine(StartAnim());
        SoundEffectController.Instance.PlaySFX(SoundEffectController.SoundEffects.gameplayPointsResults, 1f);
    }

    /// <summary>
    /// Falls back to toggling the GameObject when there is no container; param is ignored.
    /// </summary>
    public override void ShowGui(Dictionary<string, object> param = null)
    {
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

    /// <summary>
    /// Must run after the SendAnimation lookups in OnInit. Unity's GetComponent returns null when a
    /// child lacks the component, and the later tweens on it would then throw.
    /// </summary>
    private void InitialiseSendAnim()
    {
        sendAnim.Particles = _sendAnim._Particles;

        sendAnim.PlayerPanel = _sendAnim.playerpanelcont.GetComponent<CanvasGroup>();
        sendAnim.OpponentProfile = _sendAnim._playerPanel.GetComponent<RawImage>();

        sendAnim.PlayerWhiteFade.Image = _sendAnim._playerWhiteFade.GetComponent<Image>();
        sendAnim.PlayerWhiteFade.Transform = _sendAnim._playerWhiteFade.GetComponent<RectTransform>();

        sendAnim.PostBlastFirst.Image = _sendAnim._postBlastFirst.GetComponent<Image>();
        sendAnim.PostBlastFirst.Transform = _sendAnim._postBlastFirst.GetComponent<RectTransform>();

        sendAnim.PostBlastLast.Image = _sendAnim._postBlastLast.GetComponent<Image>();
        sendAnim.PostBlastLast.Transform = _sendAnim._postBlastLast.GetComponent<RectTransform>();

        sendAnim.PostTopFill = _sendAnim._postTopFill.GetComponent<Image>();
        sendAnim.PostBotFill = _sendAnim._postBotFill.GetComponent<Image>();

        sendAnim.PostCircle.Image = _sendAnim._postCircle.GetComponent<Image>();
        sendAnim.PostCircle.Transform = _sendAnim._postCircle.GetComponent<RectTransform>();
    }

    /// <summary>
    /// Caches components for the score, star and reward pieces. The score textbox and each reward
    /// area need a CanvasGroup, because their alpha is set directly.
    /// </summary>
    private void InitialiseScoreAnim()
    {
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

        // Each star's Image and RectTransform sit on its container. Pulse and EmptyStar are
        // separate elements of the Animation container, named Pulse1 to Pulse3 and EmptyStar1 to
        // EmptyStar3.
        for (int i = 0; i < 3; i++)
        {
            Stars[i].Transform = Stars[i].container.GetComponent<RectTransform>();
            Stars[i].Image = Stars[i].container.GetComponent<Image>();
            Stars[i].Pulse.Transform = animationCont.GetElement<UIImage>($"Pulse{i + 1}").GetComponent<RectTransform>();
            Stars[i].Pulse.Image = animationCont.GetElement<UIImage>($"Pulse{i + 1}").GetComponent<Image>();
            Stars[i].EmptyStar = animationCont.GetElement<UIImage>($"EmptyStar{i + 1}").GetComponent<Image>();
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
    /// Puts the score view into its pre-animation state: text "0", fills empty, circles and fades
    /// transparent, stars hidden at three times size away from their landing spots, and reward
    /// panels invisible at scale 3 with particles hidden. It also shows the double-coins button
    /// again. Called from UpdateGui, midway through SendAnim, and at the end of SendAnim.
    /// </summary>
    private void SetDefaultScoreAnimValues()
    {
        Score.Textbox.SetText("0");
        Score.CG.alpha = 0;
        // Zero-duration DOTween tweens serve as the resets here.
        Score.Transform.DOScale(1, 0);
        TopFill.Transform.DOScale(1, 0);
        TopFill.Image.color = DefaultSolidCol;
        TopFill.Image.fillAmount = 0;
        BotFill.Transform.DOScale(1, 0);
        BotFill.Image.color = DefaultSolidCol;
        BotFill.Image.fillAmount = 0;
        DarkFade.Image.color = DefaultHiddenCol;
        DarkFade.Transform.DOScale(1, 0);
        DarkCircle.Image.color = DefaultHiddenCol;
        // DarkCircle starts at scale 1.4 while the others start at 1. Nothing else scales it, so
        // it fades in and out at that size.
        DarkCircle.Transform.DOScale(1.4f, 0);
        CirclePulse.Image.color = DefaultHiddenCol;
        CirclePulse.Transform.DOScale(1, 0);
        // Start positions lie outside the landing spots used by Star1AnimIn to Star3AnimIn. For
        // example, slot 0 travels from (-765, 849) to (-371, 407) while shrinking from 3 to 1.
        Stars[0].Transform.DOScale(3, 0);
        Stars[0].Transform.anchoredPosition = new Vector2(-765f, 849);
        Stars[0].Image.color = DefaultHiddenCol;
        Stars[0].Pulse.Image.color = DefaultHiddenCol;
        Stars[0].Pulse.Transform.DOScale(1, 0);
        Stars[1].Transform.DOScale(3, 0);
        Stars[1].Transform.anchoredPosition = new Vector2(0f, 1091f);
        Stars[1].Image.color = DefaultHiddenCol;
        Stars[1].Pulse.Image.color = DefaultHiddenCol;
        Stars[1].Pulse.Transform.DOScale(1, 0);
        Stars[2].Transform.DOScale(3, 0);
        Stars[2].Transform.anchoredPosition = new Vector2(765f, 849);
        Stars[2].Image.color = DefaultHiddenCol;
        Stars[2].Pulse.Image.color = DefaultHiddenCol;
        Stars[2].Pulse.Transform.DOScale(1, 0);
        // Cleared so the next ScoreAnim can trigger each star again.
        Star1AnimPlayed = false;
        Star2AnimPlayed = false;
        Star3AnimPlayed = false;
        ButtonArea.CG.alpha = 0;
        CoinArea.CG.alpha = 0;
        CoinArea.transform.DOScale(3, 0);
        coinParticle.Hide();
        XPArea.CG.alpha = 0;
        XPArea.transform.DOScale(3, 0);
        xpParticle.Hide();
        // Undoes the hide done by OnDoubleCoinsPressed, so the bonus is offered again on each
        // showing.
        doubleCoinsButton.Show();
    }

    /// <summary>
    /// Resets the send pieces: profile panel and picture transparent, both blasts hidden at their
    /// start scales, post fills empty but opaque, and the post circle centred, transparent and at
    /// scale 3, ready for SendAnim to shrink it in.
    /// </summary>
    private void SetDefaultSendAnimValues()
    {
        sendAnim.Particles.Hide();
        sendAnim.PlayerPanel.DOFade(0, 0);
        sendAnim.OpponentProfile.DOColor(DefaultHiddenCol, 0);
        sendAnim.PlayerWhiteFade.Image.DOColor(DefaultHiddenCol, 0);
        sendAnim.PlayerWhiteFade.Transform.DOScale(1, 0);
        sendAnim.PostBlastFirst.Image.DOColor(DefaultHiddenCol, 0);
        sendAnim.PostBlastFirst.Transform.DOScale(1.507625f, 0);
        sendAnim.PostBlastLast.Image.DOColor(DefaultHiddenCol, 0);
        sendAnim.PostBlastLast.Transform.DOScale(0.7431661f, 0);
        sendAnim.PostTopFill.fillAmount = 0;
        sendAnim.PostTopFill.color = DefaultSolidCol;
        sendAnim.PostBotFill.fillAmount = 0;
        sendAnim.PostBotFill.color = DefaultSolidCol;
        sendAnim.PostCircle.Transform.DOAnchorPos(new Vector2(0f, 0f), 0f);
        sendAnim.PostCircle.Transform.DOScale(3, 0);
        sendAnim.PostCircle.Image.DOColor(DefaultHiddenCol, 0);

    }

    /// <summary>
    /// Timeline measured from its start: at 0.2 s the fills begin (0.9 s to reach half), at 0.25 s
    /// the dark circle fades in, at 0.767 s the dark fade grows, at 1.017 s the score and pulse
    /// appear, and at 1.1 s ScoreAnim starts while the pulse expands out. At 3.1 s PlayRewardsAnim
    /// starts. Both run as separate coroutines, so this one ends without waiting for them.
    /// </summary>
    private IEnumerator StartAnim()
    {
        Stars[0].EmptyStar.color = DefaultSolidCol;
        Stars[1].EmptyStar.color = DefaultSolidCol;
        Stars[2].EmptyStar.color = DefaultSolidCol;
        yield return new WaitForSeconds(0.2f);
        TopFill.Image.DOFillAmount(0.5f, 0.9f);
        BotFill.Image.DOFillAmount(0.5f, 0.9f);
        yield return new WaitForSeconds(0.05f);
        DarkCircle.Image.DOColor(DefaultSolidCol, 0.817f);
        yield return new WaitForSeconds(0.517f);
        DarkFade.Image.DOColor(new Color(1, 1, 1, 0.55f), 0.333f);
        DarkFade.Transform.DOScale(1.44648f, 0.333f);
        yield return new WaitForSeconds(0.25f);
        Score.CG.DOFade(1f, 0.083f);
        CirclePulse.Image.DOColor(DefaultSolidCol, 0.083f);
        yield return new WaitForSeconds(0.083f);
        CirclePulse.Image.DOColor(DefaultHiddenCol, 0.517f);
        CirclePulse.Transform.DOScale(3, 0.517f);
        DarkCircle.Image.DOColor(DefaultHiddenCol, 1.833f);
        // Star thresholds are read from the current level at this moment, not when UpdateGui runs.
        StartCoroutine(ScoreAnim(
            resultsData.TotalDiscs,
            GameplayModule.Instance.CurrentMusicBundleLevel.starValue1,
            GameplayModule.Instance.CurrentMusicBundleLevel.starValue2,
            GameplayModule.Instance.CurrentMusicBundleLevel.starValue3));
        yield return new WaitForSeconds(2f);
        StartCoroutine(PlayRewardsAnim());
    }

    /// <summary>
    /// Counts the score text up from 0 to newPoints. Mathf.Lerp clamps t to 0..1, so the count
    /// completes after one second of the two-second loop; for newPoints 1000 it shows 250 at t =
    /// 0.25 and 1000 from t = 1 on. Each frame compares the shown score with the thresholds, so a
    /// threshold of 0 or below fires on the first frame and one above newPoints never fires.
    /// </summary>
    private IEnumerator ScoreAnim(int newPoints, int Star1, int Star2, int Star3)
    {

        float t = 0.0f;
        while (t < 2.0f)
        {
            t += Time.deltaTime;
            // The cast truncates, so 999.9 shows as 999; once t passes 1 the lerp returns
            // newPoints exactly.
            int currentScore = (int)Mathf.Lerp(0, newPoints, t);
            Score.Textbox.SetText(currentScore.ToString());
            // Several thresholds can be crossed in one frame, and their fly-ins then start
            // together.
            if (currentScore >= Star1 && !Star1AnimPlayed)
            {
                Star1AnimPlayed = true;
                Star2AnimIn();
            }
            if (currentScore >= Star2 && !Star2AnimPlayed)
            {
                Star2AnimPlayed = true;
                Star1AnimIn();
            }
            if (currentScore >= Star3 && !Star3AnimPlayed)
            {
                Star3AnimPlayed = true;
                Star3AnimIn();
            }
            yield return null;
        }
        // Writes the exact final total after the loop.
        Score.Textbox.SetText(newPoints.ToString());
        t = 0.0f;
        // Holds for three more seconds of frame time. The rewards do not wait for this; StartAnim
        // starts them on its own timer.
        while (t < 3.0f)
        {
            t += Time.deltaTime;
            yield return null;
        }
        ScoreAnimPlaying = false;

        yield return null;
    }

    /// <summary>
    /// Started only by Exit. Timeline from its start: at 0.417 s the profile is visible and the
    /// stars fade; at 1.934 s the score view resets and the post fills grow; at 2.834 s the first
    /// blast plays; at 2.917 s the fills vanish; at 3.034 s the post circle starts shrinking over
    /// 1.383 s; at 3.917 s it slides to y -795. At 4.417 s, as the shrink ends, the white flash and
    /// last blast play; at 5.35 s the event fires.
    /// </summary>
    private IEnumerator SendAnim()
    {
        sendAnim.Particles.Show();
        sendAnim.OpponentProfile.DOColor(DefaultSolidCol, 0.417f);
        sendAnim.PlayerPanel.DOFade(1, 0.417f);
        yield return new WaitForSeconds(0.417f);
        sendAnim.Particles.Hide();
        sendAnim.PostCircle.Transform.DOScale(1.50762f, 1.017f);
        sendAnim.PostCircle.Image.DOColor(DefaultSolidCol, 1.017f);
        Stars[0].Image.DOFade(0, 0.333f);
        Stars[1].Image.DOFade(0, 0.333f);
        Stars[2].Image.DOFade(0, 0.333f);
        Stars[0].EmptyStar.DOColor(DefaultHiddenCol, 0.333f);
        Stars[1].EmptyStar.DOColor(DefaultHiddenCol, 0.333f);
        Stars[2].EmptyStar.DOColor(DefaultHiddenCol, 0.333f);
        yield return new WaitForSeconds(1.017f);
        yield return new WaitForSeconds(0.5f);
        // Score pieces are reset here, midway through, and again at the end.
        SetDefaultScoreAnimValues();
        sendAnim.PostTopFill.DOFillAmount(0.5f, 0.983f);
        sendAnim.PostBotFill.DOFillAmount(0.5f, 0.983f);
        yield return new WaitForSeconds(0.65f);
        yield return new WaitForSeconds(0.25f);
        sendAnim.PostBlastFirst.Image.color = DefaultSolidCol;
        sendAnim.PostBlastFirst.Image.DOColor(DefaultHiddenCol, 0.5f);
        sendAnim.PostBlastFirst.Transform.DOScale(3, 0.5f);
        yield return new WaitForSeconds(0.083f);
        sendAnim.PostTopFill.DOColor(DefaultHiddenCol, 0.067f);
        sendAnim.PostBotFill.DOColor(DefaultHiddenCol, 0.067f);
        yield return new WaitForSeconds(0.117f);
        sendAnim.PostCircle.Transform.DOScale(0.7343186f, 1.383f);
        yield return new WaitForSeconds(0.883f);
        sendAnim.PostCircle.Transform.DOAnchorPosY(-795f, 0.5f);
        yield return new WaitForSeconds(0.5f);
        // Profile panel and picture hide instantly as the white flash and last blast start.
        sendAnim.PlayerPanel.DOFade(0, 0);
        sendAnim.OpponentProfile.DOColor(DefaultHiddenCol, 0);
        sendAnim.PlayerWhiteFade.Image.DOColor(DefaultSolidCol, 0.133f);
        sendAnim.PlayerWhiteFade.Transform.DOScale(1.1565f, 0.133f);
        sendAnim.PostBlastLast.Image.color = DefaultSolidCol;
        sendAnim.PostBlastLast.Image.DOColor(DefaultHiddenCol, 0.5f);
        sendAnim.PostBlastLast.Transform.DOScale(2, 0.5f);
        sendAnim.PostCircle.Image.DOColor(DefaultHiddenCol, 1f);
        yield return new WaitForSeconds(0.133f);
        sendAnim.PlayerWhiteFade.Image.DOColor(DefaultHiddenCol, 0.2f);
        sendAnim.PlayerWhiteFade.Transform.DOScale(1, 0.2f);
        yield return new WaitForSeconds(0.8f);
        // Handlers run before the two resets below.
        OnAnimEnded();
        SetDefaultSendAnimValues();
        SetDefaultScoreAnimValues();
    }

    /// <summary>
    /// Animates slot 0. Over 0.583 s it moves to (-371, 407), shrinks from 3 to 1 and fades in. The
    /// pulse then turns visible in 0.033 s and grows to 3 while fading over 0.333 s, about 0.95 s
    /// in all. The sound is delayed 0.583 s to match the landing.
    /// </summary>
    private void Star1AnimIn()
    {
        Sequence s = DOTween.Sequence();
        s.Append(Stars[0].Transform.DOAnchorPos(new Vector2(-371f, 407), 0.583f));
        s.Join(Stars[0].Transform.DOScale(1, 0.583f));
        s.Join(Stars[0].Image.DOColor(DefaultSolidCol, 0.583f));
        s.Append(Stars[0].Pulse.Image.DOColor(DefaultSolidCol, 0.033f));
        s.Append(Stars[0].Pulse.Transform.DOScale(3, 0.333f));
        s.Join(Stars[0].Pulse.Image.DOColor(DefaultHiddenCol, 0.333f));
        s.Play();

        SoundEffectController.Instance.PlayDelayedSFX(SoundEffectController.SoundEffects.gameplayStarLevel2, 0.583f, 1f);
    }

    /// <summary>
    /// Same sequence as Star1AnimIn for slot 1, landing at (0, 534), with its own sound.
    /// </summary>
    private void Star2AnimIn()
    {
        Sequence s = DOTween.Sequence();
        s.Append(Stars[1].Transform.DOAnchorPos(new Vector2(0f, 534), 0.583f));
        s.Join(Stars[1].Transform.DOScale(1, 0.583f));
        s.Join(Stars[1].Image.DOColor(DefaultSolidCol, 0.583f));
        s.Append(Stars[1].Pulse.Image.DOColor(DefaultSolidCol, 0.033f));
        s.Append(Stars[1].Pulse.Transform.DOScale(3, 0.333f));
        s.Join(Stars[1].Pulse.Image.DOColor(DefaultHiddenCol, 0.333f));
        s.Play();
        SoundEffectController.Instance.PlayDelayedSFX(SoundEffectController.SoundEffects.gameplayStarLevel1, 0.583f, 1f);
    }

    /// <summary>
    /// Same sequence for slot 2, landing at (371, 407).
    /// </summary>
    private void Star3AnimIn()
    {
        Sequence s = DOTween.Sequence();
        s.Append(Stars[2].Transform.DOAnchorPos(new Vector2(371f, 407), 0.583f));
        s.Join(Stars[2].Transform.DOScale(1, 0.583f));
        s.Join(Stars[2].Image.DOColor(DefaultSolidCol, 0.583f));
        s.Append(Stars[2].Pulse.Image.DOColor(DefaultSolidCol, 0.033f));
        s.Append(Stars[2].Pulse.Transform.DOScale(3, 0.333f));
        s.Join(Stars[2].Pulse.Image.DOColor(DefaultHiddenCol, 0.333f));
        s.Play();
        SoundEffectController.Instance.PlayDelayedSFX(SoundEffectController.SoundEffects.gameplayStarLevel3, 0.583f, 1f);
    }

    /// <summary>
    /// Every tween is joined, so all start together and the sequence lasts 0.5 s; the dark fade
    /// loses its colour sooner, in 0.2 s. Stars fly outward and grow back to 3 while the reward and
    /// button panels fade.
    /// </summary>
    private void ExitAnim()
    {
        Sequence s = DOTween.Sequence();
        s.Append(DarkFade.Transform.DOScale(3, 0.5f));
        s.Join(DarkFade.Image.DOColor(DefaultHiddenCol, 0.2f));
        s.Join(Score.Transform.DOScale(3, 0.5f));
        s.Join(Score.CG.DOFade(0, 0.5f));
        s.Join(TopFill.Image.DOColor(DefaultHiddenCol, 0.5f));
        s.Join(TopFill.Transform.DOScale(3, 0.5f));
        s.Join(BotFill.Image.DOColor(DefaultHiddenCol, 0.5f));
        s.Join(BotFill.Transform.DOScale(3, 0.5f));
        s.Join(Stars[0].Transform.DOAnchorPos(new Vector2(-1422f, 1295f), 0.5f));
        s.Join(Stars[0].Transform.DOScale(3, 0.5f));
        s.Join(Stars[0].Image.DOColor(DefaultHiddenCol, 0.5f));
        s.Join(Stars[0].EmptyStar.DOColor(DefaultHiddenCol, 0.5f));
        s.Join(Stars[1].Transform.DOAnchorPos(new Vector2(0f, 1814), 0.5f));
        s.Join(Stars[1].Transform.DOScale(3, 0.5f));
        s.Join(Stars[1].Image.DOColor(DefaultHiddenCol, 0.5f));
        s.Join(Stars[1].EmptyStar.DOColor(DefaultHiddenCol, 0.5f));
        s.Join(Stars[2].Transform.DOAnchorPos(new Vector2(1422f, 1295f), 0.5f));
        s.Join(Stars[2].Transform.DOScale(3, 0.5f));
        s.Join(Stars[2].Image.DOColor(DefaultHiddenCol, 0.5f));
        s.Join(Stars[2].EmptyStar.DOColor(DefaultHiddenCol, 0.5f));
        s.Join(ButtonArea.CG.DOFade(0, 0.5f));
        s.Join(CoinArea.CG.DOFade(0, 0.5f));
        s.Join(XPArea.CG.DOFade(0, 0.5f));
        s.Play();
    }

    /// <summary>
    /// Sets the coin text from resultsData.Coins. It then brings in the XP panel (1 s fade and
    /// shrink from 3 to 1), shows its particle, does the same for the coin panel, and after another
    /// 0.5 s fades the buttons in over 0.7 s. The buttons begin 2.5 s after this coroutine starts,
    /// 5.6 s into StartAnim.
    /// </summary>
    private IEnumerator PlayRewardsAnim()
    {
        coinValue.SetText(resultsData.Coins.ToString());

        XPArea.CG.DOFade(1f, 1f);
        XPArea.transform.DOScale(1, 1f);
        yield return new WaitForSeconds(1f);
        xpParticle.Show();
        CoinArea.CG.DOFade(1f, 1f);
        CoinArea.transform.DOScale(1, 1f);
        yield return new WaitForSeconds(1f);
        coinParticle.Show();
        yield return new WaitForSeconds(0.5f);
        ButtonArea.CG.DOFade(1, 0.7f);
    }

    /// <summary>
    /// Shows a new coin total: sets the text and replays the coin panel's 1 s fade and shrink,
    /// starting from the hidden state that OnDoubleCoinsPressed leaves.
    /// </summary>
    public void PlayDoubleCoinAnim(int coins)
    {
        coinValue.SetText(coins.ToString());
        StartCoroutine(DoubleCoinAnim());
    }

    private IEnumerator DoubleCoinAnim()
    {
        CoinArea.CG.DOFade(1f, 1f);
        CoinArea.transform.DOScale(1, 1f);
        yield return new WaitForSeconds(1f);
        coinParticle.Show();
    }

    /// <summary>
    /// Does nothing when no handler is attached. Otherwise it hides the coin panel at scale 3 and
    /// removes the button before raising the event, so the button works once per showing until
    /// SetDefaultScoreAnimValues shows it again.
    /// </summary>
    private void OnDoubleCoinsPressed()
    {
        if (EvDoubleCoinsPressed != null)
        {
            CoinArea.CG.alpha = 0;
            CoinArea.transform.DOScale(3, 0);
            coinParticle.Hide();
            doubleCoinsButton.Hide();
            EvDoubleCoinsPressed();
        }
    }

    /// <summary>
    /// Repeat presses are ignored until UpdateGui clears closePressed.
    /// </summary>
    private void OnClosePressed()
    {
        if (closePressed)
            return;
        closePressed = true;
        StartCoroutine(Exit());
    }

    /// <summary>
    /// Waits exactly the length of ExitAnim's sequence before starting SendAnim, so the two do not
    /// overlap.
    /// </summary>
    private IEnumerator Exit()
    {
        ExitAnim();
        yield return new WaitForSeconds(0.5f);
        StartCoroutine(SendAnim());
    }

    /// <summary>
    /// With no subscribers, raising the event does nothing.
    /// </summary>
    private void OnAnimEnded()
    {
        if (EvAnimationEnded != null)
        {
            EvAnimationEnded();
        }
    }

}
