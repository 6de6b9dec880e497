/*
 * Hands back a loaded asset of type T with its key.
 */
namespace MELLENIA.Cache
{
    public delegate void AssetLoadingCallback<T>(string key, T asset);
}
