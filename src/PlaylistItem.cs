/*
 * Shows one owned pack's art as a playlist entry, found by this GameObject's own name under the
 * given container.
 */
using MELLENIA.PlayerProfile;
using MELLENIA.Utils;
using UnityEngine;

using MELLENIA.Cache;

public class PlaylistItem : MonoBehaviour 
{
	private UIContainer container;

	private UIImage packImage;

	private BoughtBundleData bundle;


	#region Setup and cleanup

	/// <summary>
	/// Must run before SetData, because the container and image are resolved here.
	/// </summary>
	public void Init(UIContainer playlistContainer)
    {
		container = playlistContainer.GetContainer(this.name);
		packImage = container.GetElement<UIImage>("PLAYLIST-ITEM");
    }
	#endregion

	#region Update methods

	/// <summary>
	/// The entry is shown only after its texture arrives. An unknown bundle or a failed load logs
	/// an error and leaves the entry's visibility unchanged.
	/// </summary>
	public void SetData(BoughtBundleData b)
    {

        bundle = b;
		MusicBundle musicBundle = MELLENIAContentProvider.Instance.GetBundle(bundle.bundleId);
		if(musicBundle == null)
		{
			Debug.LogErrorFormat("ERROR: Music bundle failed to load for bundle '{0}'.", bundle.bundleId);
			return;
		}
		
		MELLENIAContentProvider.Instance.LoadTexture(musicBundle.packArt, LoadBundleTexture);
	}

	void LoadBundleTexture(string key, Texture2D texture)
	{
		if(texture == null)
		{
			Debug.LogErrorFormat("ERROR: Texture failed to load for key '{0}'.", key);
			return;
		}

		packImage.SetImage(texture);
		Show();
	}

	public void Show()
    {
		container.Show();
    }

    public void Hide()
    {
		container.Hide();
    }
	#endregion
}
