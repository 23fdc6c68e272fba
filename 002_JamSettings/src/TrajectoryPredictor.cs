/*
 * Draws the predicted ballistic arc of a rigidbody under the lunar gravity vector. It steps
 * forward from the body's current position and velocity until a linecast hits ground or the step
 * limit runs out. Each LateUpdate refills the point buffer, passes it to the LineRenderer, and
 * places an optional marker at the hit point. Below the minimum speed, the line and the marker are
 * hidden.
 */
using UnityEngine;

/// <summary>
/// Дуга падения робота, если он сейчас отпустит газ. Обычная баллистика: стартует из
/// текущей точки с текущей скоростью и ускорением Ньютона, упирается в землю рейкастом.
/// </summary>
public class TrajectoryPredictor : MonoBehaviour
{
    public Rigidbody body;
    public LineRenderer line;

    [Header("Расчёт")]
    public LayerMask groundMask = ~0;
    public int maxSteps = 120;
    public float timeStep = 0.1f;

    [Tooltip("Точка старта дуги выше центра робота, чтобы луч не упирался в землю под колёсами")]
    public float startHeight = 0.4f;

    [Tooltip("Объект (например, плоский диск), который ставится в точку приземления")]
    public Transform landingMarker;

    [Header("Показ")]
    [Tooltip("Ниже этой скорости (м/с) дугу не показываем")]
    public float minSpeed = 1.5f;

    public bool showWhenAirborne = true;

    private Vector3[] _points;

    void Awake()
    {
        // Holds the start point plus at most one point per step.
        _points = new Vector3[maxSteps + 2];
        if (line != null)
        {
            line.useWorldSpace = true;
        }
        Hide();
    }

    void LateUpdate()
    {
        if (body == null || line == null)
        {
            return;
        }

        Vector3 velocity = body.linearVelocity;
        // Comparing squared values avoids a square root: the 1.5 m/s threshold becomes 2.25.
        if (velocity.sqrMagnitude < minSpeed * minSpeed)
        {
            Hide();
            return;
        }

        Vector3 gravity = Lunar.Gravity;
        Vector3 position = body.position + Vector3.up * startHeight;

        int count = 0;
        _points[count++] = position;

        bool hitGround = false;
        RaycastHit hit = new RaycastHit();

        for (int i = 0; i < maxSteps; i++)
        {
            // Uses the constant-acceleration step p + v·dt + ½·g·dt². Velocity is updated after
            // the position, so this step uses the velocity from the start of the interval.
            Vector3 next = position + velocity * timeStep + 0.5f * gravity * timeStep * timeStep;
            velocity += gravity * timeStep;

            // Testing the segment between consecutive samples catches ground crossed partway
            // through a step. The arc then ends at the exact hit point instead of the next sample.
            if (Physics.Linecast(position, next, out hit, groundMask, QueryTriggerInteraction.Ignore))
            {
                _points[count++] = hit.point;
                hitGround = true;
                break;
            }

            _points[count++] = next;
            position = next;
        }

        line.enabled = true;
        // Only the first count entries become line vertices, so points left in the buffer from
        // earlier frames are not drawn.
        line.positionCount = count;
        line.SetPositions(_points);

        if (landingMarker != null)
        {
            landingMarker.gameObject.SetActive(hitGround);
            if (hitGround)
            {
                // A small lift along the surface normal keeps the marker from sinking into the
                // ground, and the rotation aligns its up axis with the slope.
                landingMarker.position = hit.point + hit.normal * 0.02f;
                landingMarker.rotation = Quaternion.FromToRotation(Vector3.up, hit.normal);
            }
        }
    }

    void Hide()
    {
        if (line != null)
        {
            line.enabled = false;
        }
        if (landingMarker != null)
        {
            landingMarker.gameObject.SetActive(false);
        }
    }
}
