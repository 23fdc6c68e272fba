// Stand-in glue for the device stand-ins: Host.ResetDevices puts screen, quality, prefs cache, resources cache and listener back to start.
namespace UnityEngine
{
    public static partial class Host
    {
        static partial void ResetDevices()
        {
            Screen.Reset();
            QualitySettings.Reset();
            PlayerPrefs.DropCache();
            Resources.ClearCache();
            AudioListener.Reset();
        }
    }
}
