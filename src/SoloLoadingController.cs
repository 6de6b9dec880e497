/*
 * Shows loading progress for a solo game and starts the view's countdown once every track is
 * loaded. GameplayModule's config-loaded and track-loaded events both feed OnTrackLoaded, which
 * turns a remaining-track count into a loaded count for the view. CalledGame, reset each time the
 * screen opens, keeps the countdown to one start, and the back button cancels it, unloads tracks
 * and returns home.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using MELLENIA.Utils;
using MELLENIA.PlayerProfile;
using MELLENIA.SingleAccountLogin;
using MELLENIA.Constants;
using MELLENIA.Cache;
using MELLENIA.Gameplay;
using MELLENIA.RTPVP;
using MELLENIA.MusicPlayerModule;
using MELLENIA.GUI;

public class SoloLoadingController : GuiBaseController
{
    /// <summary>
    /// Keeps the countdown coroutine from starting twice within one showing of the screen.
    /// </summary>
    private bool CalledGame;
    /// <summary>
    /// Kept so the back button can stop the countdown.
    /// </summary>
    private Coroutine loadRoutine;
    public SoloLoadingController()
    {

    }

    public override void OnInit()
    {

    }
    public override void SubscribeAppEvents()
    {
        Singleton<GameplayModule>.Instance.EvConfigLoaded += UpdateGameData;
        Singleton<GameplayModule>.Instance.EvTrackLoaded += OnTrackLoaded;
    }
    public override void UnsubscribeAppEvents()
    {
        Singleton<GameplayModule>.Instance.EvConfigLoaded -= UpdateGameData;
        Singleton<GameplayModule>.Instance.EvTrackLoaded -= OnTrackLoaded;
    }
    public override void SubscribeViewEvents()
    {
        (_view as SoloLoadingView).EvBackButtonPressed += OnBackButtonPressed;
    }

    public override void UnsubscribeViewEvents()
    {
        (_view as SoloLoadingView).EvBackButtonPressed -= OnBackButtonPressed;
    }
    public override void UpdateGui(Dictionary<string, object> param = null)
    {
        _view.UpdateGui(param);
    }

    public override void OnGuiShown(Dictionary<string, object> param = null)
    {
        CalledGame = false;
        UpdateGui(param);
    }

    public override void OnGuiHidden()
    {
       
    }

    private void UpdateGameData()
    {
        Debug.Log("Update Game Data");
        // Nothing happens while the module still waits for its config.
        if (Singleton<GameplayModule>.Instance.WaitConfig)
        {
            return;
        }

        // One is added because OnTrackLoaded first subtracts one. Example: TracksToLoad 3 is
        // passed as 4 and read as 3 left.
        OnTrackLoaded(Singleton<GameplayModule>.Instance.TracksToLoad + 1);
    }

    private void OnTrackLoaded(int tracksLeft)
    {
        Debug.LogFormat("Track {0} loaded", tracksLeft);
        tracksLeft--;
        Debug.LogFormat("{0} tracks left to load", tracksLeft);
        // Loaded count is the total minus those left. Example: 5 quizzes with 2 left shows 3.
        if (tracksLeft >= 1)
        {
            int totalTracks = Singleton<GameplayModule>.Instance.CurrentGame.Quizes.Count;
            Debug.LogFormat("{0} tracks left to load", tracksLeft);
            (_view as SoloLoadingView).UpdateLoadingTracks(totalTracks - tracksLeft);
            return;
        }
        // When nothing is left, the countdown starts only once.
        if (tracksLeft <= 0&&!CalledGame)
        {
            CalledGame = true;
            loadRoutine = StartCoroutine((_view as SoloLoadingView).Load321());
        }
    }

    private void OnBackButtonPressed()
    {
        // Cancels a running countdown before tearing down, so it cannot finish after the player
        // has left.
        if (loadRoutine != null)
        {
            StopCoroutine(loadRoutine);
            loadRoutine = null;
        }
        Singleton<MusicPlayer>.Instance.UnloadTracks();
        GUISystem.Instance.ShowView("Top");
        GUISystem.Instance.NavigateAnim("Home");
    }
}
