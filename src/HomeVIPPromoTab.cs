/*
 * Runs one promo tab on the home screen: a featured pack tab, or a Facebook tab. Init binds the
 * named elements and hides the subscription sub-container. SetData picks the content by index and
 * attaches a click listener to the one button the first time each index is used. Featured tabs
 * store a bundle and ownership, load cover art through SetCoverImage, and raise
 * EvPlayButtonPressed with true. The Facebook tab raises EvFBButtonPressed.
 */
using System;
using MELLENIA.Cache;
using MELLENIA.PlayerProfile;
using MELLENIA.Utils;
using UnityEngine;
using UnityEngine.Events;

public class HomeVIPPromoTab : MonoBehaviour
{
	private UIContainer container;
	private UIContainer VIPContainer;

	private UIImage packImageBG;
	private UIImage packImage;
	private UIImage fade;
	private UIImage blur;
	private UIImage VIPImage;
	private UIImage FBImage;
	private UITextbox titleText;
	private UITextbox subscribeText;
	private UITextbox subscribedText;
	private UITextbox nowText;
	private UITextbox playNowText;

	private UIButton button;

	private MusicBundle bundleData;

	private bool isOwned;

	/// <summary>
	/// Tab1Set, Tab3Set and Tab4Set record whether SetData has attached the button listener for
	/// index 0, 1 and 2, so repeated calls for the same index add it only once.
	/// </summary>
	private bool Tab1Set;
	private bool Tab2Set;
	private bool Tab3Set;
	private bool Tab4Set;

	// Allows us to notify the current container when the play button has been pressed, this shares data back up the main container
	public event Action<MusicBundle, bool, bool> EvPlayButtonPressed;
	public event Action EvPromoAdvertPressed;
	public event Action EvFBButtonPressed;

	public void Init(UIContainer parentContainer, string name)
	{
		container = parentContainer.GetContainer(name);

		packImageBG = container.GetElement<UIImage>("PackArtBG");
		packImage = container.GetElement<UIImage>("PackImage");
		titleText = container.GetElement<UITextbox>("TitleText");
		VIPImage = container.GetElement<UIImage>("VIPImage");
		FBImage = container.GetElement<UIImage>("FBImage");
		playNowText = container.GetElement<UITextbox>("PlayNowText");
		VIPContainer = container.GetContainer("SubContainer");
		button = container.GetElement<UIButton>("Button");
		fade = container.GetElement<UIImage>("Fade");
		blur = container.GetElement<UIImage>("Blur");

		subscribedText = VIPContainer.GetElement<UITextbox>("SubscribedText");
		subscribeText = VIPContainer.GetElement<UITextbox>("SubscribeText");
		nowText = VIPContainer.GetElement<UITextbox>("NowText");

		// The sub-container starts hidden, and nothing in this class shows it.
		VIPContainer.Hide();
	}
	public void SetSOTDData()
	{

	}

	public void SetAllPacksData()
	{

	}

	// Sets the data for the current item
	public void SetData(MusicBundle bundle, bool owned, int index)
	{
		// The VIP and Facebook images start hidden, so only case 1 brings the Facebook image back.
		VIPImage.Hide();
		FBImage.Hide();

		switch (index)
		{
			// Indices 0 and 2 both show a featured pack with the same texts, and differ only in
			// which flag guards the listener.
			case 0:
				if (UILocalisation.Instance.Enabled)
				{
					titleText.SetLocalisationKey("mainmenu_viptab_featuredpack_title");
					titleText.Localise();
					playNowText.SetLocalisationKey("mainmenu_playnowtext");
					playNowText.Localise();
				}
				else
				{
					titleText.SetText("Featured Pack");
					playNowText.SetText("Play Now");
				}
				bundleData = bundle;
				isOwned = owned;

				MELLENIAContentProvider.Instance.LoadTexture(bundle.packArt, SetCoverImage);
				// Listeners are never removed. If one instance is given several indices, every
				// listener added stays on the same button and all of them run on a click.
				if (!Tab1Set)
				{
					button.AddListener(OnCoverButtonPressed);
					Tab1Set = true;
				}
				break;

			case 1:
				if (UILocalisation.Instance.Enabled)
				{
					titleText.SetLocalisationKey("mainmenu_viptab_facebook_title");
					titleText.Localise();
					playNowText.SetLocalisationKey("mainmenu_viptab_facebook_message");
					playNowText.Localise();
				}
				else
				{
					titleText.SetText("Featured Pack");
					playNowText.SetText("Play Now");
				}
				// The Facebook tab swaps the pack art layers for the Facebook image. They are not
				// shown again by the other cases.
				FBImage.Show();
				packImageBG.Hide();
				fade.Hide();
				blur.Hide();
				packImage.Hide();
				if (!Tab3Set)
				{
					// The lambda reads the event when it is clicked, so handlers subscribed after
					// this call still receive it.
					button.AddListener(() =>
					{
						if (EvFBButtonPressed != null)
						{
							EvFBButtonPressed();
						}
					});
					Tab3Set = true;
				}
				break;

			case 2:
				if (UILocalisation.Instance.Enabled)
				{
					titleText.SetLocalisationKey("mainmenu_viptab_featuredpack_title");
					titleText.Localise();
					playNowText.SetLocalisationKey("mainmenu_playnowtext");
					playNowText.Localise();
				}
				else
				{
					titleText.SetText("Featured Pack");
					playNowText.SetText("Play Now");
				}
				// The owned argument is stored as given, unlike the play-now tab, which looks
				// ownership up itself.
				bundleData = bundle;
				isOwned = owned;

				MELLENIAContentProvider.Instance.LoadTexture(bundle.packArt, SetCoverImage);
				if (!Tab4Set)
				{
					button.AddListener(OnCoverButtonPressed);
					Tab4Set = true;
				}
				break;
		}
	}

	// Called back once we have loaded the cover image for the bundle
	private void SetCoverImage(string key, Texture2D texture)
	{
		// A null texture from a failed load leaves the current art.
		if (texture == null)
		{
			return;
		}

		packImageBG.SetImage(texture);
		packImage.SetImage(texture);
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

	// When the user clicks on a bundle cover
	private void OnCoverButtonPressed()
	{
		if (EvPlayButtonPressed != null)
		{
			// True marks the press as coming from this promo tab. The play-now tab sends false for
			// the same kind of event.
			EvPlayButtonPressed(bundleData, isOwned, true);
		}
	}
}
