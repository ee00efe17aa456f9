// Stand-in for DOTween's static API and eases (DG.Tweening): tweens advance with the engine stand-in's frames.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
    public enum Ease
    {
        Unset, Linear,
        InQuad, OutQuad, InOutQuad,
        InQuart, OutQuart, InOutQuart,
        InExpo, OutExpo, InOutExpo,
        InCirc, OutCirc, InOutCirc,
        InBack, OutBack, InOutBack,
    }

    /// <summary>Robert Penner's easing curves: each family's In curve, mirrored for Out and InOut.</summary>
    static class Eases
    {
        const float Overshoot = 1.70158f;

        public static float Evaluate(Ease ease, float t)
        {
            if (ease == Ease.Linear || ease == Ease.Unset) return t;
            int family = ((int)ease - 2) / 3, kind = ((int)ease - 2) % 3;
            float s = ease == Ease.InOutBack ? Overshoot * 1.525f : Overshoot;
            return kind switch
            {
                0 => In(family, t, s),
                1 => 1f - In(family, 1f - t, s),
                _ => t < 0.5f ? In(family, 2f * t, s) / 2f : 1f - In(family, 2f - 2f * t, s) / 2f,
            };
        }

        static float In(int family, float t, float s) => family switch
        {
            0 => t * t,
            1 => t * t * t * t,
            2 => t <= 0f ? 0f : MathF.Pow(2f, 10f * (t - 1f)),
            3 => 1f - MathF.Sqrt(Math.Max(0f, 1f - t * t)),
            _ => t * t * ((s + 1f) * t - s),
        };
    }

    /// <summary>
    /// Holds every tween. A tween starts on the first tween update after it is created (capturing
    /// its start value then); updates run in StandIn.AfterUpdate.
    /// </summary>
    public static class DOTween
    {
        internal static Ease defaultEaseType = Ease.OutQuad;
        static readonly List<Tween> s_Tweens = new List<Tween>();

        static DOTween()
        {
            StandIn.AfterUpdate += () => UpdateAll(Time.deltaTime, Time.unscaledDeltaTime);
            StandIn.Resetting += ResetState;
        }

        internal static void Add(Tween t) => s_Tweens.Add(t);

        static void UpdateAll(float deltaTime, float unscaledDeltaTime)
        {
            foreach (var t in s_Tweens.ToArray())
            {
                if (!t.active || t.sequence != null) continue;
                if ((t.link is { } link && link == null) || (t.target is UnityEngine.Object o && o == null))
                {
                    // The linked object or the target was destroyed.
                    t.DoKill();
                    continue;
                }
                t.Update(t.isIndependentUpdate ? unscaledDeltaTime : deltaTime);
            }
            s_Tweens.RemoveAll(t => !t.active);
        }

        static void ResetState()
        {
            foreach (var t in s_Tweens)
            {
                t.active = false;
            }
            s_Tweens.Clear();
        }

        public static Sequence Sequence() => new Sequence();

        public static TweenerCore<float> To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
            => new TweenerCore<float>(getter, setter, endValue, duration, (a, b, t) => a + (b - a) * t, (a, b) => Math.Abs(b - a));

        public static TweenerCore<Vector3> To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration)
            => new TweenerCore<Vector3>(getter, setter, endValue, duration, (a, b, t) => a + (b - a) * t, (a, b) => (b - a).magnitude);

        internal static TweenerCore<Quaternion> To(DOGetter<Quaternion> getter, DOSetter<Quaternion> setter, Quaternion endValue, float duration)
            => new TweenerCore<Quaternion>(getter, setter, endValue, duration, Quaternion.SlerpUnclamped, Quaternion.Angle);

        /// <summary>True if an active tween has this target (a sequence counts its unfinished tweens).</summary>
        public static bool IsTweening(object targetOrId)
        {
            foreach (var t in s_Tweens)
            {
                if (t.active && t.sequence == null && t.HasTarget(targetOrId)) return true;
            }
            return false;
        }

        /// <summary>Kills the tweens whose target is this one; returns how many.</summary>
        public static int Kill(object targetOrId)
        {
            int n = 0;
            foreach (var t in s_Tweens.ToArray())
            {
                if (t.active && t.sequence == null && ReferenceEquals(t.target, targetOrId))
                {
                    t.DoKill();
                    n++;
                }
            }
            return n;
        }
    }
}
