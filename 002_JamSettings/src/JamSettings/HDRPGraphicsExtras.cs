using System;
using UnityEngine;
using UnityEngine.Rendering.HighDefinition;
using UnityEngine.SceneManagement;

namespace JamSettings
{
    /// <summary>
    /// Настройки, до которых нет прямого маршрута: применяются из небольших компонентов,
    /// которые слушают GameSettings.Applied.
    /// <para>
    /// HDRP: режим сглаживания ставится на камеры через HDAdditionalCameraData —
    /// при каждом применении настроек и после загрузки каждой сцены.
    /// </para>
    /// </summary>
    public static class HDRPGraphicsExtras
    {
        /// <summary>
        /// Runs once after the first scene loads; the -= before each += stops a second call from
        /// adding duplicate handlers.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        private static void Init()
        {
            GameSettings.Applied -= ApplyAntiAliasing;
            GameSettings.Applied += ApplyAntiAliasing;

            SceneManager.sceneLoaded -= OnSceneLoaded;
            SceneManager.sceneLoaded += OnSceneLoaded;

            // Applies once right away, since the first scene is already loaded when sceneLoaded
            // would have fired.
            ApplyAntiAliasing();
        }

        /// <summary>
        /// Cameras in newly loaded scenes start with their own mode, so it is set again on each
        /// load.
        /// </summary>
        private static void OnSceneLoaded(Scene scene, LoadSceneMode mode) => ApplyAntiAliasing();

        // Значения меню: 0 Выкл, 1 FXAA, 2 SMAA, 3 TAA.
        // В HDRP нет режима "только MSAA", поэтому ему соответствует TAA.
        private static void ApplyAntiAliasing()
        {
            int level = GameSettings.Current.antiAliasing;
            HDAdditionalCameraData.AntialiasingMode mode = level switch
            {
                0 => HDAdditionalCameraData.AntialiasingMode.None,
                1 => HDAdditionalCameraData.AntialiasingMode.FastApproximateAntialiasing,
                3 => HDAdditionalCameraData.AntialiasingMode.TemporalAntialiasing,
                _ => HDAdditionalCameraData.AntialiasingMode.SubpixelMorphologicalAntiAliasing
            };

            // Finds only active objects, so a camera enabled later keeps its own mode until the
            // next apply or scene load.
            var cameras = UnityEngine.Object.FindObjectsByType<HDAdditionalCameraData>(
                FindObjectsSortMode.None);
            foreach (var data in cameras)
                data.antialiasing = mode;
        }
    }
}
