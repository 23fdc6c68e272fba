using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Зона у кратера. Игрок заезжает сюда до манипулятора. Если на щитке выбраны не те 48 В,
/// привод отказывает, и робот один уехать назад уже не может.
/// </summary>
[RequireComponent(typeof(Collider))]
public class DriveFailureZone : MonoBehaviour
{
    public Switchboard switchboard;

    [Tooltip("Отказать в любом случае, независимо от щитка (для теста)")]
    public bool failRegardless;

    /// <summary>
    /// Какая тяга остаётся после отказа. 0 значит вообще не едет, 0.25 значит еле-еле.
    /// </summary>
    [Range(0f, 1f)]
    public float availabilityAfterFailure;

    [Header("События (реплика Палыча, музыка, подсказка про манипулятор)")]
    public UnityEvent onDriveFailed;
    public UnityEvent onPassedSafely;

    private bool _triggered;

    void Reset()
    {
        Collider col = GetComponent<Collider>();
        if (col != null)
        {
            col.isTrigger = true;
        }
    }

    void OnTriggerEnter(Collider other)
    {
        // Fires once per zone; later entries, including a return trip, are ignored.
        if (_triggered)
        {
            return;
        }

        // Parent lookup lets any child collider of the rover, such as a wheel, count.
        RoverController rover = other.GetComponentInParent<RoverController>();
        if (rover == null)
        {
            return;
        }

        _triggered = true;

        // Judged by the real requirement, not the blueprint; with no switchboard assigned only
        // failRegardless can cause a failure.
        bool fails = failRegardless || (switchboard != null && switchboard.DriveWillFail);
        if (fails)
        {
            // Only reduces availability; nothing here restores it.
            rover.driveAvailability = availabilityAfterFailure;
            if (onDriveFailed != null)
            {
                onDriveFailed.Invoke();
            }
        }
        else
        {
            if (onPassedSafely != null)
            {
                onPassedSafely.Invoke();
            }
        }
    }
}
