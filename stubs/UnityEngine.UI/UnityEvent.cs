// Stand-in for Unity UI's UnityEngine.Events (UnityAction, UnityEvent), written from the game's callers.
// Listeners added at run time only; an exception in a listener goes out of Invoke to its caller.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

    [Serializable]
    public abstract class UnityEventBase
    {
        // Run-time listeners are not copied by Instantiate, as in Unity.
        [NonSerialized] List<Delegate> calls;

        protected void AddCall(Delegate call)
        {
            if (call == null) return;
            (calls ?? (calls = new List<Delegate>())).Add(call);
        }

        protected void RemoveCall(Delegate call)
        {
            if (calls != null) calls.RemoveAll(c => c.Equals(call));
        }

        protected Delegate[] Calls() => calls == null ? new Delegate[0] : calls.ToArray();

        public void RemoveAllListeners() => calls?.Clear();

        public int GetListenerCount() => calls == null ? 0 : calls.Count;
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => AddCall(call);
        public void RemoveListener(UnityAction call) => RemoveCall(call);
        public void Invoke()
        {
            foreach (var c in Calls()) ((UnityAction)c)();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => AddCall(call);
        public void RemoveListener(UnityAction<T0> call) => RemoveCall(call);
        public void Invoke(T0 arg0)
        {
            foreach (var c in Calls()) ((UnityAction<T0>)c)(arg0);
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) => AddCall(call);
        public void RemoveListener(UnityAction<T0, T1> call) => RemoveCall(call);
        public void Invoke(T0 arg0, T1 arg1)
        {
            foreach (var c in Calls()) ((UnityAction<T0, T1>)c)(arg0, arg1);
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2> call) => AddCall(call);
        public void RemoveListener(UnityAction<T0, T1, T2> call) => RemoveCall(call);
        public void Invoke(T0 arg0, T1 arg1, T2 arg2)
        {
            foreach (var c in Calls()) ((UnityAction<T0, T1, T2>)c)(arg0, arg1, arg2);
        }
    }
}
