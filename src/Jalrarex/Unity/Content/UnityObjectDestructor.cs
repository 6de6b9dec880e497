/*
 * Destructor that destroys any engine object with UnityEngine.Object.Destroy, whatever its path.
 */
using System;

namespace Jalrarex.Unity.Content
{
    public class UnityObjectDestructor : IObjectDestructor
    {
        public UnityObjectDestructor() { }

        public bool CanDestroy(string path, object value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            // Claims every engine object type. Where destructors overlap, the provider uses
            // whichever one it finds first.
            return (value is UnityEngine.Object);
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

            // Object.Destroy postpones the actual destruction until after the current frame's
            // update.
            UnityEngine.Object.Destroy(obj);
        }
    }
}
