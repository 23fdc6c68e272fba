// Stand-in for Unity's FrameTimingManager and FrameTiming (UnityEngine): frame timing is not available here.
namespace UnityEngine
{
    public struct FrameTiming
    {
        /// <summary>Milliseconds.</summary>
        public double cpuFrameTime;
        public double gpuFrameTime;
    }

    public static class FrameTimingManager
    {
        public static bool IsFeatureEnabled() => false;
        public static void CaptureFrameTimings() { }
        public static uint GetLatestTimings(uint numFrames, FrameTiming[] timings) => 0;
    }
}
