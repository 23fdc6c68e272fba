/*
 * Keeps a decorative body at a fixed direction and distance from a camera, scales it to cover a
 * chosen angular diameter, and slowly spins it. Start widens the camera's far clip plane once if
 * needed. LateUpdate then repositions, rescales and rotates the body each frame, after the camera
 * has moved.
 */
using UnityEngine;

/// <summary>
/// Декоративный шар на небе: Земля за окном рубки или Солнце. Это просто картинка далеко
/// </summary>
public class SkyBody : MonoBehaviour
{
    [Header("Камера, за которой следует тело")]
    [Tooltip("Если пусто, берётся Camera.main")]
    public Camera followCamera;

    [Header("Положение на небе")]
    [Tooltip("Градусы над горизонтом")]
    [Range(-10f, 90f)]
    public float elevation = 35f;

    [Tooltip("Градусы вокруг вертикали. 0 значит по оси +Z")]
    [Range(-180f, 180f)]
    public float azimuth;

    [Header("Размер")]
    [Tooltip("Расстояние до шара. Должно быть меньше дальности отсечения камеры.")]
    public float distance = 8000f;

    [Tooltip("Угловой диаметр в градусах. Земля с Луны около 1.9°, Солнце около 0.53°.")]
    public float angularDiameter = 1.9f;

    [Tooltip("Увеличить Far Clip камеры, если шар не помещается")]
    public bool autoFarClip = true;

    [Header("Вращение шара вокруг своей оси")]
    [Tooltip("Градусов в секунду. Настоящая Земля делает оборот за сутки, здесь вращение условное: чтобы мир выглядел живым.")]
    public float spinDegreesPerSecond = 0.5f;
    public Vector3 spinAxis = Vector3.up;

    void Start()
    {
        Camera cam = GetCamera();
        if (autoFarClip && cam != null)
        {
            // The far plane must reach past the body's far edge, with a 5% margin: a distance of
            // 8000 and a size of about 265 give (8000 + 132.7) * 1.05 ≈ 8539.
            float needed = (distance + AngularDiameterToSize() * 0.5f) * 1.05f;
            if (cam.farClipPlane < needed)
            {
                cam.farClipPlane = needed;
            }
        }
    }

    void LateUpdate()
    {
        Camera cam = GetCamera();
        if (cam == null)
        {
            return;
        }

        // The negative pitch tilts the forward vector upward by the elevation, and the yaw then
        // turns it around world up, starting from +Z.
        Vector3 dir = Quaternion.Euler(-elevation, azimuth, 0f) * Vector3.forward;
        transform.position = cam.transform.position + dir * distance;
        transform.localScale = Vector3.one * AngularDiameterToSize();

        transform.Rotate(spinAxis, spinDegreesPerSecond * Time.deltaTime, Space.World);
    }

    Camera GetCamera()
    {
        return followCamera != null ? followCamera : Camera.main;
    }

    float AngularDiameterToSize()
    {
        // Gives the width that spans the given angle at this distance, 2·d·tan(θ/2): 8000 units at
        // 1.9° gives about 265. This value is used as the uniform scale.
        return 2f * distance * Mathf.Tan(angularDiameter * 0.5f * Mathf.Deg2Rad);
    }
}
