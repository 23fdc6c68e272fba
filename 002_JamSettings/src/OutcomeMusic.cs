/*
 * Plays one clip for the mission outcome when MissionState raises Finished. It subscribes in Start
 * only if MissionState exists then, and remembers that so OnDestroy unsubscribes exactly when it
 * subscribed.
 */
using UnityEngine;

/// <summary>
/// Музыка по исходу миссии: когда MissionState сообщает Finished, играет клип
/// под успех, успех с потерями или провал.
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class OutcomeMusic : MonoBehaviour
{
    public AudioClip success;
    [Tooltip("Если пусто, играет клип успеха")]
    public AudioClip limped;
    public AudioClip failure;

    private AudioSource _source;
    private bool _subscribed;

    private void Awake()
    {
        _source = GetComponent<AudioSource>();
        // Autoplay and looping are off, so the source plays a clip only once, when the outcome
        // arrives.
        _source.playOnAwake = false;
        _source.loop = false;
    }

    private void Start()
    {
        if (MissionState.Instance != null)
        {
            MissionState.Instance.Finished += OnFinished;
            _subscribed = true;
        }
    }

    private void OnDestroy()
    {
        if (_subscribed && MissionState.Instance != null)
        {
            MissionState.Instance.Finished -= OnFinished;
        }
    }

    private void OnFinished(MissionOutcome outcome)
    {
        AudioClip clip;
        switch (outcome)
        {
            case MissionOutcome.Success:
                clip = success;
                break;
            case MissionOutcome.Limped:
                // A Limped outcome with no limped clip falls back to the success clip.
                clip = limped != null ? limped : success;
                break;
            default:
                clip = failure;
                break;
        }
        // With no clip for this outcome, whatever is playing is left untouched.
        if (clip == null) return;
        _source.Stop();
        _source.clip = clip;
        _source.Play();
    }
}
