/*
 * Declares a MonoBehaviour component with no members.
 */
using UnityEngine;


public class IOSLogging : MonoBehaviour {
}
