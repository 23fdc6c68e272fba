/*
 * Declares three option enums: display mode, game language and settings group.
 */
using UnityEngine;

namespace JamSettings
{
    public enum DisplayMode { Exclusive, Borderless, Windowed }
    public enum GameLanguage { Russian, English }
    public enum SettingsGroup { Graphics, Audio, Controls, Game }
}
