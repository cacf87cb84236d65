/*
 * Declares a Unity component that adds no fields or behavior.
 */
using UnityEngine;

public class GI_ProfileGUIManager : MonoBehaviour {
}
