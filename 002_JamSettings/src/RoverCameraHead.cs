using UnityEngine;

/// <summary>
/// Крутит подвес камеры мышью.
///
/// Не своё движение, а два <see cref="PivotHinge"/>, которые и так есть в сцене:
/// один по рысканию, другой по тангажу. Пределы угла держат сами шарниры.
/// </summary>
public class RoverCameraHead : MonoBehaviour
{
    public PivotHinge yawHinge;
    public PivotHinge pitchHinge;

    [Tooltip("Градусов на единицу движения мыши")]
    [Min(0.1f)] public float degreesPerMouseUnit = 3f;

    public bool invertYaw;
    public bool invertPitch;

    /// <summary>Сдвигает цели обоих шарниров на движение мыши.</summary>
    public void Look(float mouseX, float mouseY)
    {
        if (yawHinge != null)
        {
            // Nudge adds to the target, so fast mouse movement accumulates until the hinge limit
            // clamps it.
            yawHinge.Nudge(mouseX * degreesPerMouseUnit * (invertYaw ? -1f : 1f));
        }
        if (pitchHinge != null)
        {
            // Negated so moving the mouse up gives a negative pitch delta by default.
            pitchHinge.Nudge(-mouseY * degreesPerMouseUnit * (invertPitch ? -1f : 1f));
        }
    }

    /// <summary>Оба шарнира в нуль: камера смотрит вперёд.</summary>
    public void Recenter()
    {
        // SetTarget sends no events, and zero is clamped into each hinge's limits.
        if (yawHinge != null) yawHinge.SetTarget(0f);
        if (pitchHinge != null) pitchHinge.SetTarget(0f);
    }
}
