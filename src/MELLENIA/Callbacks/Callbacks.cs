/*
 * Delegate shapes for asynchronous answers. ActionCallback reports success with a result, and its
 * generic form adds a data object. OperationCallback takes one result and is contravariant in T.
 */
namespace MELLENIA.Callbacks
{
    public delegate void SimpleCallback();

    public delegate void ActionCallback(bool success, object result);

    public delegate void ActionCallback<T>(bool success, T result, object data);

    public delegate void BoolCallback(bool value);

    public delegate void IntCallback(int value);

    public delegate void StringCallback(string value);

    public delegate void ResultCallback(object sender, bool success, object result);

    public delegate void OperationCallback<in T>(T result);
}
