/*
 * Three levels of result: success and exception, then an untyped Result, then a typed Result that
 * hides it with new.
 */
using System;

namespace MELLENIA.Callbacks
{
    public interface IOperationResult
    {
        bool Success { get; }

        Exception ErrorException { get; }
    }

    public interface IAbstractOperationResult : IOperationResult
    {
        object Result { get; }
    }

    public interface IOperationResult<out T> : IAbstractOperationResult
    {
        new T Result { get; }
    }
}
