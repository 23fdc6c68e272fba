// Stand-in for Unity's AudioListener (UnityEngine): only the static global volume and pause.
namespace UnityEngine
{

    public class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }

        internal static void Reset()
        {
            volume = 1f;
            pause = false;
        }
    }
}
