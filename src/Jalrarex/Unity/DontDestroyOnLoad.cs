/*
 * Keeps the attached GameObject alive across scene loads once its Awake runs.
 */
using UnityEngine;

namespace Jalrarex.Unity
{
  public class DontDestroyOnLoad : MonoBehaviour
  {
    public DontDestroyOnLoad()
    {
    }

    void Awake()
    {
      GameObject.DontDestroyOnLoad(gameObject);
    }
  }
}
