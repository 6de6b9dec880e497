using Jalrarex.Unity;
using UnityEngine;

namespace MELLENIA.Utils
{
    /// <summary>
    /// The game's name for the MonoBehaviour singleton: an existing scene object, else a new one.
    /// </summary>
    public class UnitySingleton<T> : MonoBehaviourSingleton<T> where T : MonoBehaviour
    {
    }
}
