/*
 * Drives the pre-battle loading screen. OnInit looks up every container and element by child name,
 * and ShowGui resets the pack art, VS image, countdown, back button and progress bar to their
 * start state. UpdateGui fills the player and opponent areas from its parameters, then starts the
 * loading sounds, the delayed back-button fade and the Intro coroutine. UpdateLoadingTracks sets a
 * target that Update eases the slider toward each frame. Load321, started by the caller, waits on
 * the introFinished flag that Intro sets, then runs the countdown and raises Ev321AnimFinished.
 * OnInit must run before the rest, since every other method uses the references it caches.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class BattleLoadingView : MELLENIA.GUI.GuiBaseView
{
    #region Loading Bar
    /// <summary>
    /// Unity Slider found inside the LOADING-BAR container. Update moves it toward targetProgress
    /// each frame, while ShowGui and Load321 snap it straight to 0.
    /// </summary>
    private Slider LoadingBar;
    public void Update()
    {
        // Moves 30% of the remaining gap each frame instead of jumping. From 0 toward a target of
        // 0.4, the value goes 0.12, then 0.204, then about 0.263, getting closer each frame
        // without landing exactly on the target.
        LoadingBar.value = Mathf.Lerp(LoadingBar.value, targetProgress, 0.3f);
    }

    /// <summary>
    /// Maps a count of loaded tracks onto the 0 to 1 range by dividing by ten. 4 loaded gives 0.4
    /// and 10 gives 1.0. The division is done in float, so 4 gives 0.4 rather than 0.
    /// </summary>
    public void UpdateLoadingTracks(int loaded)
    {
        targetProgress = (float)loaded / 10.0f;
    }

    /// <summary>
    /// Target for the slider. Load321 resets it to 0 at the end of the countdown.
    /// </summary>
    private float targetProgress;
    #endregion

    #region Back Button
    /// <summary>
    /// ShowGui makes it visible at zero alpha and ShowBackButton fades it in. Its click goes out
    /// through EvBackButtonPressed.
    /// </summary>
    private UIButton BackButton;
    /// <summary>
    /// Handle of the latest ShowBackButton run. HideGui and Load321 use it to cancel a pending
    /// fade-in.
    /// </summary>
    private Coroutine showBackButtonRoutine;
    #endregion

    /// <summary>
    /// Raised by the back button's listener only when a handler is attached.
    /// </summary>
    public System.Action EvBackButtonPressed;
    /// <summary>
    /// Raised as the last step of Load321, after the countdown and after the layout is restored.
    /// </summary>
    public System.Action Ev321AnimFinished;

    /// <summary>
    /// Each later method relies on these cached references, so the child names used here have to
    /// match the view's hierarchy.
    /// </summary>
    public override void OnInit()
    {
        container = GetComponent<UIContainer>();

        container.Initialise();

        // Player and Opponent are struct fields, so assigning their members writes into the stored
        // values directly. Both areas use the same child names inside different containers.
        Player.container = container.GetContainer("Player Area");
        Player.PlayerName = Player.container.GetElement<UITextbox>("PlayerName");
        Player.ProfilePicture = Player.container.GetElement<UIImage>("PlayerProfile");
        Player.challengesPlayedVal = Player.container.GetElement<UITextbox>("BattlesPlayedValue");
        Player.challengesWonVal = Player.container.GetElement<UITextbox>("BattlesWonValue");
        Player.LevelText = Player.container.GetElement<UITextbox>("LevelText");

        Opponent.container = container.GetContainer("Opponent Area");
        Opponent.PlayerName = Opponent.container.GetElement<UITextbox>("PlayerName");
        Opponent.ProfilePicture = Opponent.container.GetElement<UIImage>("PlayerProfile");
        Opponent.challengesPlayedVal = Opponent.container.GetElement<UITextbox>("BattlesPlayedValue");
        Opponent.challengesWonVal = Opponent.container.GetElement<UITextbox>("BattlesWonValue");
        Opponent.LevelText = Opponent.container.GetElement<UITextbox>("LevelText");

        LoadingBarContainer = container.GetContainer("LOADING-BAR");
        var slider = LoadingBarContainer.GetElement("LoadingBarSlider");
        // The looked-up element is a UI wrapper, and the Unity Slider component on the same object
        // is what gets its value set.
        LoadingBar = slider.GetComponent<Slider>();

        CountdownContainer = container.GetContainer("COUNTDOWN-AREA");

        VsImageCont = container.GetContainer("VSImage");
        packImageCont = container.GetContainer("PackBG");
        packIMG = packImageCont.GetElement<UIImage>("PackImage");
        // Intro fades this CanvasGroup's alpha in and out, and ShowGui first sets it to 0.
        PackCG = packImageCont.GetComponent<CanvasGroup>();

        BackButton = container.GetElement<UIButton>("BackButton");
        BackButton.AddListener(() =>
        {
            if (!(EvBackButtonPressed is null)) EvBackButtonPressed();
        });
    }

    public override void ShowGui(Dictionary<string, object> param = null)
    {
        // Until OnInit has filled container, the view can only switch its GameObject on.
        if (container == null)
        {
            gameObject.SetActive(true);
            return;
        }

        // Clearing both flags lets UpdateGui start a new Intro, and makes a waiting Load321 hold
        // until that intro finishes.
        introFinished = false;
        introPlaying = false;
        packImageCont.Show();
        VsImageCont.Hide();
        CountdownContainer.Hide();
        // The pack container is active but invisible until Intro fades it in.
        PackCG.alpha = 0;

        BackButton.Show();
        // The button is active but transparent until ShowBackButton fades it in.
        BackButton.GetComponent<CanvasGroup>().alpha = 0;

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

        // Stops the entrance sound and the loading loop that UpdateGui started.
        MELLENIA.Utils.UnitySingleton<SoundEffectController>.Instance.StopSFX();
        MELLENIA.Utils.UnitySingleton<SoundEffectController>.Instance.StopLoop(SoundEffectController.Loops.LoadingLoop);

        // Cancels the pending back-button fade if UpdateGui started one.
        if (showBackButtonRoutine != null) StopCoroutine(showBackButtonRoutine);
        StopCoroutine(Load321());

        container.Hide();
    }

    public override void UpdateGui(Dictionary<string, object> param = null)
    {
        // Each call starts a new 10-second back-button timer and keeps only the newest handle.
        showBackButtonRoutine = StartCoroutine(ShowBackButton());

        if (param != null)
        {
            if (param.ContainsKey("playerData"))
            {
                // A direct cast, so an entry of another type throws instead of giving null.
                MELLENIA.GUI.GameplayPlayersPanelData data =
                    (MELLENIA.GUI.GameplayPlayersPanelData) param["playerData"];

                // The local player's area is filled from PlayerProfile and XPManager. The passed
                // data is only read for the opponent.
                Player.PlayerName.SetText(MELLENIA.PlayerProfile.PlayerProfile.Instance.DisplayName);
                Player.challengesPlayedVal.SetText(MELLENIA.PlayerProfile.PlayerProfile.Instance.Statisctics
                    .totalH2HGamesCount.ToString());
                Player.challengesWonVal.SetText(MELLENIA.PlayerProfile.PlayerProfile.Instance.Statisctics
                    .totalH2HWonGamesCount.ToString());
                Player.LevelText.SetText(XPManager.Instance
                    .GetLevel(MELLENIA.PlayerProfile.PlayerProfile.Instance.XP).ToString());
                // A custom picture is loaded asynchronously only when the profile names one that
                // is non-empty and differs from the default picture's name. Otherwise the default
                // sprite is set at once.
                if (MELLENIA.PlayerProfile.PlayerProfile.Instance.ProfilePicture != null &&
                    MELLENIA.PlayerProfile.PlayerProfile.Instance.ProfilePicture != string.Empty &&
                    MELLENIA.PlayerProfile.PlayerProfile.Instance.ProfilePicture !=
                    MELLENIA.Utils.UnitySingleton<MELLENIA.GUI.GUILinks>.Instance.DefaultProfilePicture.name)
                {
                    MELLENIA.Cache.MELLENIAContentProvider.Instance.LoadPlayerIcon(
                        MELLENIA.PlayerProfile.PlayerProfile.Instance.GetPlayerData(),
                        Player.ProfilePicture.SetImageCallback);
                }
                else
                {
                    Player.ProfilePicture.SetImage(MELLENIA.Utils.UnitySingleton<MELLENIA.GUI.GUILinks>.Instance
                        .DefaultProfilePicture);
                }

                // With playerTwoIsMoozzo set, the opponent's name, level and icon come from the
                // fixed PlayerData.Moozzo record, and the stats textboxes are left as they were.
                if (data.playerTwoIsMoozzo)
                {
                    Opponent.PlayerName.SetText("Moozzo");
                    Opponent.LevelText.SetText(XPManager.Instance.GetLevel(MELLENIA.Gameplay.PlayerData.Moozzo.totalXP)
                        .ToString());
                    MELLENIA.Cache.MELLENIAContentProvider.Instance.LoadPlayerIcon(MELLENIA.Gameplay.PlayerData.Moozzo,
                        Opponent.ProfilePicture.SetImageCallback);
                }
                else
                {
                    // A null or empty name falls back to the label Opponent.
                    if (string.IsNullOrEmpty(data.playerTwoName))
                        Opponent.PlayerName.SetText("Opponent");
                    else
                        Opponent.PlayerName.SetText(data.playerTwoName);

                    if (data.playerTwoProfilePicture != null && data.playerTwoProfilePicture != string.Empty &&
                        data.playerTwoProfilePicture != MELLENIA.Utils.UnitySingleton<MELLENIA.GUI.GUILinks>
                            .Instance.DefaultProfilePicture.name)
                    {
                        MELLENIA.Cache.MELLENIAContentProvider.Instance.LoadPlayerIcon(data.GetPlayerTwoData(),
                            Opponent.ProfilePicture.SetImageCallback);
                    }
                    else
                    {
                        Opponent.ProfilePicture.SetImage(MELLENIA.Utils.UnitySingleton<MELLENIA.GUI.GUILinks>.Instance
                            .DefaultProfilePicture);
                    }
                }

                // Looks up the pack art through the current game's bundleId and loads it
                // asynchronously into the image that Intro fades in.
                MELLENIA.Cache.MusicBundle bundle =
                    MELLENIA.Cache.MELLENIAContentProvider.Instance.GetBundle(
                        MELLENIA.Utils.Singleton<MELLENIA.Gameplay.GameplayModule>.Instance.CurrentGame.bundleId);
                MELLENIA.Cache.MELLENIAContentProvider.Instance.LoadTexture(bundle.packArt, packIMG.SetImageCallback);
            }

            // The friend entry adds the opponent's level and head-to-head counts. When playerData
            // is also present, this level replaces the one set above.
            if (param.ContainsKey("friend"))
            {
                var opponent = param["friend"] as MELLENIA.PlayerProfile.ClientData;
                Opponent.LevelText.SetText(XPManager.Instance.GetLevel(opponent.XP).ToString());

                // Missing statistics show N/A in both boxes.
                if (opponent.statisctics != null)
                {
                    Opponent.challengesPlayedVal.SetText(opponent.statisctics.totalH2HGamesCount.ToString());
                    Opponent.challengesWonVal.SetText(opponent.statisctics.totalH2HWonGamesCount.ToString());
                }
                else
                {
                    Opponent.challengesPlayedVal.SetText("N/A");
                    Opponent.challengesWonVal.SetText("N/A");
                }
            }
        }

        // These sounds play until HideGui or Load321 stops them.
        MELLENIA.Utils.UnitySingleton<SoundEffectController>.Instance.PlaySFX(
            SoundEffectController.SoundEffects.loadingInSound, 0.7f);
        MELLENIA.Utils.UnitySingleton<SoundEffectController>.Instance.PlayLoop(SoundEffectController.Loops.LoadingLoop, 0.7f);

        // introPlaying only turns true after Intro's first one-second wait, and ShowGui clears it.
        if (!introPlaying) StartCoroutine(Intro());
    }

    /// <summary>
    /// Waits 10 seconds, then tweens the CanvasGroup alpha to 1 over 3 seconds with DOTween.
    /// Stopping the coroutine during the wait prevents the fade, but StopCoroutine has no effect on
    /// a tween that has already started.
    /// </summary>
    IEnumerator ShowBackButton()
    {
        yield return new WaitForSeconds(10.0f);

        BackButton.GetComponent<CanvasGroup>().DOFade(1.0f, 3.0f);
    }

    /// <summary>
    /// Timeline: after a 1 s wait, the pack fades in over 2 s. At 5 s it starts fading out over 2
    /// s. At 5.6 s the VS image appears while the pack is still fading. At 6.6 s the pack container
    /// hides and introFinished is set, which releases Load321.
    /// </summary>
    public IEnumerator Intro()
    {
        yield return new WaitForSeconds(1.0f);

        introPlaying = true;

        PackCG.DOFade(1.0f, 2.0f);

        yield return new WaitForSeconds(4f);
        PackCG.DOFade(0, 2.0f);
        yield return new WaitForSeconds(0.6f);
        VsImageCont.Show();
        yield return new WaitForSeconds(1f);
        packImageCont.Hide();

        introFinished = true;
    }

    /// <summary>
    /// Polls once per frame until Intro has finished, so the countdown never overlaps the pack and
    /// VS animation.
    /// </summary>
    public IEnumerator Load321()
    {
        while (!introFinished) yield return null;

        // Cancels the pending fade first so it cannot run after the button is hidden.
        if (showBackButtonRoutine != null) StopCoroutine(showBackButtonRoutine);

        BackButton.Hide();

        MELLENIA.Utils.UnitySingleton<SoundEffectController>.Instance.StopSFX();
        MELLENIA.Utils.UnitySingleton<SoundEffectController>.Instance.StopLoop(SoundEffectController.Loops.LoadingLoop);

        // The loading bar and VS image are hidden only for the countdown and are shown again
        // afterwards.
        LoadingBarContainer.Hide();
        VsImageCont.Hide();

        CountdownContainer.Show();
        MELLENIA.Utils.UnitySingleton<SoundEffectController>.Instance.PlaySFX(
            SoundEffectController.SoundEffects.screenEntrance);
        // The countdown sound starts 0.5 s after the entrance sound, and another 5 s pass before
        // the layout is restored: 5.5 s in total after the intro.
        yield return new WaitForSeconds(0.5f);
        MELLENIA.Utils.UnitySingleton<SoundEffectController>.Instance.PlaySFX(
            SoundEffectController.SoundEffects.gameplayCountdown);


        yield return new WaitForSeconds(5.0f);


        LoadingBarContainer.Show();
        VsImageCont.Show();
        // Resetting both the value and the target stops the bar from easing back toward the
        // previous progress.
        LoadingBar.value = 0;
        targetProgress = 0;
        CountdownContainer.Hide();

        Ev321AnimFinished();
    }

    /// <summary>
    /// Widgets for one side of the screen. The same layout serves both the local player and the
    /// opponent.
    /// </summary>
    private struct PlayerArea
    {
        public UIContainer container;

        public UITextbox PlayerName;
        public UITextbox challengesPlayedVal;
        public UITextbox challengesWonVal;
        public UITextbox LevelText;

        public UIImage ProfilePicture;
    }

    private PlayerArea Player;
    private PlayerArea Opponent;

    private UIContainer CountdownContainer;

    private UIContainer LoadingBarContainer;

    private UIContainer VsImageCont;

    private UIContainer packImageCont;
    private UIImage packIMG;
    private CanvasGroup PackCG;

    /// <summary>
    /// introPlaying guards against starting Intro twice, and introFinished is the signal Load321
    /// waits on.
    /// </summary>
    private bool introPlaying;
    private bool introFinished;
}
