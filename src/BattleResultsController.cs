/*
 * Drives the post-battle results screen: when it is shown, it stores the results and player data,
 * records whether the match was a friends challenge, may raise level-up and rating popups, and
 * passes the parameters on to the view. The challenge instance id stored there shapes later
 * behaviour. It feeds the replay path through the Top view, and it makes back navigation ask for
 * confirmation before sending a match state to the server. Track previews go through the shared
 * music player, with OnTrackEnded attached only while a preview plays. The other buttons edit the
 * player's saved music list, open links or show popups.
 */
using System.Collections.Generic;
using MELLENIA.BackendConnection;
using MELLENIA.Cache;
using MELLENIA.GUI;
using MELLENIA.MusicPlayerModule;
using MELLENIA.PlayerProfile;
using MELLENIA.RateUs;
using MELLENIA.Utils;
using UnityEngine;

public class BattleResultsController : GuiBaseController
{
    /// <summary>
    /// Set in OnGuiShown and read by OnMyMusicButtonPressed for its BundleId, so it must be set
    /// before a track is added to My Music.
    /// </summary>
    private GameplayResultsContainerData    resultsData;
    /// <summary>
    /// Holds both player uids of the finished match; OnReplayButtonPressed picks the opponent from
    /// it.
    /// </summary>
    private GameplayPlayersPanelData        currentPlayerData;
    /// <summary>
    /// Non-empty only after a friends challenge; OnBackPressed uses it to choose between plain back
    /// navigation and the confirm popup, and the replay and server calls pass it on.
    /// </summary>
    private string                          challengeInstanceId;

    //=============================================================================
    //========================= IMPLEMENTED FROM BASE =============================
    //=============================================================================

    
    public override void OnInit()
    {
    }
    
    public override void OnGuiShown(Dictionary<string, object> param = null)
    {
        // Without parameters the screen keeps whatever state it had from the previous showing.
        if (param == null)
            return;
        
        // Both keys are required; if either is missing, nothing is updated, including the view.
        if (param.ContainsKey("resultsData") && param.ContainsKey("playerData"))
        {
            currentPlayerData = param["playerData"] as GameplayPlayersPanelData;
            
            // The as cast gives null for a value of another type, and TotalStars is read below
            // without a check, so this entry must hold a GameplayResultsContainerData.
            resultsData = param["resultsData"] as GameplayResultsContainerData;
            
            // A friends challenge shows the replay button; any other match puts the view in its
            // awaiting-response state instead.
            if (param.ContainsKey("friendsChallenge"))
            {
                ((BattleResultsView) _view).SetAwaitingResponse(false);

                //Only add instance id if friends challenge, randoms are AppStatus handled
                challengeInstanceId = param["friendsChallenge"] as string;

                // Tells the shared Top view to show its replay button; its press reaches
                // OnReplayButtonPressed through SubscribeAppEvents.
                Dictionary<string, object> value = new Dictionary<string, object>();
                value.Add("showReplayButton", true);
                GUISystem.Instance.UpdateView("Top", value);
            }
            else
            {
                // Cleared so that an id from an earlier challenge cannot trigger the confirm popup
                // or be sent to the server.
                challengeInstanceId = null;
                ((BattleResultsView) _view).SetAwaitingResponse(true);
            }

            // All three checks must pass, and they are evaluated left to right, stopping at the
            // first false.
            bool showRateUs = TutorialManager.Instance.IsTutorialComplete &&// Make sure we are only asking users who are applicable
                              resultsData.TotalStars == 3 &&    // Make sure that the last game was won
                              PlayerProfile.Instance.ShouldRequestRating;  // Make sure the user has played long enough or we're in a sensitive moment

            // On a level-up the rating popup is not opened here but handed to the level-up popup
            // as its callback; only when there is no level-up is it shown directly.
            if (resultsData.LeveledUp)
            {
                Dictionary<string, object> levelUpParam = new Dictionary<string, object>();
                levelUpParam.Add("XPCount", PlayerProfile.Instance.XP);

                if (showRateUs)
                {
                    levelUpParam.Add("callback", new MELLENIA.Callbacks.SimpleCallback(Singleton<RateUsModule>.Instance.ShowPopup));
                }

                GUISystem.Instance.ShowPopup("LevelUpPopup", levelUpParam);
            }
            else if (showRateUs)
            {
                Singleton<RateUsModule>.Instance.ShowPopup();
            }

            // Forwards the same parameters to the view, which repeats the key check done above.
            UpdateGui(param);
        }
    }

    /// <summary>
    /// Closing the screen ends any preview: OnTrackEnded detaches the handler and resets the view
    /// before playback is stopped.
    /// </summary>
    public override void OnGuiHidden()
    {
        if (Singleton<MusicPlayer>.Instance.IsPlaying)
        {
            OnTrackEnded(Singleton<MusicPlayer>.Instance.CurrentTrack.uniqueId);
            Singleton<MusicPlayer>.Instance.StopCurrentTrack();
        }
        
    }
    
    public override void UpdateGui(Dictionary<string, object> param = null)
    {
        if (param == null)
            return;
        
        if (param.ContainsKey("resultsData") && param.ContainsKey("playerData"))
        {
            _view.UpdateGui(param);
        }
    }
    
    /// <summary>
    /// Each handler added here has a matching removal in UnsubscribeViewEvents; keep the two lists
    /// in step.
    /// </summary>
    public override void SubscribeViewEvents()
    {
        ((BattleResultsView)_view).EvBuyPackButtonPressed += OnBuyButtonPressed;
        ((BattleResultsView)_view).EvPlayButtonPressed += OnPlayButtonPressed;
        ((BattleResultsView)_view).EvMyMusicButtonPressed += OnMyMusicButtonPressed;
        ((BattleResultsView)_view).EvAmazonButtonPressed += OnAmazonButtonPressed;
        ((BattleResultsView)_view).EvITunesButtonPressed += OnITunesButtonPressed;
    }

    public override void UnsubscribeViewEvents()
    {
        ((BattleResultsView)_view).EvBuyPackButtonPressed -= OnBuyButtonPressed;
        ((BattleResultsView)_view).EvPlayButtonPressed -= OnPlayButtonPressed;
        ((BattleResultsView)_view).EvMyMusicButtonPressed -= OnMyMusicButtonPressed;
        ((BattleResultsView)_view).EvAmazonButtonPressed -= OnAmazonButtonPressed;
        ((BattleResultsView)_view).EvITunesButtonPressed -= OnITunesButtonPressed;
    }

    /// <summary>
    /// Casts the shared Top view to TopView, so the view registered as Top must be of that type.
    /// </summary>
    public override void SubscribeAppEvents()
    {
        
        ((TopView)(GUISystem.Instance.GetView("Top"))).EvReplayButtonPressed += OnReplayButtonPressed;
    }

    public override void UnsubscribeAppEvents()
    {
        ((TopView)(GUISystem.Instance.GetView("Top"))).EvReplayButtonPressed -= OnReplayButtonPressed;
    }
    
    #region -- Track play events --

    /// <summary>
    /// Acts as a toggle. Pressing the track that is already playing stops it and returns, while
    /// pressing another track stops the current one and starts the new one.
    /// </summary>
    private void OnPlayButtonPressed(TrackData data)
    {
        TrackData oldCurrent = null;
        
        if (Singleton<MusicPlayer>.Instance.IsPlaying)
        {
            // Remembered before stopping so it can be compared with the pressed track below.
            oldCurrent = Singleton<MusicPlayer>.Instance.CurrentTrack;
            // Detached before stopping; OnTrackEnded detaches again, which is harmless, so at most
            // one handler is attached per preview.
            Singleton<MusicPlayer>.Instance.EvTrackEnded -= OnTrackEnded;
            OnTrackEnded(oldCurrent.uniqueId);
            Singleton<MusicPlayer>.Instance.StopCurrentTrack();
        }

        // Example: track A playing and A pressed again stops A and returns here; track A playing
        // and B pressed stops A and plays B.
        if (oldCurrent != null && oldCurrent.uniqueId == data.uniqueId)
            return;
        
        // Attached just before playing, so the view is reset when this preview ends on its own.
        Singleton<MusicPlayer>.Instance.EvTrackEnded += OnTrackEnded;
        Singleton<MusicPlayer>.Instance.PlayTrack(data);
    }
    
    /// <summary>
    /// The key is ignored; any end of a track resets the view and detaches this handler.
    /// </summary>
    private void OnTrackEnded(string key)
    {
        Singleton<MusicPlayer>.Instance.EvTrackEnded -= OnTrackEnded;
        ((BattleResultsView) _view).StopCurrentTrack();
    }
    
    #endregion
    
    #region -- My Music buttons --

    /// <summary>
    /// Toggles the track in the player's saved list and then refreshes the love-button colours at
    /// the given index in both cases.
    /// </summary>
    private void OnMyMusicButtonPressed(TrackData data, int index)
    {
        Debug.LogFormat("My Music Button pressed for track '{0}'", data.name);
        
        //Add to MyMusic
        if (!PlayerProfile.Instance.ExistsInMyMusic(data.uniqueId))
            PlayerProfile.Instance.AddToMyMusic(data, resultsData.BundleId);
        else
        {
            PlayerProfile.Instance.RemoveFromMyMusic(data.uniqueId);
            // A removed track that is currently playing is also stopped, in both the view and the
            // player.
            if (Singleton<MusicPlayer>.Instance.IsPlaying && Singleton<MusicPlayer>.Instance.CurrentTrack == data)
            {
                ((BattleResultsView) _view).StopCurrentTrack();
                Singleton<MusicPlayer>.Instance.StopCurrentTrack();
            }
        }

        ((BattleResultsView) _view).SetLoveButtonColours(index);
    }
    
    private void OnAmazonButtonPressed(TrackData data)
    {
        Debug.LogFormat("Amazon Button pressed for track '{0}'", data.name);
        // Opens the track's Android download link through Unity.
        Application.OpenURL(data.downloadLinkAndroid);
    }

    private void OnSpotifyButtonPressed(TrackData data)
    {
        Debug.LogFormat("Spotify Button pressed for track '{0}'", data.name);
    }

    private void OnITunesButtonPressed(TrackData data)
    {
        Debug.LogFormat("iTunes Button pressed for track '{0}'", data.name);
        
        //Spawn iTunes popup
        Dictionary<string, object> param = new Dictionary<string, object>();
        param.Add("trackData", data);
        // Shows a popup for the pressed track, passing its data under the trackData key.
        GUISystem.Instance.ShowPopup("AppleMusicPopup", param);
    }
    
    #endregion
    
    /// <summary>
    /// Without a challenge id this is ordinary back navigation; with one, the player has to confirm
    /// before leaving.
    /// </summary>
    public override void OnBackPressed()
    {
        if (string.IsNullOrEmpty(challengeInstanceId))
        {
            base.OnBackPressed();
            return;
        }

        ConfirmPopupView popup = ((ConfirmPopupView)GUISystem.Instance.GetView("ConfirmPopup"));
        // The handler is attached here and removed in OnConfirmedAction, so each back press that
        // opens the popup adds exactly one subscription.
        popup.EvConfirmedAction += OnConfirmedAction;
        
        //Compile popup text
        Dictionary<string, object> param = new Dictionary<string, object>();

        // With localisation enabled a text key is passed; otherwise the English sentence is passed
        // directly.
        if (UnitySingleton<UILocalisation>.Instance.Enabled)
            param.Add("confirmText", "confirmpopup_text");
        else
            param.Add("confirmText", "Exiting will cancel a re-match. Are you sure you want to quit?");

        GUISystem.Instance.ShowPopup("ConfirmPopup", param);
    }

    /// <summary>
    /// Runs for both answers: the handler is detached and the popup hidden first, so a cancel
    /// simply keeps the player on this screen.
    /// </summary>
    private void OnConfirmedAction(bool confirm)
    {
        ConfirmPopupView popup = ((ConfirmPopupView)GUISystem.Instance.GetView("ConfirmPopup"));
        popup.EvConfirmedAction -= OnConfirmedAction;
        GUISystem.Instance.HidePopup("ConfirmPopup");

        if (confirm == true)
        {
            // The server is told the challenge state before navigating back, using the id stored
            // in OnGuiShown.
            ServerConnection.Instance.SetChallengeCustomMatchState(challengeInstanceId, "P2_RESULT_END");
            base.OnBackPressed();
        }
    }

    #region -- Button press events --
    
    private void OnReplayButtonPressed()
    {
        Dictionary<string, object> param = new Dictionary<string, object>();
        
        // The opponent is whichever uid is not the local user's; if the local id matches neither,
        // playerOneUid is chosen.
        string otherPlayer = currentPlayerData.playerOneUid ==
                             ServerConnection.Instance.GamesparkUserId
            ? currentPlayerData.playerTwoUid
            : currentPlayerData.playerOneUid;
        
        param.Add("otherPlayer", otherPlayer);
        param.Add("isNextChallenge", true);
        // Carries the stored challenge id, which may be null, to pack selection along with the
        // opponent.
        param.Add("friendsChallenge", challengeInstanceId);

        GUISystem.Instance.NavigateAnim("PackSelect", param, false, false);
    }

    private void OnBuyButtonPressed(string bundleID)
    {
        Debug.Log("Loading BattleResults");

        // The pressed bundle id is passed under the bundle key to the locked-pack popup.
        Dictionary<string, object> packParam = new Dictionary<string, object> {{"bundle", bundleID}};
        GUISystem.Instance.ShowPopup("LockedPackPopup", packParam);
    }
    
    #endregion
}
