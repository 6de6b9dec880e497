/*
 * Runs the first-play tutorial as a linear sequence over TutorialStep, held in a lazily created
 * singleton. InitialiseTutorial uses the saved PlayerProfile tutorial data to decide between
 * starting from the beginning, resuming at PackUnlockedPopup, or marking the tutorial passed.
 * RunStep performs one step's side effects, such as starting the starter pack game, showing
 * popups, navigating views, or granting coins or XP. It then advances NextStep by one enum
 * position, and steps flagged to chain run the following step at once. Steps that do not chain
 * wait for a later RunNextStep(true). The query methods let views such as TopView check progress.
 */
using System;

using System.Collections.Generic;

using MELLENIA.Analytics;

using MELLENIA.Cache;

using MELLENIA.Gameplay;

using MELLENIA.GUI;

using MELLENIA.LocalizationModule;

using MELLENIA.PlayerProfile;

using MELLENIA.Utils;

using UnityEngine;



/// <summary>
/// Member order is the tutorial order. RunStep advances by adding 1 to NextStep and IsAfterNextStep
/// compares values, so inserting or reordering members changes the sequence.
/// </summary>
public enum TutorialStep

{

    StartLoading,

    StartGame,

    WelcomePopup,

    StartPlayingMusic,

    MELLENIAPopup,

    ShowCoinsPopup,

    PackSelect,

    PackLockedPopup,

    PackUnlockedPopup,

    ShowPackInfo,

    ForcePlay,

    PostGameResults,

    ResultsAnswers,

    Complete

}



public class TutorialManager

{

    private static TutorialManager instance;



    /// <summary>
    /// Read only by the PackUnlockedPopup step, which saves it to the profile when it is not empty.
    /// </summary>
    public string TutorialPackChosen;



    /// <summary>
    /// NextStep is the step that RunNextStep will run, and CurrentStep is the last step given to
    /// RunStep. RunStep adds 1 to the old NextStep rather than to its argument, so the two stay in
    /// step only when RunStep is called with NextStep.
    /// </summary>
    private TutorialStep NextStep;

    private TutorialStep CurrentStep;



    /// <summary>
    /// Shared by the StartLoading and StartGame navigations. It is cleared only in
    /// InitialiseTutorial, so the keys those steps add stay in it afterwards.
    /// </summary>
    private Dictionary<string, object> param;

    /// <summary>
    /// popupParams is shared between popups and is not always cleared before Add, so a step that
    /// runs twice can throw on a duplicate key.
    /// </summary>
    private Dictionary<string, object> popupParams;



    /// <summary>
    /// Stored in the profile. A mismatch at InitialiseTutorial restarts the tutorial from
    /// StartLoading.
    /// </summary>
    public const int TutorialVersion = 1;



    private const int tutorialSavePoint = 8;

    public const string TutorialSavePoint = "TutSavePoint";

    public const string BattleTutComplete = "BattleTutComplete";



    private const string starterPackBundle = "01_starter_pack";



    public TutorialManager()

    {

        param = new Dictionary<string, object>();

        popupParams = new Dictionary<string, object>();

    }



    /// <summary>
    /// Created on first access; every caller then shares the same step state and dictionaries.
    /// </summary>
    public static TutorialManager Instance

    {

        get

        {

            if (instance == null)

            {

                instance = new TutorialManager();

            }

            return instance;

        }

    }



    /// <summary>
    /// Held only in memory, so it is false on a fresh instance until InitialiseTutorial or a step
    /// sets it.
    /// </summary>
    public bool IsTutorialActive { get; private set; }



    public bool IsTutorialComplete

    {

        get{ return PlayerProfile.Instance.TutorialData.TutorialCompleted; }

    }



    /// <summary>
    /// Returns true when the tutorial is started or resumed, and false when it is passed. The cases
    /// are checked in order. A different saved version causes a full restart. Otherwise, if the
    /// tutorial is not completed and the checkpoint is not reached, it restarts. If it is not
    /// completed but the checkpoint is reached, it resumes at PackUnlockedPopup. A completed
    /// tutorial goes to PassTutorial.
    /// </summary>
    public bool InitialiseTutorial()

    {

        Debug.Log("Initialise Tutorial...");



        param.Clear();



        if (PlayerProfile.Instance.TutorialData.TutorialVersion != TutorialVersion)

        {

            Debug.Log("Tutorial version doesnt match, Starting New Version of Tutorial!");

            ResetTutorial();

            IsTutorialActive = true;

            PlayerProfile.Instance.SetTutorialVersion(TutorialVersion);

            // Gives one energy to a player with none. StartLoading returns early when
            // HasEnoughEnergyToPlay fails.
            if (PlayerProfile.Instance.EnergyValue == 0)

            {

                PlayerProfile.Instance.AdjustEnergy(1);

            }

            // ResetTutorial left NextStep at StartLoading, so this begins the game load.
            RunNextStep(true);

            return true;

        }

        else if (!PlayerProfile.Instance.TutorialData.TutorialCompleted && !PlayerProfile.Instance.TutorialData.TutorialCheckPointReached)

        {

            Debug.Log("Tutorial not complete and before Return To Main Menu step, restarting tutorial!");

            ResetTutorial();

            IsTutorialActive = true;

            PlayerProfile.Instance.SetTutorialVersion(TutorialVersion);

            if (PlayerProfile.Instance.EnergyValue == 0)

            {

                PlayerProfile.Instance.AdjustEnergy(1);

            }

            RunNextStep(true);

            return true;

        }

        else if (!PlayerProfile.Instance.TutorialData.TutorialCompleted && PlayerProfile.Instance.TutorialData.TutorialCheckPointReached)

        {

            Debug.Log("Tutorial at the 'show pack unlocked' step, start from here!");

            IsTutorialActive = true;

            // NextStep is set before RunStep so that RunStep's increment leaves it at
            // ShowPackInfo.
            NextStep = TutorialStep.PackUnlockedPopup;

            RunStep(NextStep);

            return true;

        }

        else

        {

            Debug.LogWarning("Tutorial skipped both initialisation steps but not complete! Passing tutorial as its likely been played already by the player.");

            PassTutorial();

            return false;

        }

    }



    /// <summary>
    /// A false argument does nothing, which is how RunStep ends a chain. True logs a
    /// tutorialStep_started analytics event named after NextStep and then runs that step.
    /// </summary>
    public void RunNextStep(bool StepComplete)

    {

        if (StepComplete == true)

        {

            Dictionary<string, object> properties = new Dictionary<string, object>();

            properties.Add("Step", NextStep.ToString());

            AnalyticsManager.Instance.TrackEvent(EventsList.tutorialStep_started, properties);

            RunStep(NextStep);

        }

    }



    /// <summary>
    /// Steps that set runNextStep chain into the following step within the same call: StartGame
    /// into WelcomePopup, PackSelect into PackLockedPopup, and ShowPackInfo into ForcePlay. The
    /// early returns inside StartLoading skip the increment below.
    /// </summary>
    public void RunStep(TutorialStep currentStep)

    {

        bool runNextStep = false;



        switch (currentStep)

        {

            case TutorialStep.StartLoading:

                {

                    var bData = PlayerProfile.Instance.GetBoughtBundleData(starterPackBundle);

                    var bundle = MELLENIAContentProvider.Instance.GetBundle(starterPackBundle);



                    // A return here leaves NextStep and CurrentStep unchanged, so a later
                    // RunNextStep(true) tries StartLoading again.
                    if (bData == null || bundle == null || bData.isActive == false)

                    {

                        Debug.LogErrorFormat("Bundle data doesn't exist for ID: {0}", starterPackBundle);

                        return;

                    }



                    if (!PlayerProfile.Instance.HasEnoughEnergyToPlay(bundle))

                    {

                        Debug.LogFormat("Player doesn't have enough energy to play: {0}", starterPackBundle);

                        return;

                    }



                    // Offline play needs cached tracks for level 1's quiz count. Without them a
                    // message view is shown and the step stops.
                    if (!AppModes.Instance.IsOnline)

                    {

                        bool def = false;

                        def = bundle.HaveChachedTracks(bundle.level1.quizCount);

                        if (!def)

                        {

                            Dictionary<string, object> par = new Dictionary<string, object>();



                            par.Add("messageDescOnly", string.Format(Localization.Instance.Get("youAreOfflineNotAllTracksLoaded")));

                            GUISystem.Instance.ShowView("Message", par);

                            return;

                        }

                    }



                    GameplayPlayersPanelData playerData = new GameplayPlayersPanelData();



                    playerData.isSingle = true;

                    playerData.playerOneName = PlayerProfile.Instance.DisplayName;

                    playerData.playerOneDiscs = 0;

                    playerData.playerOneFB = PlayerProfile.Instance.FbId;

                    playerData.playerOneProfilePicture = PlayerProfile.Instance.ProfilePicture;

                    playerData.playerOneStars = 0;

                    // Add requires "playerData" to be absent; InitialiseTutorial clears param
                    // before a run begins.
                    param.Add("playerData", playerData);



                    // The starter bundle is started at level 1 before navigating to the loading
                    // screen, which receives param.
                    GameplayModule.Instance.StartGame(bundle, 1);



                    GUISystem.Instance.Navigate("SoloLoading", param, false, false);

                }

                break;

            case TutorialStep.StartGame:

                {

                    // The same param is reused, so GameView receives both playerData from
                    // StartLoading and a quizCount of 3.
                    param.Add("quizCount", 3);

                    GUISystem.Instance.Navigate("GameView", param, true, true);

                    GUISystem.Instance.UpdateView("GameView", null);



                    runNextStep = true;

                }

                break;

            case TutorialStep.WelcomePopup:

                {

                    // EnablePlaytrackFromGUI is called with false as its first argument around
                    // each popup and with true in StartPlayingMusic, which switches playback off
                    // while a popup is open and back on afterwards.
                    GameplayModule.Instance.EnablePlaytrackFromGUI(false, true);

                    popupParams.Add("Welcome", string.Empty);

                    GUISystem.Instance.ShowPopup("TutorialMessage", popupParams);

                }

                break;

            case TutorialStep.StartPlayingMusic:

                GameplayModule.Instance.EnablePlaytrackFromGUI(true, true);

                break;

            case TutorialStep.MELLENIAPopup:

                {

                    GameplayModule.Instance.EnablePlaytrackFromGUI(false, true);

                    popupParams.Clear();

                    popupParams.Add("Congrats", string.Empty);

                    GUISystem.Instance.ShowPopup("TutorialMessage", popupParams);

                }

                break;

            case TutorialStep.ShowCoinsPopup:

                {

                    GameplayModule.Instance.EnablePlaytrackFromGUI(false, true);

                    // Coins are granted through the profile with a reason string. The Top view and
                    // the reward popup are then shown.
                    PlayerProfile.Instance.AdjustCoins(100, "Tutorial extra Coins for pack");

                    Dictionary<string, object> parameters = new Dictionary<string, object>();

                    parameters.Add("Coins", 300);

                    AnalyticsManager.Instance.TrackEvent(EventsList.tutorial_coin_reward, parameters);

                    // A second pass through this step would throw, because popupParams is not cleared
                    // before this Add.
                    popupParams.Add("ShowTutorialHeader", true);

                    GUISystem.Instance.ShowView("Top", popupParams);

                    GUISystem.Instance.ShowPopup("TutorialCoinRewardPopup", null);

                }

                break;

            case TutorialStep.PackSelect:

            {

                GUISystem.Instance.NavigateAnim("TutorialPackSelectView", null, false, false);

                GUISystem.Instance.UpdateView("Top", popupParams);

                    runNextStep = true;

                }

                break;

            case TutorialStep.PackLockedPopup:

                break;

            case TutorialStep.PackUnlockedPopup:

                    // The bundle is chosen in this order: TutorialPackChosen if it is set, then
                    // the profile's saved bundle, then the starter pack with an error log. After
                    // an app restart the singleton is new and TutorialPackChosen is null, so a
                    // resume uses the saved value.
                    if (!string.IsNullOrEmpty(TutorialPackChosen))

                        {

                        PlayerProfile.Instance.SetTutorialBundle(TutorialPackChosen);

                        }

                        if (string.IsNullOrEmpty(PlayerProfile.Instance.TutorialData.ChosenBundle))

                        {

                        Debug.LogError("Tutorial Bundle Stored in ClientData is NULL!");

                        PlayerProfile.Instance.SetTutorialBundle(starterPackBundle);

                        }



                        popupParams.Add("bundle", PlayerProfile.Instance.TutorialData.ChosenBundle);

                        GUISystem.Instance.ShowPopup("UnlockedPackPopup", popupParams);

                        GUISystem.Instance.UpdateView("Top", popupParams);

                // Saving the checkpoint here is what lets InitialiseTutorial resume at this step
                // on a later start.
                PlayerProfile.Instance.SetTutorialCheckpointComplete(true);

                break;

            case TutorialStep.ShowPackInfo:

                // Cleared first so that PackStats receives only bundleId.
                popupParams.Clear();

                popupParams.Add("bundleId", PlayerProfile.Instance.TutorialData.ChosenBundle);

                GUISystem.Instance.Navigate("PackStats", popupParams, false, false);

                runNextStep = true;

                break;

            case TutorialStep.ForcePlay:

                break;

            case TutorialStep.PostGameResults:

                // When XP is below GetNextLevelXP(2), that amount is passed to AdjustXP; otherwise
                // XP is left unchanged.
                if (PlayerProfile.Instance.XP < XPManager.Instance.GetNextLevelXP(2))

                {

                    PlayerProfile.Instance.AdjustXP(XPManager.Instance.GetNextLevelXP(2), false);

                }

                break;

            case TutorialStep.ResultsAnswers:

                break;

            // Complete is the only step that saves completion. It is also the only step that does
            // not advance NextStep, so any further RunNextStep(true) runs Complete again.
            case TutorialStep.Complete:

                IsTutorialActive = false;

                PlayerProfile.Instance.SetTutorialCompleted(true);

                break;

        }



        // Without this guard NextStep would move past the last member to an unnamed enum value.
        if (currentStep != TutorialStep.Complete)

        {

            NextStep += 1;

        }



        CurrentStep = currentStep;



        RunNextStep(runNextStep);

    }



    public bool IsNextStep(TutorialStep step)

    {

        return NextStep == step;

    }



    public bool IsCurrentStep(TutorialStep step)

    {

        return CurrentStep == step;

    }



    /// <summary>
    /// True when NextStep is strictly later in enum order. Example: with NextStep at PackSelect,
    /// ShowCoinsPopup gives true and PackSelect gives false.
    /// </summary>
    public bool IsAfterNextStep(TutorialStep step)

    {

        return NextStep > step;

    }



    /// <summary>
    /// Sets the saved version to 0, so the next InitialiseTutorial restarts. The restart branches
    /// of InitialiseTutorial write the current version immediately after calling this.
    /// </summary>
    public void ResetTutorial()

    {

        IsTutorialActive = false;

        NextStep = TutorialStep.StartLoading;

        CurrentStep = TutorialStep.StartLoading;



        PlayerProfile.Instance.SetTutorialVersion(0);

        PlayerProfile.Instance.SetTutorialCheckpointComplete(false);

        PlayerProfile.Instance.SetTutorialBundle(string.Empty);

        PlayerProfile.Instance.SetTutorialCompleted(false);

    }



    /// <summary>
    /// Saves every tutorial field as finished, with the starter pack as the bundle, and parks
    /// NextStep at Complete. CurrentStep is left as it was.
    /// </summary>
    public void PassTutorial()

    {

        IsTutorialActive = false;

        NextStep = TutorialStep.Complete;



        PlayerProfile.Instance.SetTutorialVersion(TutorialVersion);

        PlayerProfile.Instance.SetTutorialCheckpointComplete(true);

        PlayerProfile.Instance.SetTutorialBundle(starterPackBundle);

        PlayerProfile.Instance.SetTutorialCompleted(true);

    }

}
