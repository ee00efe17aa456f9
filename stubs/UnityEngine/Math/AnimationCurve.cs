// Stand-in for Unity's AnimationCurve and Keyframe (no Unity engine can run here).
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Keyframe
    {
        public float time;
        public float value;

        public Keyframe(float time, float value)
        {
            this.time = time;
            this.value = value;
        }
    }

    /// <summary>Keys sorted by time, cubic Hermite with flat (zero) tangents between neighbours, clamped outside the keys.</summary>
    [Serializable]
    public class AnimationCurve
    {
        Keyframe[] m_Keys;

        public AnimationCurve(params Keyframe[] keys)
        {
            m_Keys = (Keyframe[])keys.Clone();
            Array.Sort(m_Keys, (a, b) => a.time.CompareTo(b.time));
        }

        public AnimationCurve()
            : this(Array.Empty<Keyframe>())
        {
        }

        public float Evaluate(float time)
        {
            int n = m_Keys.Length;
            if (n == 0) return 0f;
            if (time <= m_Keys[0].time) return m_Keys[0].value;
            if (time >= m_Keys[n - 1].time) return m_Keys[n - 1].value;
            int i = 0;
            while (m_Keys[i + 1].time < time) i++;
            Keyframe a = m_Keys[i], b = m_Keys[i + 1];
            float dt = b.time - a.time;
            if (dt <= 0f) return b.value;
            float t = (time - a.time) / dt;
            return Mathf.LerpUnclamped(a.value, b.value, t * t * (3f - 2f * t));
        }
    }
}
