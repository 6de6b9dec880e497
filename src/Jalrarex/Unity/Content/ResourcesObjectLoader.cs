using System;
using System.Collections.Generic;
using Jalrarex.Async;
using UnityEngine;

namespace Jalrarex.Unity.Content
{
    public class ResourcesObjectLoader : IObjectLoader, IObjectDestructor
    {
        private static readonly ICollection<string> SupportedUrlSchemes = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase) { "res", "resources" };

        public ResourcesObjectLoader() { }

        private static bool SupportedPath(string path)
        {
            Uri uri;
            if (!Uri.TryCreate(path, UriKind.Absolute, out uri))
            {
                return false;
            }

            if (!uri.IsAbsoluteUri)
            {
                return false;
            }

            return SupportedUrlSchemes.Contains(uri.Scheme);
        }

        /// <summary>
        /// The type is not checked, so this loader claims every res or resources path whatever type
        /// is requested.
        /// </summary>
        public bool CanLoad(string path, Type type)
        {
            return SupportedPath(path);
        }

        public IResultAsyncOperation LoadAsync(string path, Type type, object asyncState)
        {

            var schemeIndex = path.IndexOf("://");
            if (schemeIndex >= 0)
            {
                path = path.Substring(schemeIndex + 3);
            }

            var request = Resources.LoadAsync(path, type);
            return request.AsAsyncOperation(asyncState);
        }

        /// <summary>
        /// CanLoad ignores the type, so this depends on the path alone.
        /// </summary>
        public bool CanDestroy(string path, object value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            var valueType = value.GetType();
            return CanLoad(path, valueType);
        }

        public void Destroy(string path, object value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            var obj = value as UnityEngine.Object;
            if (obj == null)
            {
                throw new InvalidOperationException();
            }

            // The value itself is not destroyed. UnloadUnusedAssets frees assets that nothing
            // references any more, so the value goes only once no references to it remain.
            Resources.UnloadUnusedAssets();
        }
    }
}
