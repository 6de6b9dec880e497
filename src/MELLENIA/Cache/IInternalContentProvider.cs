using System;
using Jalrarex.Async;

namespace MELLENIA.Cache
{
    /// <summary>
    /// The content embedded in the game, consulted before downloaded content.
    /// </summary>
    public interface IInternalContentProvider
    {
        bool Contains(string path, Type type);

        IResultAsyncOperation LoadAsync(string path, Type type, object asyncState);

        bool Unload(object value);

        void UnloadAll();

        bool ForceUnload(object value);
    }
}
