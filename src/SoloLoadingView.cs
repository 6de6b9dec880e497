/*
 * Loading screen for a solo game: a progress bar eases toward a target set through
 * UpdateLoadingTracks, a back button fades in late, and Load321 plays a countdown before moving
 * on. The expected order is OnInit, then ShowGui to zero the bar and make the back button
 * transparent, then UpdateGui to store player data and quiz count and start the loading sounds.
 * After that come repeated UpdateLoadingTracks calls, and finally Load321 run as a coroutine.
 * During the tutorial, except at the ForcePlay step, Load321 advances the tutorial instead of
 * opening the game view.
 */
using MELLENIA.Gameplay;
using MELLENIA.GUI;
using MELLENIA.Utils;
using DG.Tweening;
using DG.Tweening.Core;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Slider = UnityEngine.UI.Slider;

public class SoloLoadingView : MELLENIA.GUI.GuiBaseView
{
    private UIContainer CountdownContainer;
    private UIContainer logoContainer;
    private UIContainer LoadingBarContainer;
    private Slider LoadingBar;
    /// <summary>
    /// Fraction of tracks loaded, normally 0 to 1; Update moves the visible bar toward it.
    /// </summary>
    private float targetProgress;
    private UITextbox TutorialText;
    private UIButton BackButton;

    public System.Action EvBackButtonPressed;

    public GameplayPlayersPanelData playerdata;

    /// <summary>
    /// Divisor for progress; it is 10 when UpdateGui gets no quizCount entry.
    /// </summary>
    public float quizCount;

    public SoloLoadingView()
    {
    }

    public override void OnInit ()
	{
        container = GetComponent<UIContainer>();
        container.Initialise();

        logoContainer = container.GetContainer("LOGO");
        LoadingBarContainer = container.GetContainer("LOADING-BAR");
        UIElement loadingBarSlider = LoadingBarContainer.GetElement("LoadingBarSlider");
        LoadingBar = loadingBarSlider.GetComponent<Slider>();

        CountdownContainer = container.GetContainer("COUNTDOWN-AREA");
        TutorialText = container.GetElement<UITextbox>("TutorialText");
        BackButton = container.GetElement<UIButton>("BackButton");

        BackButton.AddListener(() =>
        {
            if (EvBackButtonPressed != null)
            {
                EvBackButtonPressed();
            }
        });
    }

    public override void ShowGui(Dictionary<string, object> param = null)
    {
        if (container == null)
        {
            gameObject.SetActive(true);
            return;
        }

        if (TutorialManager.Instance.IsTutorialActive && !TutorialManager.Instance.IsCurrentStep(TutorialStep.ForcePlay))
        {
            TutorialText.Show();
        }
        else
        {
            TutorialText.Hide();
        }

        BackButton.Show();
        // The button stays active but transparent; ShowBackButton later fades its CanvasGroup to
        // full alpha.
        BackButton.GetComponent<CanvasGroup>().alpha = 0f;

        LoadingBar.value = 0;
        container.Show();
    }

    public override void HideGui()
    {
        if (container == null)
        {
            gameObject.SetActive(false);
            return;
        }

        SoundEffectController.Instance.StopSFX();
        SoundEffectController.Instance.StopLoop(SoundEffectController.Loops.LoadingLoop);

        StopCoroutine(ShowBackButton());
        container.Hide();
    }

    public override void UpdateGui (Dictionary<string, object> param = null)
	{
        if (!TutorialManager.Instance.IsTutorialActive)
        {
            // Outside the tutorial the back button appears after the delay in ShowBackButton;
            // during the tutorial it stays transparent.
            StartCoroutine(ShowBackButton());
        }

        playerdata = (GameplayPlayersPanelData)param["playerData"];

        if (param != null && param.ContainsKey("quizCount"))
        {
            quizCount = (float)param["quizCount"];
        }
        else
        {
            quizCount = 10;
        }

        SoundEffectController.Instance.PlaySFX(SoundEffectController.SoundEffects.loadingInSound, 0.7f);
        SoundEffectController.Instance.PlayLoop(SoundEffectController.Loops.LoadingLoop, 0.7f);
    }

    public void Update()
    {
        // Each frame closes 30% of the remaining gap, so moving from 0 toward 0.3 the bar reads
        // 0.09, then about 0.153; the speed depends on frame rate.
        LoadingBar.value = Mathf.Lerp(LoadingBar.value, targetProgress, 0.3f);
    }

    public void UpdateLoadingTracks(int loaded)
    {
        // quizCount is a float, so this is not integer division: 3 loaded of 10 gives 0.3.
        targetProgress = (loaded /  quizCount);
    }

    IEnumerator ShowBackButton()
    {
        // Ten seconds of waiting, then a three-second fade.
        yield return new WaitForSeconds(10f);
        BackButton.GetComponent<CanvasGroup>().DOFade(1f, 3f);
    }

    public IEnumerator Load321()
    {
        StopCoroutine(ShowBackButton());
        BackButton.Hide();
        SoundEffectController.Instance.StopSFX();
        SoundEffectController.Instance.StopLoop(SoundEffectController.Loops.LoadingLoop);

        LoadingBarContainer.Hide();
        logoContainer.Hide();
 
        CountdownContainer.Show();
   
        SoundEffectController.Instance.PlaySFX(SoundEffectController.SoundEffects.screenEntrance, 1);
        // The countdown sound starts half a second after the entrance sound, and the screen holds
        // five more seconds, 5.5 seconds in all.
        yield return new WaitForSeconds(0.5f);
        SoundEffectController.Instance.PlaySFX(SoundEffectController.SoundEffects.gameplayCountdown, 1);
        yield return new WaitForSeconds(5f);

        if (TutorialManager.Instance.IsTutorialActive && !TutorialManager.Instance.IsCurrentStep(TutorialStep.ForcePlay))
        {
            // Both branches restore the logo and bar and zero the progress, so the view is ready
            // for the next load.
            TutorialManager.Instance.RunNextStep(true);
            LoadingBarContainer.Show();
            logoContainer.Show();
            LoadingBar.value = 0;
            targetProgress = 0;
            CountdownContainer.Hide();
        }
        else
        {
            Dictionary<string, object> param = new Dictionary<string, object>();

            param.Add("playerData", playerdata);
            // The game view receives the player data stored by UpdateGui and the current game's
            // quiz count.
            param.Add("quizCount", Singleton<GameplayModule>.Instance.CurrentGame.Quizes.Count);
            GUISystem.Instance.Navigate("GameView", param);
            
            GameplayModule.Instance.EnablePlaytrackFromGUI(true);

            LoadingBarContainer.Show();
            logoContainer.Show();
            LoadingBar.value = 0;

            targetProgress = 0;

            CountdownContainer.Hide();
        }

    }
}
