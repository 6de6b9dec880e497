/*
 * Controller for the tutorial message popup: it passes its parameters through to the view, and OK
 * hides the popup and advances the tutorial.
 */
using UnityEngine;
using System.Collections.Generic;
using MELLENIA.PlayerProfile;
using DG.Tweening;
using MELLENIA.GUI;
using MELLENIA.Cache;
using MELLENIA.LocalizationModule;
using MELLENIA.Utils;

public class TutorialMessagePopupController : MELLENIA.GUI.GuiBaseController
{

	#region
	public TutorialMessagePopupController()
	{
	}

	public override void OnInit()
	{
	}

	public override void UpdateGui(Dictionary<string, object> param = null)
	{
		// Parameters that reach the controller while it has no view are dropped.
		if (_view != null)
		{
			_view.UpdateGui(param);
		}
	}

	public override void OnGuiShown(Dictionary<string, object> param = null)
	{
		UpdateGui(param);
	}
	#endregion

	#region View Events
	/// <summary>
	/// Expects a TutorialMessagePopupView; any other type makes the cast null, and the subscription
	/// then throws.
	/// </summary>
	public override void SubscribeViewEvents()
	{
		(_view as TutorialMessagePopupView).EvOkButtonPressed += OnOkButtonPressed;
	}

	public override void UnsubscribeViewEvents()
	{
		(_view as TutorialMessagePopupView).EvOkButtonPressed -= OnOkButtonPressed;
	}
	#endregion

	#region App Events
	public override void SubscribeAppEvents()
	{
	}

	public override void UnsubscribeAppEvents()
	{
	}
	#endregion

	#region GUI Callbacks
	public override void OnGuiHidden()
	{
	}
	#endregion

	private void OnOkButtonPressed()
	{
		// The popup is hidden before RunNextStep, so the next tutorial step starts with it closed.
		GUISystem.Instance.HidePopup("TutorialMessage");
		TutorialManager.Instance.RunNextStep(true);
	}
}
