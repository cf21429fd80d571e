/*
 * Declares a Unity component with no members, relying entirely on MonoBehaviour.
 */
using UnityEngine;
using Prime31;


public class EtceteraEventListener : MonoBehaviour
{
}
