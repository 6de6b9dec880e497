/*
 * Plays a timed level-up animation showing the player's level and profile picture, then closes
 * itself. OnInit binds the children of the "Anim" container, and InitAnim caches their components
 * along with the resting positions of the two level texts. UpdateGui resets every element, fills
 * in the level and picture, and starts the PlayAnim coroutine. PlayAnim tweens the elements in
 * stages and ends in ExitAnim, which hides the popup and raises EvAnimEnded.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Collections;
using System;
using MELLENIA.GUI;
using MELLENIA.Gameplay;
using MELLENIA.Cache;
using DG.Tweening;
using MELLENIA.Utils;

public class LevelUpPopupView : MELLENIA.GUI.GuiBaseView
{
	// Animation Container Components
	private struct ImageComp
    {
        public UnityEngine.UI.Image image;
        public RectTransform transform;
    }

    /// <summary>
    /// Pairs a text's CanvasGroup, used for fading, with its RectTransform, used for scale and
    /// position.
    /// </summary>
    private struct TextComp
    {
        public CanvasGroup CG;
        public RectTransform transform;
    }

    #region Member Variables

    private UIContainer animation;
    private UIImage _corona, _flash, _levelProg, _levelCircle, _winCut1, _winCut2, _playerImage;
    private UITextbox _levelNumber, _levelText, _title;
    private UIElement levelUpBurst, levelUpPerson, flareLevelUP, levelUpSun;

    private RawImage PlayerImage;
    private Image LevelCircle, WinCut1, WinCut2;
    private ImageComp Corona, Flash, LevelProgress;
    private TextComp Level, LevelText, Title;
    private CanvasGroup AnimCG;
    private Vector2 LevelPos, LevelTextPos;
    #endregion

    #region Public Events

    public event Action EvAnimEnded;

    #endregion

    #region Overridden Methods

    public override void OnInit() {
        container = GetComponent<UIContainer>();

        container.Initialise();

        animation = container.GetContainer("Anim");
        _corona = animation.GetElement<UIImage>("Corona");
        _flash = animation.GetElement<UIImage>("flash");
        _levelCircle = animation.GetElement<UIImage>("LevelCircle");
        _playerImage = animation.GetElement<UIImage>("PlayerImage");
        _winCut1 = animation.GetElement<UIImage>("WinCut1");
        _winCut2 = animation.GetElement<UIImage>("WinCut2");
        _levelProg = animation.GetElement<UIImage>("LevelProgress");
        _levelNumber = animation.GetElement<UITextbox>("Level");
        _levelText = animation.GetElement<UITextbox>("LevelText");
        _title = animation.GetElement<UITextbox>("LevelUpTitle");
        flareLevelUP = animation.GetElement<UIElement>("Flare");
        levelUpBurst = animation.GetElement<UIElement>("Burst");
        levelUpPerson = animation.GetElement<UIElement>("LevelUpPerson");
        levelUpSun = animation.GetElement<UIElement>("LevelUpSun");
        InitAnim();
    }

    private void InitAnim() {
        AnimCG = animation.GetComponent<CanvasGroup>();
        Corona.image = _corona.GetComponent<UnityEngine.UI.Image>();
        Corona.transform = _corona.GetComponent<RectTransform>();
        Flash.image = _flash.GetComponent<UnityEngine.UI.Image>();
        Flash.transform = _flash.GetComponent<RectTransform>();
        LevelProgress.image = _levelProg.GetComponent<UnityEngine.UI.Image>();
        LevelProgress.transform = _levelProg.GetComponent<RectTransform>();
        LevelCircle = _levelCircle.GetComponent<Image>();
        PlayerImage = _playerImage.GetComponent<RawImage>();
        WinCut1 = _winCut1.GetComponent<Image>();
        WinCut2 = _winCut2.GetComponent<Image>();
        LevelText.CG = _levelText.GetComponent<CanvasGroup>();
        LevelText.transform = _levelText.GetComponent<RectTransform>();
        // These anchored positions are where the level texts come to rest. resetAnim lifts the
        // texts 350 units above them and PlayAnim tweens them back, so the positions are read here
        // in OnInit, before any reset moves them.
        LevelTextPos = LevelText.transform.anchoredPosition;
        Level.CG = _levelNumber.GetComponent<CanvasGroup>();
        Level.transform = _levelNumber.GetComponent<RectTransform>();
        LevelPos = Level.transform.anchoredPosition;
        Title.CG = _title.GetComponent<CanvasGroup>();
        Title.transform = _title.GetComponent<RectTransform>();
    }

    public override void UpdateGui(Dictionary<string, object> param = null)
    {
        // Resetting first lets a repeated level-up start from the hidden, enlarged state rather
        // than from where the previous run ended.
        resetAnim();

        // param must not be null here. The XPCount value is converted to a level number by
        // XPManager before display.
        if (param.ContainsKey("XPCount")) {
            int XPCount = (int)param["XPCount"];
            _levelNumber.SetText(XPManager.Instance.GetLevel(XPCount).ToString());
        }

        // profile picture
        if (param.ContainsKey("playerData"))
        {
            PlayerData player = param["playerData"] as PlayerData;

            // A picture name that is empty or equals the default picture's name gets the default
            // picture directly. Any other name is loaded asynchronously and applied through the
            // image's callback when ready.
            if (!string.IsNullOrEmpty(player.profilePicture) && player.profilePicture != UnitySingleton<GUILinks>.Instance.DefaultProfilePicture.name)
            {
                MELLENIAContentProvider.Instance.LoadPlayerIcon(player, _playerImage.SetImageCallback);
            }
            else
            {
                _playerImage.SetImage(UnitySingleton<GUILinks>.Instance.DefaultProfilePicture);
            }
        }

        StartCoroutine(PlayAnim());
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.KeypadEnter)) {
            StartCoroutine(PlayAnim());
        }
    }

    public override void ShowGui(Dictionary<string, object> param = null)
    {
        if (container == null) {
            gameObject.SetActive(true);
            return;
        }

        container.Show();

        // Showing only puts the elements into their hidden starting state; the animation itself is
        // started by UpdateGui.
        resetAnim();
    }

    public override void HideGui()
    {
        if (container == null) {
            gameObject.SetActive(false);
            return;
        }

        container.Hide();
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Puts every animated element into its pre-animation state. The group's alpha returns to 1
    /// because PlayAnim ends by fading it to 0, and a later run would otherwise stay invisible.
    /// Zero-duration tweens set the circle's alpha to 0 and the title and level texts to scale 3,
    /// from which PlayAnim shrinks them to 1.
    /// </summary>
    private void resetAnim() {
        Color solidCol = new Color(1, 1, 1, 1);
        Color hiddenCol = new Color(1, 1, 1, 0);

        AnimCG.alpha = 1;
        WinCut1.fillAmount = 0;
        WinCut1.color = solidCol;
        WinCut2.fillAmount = 0;
        WinCut2.color = solidCol;
        LevelProgress.image.fillAmount = 0;
        LevelCircle.DOFade(0, 0);
        Corona.image.color = hiddenCol;
        Flash.image.color = hiddenCol;
        PlayerImage.color = hiddenCol;
        Title.transform.DOScale(3, 0);
        Title.CG.alpha = 0;
        LevelText.CG.alpha = 0;
        LevelText.transform.DOScale(3, 0);
        LevelText.transform.anchoredPosition = new Vector2(LevelTextPos.x, LevelTextPos.y + 350);
        Level.CG.alpha = 0;
        Level.transform.DOScale(3, 0);
        Level.transform.anchoredPosition = new Vector2(LevelPos.x, LevelPos.y + 350);
        levelUpBurst.Hide();
        levelUpPerson.Hide();
        flareLevelUP.Hide();
        levelUpSun.Hide();
    }

    /// <summary>
    /// Runs the stages on a fixed clock, with each tween continuing while the next wait elapses. At
    /// 0.5 s the cuts fill and the title fades in over 1 s. At 1.333 s the flash and picture turn
    /// solid. At 1.5 s the burst and person appear and the progress fill starts. At 1.667 s the
    /// corona and first sound start. At 3.25 s the level texts drop in, and at 3.584 s the flare
    /// and sun appear. At 5.584 s the group fades out, and ExitAnim runs at 6.584 s.
    /// </summary>
    private IEnumerator PlayAnim() {
        const float tWinStars = 0.5f, tTrans = 1f, tCircles = 0.833f, tWhiteOut = 0.167f, tFlash = 0.267f, tPlayerin = 3.5f;
        const float tCorona = 0.917f, tBurst = 0.083f, tLevelIn = 0.583f;
        const float tLevelPop = 0.25f, tLevelTextPop = 0.45f, tSFX = 0.083f, tEnd = 2f;
        Color solidCol = new Color(1, 1, 1, 1);
        Color hiddenCol = new Color(1, 1, 1, 0);

        yield return new WaitForSeconds(tWinStars);
        WinCut1.DOFillAmount(0.5f, tTrans);
        WinCut2.DOFillAmount(0.5f, tTrans);
        Title.CG.DOFade(1, tTrans);
        Title.transform.DOScale(1, tTrans);
        yield return new WaitForSeconds(tCircles);
        Flash.image.DOColor(solidCol, tWhiteOut);
        PlayerImage.DOColor(solidCol, tWhiteOut);
        yield return new WaitForSeconds(tWhiteOut);
        levelUpBurst.Show();
        levelUpPerson.Show();
        LevelProgress.image.DOFillAmount(1.0f, 2.0f);
        Flash.image.DOColor(hiddenCol, tFlash);
        PlayerImage.DOColor(new Color(1f, 1f, 1f, 0.896f), tPlayerin);
        yield return new WaitForSeconds(tWhiteOut);
        
        // The corona fades to partial opacity over 1.767 s, snaps to full in 0.067 s, then settles
        // at partial opacity over 1.5 s. That is 3.334 s in total, running on while the later
        // steps follow.
        Sequence CoronaSequence = DOTween.Sequence();
        CoronaSequence.Append(Corona.image.DOColor(new Color(1, 1, 1, 0.6017398f), 1.767f));
        CoronaSequence.Append(Corona.image.DOColor(solidCol, 0.067f));
        CoronaSequence.Append(Corona.image.DOColor(new Color(1, 1, 1, 0.7843137f), 1.5f));
        CoronaSequence.Play();
        UnitySingleton<SoundEffectController>.Instance.PlaySFX(SoundEffectController.SoundEffects.logoAnimation, 1.0f);
        yield return new WaitForSeconds(tCorona);

        levelUpBurst.Hide();
        yield return new WaitForSeconds(tBurst);
        levelUpPerson.Hide();
        yield return new WaitForSeconds(tLevelIn);
        // The number and its label come down 350 units from their raised start, shrink from scale
        // 3 to 1 and fade in. The label takes 0.45 s against the number's 0.25 s.
        Level.transform.DOScale(1.0f, tLevelPop);
        Level.transform.DOAnchorPosY(LevelPos.y, tLevelPop);
        Level.CG.DOFade(1.0f, tLevelPop);
        LevelText.transform.DOScale(1.0f, tLevelTextPop);
        LevelText.transform.DOAnchorPosY(LevelTextPos.y, tLevelTextPop);
        LevelText.CG.DOFade(1.0f, tLevelTextPop);
        UnitySingleton<SoundEffectController>.Instance.PlaySFX(SoundEffectController.SoundEffects.gameplayStarLevel3, 1.0f);
        yield return new WaitForSeconds(tWhiteOut);
        LevelCircle.DOFade(0.85882f, tSFX);
        WinCut1.DOColor(new Color(0.9777f, 0.50094f, 1), tSFX);
        WinCut2.DOColor(new Color(0.9777f, 0.50094f, 1), tSFX);
        yield return new WaitForSeconds(tWhiteOut);
        flareLevelUP.Show();
        levelUpSun.Show();
        yield return new WaitForSeconds(tEnd);

        AnimCG.DOFade(0, tTrans);
        yield return new WaitForSeconds(tTrans);
        ExitAnim();
    }

    private void ExitAnim() {
        // The popup is hidden before EvAnimEnded fires, so subscribers find it already closed.
        GUISystem.Instance.HidePopup("LevelUpPopup");

        if (EvAnimEnded != null) {
            EvAnimEnded();
        }
    }

    #endregion
}
