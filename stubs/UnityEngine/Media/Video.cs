// Stand-in for Unity's VideoPlayer and VideoClip (no Unity engine or video decoder here): playback is a clock over the clip's length and frame rate.
using System;
using System.Collections.Generic;

namespace UnityEngine.Video
{
    public enum VideoRenderMode
    {
        RenderTexture,
        MaterialOverride,
        APIOnly,
    }

    /// <summary>A clip with a length and a frame rate; no pictures are held.</summary>
    public sealed class VideoClip : Object
    {
        public VideoClip(double length, double frameRate)
        {
            this.length = length;
            this.frameRate = frameRate;
        }

        public double length { get; }
        public double frameRate { get; }
        public ulong frameCount => (ulong)Math.Round(length * frameRate);
    }

    /// <summary>
    /// Prepare completes on a later frame (isPrepared, prepareCompleted); while playing, time runs with
    /// game time and frame = floor(time × frameRate); setting frame or time seeks and raises
    /// seekCompleted on a later update. Length and frame rate come from <see cref="clip"/> (with only a
    /// url and no clip, the length is unknown and playback never ends).
    /// </summary>
    public class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);

        static readonly List<VideoPlayer> s_Players = new List<VideoPlayer>();

        static VideoPlayer()
        {
            StandIn.AfterUpdate += AdvanceAll;
            StandIn.Resetting += s_Players.Clear;
        }

        string _url;
        VideoClip _clip;
        bool _preparing;
        int _prepareFrame;
        bool _playing;
        int _playFrame;
        double _time;
        bool _seekPending;
        bool _started;

        public event EventHandler prepareCompleted;
        public event EventHandler seekCompleted;

        public bool playOnAwake { get; set; } = true;
        public VideoRenderMode renderMode { get; set; } = VideoRenderMode.MaterialOverride;

        public string url
        {
            get => _url;
            set
            {
                if (_url == value) return;
                _url = value;
                Unprepare();
            }
        }

        public VideoClip clip
        {
            get => _clip;
            set
            {
                if (_clip == value) return;
                _clip = value;
                Unprepare();
            }
        }

        public bool isPrepared { get; private set; }
        public bool isPlaying => _playing && isPrepared;
        public double length => _clip != null ? _clip.length : 0.0;
        public float frameRate => _clip != null ? (float)_clip.frameRate : 0f;
        public ulong frameCount => _clip != null ? _clip.frameCount : 0UL;

        public double time
        {
            get => _time;
            set
            {
                _time = Math.Max(0.0, length > 0.0 ? Math.Min(value, length) : value);
                _seekPending = true;
            }
        }

        public long frame
        {
            get
            {
                if (frameRate <= 0f) return 0;
                long f = (long)Math.Floor(_time * frameRate + 1e-6);
                return frameCount > 0 ? Math.Min(f, (long)frameCount - 1) : f;
            }
            set
            {
                long f = Math.Max(0L, frameCount > 0 ? Math.Min(value, (long)frameCount - 1) : value);
                _time = frameRate > 0f ? f / (double)frameRate : 0.0;
                _seekPending = true;
            }
        }

        bool HasSource => _clip != null || !string.IsNullOrEmpty(_url);

        void Awake()
        {
            if (!s_Players.Contains(this)) s_Players.Add(this);
        }


        void OnDestroy() => s_Players.Remove(this);

        public void Prepare()
        {
            if (isPrepared || _preparing) return;
            if (!HasSource)
            {
                Debug.LogWarning("VideoPlayer has no url or clip to prepare");
                return;
            }
            _preparing = true;
            _prepareFrame = Time.frameCount;
        }

        /// <summary>Plays now if prepared, else prepares first and plays once prepared.</summary>
        public void Play()
        {
            _playing = true;
            _playFrame = Time.frameCount;
            Prepare();
        }

        public void Pause() => _playing = false;

        public void Stop()
        {
            _playing = false;
            Unprepare();
        }

        void Unprepare()
        {
            isPrepared = false;
            _preparing = false;
            _playing = false;
            _seekPending = false;
            _time = 0.0;
        }

        static void AdvanceAll()
        {
            foreach (var player in s_Players.ToArray())
            {
                if (player == null || !player.isActiveAndEnabled) continue;
                player.Advance();
            }
        }

        void Advance()
        {
            if (!_started)
            {
                // first frame after enable (the engine sends Start only to scripts)
                _started = true;
                if (playOnAwake && HasSource && !_playing) Play();
            }
            if (_preparing && Time.frameCount > _prepareFrame)
            {
                _preparing = false;
                isPrepared = true;
                _playFrame = Time.frameCount;
                prepareCompleted?.Invoke(this);
            }
            if (_seekPending)
            {
                // the frame lands where it was set; playback resumes from there next frame
                _seekPending = false;
                seekCompleted?.Invoke(this);
                return;
            }
            if (!isPlaying || Time.frameCount <= _playFrame) return;
            _time += Time.deltaTime;
            if (length <= 0.0 || _time < length) return;
            _time = length;
            _playing = false;
        }
    }
}
