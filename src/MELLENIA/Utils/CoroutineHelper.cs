using System.Collections;
using Jalrarex.Unity;
using UnityEngine;

namespace MELLENIA.Utils
{
    /// <summary>
    /// Runs coroutines for classes that are not MonoBehaviours, on the shared coroutine host.
    /// </summary>
    public static class CoroutineHelper
    {
        public static Coroutine StartCorotine(IEnumerator routine)
        {
            return CoroutineHost.Instance.StartCoroutine(routine);
        }
    }
}
