/*
 * Shows the level-up popup and records it. When the show parameters include "XPCount", the
 * player's data is added to them, the view is updated, and the level computed from that XP is sent
 * as an analytics event. A "callback" parameter is stored and run once when the view reports that
 * its animation has ended.
 */
using MELLENIA.GUI;
using MELLENIA.Utils;
using System.Collections.Generic;
using MELLENIA.Callbacks;
using MELLENIA.Analytics;

public class LevelUpPopupController:GuiBaseController
{
	private SimpleCallback _callback;

	public LevelUpPopupController():base()
	{
	}

	#region impl
	public override void OnInit()
	{
	}
	
	public override void OnGuiHidden()
	{
	}

	public override void OnGuiShown(Dictionary<string, object> param = null)
	{
		if(param != null && param.ContainsKey("XPCount")){
			
			param.Add("playerData", MELLENIA.PlayerProfile.PlayerProfile.Instance.GetPlayerData());
			_view.UpdateGui(param);
				// "XPCount" must hold a boxed int, because any other type makes this unboxing cast
				// throw.
				int xp = (int)param["XPCount"];
				string level = XPManager.Instance.GetLevel(xp).ToString();
				var analParams = new Dictionary<string, object>()
				{
					{"Level", level}
				};
				AnalyticsManager.Instance.TrackEvent(EventsList.level_up, analParams);
		}

		if (param != null && param.ContainsKey("callback"))
		{
			// A show that carries a callback replaces the stored one; a show without a callback
			// keeps any earlier callback that has not yet run.
			_callback = param["callback"] as SimpleCallback;
		}
	}
	#endregion

	#region AppEvents
	public override void SubscribeAppEvents()
	{
	}

	public override void UnsubscribeAppEvents()
	{
	}
	#endregion
	#region ViewEvents
	public override void SubscribeViewEvents()
	{
		(_view as LevelUpPopupView).EvAnimEnded += OnAnimEnded;
	}

	public override void UnsubscribeViewEvents()
	{
		(_view as LevelUpPopupView).EvAnimEnded -= OnAnimEnded;
	}

	private void OnAnimEnded()
	{
		if (_callback != null)
		{
			_callback.Invoke();
			// The callback is cleared after it runs, so a second animation end does not call it
			// again.
			_callback = null;
		}
	}

	public override void UpdateGui(Dictionary<string, object> param = null)
	{
	}
	#endregion
	#region util
	#endregion
}
