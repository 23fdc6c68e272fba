/*
 * Keeps one shared fear level between 0 and 1 and maps it each frame onto HDRP post-processing and
 * two looping audio sources. Other code drives it through the static Instance: SetSustainedFear
 * sets a level that fear rises or falls toward, and AddFearSpike jumps fear up at once and freezes
 * it for a hold time. Update eases the level toward the sustained target, then calls ApplyToVolume
 * and ApplyToAudio with the result. The Volume overrides are looked up once in Awake, so effects
 * added to the profile later are not driven.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;

public class FearController : MonoBehaviour
{
    /// <summary>
    /// Set in Awake; callers should check it for null, since it stays unset until a FearController
    /// has woken.
    /// </summary>
    public static FearController Instance { get; private set; }

    public float CurrentFear { get { return _currentFear; } }

    [Header("Volume (пост-обработка)")]
    [Tooltip("Global Volume со Vignette/Chromatic Aberration/Film Grain")]
    [SerializeField] private Volume targetVolume;

    [Header("Базовые значения (в спокойном состоянии, fear = 0)")]
    [SerializeField] private float baseVignetteIntensity = 0.15f;
    [SerializeField] private float baseChromaticAberration = 0f;
    [SerializeField] private float baseFilmGrainIntensity = 0.2f;

    [Header("Максимальные значения (на пике страха, fear = 1)")]
    [SerializeField] private float maxVignetteIntensity = 0.45f;
    [SerializeField] private float maxChromaticAberration = 0.4f;
    [SerializeField] private float maxFilmGrainIntensity = 0.6f;

    [Header("Скорость переходов")]
    [Tooltip("Как быстро fear нарастает к целевому значению при скачке (например, от триггера)")]
    [SerializeField] private float riseSpeed = 0.8f;
    [Tooltip("Как быстро fear спадает обратно к базовому уровню, когда нет активных источников")]
    [SerializeField] private float fallSpeed = 0.25f;
    [Tooltip("Сколько секунд удерживать пик после разового всплеска (AddFearSpike), прежде чем он начнёт спадать")]
    [SerializeField] private float spikeHoldDuration = 1.5f;

    [Header("Звук")]
    [SerializeField] private AudioSource heartbeatSource;
    [SerializeField] private AudioSource breathingSource;

    [Tooltip("С какого уровня fear начинает проявляться звук (0..1)")]
    [Range(0f, 1f)]
    [SerializeField] private float audioThreshold = 0.3f;

    [Tooltip("Максимальная громкость heartbeat/breathing при fear = 1")]
    [SerializeField] private float maxAudioVolume = 0.8f;

    [Header("Debug")]
    [Tooltip("Только для просмотра в инспекторе во время Play Mode — не трогать руками")]
    [SerializeField] private float debugCurrentFear;
    [SerializeField] private float debugSustainedTarget;
    [Tooltip("Если включено — раз в секунду пишет текущий fearLevel в консоль")]
    [SerializeField] private bool logToConsole;

    /// <summary>
    /// Written by Update and AddFearSpike and stays within 0..1, because both the sustained target
    /// and spike results are clamped.
    /// </summary>
    private float _currentFear;
    private float _logTimer;
    /// <summary>
    /// Seconds left during which Update leaves fear unchanged after a spike.
    /// </summary>
    private float _spikeHoldTimer;
    private float _sustainedTarget;

    private Vignette _vignette;
    private ChromaticAberration _chromaticAberration;
    private FilmGrain _filmGrain;

    private void Awake()
    {
        // A second FearController destroys its whole GameObject, so the first one keeps the
        // Instance.
        if (Instance != null && Instance != this)
        {
            Debug.LogWarning("[FearController] Awake — обнаружен другой Instance, этот объект самоуничтожается!", gameObject);
            Destroy(gameObject);
            return;
        }

        Instance = this;
        Debug.Log("[FearController] Awake — Instance назначен", gameObject);

        if (targetVolume != null && targetVolume.profile != null)
        {
            // Any missing override leaves its field null, and ApplyToVolume then skips that
            // effect.
            targetVolume.profile.TryGet(out _vignette);
            targetVolume.profile.TryGet(out _chromaticAberration);
            targetVolume.profile.TryGet(out _filmGrain);
        }
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Debug.LogWarning("[FearController] OnDestroy — объект с активным Instance уничтожается!", gameObject);
        }
    }

    private void Update()
    {
        float target = Mathf.Max(_sustainedTarget, 0f);

        // During a spike hold, fear neither rises nor falls, even when the sustained target is
        // higher.
        if (_spikeHoldTimer > 0f)
        {
            _spikeHoldTimer -= Time.deltaTime;
        }
        else if (_currentFear < target)
        {
            _currentFear = Mathf.MoveTowards(_currentFear, target, riseSpeed * Time.deltaTime);
        }
        else
        {
            // Example: a 0.5 spike from 0 with a sustained target of 0 holds for 1.5 s, then falls
            // at 0.25 per second and reaches 0 about 2 s later.
            _currentFear = Mathf.MoveTowards(_currentFear, target, fallSpeed * Time.deltaTime);
        }

        ApplyToVolume(_currentFear);
        ApplyToAudio(_currentFear);

        debugCurrentFear = _currentFear;
        debugSustainedTarget = _sustainedTarget;

        if (logToConsole)
        {
            _logTimer += Time.deltaTime;
            if (_logTimer >= 1f)
            {
                _logTimer = 0f;
                Debug.Log($"[FearController] fear={_currentFear:F2} sustained={_sustainedTarget:F2}");
            }
        }
    }

    public void AddFearSpike(float amount)
    {
        // Adds to the current level rather than replacing it, so repeated spikes stack until they
        // clamp at 1; each call restarts the full hold timer.
        _currentFear = Mathf.Clamp01(Mathf.Max(_currentFear, 0f) + amount);
        _spikeHoldTimer = spikeHoldDuration;
    }

    public void SetSustainedFear(float level)
    {
        // Only sets the target; the visible level moves toward it over later frames at riseSpeed
        // or fallSpeed.
        _sustainedTarget = Mathf.Clamp01(level);
    }

    /// <summary>
    /// Lerp clamps its fraction to 0..1; with the defaults, fear 0.5 gives a vignette intensity of
    /// 0.3.
    /// </summary>
    private void ApplyToVolume(float fear)
    {
        if (_vignette != null)
            _vignette.intensity.value = Mathf.Lerp(baseVignetteIntensity, maxVignetteIntensity, fear);

        if (_chromaticAberration != null)
            _chromaticAberration.intensity.value = Mathf.Lerp(baseChromaticAberration, maxChromaticAberration, fear);

        if (_filmGrain != null)
            _filmGrain.intensity.value = Mathf.Lerp(baseFilmGrainIntensity, maxFilmGrainIntensity, fear);
    }

    private void ApplyToAudio(float fear)
    {
        // Volume stays at zero below the threshold, then scales linearly: fear 0.65 with threshold
        // 0.3 gives a factor of 0.5 and a volume of 0.4.
        float fearFactor = fear < audioThreshold
            ? 0f
            : Mathf.InverseLerp(audioThreshold, 1f, fear);
        float audioVolume = fearFactor * maxAudioVolume;

        // Logs in the frames where Update has just reset _logTimer, and in the first frames before
        // the timer passes 0.05.
        if (logToConsole && _logTimer < 0.05f)
            Debug.Log($"[FearController] audio: factor={fearFactor:F2} volume={audioVolume:F2} " +
                      $"heartbeatSource={(heartbeatSource != null ? "assigned" : "NULL")} " +
                      $"breathingSource={(breathingSource != null ? "assigned" : "NULL")} " +
                      $"heartbeatClip={(heartbeatSource != null && heartbeatSource.clip != null ? heartbeatSource.clip.name : "NULL")}");

        if (heartbeatSource != null)
        {
            heartbeatSource.volume = audioVolume;
            // Both sources share one volume and start or stop together around a volume of 0.01.
            SetPlayingState(heartbeatSource, audioVolume > 0.01f);
        }

        if (breathingSource != null)
        {
            breathingSource.volume = audioVolume;
            SetPlayingState(breathingSource, audioVolume > 0.01f);
        }
    }

    /// <summary>
    /// Checks isPlaying first, so a source that is already playing is not restarted every frame.
    /// </summary>
    private void SetPlayingState(AudioSource source, bool shouldPlay)
    {
        if (shouldPlay && !source.isPlaying) source.Play();
        else if (!shouldPlay && source.isPlaying) source.Stop();
    }
}
