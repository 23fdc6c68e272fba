/*
 * Samples frame rate, frame timings and memory counters and appends each sample as one text line
 * to a file under the persistent data path, optionally after a device information block. Awake
 * resolves the path and starts the profiler recorders, and Start then writes the header and the
 * first sample, so both depend on Awake having run first. Update accumulates unscaled time and
 * writes a new sample once per interval. Each line ends with a snapshot of the current
 * GameSettings values. Every write appends, so lines from earlier runs stay in the file. OnDestroy
 * releases the recorders.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;
using Random = UnityEngine.Random;
using Object = UnityEngine.Object;
using Unity.Profiling;

namespace JamSettings
{
    /// <summary>
    /// Пишет в файл FPS и занятую память раз в несколько секунд
    /// + шапку с информацией об устройстве. Вешается на любой объект в сцене.
    /// Файл лога: Application.persistentDataPath + имя из инспектора (по умолчанию
    /// performance_log.txt).
    /// </summary>
	[DefaultExecutionOrder(1000)]
    public class PerformanceLogger : MonoBehaviour
    {
        [Header("Логирование")]
        [Tooltip("Интервал записи в лог (секунды)")]
        public float intervalSeconds = 10f;

        /// <summary>
        /// Read only once, in Awake. Changing it at runtime does not move the log.
        /// </summary>
        [Tooltip("Имя файла лога (будет создан в Application.persistentDataPath)")]
        public string logFileName = "performance_log.txt";

        [Tooltip("Писать ли заголовок с информацией об устройстве при старте")]
        public bool logDeviceInfoOnStart = true;

        /// <summary>
        /// Counters started in Awake. When a recorder is not Valid, its column is written as 0
        /// rather than skipped.
        /// </summary>
        private ProfilerRecorder _systemMemoryRecorder;
        private ProfilerRecorder _gcMemoryRecorder;
        private ProfilerRecorder _gcReservedMemoryRecorder;
        private ProfilerRecorder _textureMemoryRecorder;
        private ProfilerRecorder _mainThreadTimeRecorder;
        /// <summary>
        /// Cached once in Awake. When it is false, the CPU and GPU frame columns always read 0.
        /// </summary>
        private bool _frameTimingEnabled;
        /// <summary>
        /// One-element buffer reused for every sample, so GetLatestTimings fills only the newest
        /// frame.
        /// </summary>
        private readonly FrameTiming[] _frameTimings = new FrameTiming[1];

        /// <summary>
        /// Shared by every sample and cleared at the start of WriteSample. The device header uses
        /// its own builder instead.
        /// </summary>
        private readonly StringBuilder _sb = new StringBuilder(1024);

        /// <summary>
        /// Reset to exactly zero rather than reduced by the interval, so any overshoot is dropped.
        /// For example, with an interval of 10, frames ending at 9.98 and 10.03 reset the timer at
        /// 10.03, and that 0.03 is lost.
        /// </summary>
        private float _timer;
        private string _logPath;
        private bool _initialized;
        /// <summary>
        /// Filled only when logDeviceInfoOnStart is set.
        /// </summary>
        private string _deviceHeader;

        private void Awake()
        {
            _logPath = Path.Combine(Application.persistentDataPath, logFileName);

            // Frame timing support is checked once here. The CPU and GPU columns in WriteSample
            // depend on this result.
            _frameTimingEnabled = FrameTimingManager.IsFeatureEnabled();
            _systemMemoryRecorder = ProfilerRecorder.StartNew(ProfilerCategory.Memory, "System Used Memory");
            _gcMemoryRecorder = ProfilerRecorder.StartNew(ProfilerCategory.Memory, "GC Used Memory");
            _gcReservedMemoryRecorder = ProfilerRecorder.StartNew(ProfilerCategory.Memory, "GC Reserved Memory");
            _textureMemoryRecorder = ProfilerRecorder.StartNew(ProfilerCategory.Memory, "Texture Memory");
            // This counter's LastValue is converted to milliseconds in WriteSample by multiplying
            // by 1e-6.
            _mainThreadTimeRecorder = ProfilerRecorder.StartNew(ProfilerCategory.Internal, "CPU Main Thread Frame Time");

            _initialized = true;
        }

        private void Start()
        {
            // The header goes first, then a blank line, so the device block is separated from the
            // sample lines below it.
            if (logDeviceInfoOnStart)
            {
                BuildDeviceHeader();
                WriteLine(_deviceHeader);
                WriteLine("");
            }
            WriteSample(); // первая запись сразу
        }

        private void Update()
        {
            if (!_initialized) return;

            // Unscaled time keeps logging going while Time.timeScale is 0, for example on a pause
            // screen.
            _timer += Time.unscaledDeltaTime;
            if (_timer >= intervalSeconds)
            {
                _timer = 0f;
                WriteSample();
            }
        }

        private void OnDestroy()
        {
            DisposeRecorders();
        }

        private void BuildDeviceHeader()
        {
            var sb = new StringBuilder();
            sb.AppendLine("=== DEVICE INFO ===");
            sb.AppendLine($"Timestamp: {DateTime.Now:yyyy-MM-dd HH:mm:ss}");
            sb.AppendLine($"Unity version: {Application.unityVersion}");
            sb.AppendLine($"Platform: {Application.platform}");
            sb.AppendLine($"OS: {SystemInfo.operatingSystem}");
            sb.AppendLine($"Device model: {SystemInfo.deviceModel}");
            sb.AppendLine($"Device name: {SystemInfo.deviceName}");
            sb.AppendLine($"CPU: {SystemInfo.processorType}");
            sb.AppendLine($"CPU cores: {SystemInfo.processorCount}");
            sb.AppendLine($"CPU frequency: {SystemInfo.processorFrequency} MHz");
            sb.AppendLine($"System memory: {SystemInfo.systemMemorySize} MB");
            sb.AppendLine($"GPU: {SystemInfo.graphicsDeviceName}");
            sb.AppendLine($"GPU vendor: {SystemInfo.graphicsDeviceVendor}");
            sb.AppendLine($"GPU memory: {SystemInfo.graphicsMemorySize} MB");
            sb.AppendLine($"Graphics API: {SystemInfo.graphicsDeviceType}");
            sb.AppendLine($"Screen: {Screen.width}x{Screen.height} @ {Screen.currentResolution.refreshRateRatio} Hz");
            sb.AppendLine($"Fullscreen: {Screen.fullScreenMode}");
            sb.AppendLine($"Frame Timing enabled: {_frameTimingEnabled}");
            // TrimEnd removes the trailing newline left by the last AppendLine, so WriteLine adds
            // exactly one line break.
            _deviceHeader = sb.ToString().TrimEnd();
        }

        private void WriteSample()
        {
            // FPS is taken from the current frame alone, not averaged. A delta of 0.016 s is
            // logged as 62.5.
            float fps = 1.0f / Time.unscaledDeltaTime;

            // The counter reports nanoseconds. For example, 16,600,000 × 1e-6 gives 16.60 ms.
            double mainThreadMs = _mainThreadTimeRecorder.Valid ? _mainThreadTimeRecorder.LastValue * 1e-6 : 0;

            double cpuFrameMs = 0;
            double gpuFrameMs = 0;
            if (_frameTimingEnabled)
            {
                // CaptureFrameTimings must come before GetLatestTimings so that the buffer holds
                // fresh data. If no timing is returned, both values stay 0.
                FrameTimingManager.CaptureFrameTimings();
                uint gotTimings = FrameTimingManager.GetLatestTimings(1, _frameTimings);
                if (gotTimings > 0)
                {
                    cpuFrameMs = _frameTimings[0].cpuFrameTime;
                    gpuFrameMs = _frameTimings[0].gpuFrameTime;
                }
            }

            // The recorders report bytes. For example, 524,288,000 / 1,048,576 gives 500.0 MB.
            double systemUsedMB = _systemMemoryRecorder.Valid ? _systemMemoryRecorder.LastValue / (1024.0 * 1024.0) : 0;
            double gcUsedMB = _gcMemoryRecorder.Valid ? _gcMemoryRecorder.LastValue / (1024.0 * 1024.0) : 0;
            double gcReservedMB = _gcReservedMemoryRecorder.Valid ? _gcReservedMemoryRecorder.LastValue / (1024.0 * 1024.0) : 0;
            double textureMB = _textureMemoryRecorder.Valid ? _textureMemoryRecorder.LastValue / (1024.0 * 1024.0) : 0;

            string settingsSummary = GetSettingsSummary();

            _sb.Clear();
            _sb.Append(DateTime.Now.ToString("HH:mm:ss"));
            // InvariantCulture keeps a dot as the decimal separator on any system locale, so the
            // columns parse the same everywhere.
            _sb.Append(" | FPS: ").Append(fps.ToString("F1", CultureInfo.InvariantCulture));
            _sb.Append(" | MainThread: ").Append(mainThreadMs.ToString("F2", CultureInfo.InvariantCulture)).Append(" ms");
            _sb.Append(" | CPU frame: ").Append(cpuFrameMs.ToString("F2", CultureInfo.InvariantCulture)).Append(" ms");
            _sb.Append(" | GPU frame: ").Append(gpuFrameMs.ToString("F2", CultureInfo.InvariantCulture)).Append(" ms");
            _sb.Append(" | SysMem: ").Append(systemUsedMB.ToString("F1", CultureInfo.InvariantCulture)).Append(" MB");
            _sb.Append(" | GC: ").Append(gcUsedMB.ToString("F1", CultureInfo.InvariantCulture)).Append(" MB");
            _sb.Append(" | GC reserved: ").Append(gcReservedMB.ToString("F1", CultureInfo.InvariantCulture)).Append(" MB");
            _sb.Append(" | Texture: ").Append(textureMB.ToString("F1", CultureInfo.InvariantCulture)).Append(" MB");
            _sb.Append(" | Settings: ").Append(settingsSummary);

            WriteLine(_sb.ToString());
        }

        private string GetSettingsSummary()
        {
            try
            {
                // Returns n/a when no settings instance or data exists yet, so the sample is still
                // written.
                if (GameSettings.Instance == null || GameSettings.Instance.Data == null)
                    return "n/a";

                var d = GameSettings.Instance.Data;
                // The live quality index is logged, not the stored qualityLevel, so a stored -1
                // still shows the actual level.
                int qualityLevel = QualitySettings.GetQualityLevel();

                string resInfo = $"{Screen.width}x{Screen.height}";

                // FOV and Sens print "scene" when they are 0 or less, matching the "leave
                // unchanged" values in SettingsData. Res comes from the current Screen size, not
                // from the stored resolution.
                return string.Format(CultureInfo.InvariantCulture,
                    "Quality={0}, VSync={1}, FpsCap={2}, AA={3}, Tess={4}, Res={5}, Mode={6}, FOV={7}, Sens={8}",
                    qualityLevel,
                    d.vSync,
                    d.fpsCap,
                    d.antiAliasing,
                    d.tessellation,
                    resInfo,
                    d.displayMode,
                    d.fov > 0 ? d.fov.ToString("F0") : "scene",
                    d.mouseSensitivity > 0 ? d.mouseSensitivity.ToString("F1", CultureInfo.InvariantCulture) : "scene"
                );
            }
            catch (Exception ex)
            {
                // Any exception becomes just its type name, so one bad value cannot stop sampling.
                return "settings error: " + ex.GetType().Name;
            }
        }

        private void WriteLine(string line)
        {
            try
            {
                // Each call opens the file, appends and closes it, creating the file if it is
                // missing.
                File.AppendAllText(_logPath, line + Environment.NewLine);
            }
            catch (Exception ex)
            {
                // A failed write is only reported as a warning. The line is lost and is not
                // retried.
                Debug.LogWarning("[PerformanceLogger] Не удалось записать в лог: " + ex.Message);
            }
        }

        private void DisposeRecorders()
        {
            // Called from OnDestroy. After this call the recorders can no longer be sampled.
            _systemMemoryRecorder.Dispose();
            _gcMemoryRecorder.Dispose();
            _gcReservedMemoryRecorder.Dispose();
            _textureMemoryRecorder.Dispose();
            _mainThreadTimeRecorder.Dispose();
        }

        [ContextMenu("Открыть папку с логом")]
        private void OpenLogFolder()
        {
            // Opens the folder that holds the log, using the _logPath set in Awake.
            Application.OpenURL("file://" + Path.GetDirectoryName(_logPath));
        }
    }
}
