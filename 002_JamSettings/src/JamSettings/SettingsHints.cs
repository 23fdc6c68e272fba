/*
 * Holds help text for each setting in a static table and returns a title and a body for a given
 * key in Russian or English. Each entry is a four-string array: Russian title, Russian body,
 * English title, English body. TryGet uses the english flag to choose between the first and the
 * second pair. The table is built once, when the class is first used, and nothing here modifies it
 * later. An empty or unknown key gives empty strings and false instead of an exception.
 */
using System.Collections.Generic;

namespace JamSettings
{
    /// <summary>
    /// Справка по каждой настройке: заголовок и подробное описание на двух языках.
    /// Ключ указывается у каждой строки в инспекторе SettingsMenu (поле hintKey).
    /// </summary>
    public static class SettingsHints
    {
        /// <summary>
        /// Uses the default string comparer, so keys are matched exactly and are case-sensitive:
        /// "fpsCap" is found but "fpscap" is not. A new entry must provide all four strings in the
        /// fixed order, because TryGet reads indexes 0 to 3 without checking the array length, and
        /// a shorter array throws there. A duplicate key in this initializer throws while the type
        /// is being initialized, which makes every later use of the class fail, not just that key.
        /// </summary>
        private static readonly Dictionary<string, string[]> Texts =
            new Dictionary<string, string[]>
        {
            { "resolution",
              new string[]
              { "Разрешение",
                "Количество пикселей, из которых строится картинка. Чем выше разрешение, тем чётче изображение и тем больше нагрузка на видеокарту. Меняется кнопкой подтверждения: если не подтвердить за несколько секунд, прежнее значение вернётся само.",
                "Resolution",
                "How many pixels the picture is made of. A higher resolution is sharper but puts more load on the graphics card. It is applied with the confirm button: if you do not confirm within a few seconds, the previous value comes back." } },

            { "displayMode",
              new string[]
              { "Режим экрана",
                "Полный экран даёт максимальную производительность. Окно без рамки занимает весь экран, но быстрее переключается на другие программы. Оконный режим можно двигать и менять его размер.",
                "Display mode",
                "Fullscreen gives the best performance. Borderless window covers the whole screen but switches to other programs faster. Windowed mode can be moved and resized." } },

            { "apply",
              new string[]
              { "Подтверждение экрана",
                "Применяет разрешение и режим экрана. Появится окно подтверждения: если ничего не нажать, настройки откатятся. Это защита от чёрного экрана.",
                "Apply display settings",
                "Applies the resolution and display mode. A confirmation window appears: if you press nothing, the settings are reverted. This protects you from a black screen." } },

            { "quality",
              new string[]
              { "Качество графики",
                "Готовый набор настроек: тени, текстуры, дальность прорисовки, эффекты. Выше качество означает красивее картинку, но ниже FPS. Если игра тормозит, начните с этого пункта.",
                "Graphics quality",
                "A ready-made set of options: shadows, textures, draw distance, effects. Higher quality looks better but lowers FPS. If the game stutters, start here." } },

            { "vsync",
              new string[]
              { "Вертикальная синхронизация (VSync)",
                "Согласует частоту кадров с частотой монитора. Убирает разрывы картинки, но может добавить небольшую задержку управления. Пока она включена, лимит FPS не используется.",
                "Vertical sync (VSync)",
                "Matches the frame rate to the monitor's refresh rate. Removes screen tearing but may add a little input delay. While it is on, the FPS limit is not used." } },

            { "fpsCap",
              new string[]
              { "Лимит FPS",
                "Ограничивает число кадров в секунду. Видеокарта меньше греется и шумит, особенно в лёгких сценах. Для плавной картинки обычно хватает 60.",
                "FPS limit",
                "Caps the number of frames per second. The graphics card runs cooler and quieter, especially in light scenes. 60 is usually enough for a smooth picture." } },

            { "antiAliasing",
              new string[]
              { "Сглаживание",
                "Убирает «лесенку» на краях объектов. FXAA самое лёгкое, но слегка размывает картинку. SMAA чётче. TAA сглаживает лучше всех, в том числе мелкие детали, но тяжелее и может оставлять лёгкий шлейф за движущимися объектами.",
                "Anti-aliasing",
                "Removes jagged edges. FXAA is the lightest but slightly blurs the image. SMAA is sharper. TAA smooths best, including fine details, but is heavier and can leave a faint trail behind moving objects." } },

            { "tessellation",
              new string[]
              { "Тесселяция",
                "Тесселяция в играх — это технология, которая делает 3D-модели более детализированными, объёмными и реалистичными, автоматически добавляя в них новые детали прямо во время игры. Сильно нагружает видеокарту, поэтому доступна только на максимальном качестве графики.",
                "Tessellation",
                "Tessellation is a technology that makes 3D models more detailed, voluminous and realistic by automatically adding new detail while the game is running. It is demanding for the graphics card, so it is only available at the highest graphics quality." } },

            { "masterVolume",
              new string[]
              { "Общая громкость",
                "Регулирует громкость всей игры сразу. Остальные ползунки работают внутри неё.",
                "Master volume",
                "Controls the volume of the whole game at once. The other sliders work inside it." } },

            { "musicVolume",
              new string[]
              { "Музыка",
                "Громкость музыки. Не влияет на голоса и звуки.",
                "Music",
                "Music volume. Does not affect voices and sound effects." } },

            { "sfxVolume",
              new string[]
              { "Эффекты",
                "Громкость звуков: двигатель, механизмы, шаги, окружение.",
                "Effects",
                "Volume of sounds: engine, machinery, footsteps, environment." } },

            { "voiceVolume",
              new string[]
              { "Голоса",
                "Громкость реплик персонажей.",
                "Voices",
                "Volume of character dialogue." } },

            { "uiHoverSound",
              new string[]
              { "Звук наведения",
                "Звук, который проигрывается, когда курсор наводится на элемент интерфейса. Влияет только на интерфейс, не на игровой мир.",
                "Hover sound",
                "Sound played when the cursor hovers over an interface element. Affects only the interface, not the game world." } },

            { "uiClickSound",
              new string[]
              { "Звук нажатия",
                "Звук, который проигрывается при нажатии на кнопку интерфейса. Выберите из библиотеки звуков интерфейса.",
                "Click sound",
                "Sound played when an interface button is pressed. Choose from the interface sound library." } },

            { "uiSliderSound",
              new string[]
              { "Звук ползунка",
                "Звук, который проигрывается при перемещении ползунка громкости или другого ползунка интерфейса.",
                "Slider sound",
                "Sound played while dragging a volume slider or another interface slider." } },

            { "sensitivity",
              new string[]
              { "Чувствительность мыши",
                "Насколько быстро поворачивается камера при движении мыши. Если камера слишком резкая, уменьшите значение.",
                "Mouse sensitivity",
                "How fast the camera turns when you move the mouse. If the camera feels too sharp, lower the value." } },

            { "invertY",
              new string[]
              { "Инвертировать Y",
                "Меняет направление взгляда по вертикали: мышь вперёд будет наклонять камеру вниз, а не вверх.",
                "Invert Y",
                "Reverses vertical look: pushing the mouse forward tilts the camera down instead of up." } },

            { "fov",
              new string[]
              { "Поле зрения (FOV)",
                "Угол обзора камеры. Больше значение означает шире обзор, но края картинки сильнее искажаются. Обычно подходит 70-90 градусов.",
                "Field of view (FOV)",
                "The camera's viewing angle. A larger value shows more of the scene but distorts the edges of the picture. 70-90 degrees usually works well." } },

            { "language",
              new string[]
              { "Язык",
                "Язык интерфейса и субтитров.",
                "Language",
                "Language of the interface and subtitles." } },

            { "subtitles",
              new string[]
              { "Субтитры",
                "Показывает текст реплик на экране. Пригодится, если плохо слышно голос или реплика на иностранном языке.",
                "Subtitles",
                "Shows the text of dialogue on screen. Useful if a voice is hard to hear or is in a foreign language." } },

            { "subtitleScale",
              new string[]
              { "Размер субтитров",
                "Увеличивает или уменьшает текст субтитров.",
                "Subtitle size",
                "Makes the subtitle text larger or smaller." } },
        };

        /// <summary>
        /// Возвращает заголовок и описание для указанного ключа и языка.
        /// </summary>
        public static bool TryGet(string key, bool english, out string title, out string body)
        {
            // Out parameters must be assigned on every path. Starting from empty strings means a
            // failed lookup returns empty text, never null, so callers can display the result
            // without a null check.
            title = "";
            body = "";
            // Filled by TryGetValue only when the key is present.
            string[] entry;
            // The empty check comes first because Dictionary.TryGetValue throws
            // ArgumentNullException for a null key. Both a null or empty key and a key missing
            // from the table return false with the empty strings set above.
            if (string.IsNullOrEmpty(key) || !Texts.TryGetValue(key, out entry))
                return false;
            // When english is true, index 2 is chosen, otherwise index 0. For example,
            // TryGet("vsync", true, ...) gives "Vertical sync (VSync)", and with false it gives
            // the Russian title at index 0.
            title = english ? entry[2] : entry[0];
            // Uses the same language choice as the title: index 3 for English, index 1 for
            // Russian. Title and body therefore always come from the same language.
            body = english ? entry[3] : entry[1];
            // Reached only after a successful lookup, so true always comes with both strings set.
            return true;
        }
    }
}
