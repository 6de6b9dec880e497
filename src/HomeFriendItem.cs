using System;
using MELLENIA.Cache;
using MELLENIA.GUI;
using MELLENIA.PlayerProfile;
using MELLENIA.Utils;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Wraps one friend avatar on the home screen; Init must run before SetData, since SetData uses the
/// Profile button and online container found there.
/// </summary>
public class HomeFriendItem
{
	private UIContainer container;
	private UIContainer onlineContainer;
	private UIButton Profile;

	private PlayerFriend friendData;

	public event Action<PlayerFriend> EvFriendButtonPressed;

	public HomeFriendItem()
	{

	}

	public void Init(UIContainer parent, string name)
	{
		container = parent.GetContainer(name);

		Profile = container.GetElement<UIButton>("Profile");
		Profile.AddListener(OnFriendButtonPressed);

		onlineContainer = container.GetContainer("Online");
	}

	// Sets the data for the current friend item
	public void SetData(PlayerFriend friend, bool show)
	{
		friendData = friend;

		Profile.Show();

		if (friend.IsMoozzo)
		{
			// Always request the profile pic again for Moozzo since some of the copies are out of date
			MELLENIAContentProvider.Instance.LoadPlayerIcon(PlayerFriend.Moozzo.GetPlayerData(), SetProfilePicture);
		}
		else
		{
			// If this friend doesn't have a profile pic that means it isn't uploaded to facebook yet
			// We don't want to hit cache miss every time so instead use the defualt loading message
			if (!string.IsNullOrEmpty(friend.ProfilePicture) && friend.ProfilePicture != GUILinks.Instance.DefaultProfilePicture.name)
			{
				MELLENIAContentProvider.Instance.LoadPlayerIcon(friend.GetPlayerData(), SetProfilePicture);
			}
			else
			{
				Profile.Image.SetImage(GUILinks.Instance.DefaultProfilePicture);
				Show();
			}
		}

		// The online marker follows the show argument.
		onlineContainer.ShowHide(show);
	}

	#region Buttons

	// Hides the container element, this is used when the page is just loaded in and there are no friends to show
	public void HidePlayer()
	{
		Profile.Hide();
	}

	// Called back when we have the friends profile pic
	private void SetProfilePicture(string key, Texture2D texture)
	{
		// A failed load leaves the container as it was, so it stays hidden unless something else
		// shows it.
		if (texture == null)
		{
			return;
		}

		Profile.Image.SetImage(texture);
		Show();
	}

	// Brings the container into view
	public void Show()
	{
		container.Show();
	}

	// Hides the container from view
	public void Hide()
	{
		container.Hide();
	}

	public void SetButtonEnabled(bool enabled)
	{
		Profile.Enabled = enabled;
	}

	// When the user clicks on this profile
	private void OnFriendButtonPressed()
	{
		// Passes the friend from the last SetData; a press before any SetData sends null.
		if (EvFriendButtonPressed != null)
		{
			EvFriendButtonPressed(friendData);
		}
	}

	#endregion
}
