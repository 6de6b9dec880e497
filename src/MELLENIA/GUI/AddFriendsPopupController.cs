/*
 * Drives the add-friends popup, where the player searches for a user ID and copies or shares their
 * own ID. A search goes to ServerConnection, and the result either opens the "AddFriendConfirm"
 * popup with the one match or tells the view the player was not found. The copy and share actions
 * build the same invite text, localised when UILocalisation is enabled and fixed English
 * otherwise. The NativeShare instance is created in OnInit, which must run before the share button
 * is used.
 */
using UnityEngine;
using MELLENIA.BackendConnection;
using System;
using MELLENIA.GUI;
using MELLENIA.Utils;
using System.Collections.Generic;
using MELLENIA.PlayerProfile;
using MELLENIA.Callbacks;
using GameSparks.Core;
using MELLENIA.Cache;

namespace MELLENIA.GUI
{
	public class AddFriendsPopupController : GuiBaseController
	{
		/// <summary>
		/// Holds the latest search result; it is replaced on each successful search.
		/// </summary>
		private List<FoundFriend> foundUserList;
		private NativeShare NS;
		public AddFriendsPopupController ()
		{
		}

		#region GuiBaseController implementation
		public override void OnGuiHidden ()
		{

		}

		public override void OnGuiShown (Dictionary<string, object> param = null)
		{
			UpdateGui(param);
		}

		public override void OnInit ()
		{
			NS = new NativeShare();
		}

		public override void SubscribeAppEvents ()
		{
		}

		public override void UnsubscribeAppEvents ()
		{
			
		}

		public override void SubscribeViewEvents ()
		{
			(_view as AddFriendsPopupView).EvCopyUIDButtonPressed += OnCopyUID;
			(_view as AddFriendsPopupView).EvShareUIDButtonPressed += OnShareUID;
			(_view as AddFriendsPopupView).EvSearchButtonPressed += OnSearch;
		}

		public override void UnsubscribeViewEvents ()
		{
			(_view as AddFriendsPopupView).EvCopyUIDButtonPressed -= OnCopyUID;
			(_view as AddFriendsPopupView).EvShareUIDButtonPressed -= OnShareUID;
			(_view as AddFriendsPopupView).EvSearchButtonPressed -= OnSearch;
		}

		public override void UpdateGui (Dictionary<string, object> param = null)
		{
			_view.UpdateGui( param );
		}

		#endregion
		void OnSearch(string UserID)
		{
			ServerConnection.Instance.SearchFriends(OnSearchResults, UserID);
		}

		/// <summary>
		/// A friend is accepted only when exactly one result comes back. A failed request, a result
		/// that is not a List&lt;FoundFriend&gt;, an empty list or, for example, two matches all
		/// end in ShowPlayerNotFound.
		/// </summary>
		void OnSearchResults( bool isSuccess, object loadedData)
		{
			if ( isSuccess )
			{
				foundUserList = loadedData as List<FoundFriend>;
				if (foundUserList != null && foundUserList.Count == 1)
				{
					// Closes "DeleteFriendPopup" before the confirmation popup opens and passes
					// the single match to it under the "friend" key.
					GUISystem.Instance.HidePopup("DeleteFriendPopup");
					Dictionary<string, object> data = new Dictionary<string, object>();
					data.Add("friend", foundUserList[0]);
					GUISystem.Instance.ShowPopup("AddFriendConfirm", data);
				}
				else
				{
					(_view as AddFriendsPopupView).ShowPlayerNotFound();
				}
			}
			else
			{
				(_view as AddFriendsPopupView).ShowPlayerNotFound();
			}
		}

		/// <summary>
		/// Logs both identifiers and hands the load to the content provider, which reports the
		/// texture through the callback.
		/// </summary>
		void GetPlayerIcon(AssetLoadingCallback<Texture2D> callback, string profilePicture, string fbid)
		{
			Debug.Log( "FB : " + fbid + " \n picture " + profilePicture);
			MELLENIAContentProvider.Instance.LoadPlayerIcon(profilePicture, fbid, callback);
		}

		void OnCopyUID(string UID)
		{
			
			Debug.Log( "AddFriendPanel - UID Copied" );
			if (UnitySingleton<UILocalisation>.Instance.Enabled)
			{
				string feedback=Singleton<LocalizationModule.Localization>.Instance.Get( "addfriends_share_text" );
				// Only the first localisation token in the text is replaced with the player's ID.
				feedback = feedback.Replace(UILocalisation.Tokens[0], UID);
				UniClipboard.SetText( feedback );
			}
			else{
				UniClipboard.SetText( "I've Beat The Intro! Can you beat me?\nAdd my ID : " + UID );
			}
			Dictionary<string, object> data = new Dictionary<string, object>();
			// With localisation disabled, the literal title and message are stored under the
			// localisation-key entries, so the "NewMessage" popup receives display text in place
			// of keys.
			if(UnitySingleton<UILocalisation>.Instance.Enabled)
			{data.Add("TitleLocalisationKey","addfriends_copied_title" );
			data.Add("MessageLocalisationKey", "addfriends_copied_message");}
			else{
				data.Add("TitleLocalisationKey","Copied to Clipboard" );
				data.Add("MessageLocalisationKey", "Your ID has been copied to the clipboard, Paste it into your favourite communication app and share it with your Friends.");
			}

			GUISystem.Instance.ShowPopup("NewMessage",data);
		}

		/// <summary>
		/// Builds the same text as OnCopyUID but sends it through the platform share sheet instead
		/// of the clipboard.
		/// </summary>
		void OnShareUID(string UID)
		{
			
			Debug.Log( "AddFriendPanel - UID Shared" );
			if (UnitySingleton<UILocalisation>.Instance.Enabled)
			{
				string feedback=Singleton<LocalizationModule.Localization>.Instance.Get( "addfriends_share_text" );
				feedback = feedback.Replace(UILocalisation.Tokens[0], UID);
				NS.SetText( feedback ).Share();
			}
			else{
				NS.SetText( "I've Beat The Intro! Can you beat me?\nAdd my ID : " + UID ).Share();
			}
		}
	}
}
