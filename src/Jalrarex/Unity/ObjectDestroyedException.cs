/*
 * Exception that carries no message or data of its own; only its type tells it apart.
 */
using System;

namespace Jalrarex.Unity
{
    public class ObjectDestroyedException : Exception
    {
        public ObjectDestroyedException() { }
    }
}
