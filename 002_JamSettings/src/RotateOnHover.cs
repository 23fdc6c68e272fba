using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections;

/// <summary>
/// Скрипт для покрутки объекта вокруг оси Z на 360 градусов при наведении мыши.
/// </summary>
public class RotateOnHover : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [Header("Объект для вращения (иконка)")]
    public Transform targetToRotate;

    [Header("Настройки анимации")]
    public float rotationDuration = 0.4f;

    private bool isAnimating = false;
    private float startZ;

    public void OnPointerEnter(PointerEventData eventData)
    {
        // Hover during a spin is ignored; the flag is the only guard against overlapping spins.
        if (targetToRotate != null && !isAnimating)
        {
            StartCoroutine(Rotate360());
        }
    }

    private void OnDisable()
    {
        // Отключение объекта останавливает корутину: возвращаем исходный угол и снимаем флаг
        if (!isAnimating) return;
        targetToRotate.rotation = Quaternion.Euler(0f, 0f, startZ);
        isAnimating = false;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        // Ничего не делаем при выходе курсора, покрутка завершается сама
    }

    private IEnumerator Rotate360()
    {
        isAnimating = true;

        float elapsed = 0f;
        // Angle is read in world space and written as a pure Z rotation, so any X or Y tilt is
        // dropped.
        startZ = targetToRotate.eulerAngles.z;
        float endZ = startZ + 360f;

        while (elapsed < rotationDuration)
        {
            elapsed += Time.deltaTime;
            float t = elapsed / rotationDuration;

            // Вычисляем плавный угол вращения
            float zRotation = Mathf.Lerp(startZ, endZ, Mathf.SmoothStep(0f, 1f, t));
            targetToRotate.rotation = Quaternion.Euler(0f, 0f, zRotation);

            yield return null;
        }

        // Возвращаем точный исходный угол
        targetToRotate.rotation = Quaternion.Euler(0f, 0f, startZ);
        isAnimating = false;
    }
}
