/*
 * Chooses a GUI skin asset bundle, loads the prefab named "Canvas" from it, and passes that prefab
 * to OnLoaded subscribers. GetGui picks the source: the bundled default from streaming assets, a
 * URL asked from the server (routed through OnGetGuiUrl), or, when offline, the URL saved by the
 * last successful external load. LoadExternal falls back to LoadInternal when the download fails
 * or the bundle has no Canvas, so every path ends in the default skin at worst. A subscriber must
 * be attached before loading finishes, because OnLoaded is invoked directly.
 */
using System;
using System.Collections;

using UnityEngine;

using MELLENIA.Utils;
using MELLENIA.Constants;
using MELLENIA.BackendConnection;

public class GUISkinsManager
{
    public event Action<GameObject> OnLoaded;

    /// <summary>
    /// Shortcode that means "use the skin shipped with the app" rather than one fetched by URL.
    /// </summary>
    const string   DEFAULT_GUI_SHORTCODE = "guiSkin_default_android";
    const string   DEFAULT_GUI_BUNDLE_NAME = "GUIDefaultAndroid";
    /// <summary>
    /// PlayerPrefs key holding the last external skin URL that loaded successfully; offline runs
    /// reuse it.
    /// </summary>
    const string   PP_GUI_URL_KEY = "guiSkinUrl";

    /// <summary>
    /// Passed as the cache version to LoadFromCacheOrDownload, so a cached bundle is reused only
    /// while this number is unchanged; raising it forces a fresh download.
    /// </summary>
    const int      skinVersion = 85;//temporary buildversion;
    const string   bundleExtension = ".unity3d";

    // Bundled skin loaded by an earlier call; Unity refuses to load the same bundle twice.
    static AssetBundle loadedInternalBundle;


    public void GetGui()
    {
        string guiCode = Singleton<AppConstants>.Instance.GUISkinShortCodeIAndroid;
        if (Singleton<AppModes>.Instance.IsOnline)
        {
            if (guiCode == DEFAULT_GUI_SHORTCODE)
            {
                CoroutineHelper.StartCorotine(LoadInternal(DEFAULT_GUI_BUNDLE_NAME));
                // Clearing the saved URL keeps a later offline start from loading an external skin
                // the server no longer assigns.
                PlayerPrefs.DeleteKey(PP_GUI_URL_KEY); // must be cleared if no more required

            }
            else
                ServerConnection.Instance.GetGuiUrl(guiCode, OnGetGuiUrl);
        }
        else if (guiCode == DEFAULT_GUI_SHORTCODE
                || (!PlayerPrefs.HasKey(PP_GUI_URL_KEY) ||
                    string.IsNullOrEmpty(PlayerPrefs.GetString(PP_GUI_URL_KEY))))
        {
            CoroutineHelper.StartCorotine(LoadInternal(DEFAULT_GUI_BUNDLE_NAME));
        }
        else
        {
            CoroutineHelper.StartCorotine(LoadExternal(PlayerPrefs.GetString(PP_GUI_URL_KEY)));
        }
    }

    IEnumerator LoadInternal(string itemName)
    {
        DateTime started = DateTime.Now;
        string path = Application.streamingAssetsPath + "/" + itemName + bundleExtension;
        // LoadFromCacheOrDownload needs the cache system ready, so this polls once per frame until
        // it is.
        while (!Caching.ready)
        {
            yield return null;
        }

        using (WWW www = WWW.LoadFromCacheOrDownload(path, skinVersion))
        {
            yield return www;

            AssetBundle bundle = www.assetBundle;
            if (bundle == null && loadedInternalBundle != null && loadedInternalBundle.name == itemName)
                bundle = loadedInternalBundle;
            if (bundle == null)
            {
                Debug.LogError("GUI skin bundle failed to load: " + www.error);
                yield break;
            }
            // Naming the bundle lets the check above recognise it on a later call for the same
            // item.
            bundle.name = itemName;
            loadedInternalBundle = bundle;

            AssetBundleRequest request = bundle.LoadAssetAsync<GameObject>("Canvas");
            yield return request.isDone;

            OnLoaded((request.asset as GameObject));

            www.Dispose();
        }
    }

    void OnGetGuiUrl(string url)
    {
        if (string.IsNullOrEmpty(url))
        {
            CoroutineHelper.StartCorotine(LoadInternal(DEFAULT_GUI_BUNDLE_NAME));
        }
        else
        {
            CoroutineHelper.StartCorotine(LoadExternal(url));
        }
    }

    IEnumerator LoadExternal(string url)
    {
        Debug.Log("LoadExternal  ..  " + url);
        while (!Caching.ready)
        {
            yield return null;
        }

        using (WWW www = WWW.LoadFromCacheOrDownload(url, skinVersion))
        {
            yield return www;

            if (!string.IsNullOrEmpty(www.error))
            {
                CoroutineHelper.StartCorotine(LoadInternal(DEFAULT_GUI_BUNDLE_NAME));
                yield break;
            }

            // Loads Canvas synchronously only to confirm it exists; a bundle without it is treated
            // like a failed download.
            if (www.assetBundle == null || www.assetBundle.LoadAsset<GameObject>("Canvas") == null)
            {
                CoroutineHelper.StartCorotine(LoadInternal(DEFAULT_GUI_BUNDLE_NAME));
            }
            else
            {
                AssetBundle bundle = www.assetBundle;

                OnLoaded(bundle.LoadAsset<GameObject>("Canvas"));
                // Saved only after a successful load, so a broken URL is never reused offline.
                PlayerPrefs.SetString(PP_GUI_URL_KEY, url);
            }

            www.Dispose();
        }
    }

}
