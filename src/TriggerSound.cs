/*
 * Plays a random entry of clips on the next AudioSource in a round robin over the AudioSources on
 * this object, so a new sound can start while the last still plays. Trigger advances the index,
 * stops and resets that source, then plays it. Stop fades the most recently used source to silence
 * over fadeDuration with a DOTween tween. Start must run before Trigger so the source list is
 * filled.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Audio;

[Obsolete("Use AudioRandomContainer on an AudioSource instead of TriggerSound.", false)]
[RequireComponent(typeof(AudioSource))]
public class TriggerSound : MonoBehaviour
{
    public AudioResource[] clips;
    public float fadeDuration = 0.3f;
    public float pitch = 1;
    public float volume = 1;

    private AudioSource[] _audioSources;
    private int _currentAudioSourceIndex;
    
    void Start()
    {
        _audioSources = GetComponents<AudioSource>();
    }

    public void Trigger() {
        // With two sources the index goes 1, 0, 1 and so on; with one it stays 0, and each Trigger
        // cuts off the previous clip.
        _currentAudioSourceIndex = (_currentAudioSourceIndex + 1) % _audioSources.Length;

        // A source that is still audible here is about to be cut off, which the warning reports.
        if (_audioSources[_currentAudioSourceIndex].isPlaying && _audioSources[_currentAudioSourceIndex].volume > 0) {
            Debug.LogWarning("Audio source will clip");
        }

        _audioSources[_currentAudioSourceIndex].Stop();
        // A fade left running by Stop would otherwise fade the new clip out too.
        _audioSources[_currentAudioSourceIndex].DOKill();
        var clip = clips[UnityEngine.Random.Range(0, clips.Length)];
        Debug.Log("Playing clip: " + clip.name);
        _audioSources[_currentAudioSourceIndex].resource = clip;
        _audioSources[_currentAudioSourceIndex].volume = volume;
        _audioSources[_currentAudioSourceIndex].pitch = pitch;
        _audioSources[_currentAudioSourceIndex].Play();
    }

    public void Stop() {
        var source = _audioSources[_currentAudioSourceIndex];
        source.DOFade(0, fadeDuration);
    }
}
