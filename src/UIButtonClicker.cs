/*
 * An empty MonoBehaviour with no fields or methods.
 */
using MELLENIA.Utils;
using UnityEngine;
using UnityEngine.UI;

public class UIButtonClicker : MonoBehaviour
{
}
