// Stand-in for Unity's AudioSource (UnityEngine): an output device that logs each play and tracks isPlaying from the clip length.
using System.Globalization;
using UnityEngine.Audio;

namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public bool ignoreListenerPause { get; set; }
        public AudioMixerGroup outputAudioMixerGroup { get; set; }

        // Playback of the main clip: started at _start (unscaled time).
        bool _playing;
        float _start;
        float _oneShotEnd = float.NegativeInfinity;

        static float Now => Time.unscaledTime;

        /// <summary>
        /// The clip length used here ignores pitch, whereas in Unity a higher pitch makes a clip
        /// end sooner.
        /// </summary>
        bool MainPlaying => _playing && (loop || clip == null || Now - _start < clip.length);

        public bool isPlaying => isActiveAndEnabled && (MainPlaying || Now < _oneShotEnd);

        public void Play()
        {
            if (!CanPlay() || clip == null) return;
            Log(clip, volume);
            _playing = true;
            _start = Now;
        }

        public void Stop()
        {
            _playing = false;
            _oneShotEnd = float.NegativeInfinity;
        }

        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null || !CanPlay()) return;
            Log(clip, volume * volumeScale);
            _oneShotEnd = Mathf.Max(_oneShotEnd, Now + clip.length);
        }

        bool CanPlay()
        {
            if (isActiveAndEnabled) return true;
            Debug.LogWarning("Can not play a disabled audio source");
            return false;
        }

        static void Log(AudioClip clip, float volume)
        {
            Debug.Log("[AudioSource] play " + clip.name + " volume " + volume.ToString("F2", CultureInfo.InvariantCulture));
        }
    }
}
