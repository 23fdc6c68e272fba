// Stand-in for Unity's ProfilerRecorder and ProfilerCategory (Unity.Profiling): a few counters read from this process.
using System;
using System.Diagnostics;
using UnityEngine;

namespace Unity.Profiling
{
    public readonly struct ProfilerCategory
    {
        readonly string _name;
        ProfilerCategory(string name) { _name = name; }

        public string Name => _name;

        public static readonly ProfilerCategory Memory = new ProfilerCategory("Memory");
        public static readonly ProfilerCategory Internal = new ProfilerCategory("Internal");

        public override string ToString() => _name;
    }

    public struct ProfilerRecorder : IDisposable
    {
        string _stat;

        /// <summary>
        /// The capacity argument is ignored here; in Unity it sets how many recent samples the
        /// recorder keeps.
        /// </summary>
        public static ProfilerRecorder StartNew(ProfilerCategory category, string statName, int capacity = 1)
        {
            string expected = statName switch
            {
                "GC Used Memory" or "GC Reserved Memory" or "System Used Memory" => "Memory",
                "CPU Main Thread Frame Time" => "Internal",
                _ => null,
            };
            return new ProfilerRecorder { _stat = expected != null && expected == category.Name ? statName : null };
        }

        public bool Valid => _stat != null;

        /// <summary>Bytes for memory counters, nanoseconds for the frame time; 0 when not Valid.</summary>
        public long LastValue => _stat switch
        {
            "GC Used Memory" => GC.GetTotalMemory(false),
            "GC Reserved Memory" => GC.GetGCMemoryInfo().HeapSizeBytes,
            "System Used Memory" => WorkingSet(),
            "CPU Main Thread Frame Time" => PlayerLoop.LastFrameNanoseconds,
            _ => 0,
        };

        public void Dispose() => _stat = null;

        static long WorkingSet()
        {
            using var p = Process.GetCurrentProcess();
            return p.WorkingSet64;
        }
    }
}
