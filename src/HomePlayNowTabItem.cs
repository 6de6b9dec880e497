/*
 * Drives one tab of the home play-now strip. Init must run first: it finds the tab's named child
 * elements and links its three buttons to the three events. SetData then picks the content by
 * index: 0 shows the song of the day, or the first featured bundle when that feature is off; 1
 * shows the see-all-packs tab; 2 shows the last bought bundle, or the second featured one; 3 shows
 * the last played bundle. Cover art loads through the content provider and is applied in
 * SetCoverImage. The cover button reports the bundle and ownership that SetData stored.
 */
using System;
using MELLENIA.Cache;
using MELLENIA.PlayerProfile;
using MELLENIA.SongOfTheDay;
using MELLENIA.Utils;
using UnityEngine;
using UnityEngine.Events;

public class HomePlayNowTabItem : MonoBehaviour
{
	private UIContainer container;
	// SOTD
	private UIImage packImageBG;
	private UIImage packImage;
	private UIImage fade;
	private UIImage blur;

	// VIP
	private UIImage VIPImage;

	private UITextbox titleText;
	private UIButton button;
	private UIButton SOTDButton;
	private UIButton allPacksButton;

	private MusicBundle bundleData;
	/// <summary>
	/// This is public, so it is set from outside this class. Case 0 uses it for both the background
	/// and the foreground pack image while the song of the day is active.
	/// </summary>
	public Texture2D SOTDImage;

	private bool isOwned;
	private bool isFeatured;
	// SOTD

	// Allows us to notify the current container when the play button has been pressed, this shares data back up the main container
	public event Action<MusicBundle, bool, bool> EvPlayButtonPressed;
	public event Action EvSOTDButtonPressed;
	public event Action EvSeeAllPacksButtonPressed;

	/// <summary>
	/// Every element field used by SetData, Show and Hide is resolved here from the child container
	/// with the given name, so this must run before them.
	/// </summary>
	public void Init(UIContainer parentContainer, string name)
	{
		container = parentContainer.GetContainer(name);

		packImageBG = container.GetElement<UIImage>("PackArtBG");
		packImage = container.GetElement<UIImage>("PackImage");
		VIPImage = container.GetElement<UIImage>("VIPImage");
		titleText = container.GetElement<UITextbox>("TitleText");
		button = container.GetElement<UIButton>("Button");
		SOTDButton = container.GetElement<UIButton>("SOTDButton");
		allPacksButton = container.GetElement<UIButton>("AllPacksButton");
		fade = container.GetElement<UIImage>("Fade");
		blur = container.GetElement<UIImage>("Blur");

		SOTDButton.AddListener(OnSOTDButtonPressed);
		button.AddListener(OnCoverButtonPressed);
		allPacksButton.AddListener(OnAllPacksPressed);
	}

	public void SetSOTDData()
	{

	}

	public void SetAllPacksData()
	{

	}

	// Sets the data for the SOTD item
	public void SetData(MusicBundle bundle, bool owned, int index)
	{
		// Every button and the VIP image start hidden, so only the one the chosen case shows stays
		// visible. The pack image, fade and blur are changed only by case 1.
		allPacksButton.Hide();
		button.Hide();
		SOTDButton.Hide();
		VIPImage.Hide();

		// The index picks the tab kind. For example, index 2 with a null bundle falls through to
		// the second featured bundle.
		switch (index)
		{
			case 0:
				// The song of the day branch sets only the title, images and SOTD button.
				// bundleData and isOwned keep whatever an earlier call stored.
				if (Singleton<SOTDModule>.Instance.IsSOTDActive)
				{
					if (UILocalisation.Instance.Enabled)
					{
						titleText.SetLocalisationKey("mainmenu_songoftheday");
						titleText.Localise();
					}
					else
					{
						titleText.SetText("Song Of The Day");
					}
					packImageBG.SetImage(SOTDImage);
					packImage.SetImage(SOTDImage);
					SOTDButton.Show();
				}
				else
				{
					MusicBundle[] bundles = MELLENIAContentProvider.Instance.GetFeaturedBundles();

					// When the provider returns no featured array, the bundle with id
					// 01_starter_pack is used instead.
					if (bundles != null)
					{
						bundleData = bundles[0];
					}
					else
					{
						bundleData = MELLENIAContentProvider.Instance.GetBundle("01_starter_pack");
					}
					if (UILocalisation.Instance.Enabled)
					{
						// A bundle's localisation key is its bundle id, so the title follows the
						// current language.
						titleText.SetLocalisationKey(bundleData.bundleId);
						titleText.Localise();
					}
					else
					{
						titleText.SetText(bundleData.Name);
					}

					// Ownership is looked up in the player profile by bundle id, and the owned
					// argument is not used. The result is what the cover button later reports.
					isOwned = PlayerProfile.Instance.IsBoughtBundleActive(bundleData.bundleId);
					// The texture arrives later through SetCoverImage, so the old art stays
					// visible until then.
					MELLENIAContentProvider.Instance.LoadTexture(bundleData.packArt, SetCoverImage);
					button.Show();
				}
				break;

			case 1:
				if (UILocalisation.Instance.Enabled)
				{
					titleText.SetLocalisationKey("mainmenu_seeallpacks_message");
					titleText.Localise();
				}
				else
				{
					titleText.SetText("See All Packs");
				}
				// The see-all-packs tab drops all the pack art layers and shows the VIP image in
				// their place.
				packImage.Hide();
				fade.Hide();
				blur.Hide();
				packImageBG.Hide();
				VIPImage.Show();
				allPacksButton.Show();
				break;

			case 2:
				// A non-null bundle is the last bought pack. Null falls back to the featured
				// bundles, this time using index 1.
				if (bundle != null)
				{
					if (UILocalisation.Instance.Enabled)
					{
						titleText.SetLocalisationKey("mainmenu_lastbought_title");
						titleText.Localise();
					}
					else
					{
						titleText.SetText("Last Bought Pack");
					}
					bundleData = bundle;
					isOwned = PlayerProfile.Instance.IsBoughtBundleActive(bundleData.bundleId);
					MELLENIAContentProvider.Instance.LoadTexture(bundle.packArt, SetCoverImage);
					button.Show();
				}
				else
				{
					MusicBundle[] bundles = MELLENIAContentProvider.Instance.GetFeaturedBundles();

					if (bundles != null)
					{
						bundleData = bundles[1];
					}
					else
					{
						bundleData = MELLENIAContentProvider.Instance.GetBundle("01_starter_pack");
					}
					if (UILocalisation.Instance.Enabled)
					{
						titleText.SetLocalisationKey(bundleData.bundleId);
						titleText.Localise();
					}
					else
					{
						titleText.SetText(bundleData.Name);
					}

					isOwned = PlayerProfile.Instance.IsBoughtBundleActive(bundleData.bundleId);
					MELLENIAContentProvider.Instance.LoadTexture(bundleData.packArt, SetCoverImage);
					button.Show();
				}
				break;

			case 3:
				if (UILocalisation.Instance.Enabled)
				{
					titleText.SetLocalisationKey("mainmenu_lastplayedtab_title");
					titleText.Localise();
				}
				else
				{
					titleText.SetText("Last Played Pack");
				}
				// The last played case uses the given bundle directly, with no fallback.
				bundleData = bundle;
				isOwned = PlayerProfile.Instance.IsBoughtBundleActive(bundleData.bundleId);
				MELLENIAContentProvider.Instance.LoadTexture(bundle.packArt, SetCoverImage);
				button.Show();
				break;


		}
	}

	// Called back once we have loaded the cover image for the bundle
	private void SetCoverImage(string key, Texture2D texture)
	{
		// A failed load returns null and leaves the previous art in place.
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
			// The third argument is false here. The VIP promo tab raises the same kind of event
			// with true.
			EvPlayButtonPressed(bundleData, isOwned, false);
		}
	}

	// When the user chooses to view the songs of the day offerings
	private void OnSOTDButtonPressed()
	{
		if (EvSOTDButtonPressed != null)
		{
			EvSOTDButtonPressed();
		}
	}

	private void OnAllPacksPressed()
	{
		if (EvSeeAllPacksButtonPressed != null)
		{
			EvSeeAllPacksButtonPressed();
		}
	}
}
