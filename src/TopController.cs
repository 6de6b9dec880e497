/*
 * Controller for the top bar. UpdateGui builds a fresh dictionary for TopView that forwards only
 * the tutorial header and footer values and a replay flag. It always adds coins, energy, XP and XP
 * bar progress read from the player profile. TopView button events navigate to the profile, store,
 * music or settings screens, or hand Back to the current screen's controller. Subscription-state
 * and energy changes from PlayerProfile redraw the bar.
 */
using UnityEngine;
using System.Collections.Generic;
using MELLENIA.PlayerProfile;
using DG.Tweening;
using MELLENIA.GUI;
using MELLENIA.Cache;
using MELLENIA.LocalizationModule;
using MELLENIA.Utils;

public class TopController : MELLENIA.GUI.GuiBaseController
{
	/// <summary>
	/// Taken from a "bundleId" parameter and kept here; it is not passed on to the view.
	/// </summary>
	private string bundleID;

	#region GuiBaseController implementatios
	public TopController()
	{
	}

	public override void OnInit()
	{
	}

	public override void OnGuiShown(Dictionary<string, object> param = null)
	{
		UpdateGui(param);
	}

	public override void OnGuiHidden()
	{
	}

	public override void UpdateGui(Dictionary<string, object> param = null)
	{
		// A new dictionary per call means that keys not copied below never reach the view.
		Dictionary<string, object> pm = new Dictionary<string, object>();

		if (param != null && param.ContainsKey("ShowTutorialHeader"))
		{
			object val = param["ShowTutorialHeader"];
			pm.Add("ShowTutorialHeader", val);
		}

		if (param != null && param.ContainsKey("ShowTutorialFooter"))
		{
			object val = param["ShowTutorialFooter"];
			pm.Add("ShowTutorialFooter", val);
		}

		if (param != null && param.ContainsKey("bundleId"))
		{
			bundleID = param["bundleId"].ToString();
		}

		if (param != null && param.ContainsKey("showReplayButton"))
		{
			// Only the key's presence counts, so a stored false still sends true.
			pm.Add("showReplayButton", true);
		}

		// Profile values are added on every call, including the null-param refreshes, so the bar
		// always shows current counts.
		pm.Add("coinsCount", PlayerProfile.Instance.Coins);
		pm.Add("energyCount", PlayerProfile.Instance.EnergyValue);

		pm["XP"] = PlayerProfile.Instance.XP;
		pm["progress"] = XPManager.Instance.GetXPBarValue(PlayerProfile.Instance.XP);

		_view.UpdateGui(pm);
	}

	/// <summary>
	/// The as-cast gives null if the view is not a TopView, and the += would then throw
	/// NullReferenceException.
	/// </summary>
	public override void SubscribeViewEvents()
	{
		(_view as TopView).EvButtonProfilePressed += OnProfileButtonPressed;
		(_view as TopView).EvButtonCoinAddPressed += OnCoinAddButtonPressed;
		(_view as TopView).EvButtonEnergyAddPressed += OnEnergyAddButtonPressed;
		(_view as TopView).EvButtonMyMusicPressed += OnMyMusicButtonPressed;
		(_view as TopView).EvButtonBackPressed += OnBackButtonPressed;
		(_view as TopView).EvButtonSettingsPressed += OnSettingsButtonPressed;
		(_view as TopView).EvButtonStorePressed += OnStoreButtonPressed;
	}

	public override void UnsubscribeViewEvents()
	{
		(_view as TopView).EvButtonProfilePressed -= OnProfileButtonPressed;
		(_view as TopView).EvButtonCoinAddPressed -= OnCoinAddButtonPressed;
		(_view as TopView).EvButtonEnergyAddPressed -= OnEnergyAddButtonPressed;
		(_view as TopView).EvButtonMyMusicPressed -= OnMyMusicButtonPressed;
		(_view as TopView).EvButtonBackPressed -= OnBackButtonPressed;
		(_view as TopView).EvButtonSettingsPressed -= OnSettingsButtonPressed;
		(_view as TopView).EvButtonStorePressed -= OnStoreButtonPressed;
	}
	#endregion

	#region View Callback
	private void OnBackButtonPressed()
	{
		// While the tutorial is unfinished, Back advances it only when the next step is
		// StartPlayingMusic and otherwise does nothing.
		if (TutorialManager.Instance.IsTutorialComplete == false)
		{
			if (TutorialManager.Instance.IsNextStep(TutorialStep.StartPlayingMusic))
			{
				TutorialManager.Instance.RunNextStep(true);
			}
			return;
		}

		GuiBaseController controller = MELLENIA.GUI.GUISystem.Instance.GetController(MELLENIA.GUI.GUISystem.Instance.CurrentScreenId);
		controller.OnBackPressed();
	}

	private void OnProfileButtonPressed()
	{
		MELLENIA.GUI.GUISystem.Instance.NavigateAnim("NewProfile", null, true, false);
	}

	private void OnCoinAddButtonPressed()
	{
		// The coin button opens the store only once purchase data exists; the energy and store
		// buttons navigate without this check.
		if (Singleton<MELLENIA.Purchases.PurchasesModule>.Instance.PurchasesData == null)
			return;

		MELLENIA.GUI.GUISystem.Instance.NavigateAnim("StoreView", null, true, false);
	}
	private void OnEnergyAddButtonPressed()
	{
		MELLENIA.GUI.GUISystem.Instance.NavigateAnim("StoreView", null, true, false);
	}

	private void OnMyMusicButtonPressed()
	{
		MELLENIA.GUI.GUISystem.Instance.NavigateAnim("MyMusic", null, true, false);
	}

	private void OnSettingsButtonPressed()
	{
		MELLENIA.GUI.GUISystem.Instance.NavigateAnim("NewSettings", null, true, false);
	}

	private void OnStoreButtonPressed()
	{
		MELLENIA.GUI.GUISystem.Instance.NavigateAnim("StoreView", null, true, false);
	}

	#endregion
	public override void SubscribeAppEvents()
	{
		PlayerProfile.EvSubscriptionStateChanged += PlayerProfile_EvSubscriptionStateChanged;
		// Removal with a new delegate still works, because delegates compare equal by target and
		// method.
		PlayerProfile.EvEnergyChanged += new System.Action<int>(OnEnergyChanged);
	}

	public override void UnsubscribeAppEvents()
	{
		PlayerProfile.EvSubscriptionStateChanged -= PlayerProfile_EvSubscriptionStateChanged;
		PlayerProfile.EvEnergyChanged -= new System.Action<int>(OnEnergyChanged);
	}

	void PlayerProfile_EvSubscriptionStateChanged()
	{
		UpdateGui(null);
	}

	/// <summary>
	/// The delta is ignored, and UpdateGui rereads energy from the profile.
	/// </summary>
	public void OnEnergyChanged(int delta)
	{
		UpdateGui();
	}
}
