/*
 * Controls the locked-level popup. It passes the show parameters straight to its view and hides
 * the popup named "LockedLevelPopup" when the view's back button fires; it subscribes to no app
 * events.
 */
using System.Collections.Generic;

using MELLENIA.GUI;
using MELLENIA.Cache;
public class LevelLockedPopupController:GuiBaseController
{
	public LevelLockedPopupController () : base()
	{
	}

	#region impl
	public override void OnGuiHidden()
	{
		UpdateGui();
	}

	public override void OnGuiShown(Dictionary<string, object> param = null)
	{
		_view.UpdateGui(param);
	}

	public override void OnInit()
	{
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
		(_view as LevelLockedPopupView).EvBackButtonPressed += OnBackButtonPressed;
	}

	public override void UnsubscribeViewEvents()
	{
		(_view as LevelLockedPopupView).EvBackButtonPressed -= OnBackButtonPressed;
	}

	public override void UpdateGui(Dictionary<string, object> param = null)
	{

	}

	private void OnBackButtonPressed()
	{
		// The popup is hidden by name, so this string has to match the name the popup is shown
		// under.
		GUISystem.Instance.HidePopup("LockedLevelPopup");
	}
	#endregion
	#region util

	#endregion
}
