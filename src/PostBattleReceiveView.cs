/*
 * Runs the end-of-battle screen as a timed chain of DOTween tweens and coroutines. OnInit looks up
 * every child element by name and caches its Image, RectTransform and CanvasGroup components.
 * UpdateGui takes the results and player data, fills in names, pictures, rewards and scores, and
 * then starts StartAnim. Without the "onlyShowAnim" key, StartAnim plays the score count with its
 * three stars and then the XP, coin and button reveal; the close button then runs the exit tween
 * and the player-versus-opponent results sequence. With the key, StartAnim goes straight to that
 * results sequence, which ends by raising EvAnimationEnded; each run first resets every animated
 * value, so the view can be replayed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MELLENIA.Cache;
using MELLENIA.GUI;
using UnityEngine;
using UnityEngine.UI;
using MELLENIA.Utils;
using DG;
using DG.Tweening;
using MELLENIA.BackendConnection;

public class PostBattleReceiveView : GuiBaseView
{
    /// <summary>
    /// Replaced in UpdateGui only when both data keys are present; otherwise StartAnim reads the
    /// instance created in OnInit or the one from the last full call.
    /// </summary>
    private GameplayResultsContainerData resultsData;
    private GameplayPlayersPanelData currentPlayerData;
    /// <summary>
    /// Set on every UpdateGui call from the mere presence of the "onlyShowAnim" key, whatever its
    /// value; when true, the score and reward stages are skipped.
    /// </summary>
    private bool OnlyShowAnim = false;

    /// <summary>
    /// Central score counter: the text that counts up, the CanvasGroup faded in and out, and the
    /// transform scaled on exit.
    /// </summary>
    public struct ScoreComps
    {
        public UITextbox Textbox;
        public CanvasGroup CG;
        public RectTransform Transform;
    }

    /// <summary>
    /// Pairs an Image, whose colour or fill is tweened, with the RectTransform that is scaled or
    /// moved.
    /// </summary>
    public struct MultiCompOBJ
    {
        public UnityEngine.UI.Image Image;
        public RectTransform Transform;
    }

    /// <summary>
    /// One star slot: the filled star that flies in, the pulse ring flashed once it lands, and the
    /// empty outline shown until the exit.
    /// </summary>
    public struct StarsComp
    {
        public UIContainer container;
        public UnityEngine.UI.Image Image;
        public RectTransform Transform;
        public MultiCompOBJ Pulse;
        public Image EmptyStar;
    }

    /// <summary>
    /// Reward row or button area, faded through CG and scaled from 3 down to 1 on reveal.
    /// </summary>
    private struct RewardComp
    {
        public CanvasGroup CG;
        public RectTransform transform;
    }

    /// <summary>
    /// Always three slots, filled in OnInit from "Star1" to "Star3" and the matching "PulseN" and
    /// "EmptyStarN" elements; by their resting x positions, index 0 is left, 1 middle and 2 right.
    /// </summary>
    private StarsComp[] Stars = new StarsComp[3];

    public struct CGText
    {
        public UITextbox TextBox;
        public RectTransform Transform;
        public CanvasGroup CG;
    }

    public struct PlayerArea
    {
        public CGText ScoreText;
    }

    public struct ResultAnimStruct
    {
        public PlayerArea Player;
        public PlayerArea Opponent;
    }

    public struct PlayerComps
    {
        public UIContainer container;
        public UITextbox scoreText;
        public UITextbox playerName;
        public CanvasGroup ScoreCG;
        public UIImage profilePic;
    }

    /// <summary>
    /// Elements of the results sequence; player always shows the local user and opponent the other
    /// side, whichever slot each holds in the player data.
    /// </summary>
    public struct ResultComps
    {
        public UIContainer container;
        public UIContainer WinnerArea;
        public UIContainer PackArea;
        public CanvasGroup CG;
        public CanvasGroup packCG;
        public CanvasGroup WinCG;
        public PlayerComps player;
        public PlayerComps opponent;
        public UIImage VsImage;
        public UIImage PackImage;
        public UITextbox WinText;
        public UIElement WinParticle;
        public UIElement packParticle;
    }

    private ResultComps _resultComps;
    private ResultAnimStruct ResultAnim;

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

    /// <summary>
    /// Both colours are white and differ only in alpha, so every DOColor between them is a pure
    /// fade.
    /// </summary>
    private Color DefaultSolidCol = new Color(1f, 1f, 1f, 1f);
    private Color DefaultHiddenCol = new Color(1f, 1f, 1f, 0f);

    private bool ScoreAnimPlaying;

    /// <summary>
    /// Guards that make ScoreAnim start each star once per run, although the count stays above its
    /// threshold for many frames; SetDefaultAnimValues clears them.
    /// </summary>
    private bool Star1AnimPlayed;
    private bool Star2AnimPlayed;
    private bool Star3AnimPlayed;

    private UIContainer _rewardContainer;
    private UIContainer _XPArea;
    private UIContainer _CoinArea;
    private UIContainer _buttonArea;

    private UIElement xpParticle;
    private UIElement coinParticle;

    private UIButton closeButton;
    private UIButton doubleCoinsButton;

    private UITextbox xpValue;
    private UITextbox coinValue;

    private RewardComp XPArea;
    private RewardComp CoinArea;
    private RewardComp ButtonArea;

    /// <summary>
    /// EvAnimationEnded is raised by OnAnimEnded at the end of PlayResultAnim; the other two are
    /// plain delegates assigned from outside, and the double-coins button does nothing unless
    /// EvDoubleCoinsPressed is set.
    /// </summary>
    public event System.Action EvAnimationEnded;
    public System.Action EvCloseButtonPressed;
    public System.Action EvDoubleCoinsPressed;

    /// <summary>
    /// Disc counts of the local user and of the other player, chosen in UpdateGui and counted up in
    /// PlayResultAnim.
    /// </summary>
    private int PlayerPoints;
    private int OpponentPoints;

    private bool PlayerWin;

    public bool isLive = false;
    /// <summary>
    /// Written only when UpdateGui receives "rtBattleResultsContent", so a value from an earlier
    /// call stays; StartAnim takes star thresholds from it when its localPlayer is set.
    /// </summary>
    private RTBattleResultsContent RTResults;

    /// <summary>
    /// Has to run before any other method, since every later step uses the elements and components
    /// cached here; each name passed to GetContainer or GetElement must match a child in the view's
    /// hierarchy.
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
        for (int i = 0; i < 3; i++)
        {
            Stars[i].container = animationCont.GetContainer($"Star{i + 1}");
        }

        resultsData = new GameplayResultsContainerData();

        _resultComps.container = container.GetContainer("ResultsAnim");
        _resultComps.CG = _resultComps.container.GetComponent<CanvasGroup>();
        _resultComps.PackArea = _resultComps.container.GetContainer("PackBG");
        _resultComps.packCG = _resultComps.PackArea.GetComponent<CanvasGroup>();
        _resultComps.PackImage = _resultComps.PackArea.GetElement<UIImage>("PackImage");
        _resultComps.packParticle = _resultComps.PackArea.GetElement<UIElement>("Particle");
        _resultComps.VsImage = _resultComps.container.GetElement<UIImage>("VSImage");
        _resultComps.WinnerArea = _resultComps.container.GetContainer("WinnerArea");
        _resultComps.WinParticle = _resultComps.WinnerArea.GetElement<UIElement>("WinParticle");
        _resultComps.WinCG = _resultComps.WinnerArea.GetComponent<CanvasGroup>();
        _resultComps.WinText = _resultComps.WinnerArea.GetElement<UITextbox>("PlayerName");

        _resultComps.player.container = _resultComps.container.GetContainer("Player");
        _resultComps.player.scoreText = _resultComps.player.container.GetElement<UITextbox>("Score");
        _resultComps.player.ScoreCG = _resultComps.player.scoreText.GetComponent<CanvasGroup>();
        _resultComps.player.profilePic = _resultComps.player.container.GetElement<UIImage>("PlayerProfile");
        _resultComps.player.playerName = _resultComps.player.container.GetElement<UITextbox>("PlayerName");

        _resultComps.opponent.container = _resultComps.container.GetContainer("Opponent");
        _resultComps.opponent.scoreText = _resultComps.opponent.container.GetElement<UITextbox>("Score");
        _resultComps.opponent.ScoreCG = _resultComps.opponent.scoreText.GetComponent<CanvasGroup>();
        _resultComps.opponent.profilePic = _resultComps.opponent.container.GetElement<UIImage>("PlayerProfile");
        _resultComps.opponent.playerName = _resultComps.opponent.container.GetElement<UITextbox>("PlayerName");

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

        isLive = false;

        // InitialiseAnim reads fields filled above, such as _darkFade, Stars[i].container,
        // Score.Textbox and _XPArea, so it must come after them.
        InitialiseAnim();
        InitialiseResultsAnim();
    }

    /// <summary>
    /// The data block runs only when both "resultsData" and "playerData" are present; the animation
    /// restarts on every call, even with null parameters.
    /// </summary>
    public override void UpdateGui(Dictionary<string, object> param = null)
    {
        if (param != null && param.ContainsKey("resultsData") && param.ContainsKey("playerData")) {
            resultsData = param["resultsData"] as GameplayResultsContainerData;
            
            // PlayDoubleCoinAnim can later overwrite this coin text, which is why PlayRewardsAnim
            // writes resultsData.Coins again before revealing it.
            xpValue.SetText(resultsData.XP.ToString());
            coinValue.SetText(resultsData.Coins.ToString());
            
            currentPlayerData = param["playerData"] as GameplayPlayersPanelData;
            
            // The local user may hold either slot, so the slot whose uid matches
            // ServerConnection's user id fills the player side and the other slot the opponent
            // side; the else branch is the mirror image.
            if (currentPlayerData.playerOneUid == ServerConnection.Instance.GamesparkUserId) {
                _resultComps.player.playerName.SetText(currentPlayerData.playerOneName);
    
                // A custom picture loads asynchronously and arrives through the image's callback;
                // a null, empty or default-named picture gets the default sprite at once.
                if (currentPlayerData.playerOneProfilePicture != null &&
                    currentPlayerData.playerOneProfilePicture != string.Empty &&
                    currentPlayerData.playerOneProfilePicture != GUILinks.Instance.DefaultProfilePicture.name) {
                    MELLENIAContentProvider.Instance.LoadPlayerIcon(currentPlayerData.GetPlayerOneData(), _resultComps.player.profilePic.SetImageCallback);
                }
                else {
                    _resultComps.player.profilePic.SetImage(GUILinks.Instance.DefaultProfilePicture);
                }
                
                
                _resultComps.opponent.playerName.SetText(currentPlayerData.playerTwoName);
    
                if (currentPlayerData.playerTwoProfilePicture != null &&
                    currentPlayerData.playerTwoProfilePicture != string.Empty &&
                    currentPlayerData.playerTwoProfilePicture != GUILinks.Instance.DefaultProfilePicture.name) {
                    MELLENIAContentProvider.Instance.LoadPlayerIcon(currentPlayerData.GetPlayerTwoData(), _resultComps.opponent.profilePic.SetImageCallback);
                }
                else {
                    _resultComps.opponent.profilePic.SetImage(GUILinks.Instance.DefaultProfilePicture);
                }
            }
            else {
                _resultComps.player.playerName.SetText(currentPlayerData.playerTwoName);
    
                if (currentPlayerData.playerTwoProfilePicture != null &&
                    currentPlayerData.playerTwoProfilePicture != string.Empty &&
                    currentPlayerData.playerTwoProfilePicture != GUILinks.Instance.DefaultProfilePicture.name) {
                    
                    MELLENIAContentProvider.Instance.LoadPlayerIcon(currentPlayerData.GetPlayerTwoData(), _resultComps.player.profilePic.SetImageCallback);
                }
                else {
                    _resultComps.player.profilePic.SetImage(GUILinks.Instance.DefaultProfilePicture);
                }
                
                _resultComps.opponent.playerName.SetText(currentPlayerData.playerOneName);
    
                if (currentPlayerData.playerOneProfilePicture != null &&
                    currentPlayerData.playerOneProfilePicture != string.Empty &&
                    currentPlayerData.playerOneProfilePicture != GUILinks.Instance.DefaultProfilePicture.name) {
                    MELLENIAContentProvider.Instance.LoadPlayerIcon(currentPlayerData.GetPlayerOneData(), _resultComps.opponent.profilePic.SetImageCallback);
                }
                else {
                    _resultComps.opponent.profilePic.SetImage(GUILinks.Instance.DefaultProfilePicture);
                }
            }
            
            // The pack art of the bundle played also loads asynchronously into PackImage.
            MELLENIAContentProvider.Instance.LoadTexture(MELLENIAContentProvider.Instance.GetBundle(resultsData.BundleId).packArt, _resultComps.PackImage.SetImageCallback);

            // Example: local user in slot two with 12 discs against 9 gives PlayerPoints 12,
            // OpponentPoints 9, and the banner shows playerTwoName.
            if (currentPlayerData.playerOneUid == ServerConnection.Instance.GamesparkUserId) {
                PlayerPoints = currentPlayerData.playerOneDiscs;
                OpponentPoints = currentPlayerData.playerTwoDiscs;

                // Only a strictly higher score names the local user; on a tie the banner shows the
                // other player's name.
                if (PlayerPoints > OpponentPoints) {
                    _resultComps.WinText.SetText(currentPlayerData.playerOneName);
                } else {
                    _resultComps.WinText.SetText(currentPlayerData.playerTwoName);
                }
            }
            else {
                PlayerPoints = currentPlayerData.playerTwoDiscs;
                OpponentPoints = currentPlayerData.playerOneDiscs;

                if (PlayerPoints > OpponentPoints) {
                    _resultComps.WinText.SetText(currentPlayerData.playerTwoName);
                } else {
                    _resultComps.WinText.SetText(currentPlayerData.playerOneName);
                }
            }
        }

		if (param != null && param.ContainsKey("rtBattleResultsContent"))
		{
			// A direct cast rather than as, so a value of another type throws instead of leaving
			// RTResults null.
			RTResults = (RTBattleResultsContent)param["rtBattleResultsContent"];
		}

        OnlyShowAnim = param != null && param.ContainsKey("onlyShowAnim");

        // In results-only mode the score-stage visuals are blanked at once; otherwise the points
        // sound starts with the score stage.
        if (OnlyShowAnim) {
            HideScoreAnim();
        }
        else {
            SoundEffectController.Instance.PlaySFX(SoundEffectController.SoundEffects.gameplayPointsResults);
        }
        // StartCoroutine runs StartAnim synchronously up to its first yield, so its reset of all
        // animated values happens within this call.
        StartCoroutine(StartAnim());
    }

    public override void ShowGui(Dictionary<string, object> param = null)
    {
        // Before OnInit has set container, showing falls back to activating the whole GameObject.
        if (container == null) {
            this.gameObject.SetActive(true);
            return;
        }
        
        container.Show();
    }

    public override void HideGui()
    {
        // Same fallback as ShowGui: without a container the GameObject is deactivated.
        if (container == null) {
            this.gameObject.SetActive(false);
            return;
        }
        
        container.Hide();
    }

    private void InitialiseResultsAnim()
    {

    }

    /// <summary>
    /// Caches the Unity components behind the wrapper elements so tweens can drive Image colour and
    /// fill, RectTransform scale and position, and CanvasGroup alpha directly.
    /// </summary>
    private void InitialiseAnim()
    {
        DarkFade.Image = _darkFade.GetComponent<UnityEngine.UI.Image>();
        DarkFade.Transform = _darkFade.GetComponent<RectTransform>();

        CirclePulse.Image = _circlePulse.GetComponent<UnityEngine.UI.Image>();
        CirclePulse.Transform = _circlePulse.GetComponent<RectTransform>();

        DarkCircle.Image = _darkCircle.GetComponent<UnityEngine.UI.Image>();
        DarkCircle.Transform = _darkCircle.GetComponent<RectTransform>();

        TopFill.Image = _topFill.GetComponent<UnityEngine.UI.Image>();
        TopFill.Transform = _topFill.GetComponent<RectTransform>();

        BotFill.Image = _botFill.GetComponent<UnityEngine.UI.Image>();
        BotFill.Transform = _botFill.GetComponent<RectTransform>();

        for (int i = 0; i < 3; i++)
        {
            Stars[i].Transform = Stars[i].container.GetComponent<RectTransform>();
            Stars[i].Image = Stars[i].container.GetComponent<UnityEngine.UI.Image>();
            Stars[i].Pulse.Transform = animationCont.GetElement<UIImage>($"Pulse{i + 1}").GetComponent<RectTransform>();
            Stars[i].Pulse.Image = animationCont.GetElement<UIImage>($"Pulse{i + 1}").GetComponent<UnityEngine.UI.Image>();
            Stars[i].EmptyStar = animationCont.GetElement<UIImage>($"EmptyStar{i + 1}").GetComponent<UnityEngine.UI.Image>();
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
    /// Hides the results sequence: each of its CanvasGroups at alpha 0, both score texts at "0", VS
    /// image and particles hidden; PlayResultAnim brings them back.
    /// </summary>
    private void SetDefaultResultAnimValues()
    {
        _resultComps.CG.alpha = 0;
        _resultComps.packCG.alpha = 0;
        _resultComps.WinCG.alpha = 0;
        _resultComps.player.ScoreCG.alpha = 0;
        _resultComps.player.scoreText.SetText("0");
        _resultComps.opponent.ScoreCG.alpha = 0;
        _resultComps.opponent.scoreText.SetText("0");
        _resultComps.WinParticle.Hide();
        _resultComps.VsImage.Hide();
        _resultComps.packParticle.Hide();

    }

    /// <summary>
    /// Puts each score-stage and reward element in the start state that StartAnim and
    /// PlayRewardsAnim animate from; DOScale with duration 0 sets the scale through DOTween.
    /// </summary>
    private void SetDefaultAnimValues()
    {
        Score.Textbox.SetText("0");
        Score.CG.alpha = 0;
        Score.Transform.DOScale(1f, 0);
        TopFill.Transform.DOScale(1f, 0);
        TopFill.Image.color = DefaultSolidCol;
        TopFill.Image.fillAmount = 0;
        BotFill.Transform.DOScale(1f, 0);
        BotFill.Image.color = DefaultSolidCol;
        BotFill.Image.fillAmount = 0;
        DarkFade.Image.color = DefaultHiddenCol;
        DarkFade.Transform.DOScale(1f, 0);
        DarkCircle.Image.color = DefaultHiddenCol;
        DarkCircle.Transform.DOScale(1.4f, 0);
        CirclePulse.Image.color = DefaultHiddenCol;
        CirclePulse.Transform.DOScale(1f, 0);

        // Stars start hidden at scale 3 away from their resting spots, with only the empty outline
        // showing; the Star*AnimIn methods bring them in.
        Stars[0].Transform.DOScale(3, 0);
        Stars[0].Transform.anchoredPosition = new Vector2(-765, 849);
        Stars[0].Image.color = DefaultHiddenCol;
        Stars[0].Pulse.Image.color = DefaultHiddenCol;
        Stars[0].Pulse.Transform.DOScale(1, 0);
        Stars[0].EmptyStar.color = DefaultSolidCol;

        Stars[1].Transform.DOScale(3, 0);
        Stars[1].Transform.anchoredPosition = new Vector2(0, 1091);
        Stars[1].Image.color = DefaultHiddenCol;
        Stars[1].Pulse.Image.color = DefaultHiddenCol;
        Stars[1].Pulse.Transform.DOScale(1, 0);
        Stars[1].EmptyStar.color = DefaultSolidCol;

        Stars[2].Transform.DOScale(3, 0);
        Stars[2].Transform.anchoredPosition = new Vector2(765, 849);
        Stars[2].Image.color = DefaultHiddenCol;
        Stars[2].Pulse.Image.color = DefaultHiddenCol;
        Stars[2].Pulse.Transform.DOScale(1, 0);
        Stars[2].EmptyStar.color = DefaultSolidCol;

        Star1AnimPlayed = false;
        Star2AnimPlayed = false;
        Star3AnimPlayed = false;

        // Reward rows start transparent at scale 3 for PlayRewardsAnim, and the double-coins
        // button is shown again because OnDoubleCoinsPressed hides it.
        ButtonArea.CG.alpha = 0;

        CoinArea.CG.alpha = 0;
        CoinArea.transform.DOScale(3, 0);
        coinParticle.Hide();

        XPArea.CG.alpha = 0;
        XPArea.transform.DOScale(3, 0);
        xpParticle.Hide();

        doubleCoinsButton.Show();
    }

    /// <summary>
    /// Cumulative timing: fills start at 0.2 s, dark circle at 0.25 s, dark fade at 0.767 s, score
    /// and pulse at 1.017 s, and the count at 1.1 s; the reward reveal follows at 3.1 s.
    /// </summary>
    private IEnumerator StartAnim()
    {
        MusicBundle bundle = MELLENIAContentProvider.Instance.GetBundle(resultsData.BundleId);
        MusicBundleLevel bundleLevel = bundle.GetLevelData(resultsData.BundleLevel);

        SetDefaultResultAnimValues();
        SetDefaultAnimValues();

        if (!OnlyShowAnim) {
            yield return new WaitForSeconds(0.2f);
            // Each fill stops at half over 0.9 s.
            TopFill.Image.DOFillAmount(0.5f, 0.9f);
            BotFill.Image.DOFillAmount(0.5f, 0.9f);

            yield return new WaitForSeconds(0.05f);
            DarkCircle.Image.DOColor(DefaultSolidCol, 0.817f);

            yield return new WaitForSeconds(0.517f);
            // The dark fade stops at alpha 0.55 while growing to 1.44648 scale.
            DarkFade.Image.DOColor(new Color(1, 1, 1, 0.55f), 0.333f);
            DarkFade.Transform.DOScale(1.44648f, 0.333f);

            yield return new WaitForSeconds(0.25f);
            Score.CG.DOFade(1, 0.083f);
            CirclePulse.Image.DOColor(DefaultSolidCol, 0.083f);

            yield return new WaitForSeconds(0.083f);
            CirclePulse.Image.DOColor(DefaultHiddenCol, 0.517f);
            CirclePulse.Transform.DOScale(3, 0.517f);
            // This 1.833 s fade-out runs alongside the count that starts in the same frame.
            DarkCircle.Image.DOColor(DefaultHiddenCol, 1.833f);

            // Star thresholds come from the bundle level unless real-time results with a local
            // player were passed, in which case RTResults supplies them.
            if (RTResults.localPlayer == null)
            {
                StartCoroutine(ScoreAnim(resultsData.TotalDiscs, bundleLevel.starValue1, bundleLevel.starValue2, bundleLevel.starValue3));
            }
            else
            {
                StartCoroutine(ScoreAnim(resultsData.TotalDiscs, RTResults.Star1Val, RTResults.Star2Val, RTResults.Star3Val));
            }

            // The count is not awaited: rewards start 2 s in, while ScoreAnim's 3 s hold is still
            // running.
            yield return new WaitForSeconds(2);
            StartCoroutine(PlayRewardsAnim());
            yield return new WaitForSeconds(1);
        }
        else {
            // Results-only mode goes straight to the results sequence, with no rewards and no
            // close button in between.
            StartCoroutine(PlayResultAnim());
        }
    }

    /// <summary>
    /// Cumulative timing: group fades in over 1 s; VS shows at 0.5 s; pack fades in at 2.0 s; VS
    /// hides with the sound at 3.0 s; pack fades out at 3.6 s; scores count from 4.1 s; banner at
    /// 5.1 s, particle at 5.6 s; group fades out from 6.6 s and the end event is raised at 7.1 s,
    /// halfway through that fade.
    /// </summary>
    private IEnumerator PlayResultAnim()
    {
        _resultComps.CG.DOFade(1, 1);
        yield return new WaitForSeconds(0.5f);
        _resultComps.VsImage.Show();
        yield return new WaitForSeconds(1.5f);
        _resultComps.packCG.DOFade(1, 1);
        yield return new WaitForSeconds(1f);
        _resultComps.VsImage.Hide();
        SoundEffectController.Instance.PlaySFX(SoundEffectController.SoundEffects.gameplayPointsResults, 1f);
        yield return new WaitForSeconds(0.6f);
        _resultComps.packCG.DOFade(0, 0.3f);
        yield return new WaitForSeconds(0.5f);

        // Both counters run in parallel and are not awaited; they reach their final values after 1
        // s, before the banner appears.
        StartCoroutine(PlayerScoreAnimUp(PlayerPoints));
        StartCoroutine(OpponentScoreAnimUp(OpponentPoints));

        yield return new WaitForSeconds(1f);

        _resultComps.WinCG.DOFade(1, 0.5f);
        yield return new WaitForSeconds(0.5f);
        _resultComps.WinParticle.Show();
        yield return new WaitForSeconds(1f);
        _resultComps.CG.DOFade(0, 1);
        yield return new WaitForSeconds(0.5f);
        OnAnimEnded();
    }

    /// <summary>
    /// The loop lasts 2 s to match the fade, but Mathf.Lerp clamps t to 1, so the count reaches
    /// score after 1 s and then holds; the int cast truncates, so score 7 at t = 0.5 shows 3.
    /// </summary>
    private IEnumerator PlayerScoreAnimUp(int score)
    {
        Sequence playerSeq = DOTween.Sequence();
        playerSeq.Append(_resultComps.player.ScoreCG.DOFade(1, 2));

        playerSeq.Play();

        float t = 0;

        while (t < 2)
        {
            t += Time.deltaTime;

            int tempscore = (int) Mathf.Lerp(0, score, t);

            _resultComps.player.scoreText.SetText(tempscore.ToString());

            yield return null;
        }
    }

    /// <summary>
    /// Same counting as PlayerScoreAnimUp, for the opponent's score text.
    /// </summary>
    private IEnumerator OpponentScoreAnimUp(int score)
    {
        Sequence oppSeq = DOTween.Sequence();
        oppSeq.Append(_resultComps.opponent.ScoreCG.DOFade(1, 2));
        oppSeq.Play();

        float t = 0;

        while (t < 2)
        {
            t += Time.deltaTime;

            int tempscore = (int) Mathf.Lerp(0, score, t);

            _resultComps.opponent.scoreText.SetText(tempscore.ToString());

            yield return null;
        }
    }

    /// <summary>
    /// Counts from 0 to newPoints over the first second of a 2 s loop, since Lerp clamps t at 1;
    /// for example 300 points at t = 0.4 shows 120, and each star starts on the first frame the
    /// count reaches its threshold.
    /// </summary>
    private IEnumerator ScoreAnim(int newPoints, int Star1, int Star2, int Star3)
    {
        float t = 0;
        while (t < 2)
        {
            t += Time.deltaTime;

            int score = (int) Mathf.Lerp(0, newPoints, t);

            Score.Textbox.SetText(score.ToString());

            // The first threshold brings in the middle star through Star2AnimIn, the second the
            // left one through Star1AnimIn, the third the right; a threshold of 0 fires on the
            // first frame, and one above newPoints never fires.
            if (score >= Star1 && !Star1AnimPlayed)
            {
                Star1AnimPlayed = true;
                Star2AnimIn();
            }

            if (score >= Star2 && !Star2AnimPlayed)
            {
                Star2AnimPlayed = true;
                Star1AnimIn();
            }

            if (score >= Star3 && !Star3AnimPlayed)
            {
                Star3AnimPlayed = true;
                Star3AnimIn();
            }

            yield return null;
        }

        // Writes the exact total once the loop ends.
        Score.Textbox.SetText(newPoints.ToString());

        // Keeps the coroutine alive 3 more seconds before ScoreAnimPlaying is cleared.
        t = 0;
        while (t < 3)
        {
            t += Time.deltaTime;
            yield return null;
        }

        ScoreAnimPlaying = false;

        yield return null;
    }

    /// <summary>
    /// Left star flies to rest over 0.583 s while shrinking from 3 to 1 and fading in; then its
    /// pulse flashes in 0.033 s and grows to 3 while fading over 0.333 s, about 0.95 s in all.
    /// </summary>
    private void Star1AnimIn()
    {
        Sequence seq = DOTween.Sequence();
        seq.Append(Stars[0].Transform.DOAnchorPos(new Vector2(-371, 407), 0.583f));
        seq.Join(Stars[0].Transform.DOScale(1, 0.583f));
        seq.Join(Stars[0].Image.DOColor(DefaultSolidCol, 0.583f));
        seq.Append(Stars[0].Pulse.Image.DOColor(DefaultSolidCol, 0.033f));
        seq.Append(Stars[0].Pulse.Transform.DOScale(3, 0.333f));
        seq.Join(Stars[0].Pulse.Image.DOColor(DefaultHiddenCol, 0.333f));
        seq.Play();
    }

    /// <summary>
    /// Same sequence as Star1AnimIn for the middle star.
    /// </summary>
    private void Star2AnimIn()
    {
        Sequence seq = DOTween.Sequence();
        seq.Append(Stars[1].Transform.DOAnchorPos(new Vector2(0, 534), 0.583f));
        seq.Join(Stars[1].Transform.DOScale(1, 0.583f));
        seq.Join(Stars[1].Image.DOColor(DefaultSolidCol, 0.583f));
        seq.Append(Stars[1].Pulse.Image.DOColor(DefaultSolidCol, 0.033f));
        seq.Append(Stars[1].Pulse.Transform.DOScale(3, 0.333f));
        seq.Join(Stars[1].Pulse.Image.DOColor(DefaultHiddenCol, 0.333f));
        seq.Play();
    }

    /// <summary>
    /// Same sequence as Star1AnimIn for the right star.
    /// </summary>
    private void Star3AnimIn()
    {
        Sequence seq = DOTween.Sequence();
        seq.Append(Stars[2].Transform.DOAnchorPos(new Vector2(371, 407), 0.583f));
        seq.Join(Stars[2].Transform.DOScale(1, 0.583f));
        seq.Join(Stars[2].Image.DOColor(DefaultSolidCol, 0.583f));
        seq.Append(Stars[2].Pulse.Image.DOColor(DefaultSolidCol, 0.033f));
        seq.Append(Stars[2].Pulse.Transform.DOScale(3, 0.333f));
        seq.Join(Stars[2].Pulse.Image.DOColor(DefaultHiddenCol, 0.333f));
        seq.Play();
    }

    /// <summary>
    /// All tweens are joined, so they run together for 0.5 s, the time Exit waits; elements scale
    /// to 3 and fade, stars fly outward, and the dark fade's colour is gone after 0.2 s.
    /// </summary>
    private void ExitAnim()
    {
        Sequence seq = DOTween.Sequence();
        seq.Append(DarkFade.Transform.DOScale(3, 0.5f));
        seq.Join(DarkFade.Image.DOColor(DefaultHiddenCol, 0.2f));
        seq.Join(Score.Transform.DOScale(3, 0.5f));
        seq.Join(Score.CG.DOFade(0, 0.5f));
        seq.Join(TopFill.Image.DOColor(DefaultHiddenCol, 0.5f));
        seq.Join(TopFill.Transform.DOScale(3, 0.5f));
        seq.Join(BotFill.Image.DOColor(DefaultHiddenCol, 0.5f));
        seq.Join(BotFill.Transform.DOScale(3, 0.5f));
        seq.Join(Stars[0].Transform.DOAnchorPos(new Vector2(-1422, 1295), 0.5f));
        seq.Join(Stars[0].Transform.DOScale(3, 0.5f));
        seq.Join(Stars[0].Image.DOColor(DefaultHiddenCol, 0.5f));
        seq.Join(Stars[0].EmptyStar.DOColor(DefaultHiddenCol, 0.5f));
        seq.Join(Stars[1].Transform.DOAnchorPos(new Vector2(0, 1814), 0.5f));
        seq.Join(Stars[1].Transform.DOScale(3, 0.5f));
        seq.Join(Stars[1].Image.DOColor(DefaultHiddenCol, 0.5f));
        seq.Join(Stars[1].EmptyStar.DOColor(DefaultHiddenCol, 0.5f));
        seq.Join(Stars[2].Transform.DOAnchorPos(new Vector2(1422, 1295), 0.5f));
        seq.Join(Stars[2].Transform.DOScale(3, 0.5f));
        seq.Join(Stars[2].Image.DOColor(DefaultHiddenCol, 0.5f));
        seq.Join(Stars[2].EmptyStar.DOColor(DefaultHiddenCol, 0.5f));
        seq.Join(ButtonArea.CG.DOFade(0, 0.5f));
        seq.Join(CoinArea.CG.DOFade(0, 0.5f));
        seq.Join(XPArea.CG.DOFade(0, 0.5f));
        seq.Play();
    }

    /// <summary>
    /// Blanks the score stage with zero-length tweens for results-only mode; UpdateGui calls it
    /// before StartAnim's resets.
    /// </summary>
    private void HideScoreAnim()
    {
        DarkFade.Image.DOColor(DefaultHiddenCol, 0);
        Score.CG.DOFade(0, 0);
        TopFill.Image.DOColor(DefaultHiddenCol, 0);
        BotFill.Image.DOColor(DefaultHiddenCol, 0);
        Stars[0].Image.DOColor(DefaultHiddenCol, 0);
        Stars[0].EmptyStar.DOColor(DefaultHiddenCol, 0);
        Stars[1].Image.DOColor(DefaultHiddenCol, 0);
        Stars[1].EmptyStar.DOColor(DefaultHiddenCol, 0);
        Stars[2].Image.DOColor(DefaultHiddenCol, 0);
        Stars[2].EmptyStar.DOColor(DefaultHiddenCol, 0);
    }

    /// <summary>
    /// XP row fades in and shrinks from 3 to 1 over 1 s; then its particle starts while the coin
    /// row does the same; coin particle at 2 s; buttons start fading at 2.5 s and are fully shown
    /// at 3.2 s.
    /// </summary>
    private IEnumerator PlayRewardsAnim()
    {
        // Restores the coin amount from resultsData, since PlayDoubleCoinAnim may have replaced it
        // during an earlier run.
        coinValue.SetText(resultsData.Coins.ToString());
        
        XPArea.CG.DOFade(1, 1);
        XPArea.transform.DOScale(1, 1);
        yield return new WaitForSeconds(1f);
        xpParticle.Show();
        CoinArea.CG.DOFade(1, 1);
        CoinArea.transform.DOScale(1, 1);
        yield return new WaitForSeconds(1f);
        coinParticle.Show();
        yield return new WaitForSeconds(0.5f);
        ButtonArea.CG.DOFade(1, 0.7f);
    }
    
    /// <summary>
    /// Replays the coin reveal with a new amount; it animates from alpha 0 and scale 3 only if
    /// OnDoubleCoinsPressed has reset the row first.
    /// </summary>
    public void PlayDoubleCoinAnim(int coins)
    {
        coinValue.SetText(coins.ToString());
        StartCoroutine(DoubleCoinAnim());
    }

    private IEnumerator DoubleCoinAnim()
    {
        CoinArea.CG.DOFade(1, 1);
        CoinArea.transform.DOScale(1, 1);
        yield return new WaitForSeconds(1f);
        coinParticle.Show();
    }

    /// <summary>
    /// Without a subscriber nothing happens; with one, the coin row is reset and the button hidden
    /// before raising, so the button works once per run until SetDefaultAnimValues shows it again.
    /// </summary>
    private void OnDoubleCoinsPressed()
    {
        if (EvDoubleCoinsPressed != null) {
            CoinArea.CG.alpha = 0;
            CoinArea.transform.DOScale(3, 0);
            coinParticle.Hide();
            doubleCoinsButton.Hide();
            EvDoubleCoinsPressed();
        }
    }

    private void OnClosePressed()
    {
        StartCoroutine(Exit());
    }

    /// <summary>
    /// Waits out ExitAnim's 0.5 s so the exit and the results sequence do not overlap.
    /// </summary>
    private IEnumerator Exit()
    {
        ExitAnim();
        yield return new WaitForSeconds(0.5f);
        StartCoroutine(PlayResultAnim());
    }

    private void OnAnimEnded()
    {
        // Raised only when a handler is subscribed.
        if (EvAnimationEnded != null) {
            EvAnimationEnded();
        }
    }
}
