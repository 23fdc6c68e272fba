// Stand-in for Unity's Screen, Resolution, RefreshRate and FullScreenMode (UnityEngine): a fixed 1920x1080 @ 60 Hz monitor with a 1280x720 window.
using System.Globalization;

namespace UnityEngine
{
    public enum FullScreenMode { ExclusiveFullScreen = 0, FullScreenWindow = 1, MaximizedWindow = 2, Windowed = 3 }

    public struct RefreshRate
    {
        public uint numerator;
        public uint denominator;

        public double value => denominator == 0 ? 0 : (double)numerator / denominator;

        public override string ToString() => value.ToString(CultureInfo.InvariantCulture);
    }

    public struct Resolution
    {
        public int width;
        public int height;
        public RefreshRate refreshRateRatio;

        internal Resolution(int width, int height, uint hz)
        {
            this.width = width;
            this.height = height;
            refreshRateRatio = new RefreshRate { numerator = hz, denominator = 1 };
        }

        public override string ToString() => $"{width} x {height} @ {refreshRateRatio}Hz";
    }

    public static class Screen
    {
        const int StartWidth = 1280, StartHeight = 720;
        const FullScreenMode StartMode = FullScreenMode.Windowed;

        // The modes the monitor offers, ascending by width, height and refresh rate like Unity.
        static readonly Resolution[] Modes =
        {
            new Resolution(640, 480, 60),
            new Resolution(800, 600, 60),
            new Resolution(1024, 768, 60),
            new Resolution(1280, 720, 60),
            new Resolution(1280, 720, 144),
            new Resolution(1600, 900, 60),
            new Resolution(1920, 1080, 60),
            new Resolution(1920, 1080, 144),
        };

        static int _width = StartWidth, _height = StartHeight;
        static FullScreenMode _mode = StartMode;

        public static int width => _width;
        public static int height => _height;

        /// <summary>The monitor's native (desktop) mode: 1920 x 1080 @ 60 Hz.</summary>
        public static Resolution currentResolution => Modes[6];

        /// <summary>A fresh copy on each call, like Unity.</summary>
        public static Resolution[] resolutions => (Resolution[])Modes.Clone();

        public static FullScreenMode fullScreenMode
        {
            get => _mode;
            set => _mode = value;
        }

        /// <summary>
        /// Width, height and mode change at once here, while Unity applies a resolution change only
        /// after the current frame ends.
        /// </summary>
        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
        {
            if (width > 0) _width = width;
            if (height > 0) _height = height;
            _mode = fullscreenMode;
        }

        internal static void Reset()
        {
            _width = StartWidth;
            _height = StartHeight;
            _mode = StartMode;
        }
    }
}
