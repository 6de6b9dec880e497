/*
 * Destructor that releases any IDisposable value by calling Dispose, whatever its path.
 */
using System;

namespace Jalrarex.Unity.Content
{
    public class DisposableObjectDestructor : IObjectDestructor
    {
        public DisposableObjectDestructor() { }

        /// <summary>
        /// Path is ignored; only whether the runtime value implements IDisposable decides.
        /// </summary>
        public bool CanDestroy(string path, object value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            return (value is IDisposable);
        }

        public void Destroy(string path, object value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            // A value that is not IDisposable throws InvalidOperationException, so Destroy works
            // only on values CanDestroy accepts.
            var disp = value as IDisposable;
            if (disp == null)
            {
                throw new InvalidOperationException();
            }

            disp.Dispose();
        }
    }
}
