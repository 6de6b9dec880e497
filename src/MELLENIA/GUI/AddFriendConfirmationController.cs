/*
 * Drives the popup that confirms sending a friend invite. Yes sends the invite for the ID the view
 * supplies, closes this popup and tells the "AddFriendPopup" view that the add succeeded. No only
 * closes the popup.
 */
using UnityEngine;
using MELLENIA.BackendConnection;
using MELLENIA.GUI;
using MELLENIA.Utils;
using System.Collections.Generic;
using MELLENIA.SingleAccountLogin;

namespace MELLENIA.GUI
{
	public class AddFriendConfirmationController : GuiBaseController
	{
		public AddFriendConfirmationController ()
		{
		}

		#region GuiBaseController implementation
		/// <summary>
		/// Passes no parameters, so the view is refreshed with a null dictionary when the popup is
		/// hidden.
		/// </summary>
		public override void OnGuiHidden ()
		{
			UpdateGui();
		}

		public override void OnGuiShown (Dictionary<string, object> param = null)
		{
			_view.UpdateGui(param);
		}

		public override void OnInit ()
		{
		}

		public override void SubscribeAppEvents ()
		{
		}

		public override void UnsubscribeAppEvents ()
		{
			
		}

		public override void SubscribeViewEvents ()
		{
			(_view as AddFriendConfirmationView).EvYesButtonPressed += OnYesButtonPressed;
			(_view as AddFriendConfirmationView).EvNoButtonPressed += OnNoButtonPressed;
		}

		public override void UnsubscribeViewEvents ()
		{
			(_view as AddFriendConfirmationView).EvYesButtonPressed -= OnYesButtonPressed;
			(_view as AddFriendConfirmationView).EvNoButtonPressed -= OnNoButtonPressed;
		}

		public override void UpdateGui (Dictionary<string, object> param = null)
		{
			_view.UpdateGui( param );
		}

		#endregion
		/// <summary>
		/// Success is reported right after InviteFriend is called, without any result from it. The
		/// popup is hidden before the add-friend view is updated, so that view receives the
		/// "Success" flag once this popup has closed.
		/// </summary>
		private void OnYesButtonPressed(string ID)
		{
			Singleton<AccountLogin>.Instance.InviteFriend(ID);
			GUISystem.Instance.HidePopup("AddFriendConfirm");
			Dictionary<string, object> data = new Dictionary<string, object>();
			data.Add("Success", true);
			GUISystem.Instance.UpdateView("AddFriendPopup", data);
		}

		private void OnNoButtonPressed()
		{
			GUISystem.Instance.HidePopup("AddFriendConfirm");
		}
	}
}
