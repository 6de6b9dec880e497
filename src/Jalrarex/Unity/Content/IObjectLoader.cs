using System;
using Jalrarex.Async;

namespace Jalrarex.Unity.Content
{
    public interface IObjectLoader
    {
        bool CanLoad(string path, Type type);

        IResultAsyncOperation LoadAsync(string path, Type type, object asyncState);
    }
}
