// Stand-in for Obi's ObiUtils (the one geometry helper the code calls).
using UnityEngine;

namespace Obi
{
    public static class ObiUtils
    {
        /// <summary>
        /// Projects <paramref name="point"/> onto the line from <paramref name="lineStart"/> to
        /// <paramref name="lineEnd"/>. <paramref name="mu"/> is how far along it, in units of the
        /// segment's length (0 at the start, 1 at the end, unclamped); with
        /// <paramref name="clampToSegment"/> the returned point stays on the segment.
        /// </summary>
        public static Vector3 ProjectPointLine(Vector3 lineStart, Vector3 lineEnd, Vector3 point, out float mu, bool clampToSegment = true)
        {
            Vector3 line = lineEnd - lineStart;
            float lengthSq = Vector3.Dot(line, line);
            mu = lengthSq > 0f ? Vector3.Dot(point - lineStart, line) / lengthSq : 0f;
            float t = clampToSegment ? Mathf.Clamp01(mu) : mu;
            return lineStart + line * t;
        }
    }
}
