using System;
using Jalrarex.Async;

namespace Jalrarex.Unity.Content
{
    /// <summary>
    /// Loads content by path and unloads it again.
    /// </summary>
    public interface IContentProvider
    {
        IResultAsyncOperation LoadAsync(string path, Type type, object asyncState);

        bool Unload(object value);

        bool ForceUnload(object value);

        void UnloadAll();
    }
}
