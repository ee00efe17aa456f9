// Stand-in for Unity's AudioResource, AudioClip and AudioSource (no Unity engine or sound device here): playback is a clock over the clip's length.
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine.Audio
{
    /// <summary>Anything an AudioSource can play.</summary>
    public abstract class AudioResource : Object
    {
    }
}

namespace UnityEngine
{
    /// <summary>A clip with a length; no samples are held.</summary>
    public sealed class AudioClip : AudioResource
    {
        AudioClip()
        {
        }

        public int samples { get; private set; }
        public int frequency { get; private set; }
        public float length => frequency > 0 ? (float)samples / frequency : 0f;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, samples = lengthSamples, frequency = frequency };
        }
    }

    /// <summary>
    /// Plays its resource on a clock: time runs (real time × pitch) from the frame after Play; at the
    /// clip's end it wraps when looping, else stops (isPlaying turns false).
    /// </summary>
    public class AudioSource : Behaviour
    {
        static readonly List<AudioSource> s_Sources = new List<AudioSource>();

        static AudioSource()
        {
            StandIn.AfterUpdate += AdvanceAll;
            StandIn.Resetting += s_Sources.Clear;
        }

        bool _playing;
        int _playFrame;

        public AudioResource resource { get; set; }
        public AudioClip clip { get => resource as AudioClip; set => resource = value; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool mute { get; set; }
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float time { get; set; }
        public bool isPlaying => _playing;

        void Awake()
        {
            if (!s_Sources.Contains(this)) s_Sources.Add(this);
        }

        void OnEnable()
        {
            if (playOnAwake && resource != null && !_playing) Play();
        }

        void OnDisable() => Stop();

        void OnDestroy() => s_Sources.Remove(this);

        public void Play()
        {
            if (!isActiveAndEnabled)
            {
                Debug.LogWarning("Can not play a disabled audio source");
                return;
            }
            if (resource == null) return;
            _playing = true;
            _playFrame = Time.frameCount;
            time = 0f;
        }

        public void Stop()
        {
            _playing = false;
            time = 0f;
        }

        static void AdvanceAll()
        {
            foreach (var source in s_Sources.ToArray())
            {
                if (source == null || !source._playing || Time.frameCount <= source._playFrame) continue;
                source.Advance(Time.unscaledDeltaTime);
            }
        }

        void Advance(float dt)
        {
            time += dt * Mathf.Abs(pitch);
            float length = clip != null ? clip.length : 0f;
            // a resource with no known length (not a clip) plays until stopped
            if (clip == null || time < length) return;
            if (loop && length > 0f) time = Mathf.Repeat(time, length);
            else Stop();
        }
    }
}
