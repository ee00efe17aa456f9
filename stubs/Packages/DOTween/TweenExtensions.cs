// Stand-in for DOTween's tween settings, controls and shortcut extensions (DG.Tweening).
using System;
using DG.Tweening.Core;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }

        public static T SetLoops<T>(this T t, int loops) where T : Tween
        {
            t.loops = loops == 0 ? 1 : loops;
            return t;
        }

        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween
        {
            t.isIndependentUpdate = isIndependentUpdate;
            return t;
        }

        /// <summary>The duration given to the tween becomes a speed (units, or degrees, per second).</summary>
        public static T SetSpeedBased<T>(this T t) where T : Tween
        {
            t.isSpeedBased = true;
            return t;
        }

        public static T SetTarget<T>(this T t, object target) where T : Tween { t.target = target; return t; }

        /// <summary>The tween is killed when the GameObject is destroyed.</summary>
        public static T SetLink<T>(this T t, GameObject gameObject) where T : Tween
        {
            t.link = gameObject;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
        public static T OnKill<T>(this T t, TweenCallback action) where T : Tween { t.onKill = action; return t; }
    }

    public static class TweenExtensions
    {
        public static bool IsActive(this Tween t) => t != null && t.active;

        /// <summary>Kills the tween (OnKill fires); the code never asks to complete it first.</summary>
        public static void Kill(this Tween t, bool complete = false) => t?.DoKill();

        public static CustomYieldInstruction WaitForCompletion(this Tween t) => new WaitForTween(t);
    }

    public static class ShortcutExtensions
    {
        public static TweenerCore<Vector3> DOMove(this Transform target, Vector3 endValue, float duration)
            => DOTween.To(() => target.position, x => target.position = x, endValue, duration).SetTarget(target);

        public static TweenerCore<Vector3> DOLocalMove(this Transform target, Vector3 endValue, float duration)
            => DOTween.To(() => target.localPosition, x => target.localPosition = x, endValue, duration).SetTarget(target);

        /// <summary>Tweens only the local y to the absolute value.</summary>
        public static TweenerCore<float> DOLocalMoveY(this Transform target, float endValue, float duration)
            => DOTween.To(() => target.localPosition.y, y =>
            {
                var p = target.localPosition;
                p.y = y;
                target.localPosition = p;
            }, endValue, duration).SetTarget(target);

        public static TweenerCore<Vector3> DOScale(this Transform target, Vector3 endValue, float duration)
            => DOTween.To(() => target.localScale, x => target.localScale = x, endValue, duration).SetTarget(target);

        public static TweenerCore<Quaternion> DORotateQuaternion(this Transform target, Quaternion endValue, float duration)
            => DOTween.To(() => target.rotation, x => target.rotation = x, endValue, duration).SetTarget(target);

        /// <summary>The shortest way to the rotation (RotateMode.Fast, the only mode the code uses).</summary>
        public static TweenerCore<Quaternion> DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
            => DOTween.To(() => target.localRotation, x => target.localRotation = x, Quaternion.Euler(endValue), duration).SetTarget(target);

        /// <summary>Shakes the local scale away from its start by punch and back, damped to rest at the end.</summary>
        public static TweenerCore<Vector3> DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
            => Punch(() => target.localScale, x => target.localScale = x, target, punch, duration, vibrato, elasticity);

        /// <summary>Shakes the local euler angles away from their start by punch and back.</summary>
        public static TweenerCore<Vector3> DOPunchRotation(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
            => Punch(() => target.localEulerAngles, x => target.localEulerAngles = x, target, punch, duration, vibrato, elasticity);

        static TweenerCore<Vector3> Punch(DOGetter<Vector3> getter, DOSetter<Vector3> setter, object target, Vector3 punch, float duration, int vibrato, float elasticity)
        {
            // vibrato half-swings, the backward ones scaled by elasticity, decaying linearly to 0.
            var t = new TweenerCore<Vector3>(getter, setter, Vector3.zero, duration, (start, _, f) =>
            {
                float w = MathF.Sin(MathF.PI * Math.Max(1, vibrato) * f);
                if (w < 0f) w *= Math.Clamp(elasticity, 0f, 1f);
                return start + punch * (w * (1f - f));
            }, (a, b) => 0f);
            t.ease = Ease.Linear;
            t.target = target;
            return t;
        }

        public static TweenerCore<float> DOFade(this AudioSource target, float endValue, float duration)
            => DOTween.To(() => target.volume, x => target.volume = x, endValue, duration).SetTarget(target);

        /// <summary>Tweens the graphic's colour alpha.</summary>
        public static TweenerCore<float> DOFade(this Graphic target, float endValue, float duration)
            => DOTween.To(() => target.color.a, a =>
            {
                var c = target.color;
                c.a = a;
                target.color = c;
            }, endValue, duration).SetTarget(target);

        /// <summary>Kills every tween whose target is this component; returns how many.</summary>
        public static int DOKill(this Component target) => DOTween.Kill(target);
    }
}
