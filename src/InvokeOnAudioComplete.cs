/*
 * Calls InvokeIfAllowed each frame once the audio source has been seen playing and has since
 * stopped.
 */
using UnityEngine;

public class InvokeOnAudioComplete : Invoker
{
    public AudioSource audioSource;
    
    private bool _hasPlayed;

    void Start()
    {
        if (audioSource == null)
        {
            audioSource = GetComponent<AudioSource>();
        }

        _hasPlayed = false;
    }

    void Update()
    {
        if (audioSource.isPlaying) {
            // The flag is never cleared, so firing continues on every later silent frame; a source
            // that never plays never triggers.
            _hasPlayed = true;
        }
        
        if (_hasPlayed && !audioSource.isPlaying) {
            InvokeIfAllowed();
        }
    }
}
