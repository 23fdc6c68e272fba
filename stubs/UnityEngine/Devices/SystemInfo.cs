// Stand-in for Unity's SystemInfo (UnityEngine) and GraphicsDeviceType (UnityEngine.Rendering): figures from this machine, no graphics device.
using System;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;

namespace UnityEngine.Rendering
{
    // Values as in Unity.
    public enum GraphicsDeviceType { Direct3D11 = 2, Null = 4, Metal = 16, OpenGLCore = 17, Direct3D12 = 18, Vulkan = 21 }
}

namespace UnityEngine
{
    public static class SystemInfo
    {
        public static string operatingSystem => RuntimeInformation.OSDescription + (Environment.Is64BitOperatingSystem ? " 64bit" : "");
        public static string deviceModel => ReadLine("/sys/devices/virtual/dmi/id/product_name") ?? "PC";
        public static string deviceName => Environment.MachineName;
        public static string processorType => CpuInfo("model name") ?? RuntimeInformation.ProcessArchitecture.ToString();
        public static int processorCount => Environment.ProcessorCount;

        /// <summary>MHz.</summary>
        public static int processorFrequency =>
            double.TryParse(CpuInfo("cpu MHz"), NumberStyles.Float, CultureInfo.InvariantCulture, out var mhz) ? (int)Math.Round(mhz) : 0;

        /// <summary>MB.</summary>
        public static int systemMemorySize
        {
            get
            {
                string kb = ProcField("/proc/meminfo", "MemTotal");
                if (kb != null && long.TryParse(kb.Split(' ')[0], out var k)) return (int)(k / 1024);
                return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));
            }
        }

        /// <summary>
        /// These graphics values are fixed here, with no device behind them; Unity reports the
        /// active GPU's name, vendor, memory in MB and graphics API, and gives
        /// GraphicsDeviceType.Null only when the player runs without graphics.
        /// </summary>
        public static string graphicsDeviceName => "none";
        public static string graphicsDeviceVendor => "none";
        public static int graphicsMemorySize => 0;
        public static Rendering.GraphicsDeviceType graphicsDeviceType => Rendering.GraphicsDeviceType.Null;

        static string CpuInfo(string key) => ProcField("/proc/cpuinfo", key);

        /// <summary>The value after "key:" on the first matching line of a /proc file, or null.</summary>
        static string ProcField(string file, string key)
        {
            string text = Read(file);
            if (text == null) return null;
            foreach (var line in text.Split('\n'))
            {
                int colon = line.IndexOf(':');
                if (colon > 0 && line.Substring(0, colon).Trim() == key) return line.Substring(colon + 1).Trim();
            }
            return null;
        }

        static string ReadLine(string file)
        {
            string s = Read(file)?.Trim();
            return string.IsNullOrEmpty(s) ? null : s;
        }

        // The file's text, or null when it is missing or unreadable.
        static string Read(string file)
        {
            try { return File.Exists(file) ? File.ReadAllText(file) : null; }
            catch (IOException) { return null; }
            catch (UnauthorizedAccessException) { return null; }
        }
    }
}
