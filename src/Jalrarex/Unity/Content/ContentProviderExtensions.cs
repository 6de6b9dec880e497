/*
 * Fluent helpers that register a loader, a destructor, or one object serving as both on a
 * ContentProvider, returning the same provider for chaining. The generic helper's constraint
 * requires a class implementing both interfaces, and it registers the object as a loader first,
 * then as a destructor.
 */
using System;

namespace Jalrarex.Unity.Content
{
    public static class ContentProviderExtensions
    {
        /// <summary>
        /// Null arguments throw ArgumentNullException here. An already registered loader makes
        /// RegisterLoader throw ArgumentException.
        /// </summary>
        public static ContentProvider WithLoader(this ContentProvider provider, IObjectLoader loader)
        {
            if (provider == null)
            {
                throw new ArgumentNullException("provider");
            }
            if (loader == null)
            {
                throw new ArgumentNullException("loader");
            }

            provider.RegisterLoader(loader);
            return provider;
        }

        /// <summary>
        /// Same checks as WithLoader; a duplicate makes RegisterDestructor throw ArgumentException.
        /// </summary>
        public static ContentProvider WithDestructor(this ContentProvider provider, IObjectDestructor destructor)
        {
            if (provider == null)
            {
                throw new ArgumentNullException("provider");
            }
            if (destructor == null)
            {
                throw new ArgumentNullException("destructor");
            }

            provider.RegisterDestructor(destructor);
            return provider;
        }

        /// <summary>
        /// Example: new ContentProvider(cache, keys).WithLoaderAndDestructor(new WWWObjectLoader())
        /// puts that one instance into both the loader set and the destructor set.
        /// </summary>
        public static ContentProvider WithLoaderAndDestructor<T>(this ContentProvider provider, T loaderAndDestructor)
            where T : class, IObjectLoader, IObjectDestructor
        {
            if (provider == null)
            {
                throw new ArgumentNullException("provider");
            }
            if (loaderAndDestructor == null)
            {
                throw new ArgumentNullException("loaderAndDestructor");
            }
            return provider.WithLoader(loaderAndDestructor).WithDestructor(loaderAndDestructor);
        }
    }
}
