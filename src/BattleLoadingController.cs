/*
 * Drives the pre-battle loading screen. It follows the gameplay module's config and track-load
 * events, moves the view's progress indicator and starts the 3-2-1 countdown once no tracks
 * remain. When shown with "playerData", it keeps that data and, if a second player uid is set,
 * fetches that player's profile for the view. When the countdown ends it opens the game view with
 * the stored data and quiz count, then enables track playback.
 */
using System.Collections.Generic;

using MELLENIA.Callbacks;
using MELLENIA.Gameplay;
using MELLENIA.GUI;
using MELLENIA.MusicPlayerModule;
using MELLENIA.Utils;
using MELLENIA.PlayerProfile;

using MELLENIA.BackendConnection;

using UnityEngine;

public class BattleLoadingController : GuiBaseController
{
	/// <summary>
	/// Set in OnGuiShown and read in On321AnimFinished; if the view was shown without "playerData",
	/// the game view gets null.
	/// </summary>
	private GameplayPlayersPanelData playerData;
	private bool isRealTime = false;
	
	#region AppEvents
	public override void SubscribeAppEvents()
    {
    	GameplayModule.Instance.EvConfigLoaded += UpdateGameData;
    	GameplayModule.Instance.EvTrackLoaded += OnTrackLoaded;
    }
    
    public override void UnsubscribeAppEvents()
    {
    	GameplayModule.Instance.EvConfigLoaded -= UpdateGameData;
    	GameplayModule.Instance.EvTrackLoaded -= OnTrackLoaded;
    }
    #endregion
    
    #region ViewEvents
    public override void SubscribeViewEvents()
    {
        (_view as BattleLoadingView).Ev321AnimFinished += On321AnimFinished;
        (_view as BattleLoadingView).EvBackButtonPressed += OnBackButtonPressed;
    }
    
    public override void UnsubscribeViewEvents()
    {
        (_view as BattleLoadingView).Ev321AnimFinished -= On321AnimFinished;
        (_view as BattleLoadingView).EvBackButtonPressed -= OnBackButtonPressed;
    }
    #endregion
    
    public override void OnInit()
    {

    }
    
    public override void UpdateGui( Dictionary<string, object> param = null )
    {
        if ( _view != null )
        {
        	_view.UpdateGui( param );
        }
    }

    /// <summary>
    /// Reset on each showing so the countdown starts at most once per showing, even if both the
    /// config event and a track event report no tracks left.
    /// </summary>
    bool HasCalledAnim;
    public override void OnGuiShown( Dictionary<string, object> param = null )
    {
        HasCalledAnim = false;

        if ( param != null )
        {
            if ( param.ContainsKey( "playerData" ) == true )
            {
                playerData = (GameplayPlayersPanelData)param["playerData"];

                // The profile arrives asynchronously through OnDataReceived, which passes it to
                // the view under the "friend" key.
                if(playerData.playerTwoUid != null)
                    ServerConnection.Instance.GetOtherPlayerProfile(playerData.playerTwoUid, OnDataReceived);

                // Only the presence of the key counts; its value is ignored.
                isRealTime = param.ContainsKey( "isRealtime" );

                UpdateGui( param );
            }
        }
    }

    private void OnDataReceived(bool isSuccess, object loadedData)
    {
        // On failure the view is left unchanged.
        if(isSuccess)
		{
			OtherPlayerResponseData response = loadedData as OtherPlayerResponseData;

			var param = new Dictionary<string, object>();
			param.Add("friend", response.profile);

			_view.UpdateGui(param);
		}
    }

    public override void OnGuiHidden()
    {

    }
    
    #region Events
    private void OnBackButtonPressed()
    {
		// Loaded tracks are released before navigating home.
		MusicPlayer.Instance.UnloadTracks( null );
	    GUISystem.Instance.ShowView("Top");
        GUISystem.Instance.NavigateAnim("Home");
    }

    private void UpdateGameData()
    {
        Debug.Log("Update Game Data");

    	// While the config is still awaited, the countdown waits for later track events.
    	if ( GameplayModule.Instance.WaitConfig )
    	{
    		return;
    	}

    	// Passes the remaining count as if one more track had just finished. OnTrackLoaded
    	// subtracts one, so the countdown starts only when no track is left.
    	OnTrackLoaded( GameplayModule.Instance.TracksToLoad + 1 );
    }
    
    private void OnTrackLoaded( int tracksLeft )
    {
    	Debug.LogFormat( "Track {0} loaded", tracksLeft );

		// Example: with 5 quizzes, an event of 3 leaves 2, so the view shows 5 - 2 = 3 loaded; an
		// event of 1 leaves 0 and starts the countdown.
		tracksLeft--;

	    Debug.LogFormat( "{0} tracks left to load", tracksLeft );

		if ( tracksLeft >= 1 )
		{
			int total = GameplayModule.Instance.CurrentGame.Quizes.Count;
			(_view as BattleLoadingView).UpdateLoadingTracks( total - tracksLeft );
		}
		else if ( tracksLeft <= 0 )
		{
            if (!HasCalledAnim)
            {
                HasCalledAnim = true;

                StartCoroutine((_view as BattleLoadingView).Load321());
            }
		}
    }

    private void On321AnimFinished()
    {
        var param = new Dictionary<string, object>();
		param.Add( "playerData", playerData);

        param.Add( "quizCount", GameplayModule.Instance.CurrentGame.Quizes.Count);

        GUISystem.Instance.Navigate("GameView", param, true, true);
        GUISystem.Instance.UpdateView("GameView");

        // Playback is enabled only after navigation has moved to the game view.
        GameplayModule.Instance.EnablePlaytrackFromGUI( true, true );
    }

	#endregion
}
