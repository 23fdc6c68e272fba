/*
 * Serializable UnityEvent subclass with one string argument, so inspectors can wire it.
 */
using UnityEngine.Events;

[System.Serializable]
public class StringEvent : UnityEvent<string> { }
