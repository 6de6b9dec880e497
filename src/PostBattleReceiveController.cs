/*
 * Controls the screen shown after a head-to-head battle, which plays an animation before the
 * results. On show it logs an analytics event and records a win or a loss for the bundle from the
 * disc counts. It also keeps the realtime, challenge and animation-only options. When the
 * animation ends, or back is pressed, it either goes back or moves to the battle results or the
 * realtime results with the kept data. The double-coins button plays a video ad, and its callback
 * adds coins and plays the coin animation.
 */
using System.Collections.Generic;
using MELLENIA.Advertisement;
using MELLENIA.BackendConnection;
using MELLENIA.GUI;
using MELLENIA.PlayerProfile;
using MELLENIA.Utils;
using MELLENIA.Gameplay;
using MELLENIA.RTPVP;
using MELLENIA.Analytics;

public class PostBattleReceiveController : GuiBaseController 
{
	/// <summary>
	/// Set only when both "resultsData" and "playerData" arrive. Otherwise the values from an
	/// earlier showing stay and get forwarded.
	/// </summary>
	private GameplayResultsContainerData resultsData;
	private GameplayPlayersPanelData currentPlayerData;
	private RTBattleResultsContent RTResults;
	private bool isrealtime;
	private bool onlyShowAnim;
    private string challengeInstanceId;

	public override void OnInit()
	{
		
	}

	public override void OnGuiShown(Dictionary<string, object> param = null)
	{
        AnalyticsManager.Instance.TrackEvent(EventsList.h2h_result, null);
		if (param != null && param.ContainsKey("resultsData")&& param.ContainsKey("playerData"))
		{
			currentPlayerData = param["playerData"] as GameplayPlayersPanelData;
			resultsData = param["resultsData"] as GameplayResultsContainerData;
			// The outcome is decided from the local player's side. If player one has 5 discs and
			// player two has 5, a local player one gets a loss and a local player two gets a win,
			// so a tie goes to player two.
			if (currentPlayerData.playerOneUid == ServerConnection.Instance.GamesparkUserId)
			{
				if (currentPlayerData.playerOneDiscs > currentPlayerData.playerTwoDiscs)
                {
                    PlayerProfile.Instance.OnGameFinished(true, resultsData.BundleId);
				}
				else
				{
                    PlayerProfile.Instance.OnGameFinished(false, resultsData.BundleId);
                }
			}
			else
			{            
				if (currentPlayerData.playerOneDiscs > currentPlayerData.playerTwoDiscs)
				{
                    PlayerProfile.Instance.OnGameFinished(false, resultsData.BundleId);
				}
				else
				{
                    PlayerProfile.Instance.OnGameFinished(true, resultsData.BundleId);
                }
			}          
		}
		// isrealtime is set on every showing from whether the realtime key is present.
		if (param != null  && param.ContainsKey("isRealtime"))
		{
			isrealtime = true;
			// "isRealtime" must come with "rtBattleResultsContent". A missing key throws, and a
			// wrong type fails the cast.
			RTResults = (RTBattleResultsContent)param["rtBattleResultsContent"];
		}
		else
		{
			isrealtime = false;
		}

        if (param != null && param.ContainsKey("friendsChallenge"))
        {
            challengeInstanceId = param["friendsChallenge"] as string;
        }
        else
        {
            challengeInstanceId = null;
        }

        // This flag is set on every show, so a skip-only showing does not leave the flag behind
        // for the next one.
        onlyShowAnim = param != null && param.ContainsKey("onlyShowAnim");

		UpdateGui(param);
	}

	public override void OnGuiHidden()
	{
	}

	public override void UpdateGui(Dictionary<string, object> param = null)
	{
		// The view is updated only when results come with the parameters. An animation-only
		// showing without results leaves the view as it was.
		if (param != null && param.ContainsKey("resultsData"))
		{
			_view.UpdateGui(param);
		}
	}

	public override void SubscribeViewEvents()
	{
		(_view as PostBattleReceiveView).EvAnimationEnded += OnAnimEnded;
		(_view as PostBattleReceiveView).EvDoubleCoinsPressed += OnDoubleCoinsPressed;
	}

	public override void UnsubscribeViewEvents()
	{
		(_view as PostBattleReceiveView).EvAnimationEnded -= OnAnimEnded;
		(_view as PostBattleReceiveView).EvDoubleCoinsPressed -= OnDoubleCoinsPressed;
	}

	public override void SubscribeAppEvents()
	{
	}

	public override void UnsubscribeAppEvents()
	{
	}

	public override void OnBackPressed()
	{
		(_view as PostBattleReceiveView).EvAnimationEnded -= OnAnimEnded;
		OnAnimEnded();
	}

	private void OnAnimEnded()
	{
		if (onlyShowAnim)
		{
			// In animation-only mode the screen returns where it came from and sends no results
			// on.
			GUISystem.Instance.NavigateBack();
			return;
		}

		Dictionary<string, object> data = new Dictionary<string, object>();
		data.Add("resultsData", resultsData);
		data.Add("playerData", currentPlayerData);

		if (!isrealtime)      // handle friends challenge RESULTS
		{
            // The challenge id is forwarded only when it is present and not empty, so ordinary
            // battles reach the results screen without it.
            if(!string.IsNullOrEmpty(challengeInstanceId))
            {
                data.Add("friendsChallenge", challengeInstanceId);
            }
			GUISystem.Instance.Navigate("BattleResults", data, true, true);
		}
		else
		{
			data.Add("rtBattleResultsContent", RTResults);
			GUISystem.Instance.Navigate("RTBattleResults", data, true, true);
		}
	}

	private void OnDoubleCoinsPressed()
	{
		UnityEngine.Debug.Log("PostGame - x2 Button Pressed");
		Singleton<AdvertisementModule>.Instance.ShowVideo(VideoWatchedCallback);
	}

	private void VideoWatchedCallback()
	{
		UnityEngine.Debug.Log("PostGame - videoWatchedCallback");
		// The base coins are added twice over, and the animation is told three times the base.
		// With Coins at 10, the profile gains 20 and the animation shows 30.
		PlayerProfile.Instance.AdjustCoins(resultsData.Coins * 2, "PostGameTripledReward");
        AnalyticsManager.Instance.TrackEvent(EventsList.watch_videoForCoins, null);
		(_view as PostBattleReceiveView).PlayDoubleCoinAnim(resultsData.Coins * 3);
	}
}
