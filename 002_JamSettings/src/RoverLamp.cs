/*
 * Switches a Light and an optional glow object together and keeps IsOn as their single state.
 * Changes made by the player play a click and raise Changed, while the starting state is applied
 * silently.
 */
using System;
using UnityEngine;

/// <summary>
/// Фонарь: вкл/выкл, источник света плюс эмиссивный меш и звук щелчка.
/// </summary>
public class RoverLamp : MonoBehaviour
{
    public Light lampLight;
    [Tooltip("Необязательно: объект линзы или конуса света, включается вместе с лампой")]
    public GameObject glowObject;
    public bool startOn;

    [Header("Звук (необязательно)")]
    public AudioSource audioSource;
    public AudioClip clickClip;

    public bool IsOn { get; private set; }

    public event Action<bool> Changed;

    /// <summary>
    /// Applies startOn even when it is false, so the scene objects match IsOn from the start, with
    /// no click or event.
    /// </summary>
    void Awake() => Apply(startOn, notify: false);

    public void Toggle() => SetOn(!IsOn);

    public void SetOn(bool on)
    {
        if (on == IsOn) return;
        Apply(on, notify: true);
    }

    void Apply(bool on, bool notify)
    {
        IsOn = on;
        if (lampLight != null) lampLight.enabled = on;
        if (glowObject != null) glowObject.SetActive(on);

        if (notify)
        {
            if (audioSource != null && clickClip != null)
                audioSource.PlayOneShot(clickClip);
            Changed?.Invoke(on);
        }
    }
}
