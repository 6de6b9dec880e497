/*
 * Runs the screen shown while a real-time battle loads. OnInit looks up the child containers and
 * elements once, by name. ShowGui resets the names, pictures and progress bar to defaults and
 * leaves the back button in place but transparent. UpdateGui fills in the real player data, starts
 * the loading sounds and schedules the back button's fade-in. UpdateLoadingTracks sets a target
 * that Update eases the slider toward every frame. Load321 is a coroutine the caller must start:
 * it swaps the bar for the countdown area, restores and zeroes the bar, then raises
 * Ev321AnimFinished.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class RTBattleLoadingView : MELLENIA.GUI.GuiBaseView
{
    const string Player1Default = "Player 1";
    const string Player2Default = "Player 2";
    
    /// <summary>
    /// Holds one side's area container with its name box and picture, so the player and the
    /// opponent are set up the same way.
    /// </summary>
    struct PlayerArea
    {
        public UIContainer container;
        public UITextbox PlayerName;
        public UIImage ProfilePicture;
    }

    PlayerArea Player;
    PlayerArea Opponent;
    UIContainer CountdownContainer;
    UIContainer LoadingBarContainer;
    UIContainer VsImageCont;
    Slider LoadingBar;
    /// <summary>
    /// Fraction the slider eases toward. UpdateLoadingTracks sets it and Load321 resets it to zero.
    /// </summary>
    float targetProgress = 0f;

    UIButton BackButton;
    public System.Action EvBackButtonPressed;
    /// <summary>
    /// Load321 raises this with null, so the int? payload is never filled in this class.
    /// </summary>
    public System.Action<int?> Ev321AnimFinished;

    bool introPlaying;
    bool introFinished = false;

    /// <summary>
    /// Must run before ShowGui's container branch, because that branch dereferences every field
    /// assigned here.
    /// </summary>
    public override void OnInit()
    {
        container = GetComponent<UIContainer>();
        container.Initialise();

        Player.container            = container.GetContainer("Player Area");
        Player.PlayerName           = Player.container.GetElement<UITextbox>("PlayerName");
        Player.ProfilePicture       = Player.container.GetElement<UIImage>("PlayerProfile");

        Opponent.container          = container.GetContainer("Opponent Area");
        Opponent.PlayerName         = Opponent.container.GetElement<UITextbox>("PlayerName");
        Opponent.ProfilePicture     = Opponent.container.GetElement<UIImage>("PlayerProfile");

        LoadingBarContainer         = container.GetContainer("LOADING-BAR");
        UIElement LoadingBarElement = LoadingBarContainer.GetElement("LoadingBarSlider");
        LoadingBar                  = LoadingBarElement.GetComponent<Slider>();

        CountdownContainer          = container.GetContainer("COUNTDOWN-AREA");

        VsImageCont                 = container.GetContainer("VSImage");

        BackButton                  = container.GetElement<UIButton>("BackButton");
        // The subscriber check happens at press time, so handlers attached after OnInit still
        // receive the event.
        BackButton.AddListener(() =>
        {
            if(EvBackButtonPressed != null)
            {
                EvBackButtonPressed();
            }
        });
    }

    public override void ShowGui(Dictionary<string, object> param = null)
    {
        // With no container the view only toggles its GameObject and skips resetting any fields.
        if (container == null)
        {
            gameObject.SetActive(true);
        } 
        else
        {
            container.Show();

            // Placeholder names and the default picture stop data from a previous battle showing
            // before UpdateGui arrives.
            Player.PlayerName.SetText(Player1Default);
            Player.ProfilePicture.SetImage(MELLENIA.Utils.UnitySingleton<MELLENIA.GUI.GUILinks>.Instance.DefaultProfilePicture);
            Opponent.PlayerName.SetText(Player2Default);
            Opponent.ProfilePicture.SetImage(MELLENIA.Utils.UnitySingleton<MELLENIA.GUI.GUILinks>.Instance.DefaultProfilePicture);

            VsImageCont.Show();

            LoadingBar.value = 0.0f;

            BackButton.Show();
            // The button is active but fully transparent until ShowBackButton fades it in.
            BackButton.GetComponent<CanvasGroup>().alpha = 0;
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
            // Stops the one-shot sound and the loading loop that UpdateGui started.
            MELLENIA.Utils.UnitySingleton<SoundEffectController>.Instance.StopSFX();
            MELLENIA.Utils.UnitySingleton<SoundEffectController>.Instance.StopLoop(SoundEffectController.Loops.LoadingLoop);
            container.Hide();
        }
    }

    /// <summary>
    /// Waits 10 seconds, then fades over 3 seconds, so the button is fully opaque about 13 seconds
    /// after UpdateGui.
    /// </summary>
    IEnumerator ShowBackButton()
    {
        yield return new WaitForSeconds(10f);
        BackButton.GetComponent<CanvasGroup>().DOFade(1f,3f);
    }

    public override void UpdateGui(Dictionary<string, object> param = null)
    {
        // Each UpdateGui call starts another one of these coroutines, and earlier ones are not
        // stopped.
        StartCoroutine(ShowBackButton());

        if (param != null && param.ContainsKey("playerData"))
        {
            var playersData = (MELLENIA.GUI.GameplayPlayersPanelData)param["playerData"];
            
            Player.PlayerName.SetText(playersData.playerOneName); 
            // A remote icon is loaded only when the picture id is non-null, non-empty and differs
            // from the default sprite's name. Otherwise the default sprite is set directly.
            if(playersData.playerOneProfilePicture != null && playersData.playerOneProfilePicture != string.Empty && playersData.playerOneProfilePicture != MELLENIA.Utils.UnitySingleton<MELLENIA.GUI.GUILinks>.Instance.DefaultProfilePicture.name)
            {
                MELLENIA.Cache.MELLENIAContentProvider.Instance.LoadPlayerIcon(playersData.GetPlayerOneData(), Player.ProfilePicture.SetImageCallback);
            }
            else
            {
                Player.ProfilePicture.SetImage(MELLENIA.Utils.UnitySingleton<MELLENIA.GUI.GUILinks>.Instance.DefaultProfilePicture);
            }

            // When this flag is set, the opponent's name and icon are fixed, and the playerTwo
            // name and picture fields are ignored.
            if(playersData.playerTwoIsMoozzo)
            {
                Opponent.PlayerName.SetText("Moozzo");
                MELLENIA.Cache.MELLENIAContentProvider.Instance.LoadPlayerIcon(MELLENIA.Gameplay.PlayerData.Moozzo, Opponent.ProfilePicture.SetImageCallback);
            }
            else
            {
                Opponent.PlayerName.SetText(playersData.playerTwoName);
                if(playersData.playerTwoProfilePicture != null && playersData.playerTwoProfilePicture != string.Empty && playersData.playerTwoProfilePicture != MELLENIA.Utils.UnitySingleton<MELLENIA.GUI.GUILinks>.Instance.DefaultProfilePicture.name)
                {
                    MELLENIA.Cache.MELLENIAContentProvider.Instance.LoadPlayerIcon(playersData.GetPlayerTwoData(), Opponent.ProfilePicture.SetImageCallback);
                }
                else
                {
                    Opponent.ProfilePicture.SetImage(MELLENIA.Utils.UnitySingleton<MELLENIA.GUI.GUILinks>.Instance.DefaultProfilePicture);
                }
            }
        }

        MELLENIA.Utils.UnitySingleton<SoundEffectController>.Instance.PlaySFX(SoundEffectController.SoundEffects.loadingInSound, 0.7f);
        MELLENIA.Utils.UnitySingleton<SoundEffectController>.Instance.PlayLoop(SoundEffectController.Loops.LoadingLoop, 0.7f);
    }

    public void Update()
    {
        // Moves 30% of the remaining gap each frame. From 0 toward 1 the value goes 0.3, 0.51,
        // 0.657 and so on, so the speed depends on frame rate.
        LoadingBar.value = Mathf.Lerp(LoadingBar.value, targetProgress, 0.3f);
    }

    public void UpdateLoadingTracks(int loaded)
    {
        // Ten loaded tracks map to a full bar. For example, 4 loaded gives a target of 0.4.
        targetProgress = ((float)loaded) / 10f;
    }

    public IEnumerator Load321()
    {
        LoadingBarContainer.Hide();
        CountdownContainer.Show();
        // The countdown area stays visible for a fixed 8.5 seconds.
        yield return new WaitForSeconds(8.5f);
        LoadingBarContainer.Show();
        // Both the value and the target are zeroed; zeroing only the value would let Update ease
        // the bar back toward the old target.
        LoadingBar.value = 0f;
        targetProgress = 0f;
        CountdownContainer.Hide();
        
        if(Ev321AnimFinished != null){ Ev321AnimFinished(null); }
    }
}
