/*
 * Plays interface sounds for hover, click and slider drag from one persistent object that creates
 * itself after the first scene load. Each frame, Update raycasts the EventSystem at the mouse,
 * takes the interactable Selectable under it and calls PlayKind on a change of target, a press or
 * a slider value change. PlayKind maps the kind to the option number stored in
 * GameSettings.Current. PlayOption looks that option up in the UISoundLibrary, which is loaded
 * lazily from Resources, and plays it through a single non-spatial AudioSource.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace JamSettings
{
    /// <summary>
    /// Звуки интерфейса (наведение / клик / слайдер). Живёт через все сцены
    /// (создаётся сам после загрузки сцены через
    /// <see cref="RuntimeInitializeLoadType.AfterSceneLoad"/>): он сам ищет
    /// кнопки и ползунки под курсором, никому ничего вешать не надо.
    /// Звуки берутся из общей библиотеки (Resources/UISounds), а
    /// какой из них играть -- выбирается в настройках.
    /// Играет в состоянии паузы тоже (AudioSource.ignoreListenerPause).
    /// Курсор, заблокированный для геймплея (FPS-обзор), звука не даёт.
    /// </summary>
    public class UISoundPlayer : MonoBehaviour
    {
        /// <summary>
        /// Set by the first Awake; any later copy destroys its own GameObject.
        /// </summary>
        private static UISoundPlayer _instance;
        public static UISoundPlayer Instance => _instance;

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        private static void Bootstrap()
        {
            // Skips creating a second object if one already exists.
            if (_instance != null)
            {
                return;
            }
            new GameObject("UISoundPlayer").AddComponent<UISoundPlayer>();
        }

        private UISoundLibrary _library;
        private bool _librarySearched;

        public UISoundLibrary Library
        {
            get
            {
                // _librarySearched makes the Resources lookup and the warning happen once. A
                // missing asset stays null, and then Update and PlayOption do nothing.
                if (_library == null && !_librarySearched)
                {
                    _librarySearched = true;
                    _library = Resources.Load<UISoundLibrary>("UISounds");
                    if (_library == null)
                    {
                        Debug.LogWarning("[UISoundPlayer] Нет файла Resources/UISounds (Create > Jam > UI Sound Library). Звуки интерфейса выключены.");
                    }
                }
                return _library;
            }
        }

        private AudioSource _source;

        private Selectable _hovered;
        private readonly List<RaycastResult> _hits = new List<RaycastResult>();
        /// <summary>
        /// The slider pressed last; it is cleared once the left button is up.
        /// </summary>
        private Slider _dragSlider;
        private float _lastSliderValue;
        private float _lastSliderSoundTime;
        /// <summary>
        /// Reused between frames and recreated when the EventSystem's input module changes.
        /// </summary>
        private PointerEventData _pointer;

        private void Awake()
        {
            if (_instance != null && _instance != this)
            {
                Destroy(gameObject);
                return;
            }
            _instance = this;
            DontDestroyOnLoad(gameObject);
            // ignoreListenerPause lets UI sounds play while AudioListener.pause is set, and
            // spatialBlend 0 makes them 2D.
            _source = gameObject.AddComponent<AudioSource>();
            _source.playOnAwake = false;
            _source.spatialBlend = 0f;
            _source.ignoreListenerPause = true;
        }

        private void Update()
        {
            UISoundLibrary lib = Library;
            if (lib == null || EventSystem.current == null)
            {
                return;
            }

            Selectable hovered = null;
            // A locked cursor counts as hovering nothing, so it gives no hover or click sounds.
            if (!IsCursorLocked())
            {
                if (_pointer == null || _pointer.currentInputModule != EventSystem.current.currentInputModule)
                {
                    _pointer = new PointerEventData(EventSystem.current);
                }
                _pointer.position = Input.mousePosition;
                _hits.Clear();
                EventSystem.current.RaycastAll(_pointer, _hits);
                if (_hits.Count > 0)
                {
                    // Only the topmost hit counts; GetComponentInParent lets a child graphic, such
                    // as a label, resolve to its Selectable.
                    hovered = _hits[0].gameObject.GetComponentInParent<Selectable>();
                    if (hovered != null && !hovered.IsInteractable())
                    {
                        hovered = null;
                    }
                }
            }

            // The hover sound plays once per change of target, not every frame; moving onto empty
            // space plays nothing.
            if (hovered != _hovered)
            {
                _hovered = hovered;
                if (hovered != null)
                {
                    PlayKind(Kind.Hover);
                }
            }

            if (Input.GetMouseButtonDown(0) && hovered != null)
            {
                // A press on a Slider, or on a Selectable inside one, starts tracking a drag and
                // plays the slider sound instead of the click.
                Slider slider = hovered as Slider ?? hovered.GetComponentInParent<Slider>();
                if (slider != null)
                {
                    _dragSlider = slider;
                    _lastSliderValue = slider.value;
                    PlayKind(Kind.Slider);           // каждый щелчок по ползунку -- тот же звук
                    _lastSliderSoundTime = Time.unscaledTime;
                }
                else
                {
                    PlayKind(Kind.Click);
                }
            }

            if (_dragSlider != null)
            {
                if (!Input.GetMouseButton(0))
                {
                    _dragSlider = null;
                }
                else if (!Mathf.Approximately(_dragSlider.value, _lastSliderValue))
                {
                    _lastSliderValue = _dragSlider.value;
                    if (Time.unscaledTime - _lastSliderSoundTime >= SliderMinInterval)
                    {
                        _lastSliderSoundTime = Time.unscaledTime;
                        PlayKind(Kind.Slider);
                    }
                }
            }
        }

        private const float SliderMinInterval = 0.07f;

        private static bool IsCursorLocked()
        {
            return Cursor.lockState == CursorLockMode.Locked;
        }

        private enum Kind { Hover, Click, Slider }

        private void PlayKind(Kind kind)
        {
            SettingsData data = GameSettings.Current;
            // Options index the library: 0 is silence and 1 is the first sound, while an
            // out-of-range number makes Get return null.
            int option = kind == Kind.Hover ? data.uiHoverSound : kind == Kind.Click ? data.uiClickSound : data.uiSliderSound;
            PlayOption(option);
        }

        /// <summary>Проиграть вариант <paramref name="option"/> из библиотеки
        /// (1 = первый звук; 0 = тишина).</summary>
        public void PlayOption(int option)
        {
            UISoundLibrary lib = Library;
            if (lib == null || _source == null)
            {
                return;
            }
            UISoundLibrary.Entry entry = lib.Get(option);
            if (entry == null || entry.clip == null)
            {
                return;
            }

            // With a mixer group, volume is left to the mixer. Without one, sfxVolume scales the
            // clip: entry volume 0.8 and sfxVolume 0.5 give 0.4.
            GameSettings gs = GameSettings.Instance;
            UnityEngine.Audio.AudioMixerGroup group = gs.UISoundMixerGroup;
            _source.outputAudioMixerGroup = group;
            float scale = group != null ? 1f : gs.Data.sfxVolume;
            _source.PlayOneShot(entry.clip, entry.volume * scale);
        }
    }
}
