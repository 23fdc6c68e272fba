// Stand-in for Unity's AudioClip (UnityEngine): sound data described by its header only (no samples are kept).
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        internal AudioClip(int samples, int frequency)
        {
            this.samples = samples;
            this.frequency = frequency;
        }

        /// <summary>Sample frames per channel.</summary>
        public int samples { get; }
        public int frequency { get; }

        /// <summary>Length in seconds.</summary>
        public float length => frequency > 0 ? (float)samples / frequency : 0f;
    }
}
