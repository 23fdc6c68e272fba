using System.Collections;
using System.Reflection;
using UnityEngine;

namespace JamSettings
{
    /// <summary>
    /// Связывает FPSController с настройками: чувствительность мыши, инверсия Y и поле зрения.
    /// Навесить на любой объект сцены и в поле controller указать объект игрока с FPSController.
    /// <para>
    /// Значение меньше нуля и 0 в SettingsData означает "не трогать": берётся то, что
    /// заранее стоит на сцене. Так старое сохранение не перезапишет настройки сцены.
    /// </para>
    /// </summary>
    [DefaultExecutionOrder(100)]
    public class FPSSettingsBridge : MonoBehaviour
    {
        public FPSController controller;

        private FieldInfo _baseFovField;
        private float _sceneSensitivity;
        private float _sceneFov;
        private bool _ready;

        private IEnumerator Start()
        {
            // Search order is the field first, then this object, then the first FPSController in
            // the scene.
            if (controller == null) controller = GetComponent<FPSController>();
            if (controller == null) controller = FindFirstObjectByType<FPSController>();
            if (controller == null) yield break;

            // Дожидаемся, пока GameSettings и FPSController проснутся,
            // чтобы взять их значения как "значения по умолчанию сцены".
            yield return null;
            // The controller may have been destroyed during the one-frame wait.
            if (controller == null) yield break;

            // _baseFov is private on FPSController, so it is reached by reflection; if it is
            // renamed the lookup returns null and FOV is no longer applied.
            _baseFovField = typeof(FPSController).GetField("_baseFov",
                BindingFlags.NonPublic | BindingFlags.Instance);

            _sceneSensitivity = controller.mouseSensitivity;
            // Fallback angle used when neither the private field nor a child camera can be read.
            _sceneFov = 70f;
            if (_baseFovField != null)
                _sceneFov = (float)_baseFovField.GetValue(controller);
            else if (controller.cameraTransform != null)
            {
                var cam = controller.cameraTransform.GetComponentInChildren<Camera>();
                if (cam != null) _sceneFov = cam.fieldOfView;
            }

            // Subscribes only after scene values are captured, so Apply never fills defaults with
            // zeros.
            _ready = true;
            GameSettings.Applied += Apply;
            Apply();
        }

        private void OnDestroy() { GameSettings.Applied -= Apply; }

        private void Apply()
        {
            if (!_ready || controller == null) return;
            var d = GameSettings.Current;

            // Fills "leave alone" values with scene values in the shared settings object itself,
            // so later saves keep these numbers.
            if (d.mouseSensitivity <= 0) d.mouseSensitivity = _sceneSensitivity;
            if (d.fov <= 0) d.fov = _sceneFov;

            controller.mouseSensitivity = d.mouseSensitivity;
            controller.invertY = d.invertY;

            // Меняем базовый угол обзора.
            if (_baseFovField != null)
                _baseFovField.SetValue(controller, d.fov);
        }
    }
}
