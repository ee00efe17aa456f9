// Stand-in for DOTween's tweens (DG.Tweening): a small tween engine driven by the engine stand-in's frames.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum RotateMode { Fast }

    /// <summary>
    /// A tween or sequence. Its clock (elapsed) runs over all loops; the
    /// subclass renders a time inside one cycle.
    /// </summary>
    public abstract class Tween
    {
        internal object target;
        internal float duration, elapsed;
        internal int loops = 1, completedLoops;
        internal Ease ease = Ease.Unset;
        internal bool isIndependentUpdate, isSpeedBased, autoKill = true;
        internal bool active = true, started, complete;
        internal GameObject link;
        internal Sequence sequence;
        internal TweenCallback onComplete, onKill;

        protected Tween() => DOTween.Add(this);

        /// <summary>Length on the parent's timeline: all loops (infinite loops count once in a sequence).</summary>
        internal float FullDuration => duration * Math.Max(1, loops);

        /// <summary>Called once, when the tween first plays: captures start values.</summary>
        internal virtual void Startup() { }
        /// <summary>Applies the state at time t inside one cycle (0..duration).</summary>
        internal abstract void Render(float t);
        /// <summary>Called when a cycle ends and the next begins.</summary>
        internal virtual void OnLoop() { }

        internal void Update(float dt)
        {
            MoveTo(elapsed + dt);
            if (complete && active && autoKill) DoKill();
        }

        /// <summary>Moves the clock to `to`, ending each cycle passed, then renders and fires callbacks.</summary>
        internal void MoveTo(float to)
        {
            const float eps = 1e-5f;
            if (!started)
            {
                started = true;
                Startup();
            }
            if (duration <= 0f)
            {
                Render(0f);
                Finish();
                return;
            }
            float end = loops < 0 ? float.PositiveInfinity : duration * loops;
            if (to > end - eps) to = end;
            while (to >= (completedLoops + 1) * duration - eps && (loops < 0 || completedLoops + 1 < loops))
            {
                Render(duration);
                if (!active) return;
                completedLoops++;
                OnLoop();
            }
            elapsed = to;
            Render(Math.Clamp(to - completedLoops * duration, 0f, duration));
            if (!active) return;
            if (to >= end) Finish();
        }

        void Finish()
        {
            if (complete) return;
            complete = true;
            onComplete?.Invoke();
        }

        internal void DoKill()
        {
            if (!active) return;
            active = false;
            KillChildren();
            onKill?.Invoke();
        }

        internal virtual void KillChildren() { }

        /// <summary>True while this tween, or a running tween inside it, has the target.</summary>
        internal virtual bool HasTarget(object t) => ReferenceEquals(target, t);

        internal virtual void ResetClock()
        {
            elapsed = 0f;
            completedLoops = 0;
            complete = false;
        }
    }

    /// <summary>A sequence: tweens and callbacks placed on one timeline.</summary>
    public sealed class Sequence : Tween
    {
        sealed class Item
        {
            public float time;
            public Tween tween;
            public TweenCallback callback;
            public bool fired;
        }

        readonly List<Item> items = new List<Item>();
        float lastStart;

        internal Sequence() => ease = Ease.Linear;

        void Add(Item item)
        {
            int i = items.Count;
            while (i > 0 && items[i - 1].time > item.time) i--;
            items.Insert(i, item);
        }

        public Sequence Insert(float atPosition, Tween t)
        {
            if (t == null || t.sequence != null) return this;
            t.sequence = this;
            Add(new Item { time = atPosition, tween = t });
            lastStart = atPosition;
            duration = Math.Max(duration, atPosition + t.FullDuration);
            return this;
        }

        public Sequence Append(Tween t) => Insert(duration, t);

        public Sequence Join(Tween t) => Insert(lastStart, t);

        public Sequence AppendInterval(float interval)
        {
            duration += interval;
            return this;
        }

        public Sequence AppendCallback(TweenCallback callback)
        {
            Add(new Item { time = duration, callback = callback });
            lastStart = duration;
            return this;
        }

        internal override void Render(float t)
        {
            foreach (var item in items)
            {
                if (!active) return;
                if (t < item.time) break;
                if (item.callback != null)
                {
                    if (!item.fired)
                    {
                        item.fired = true;
                        item.callback();
                    }
                }
                else if (item.tween.active && !item.tween.complete)
                {
                    item.tween.MoveTo(Math.Min(t - item.time, item.tween.FullDuration));
                }
            }
        }

        internal override void OnLoop()
        {
            foreach (var item in items)
            {
                item.fired = false;
                item.tween?.ResetClock();
            }
        }

        internal override void KillChildren()
        {
            foreach (var item in items)
            {
                if (item.tween != null)
                {
                    item.tween.active = false;
                }
            }
        }

        internal override bool HasTarget(object t)
        {
            if (ReferenceEquals(target, t)) return true;
            foreach (var item in items)
            {
                if (item.tween != null && !item.tween.complete && item.tween.HasTarget(t)) return true;
            }
            return false;
        }
    }

    /// <summary>Stand-in for DOTween's WaitForCompletion: waits until the tween completes or is killed.</summary>
    sealed class WaitForTween : CustomYieldInstruction
    {
        readonly Tween tween;
        public WaitForTween(Tween tween) => this.tween = tween;
        public override bool keepWaiting => tween.active && !tween.complete;
    }
}

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);

    /// <summary>A tweener over a value of type T read and written through a getter and a setter.</summary>
    public sealed class TweenerCore<T> : Tween
    {
        readonly DOGetter<T> getter;
        readonly DOSetter<T> setter;
        readonly Func<T, T, float, T> lerp;
        readonly Func<T, T, float> distance;
        internal T startValue, endValue;

        internal TweenerCore(DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration,
            Func<T, T, float, T> lerp, Func<T, T, float> distance)
        {
            this.getter = getter;
            this.setter = setter;
            this.endValue = endValue;
            this.duration = duration;
            this.lerp = lerp;
            this.distance = distance;
        }

        internal override void Startup()
        {
            startValue = getter();
            if (isSpeedBased)
            {
                // The duration given was a speed in units per second.
                float speed = duration;
                duration = speed > 0f ? distance(startValue, endValue) / speed : 0f;
            }
        }

        internal override void Render(float t)
        {
            float f = duration > 0f ? t / duration : 1f;
            setter(lerp(startValue, endValue, Eases.Evaluate(ease == Ease.Unset ? DOTween.defaultEaseType : ease, f)));
        }
    }
}
