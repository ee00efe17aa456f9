// Stand-in for Unity's Random (no Unity engine can run here).
using System;

namespace UnityEngine
{
    /// <summary>Static random source; InitState(seed) makes a run repeatable.</summary>
    public static class Random
    {
        static System.Random rng = new System.Random();

        public static void InitState(int seed) => rng = new System.Random(seed);

        /// <summary>Float in [0, 1].</summary>
        public static float value => (float)(rng.Next(0, 16777217) / 16777216.0);

        /// <summary>Float in [min, max] (inclusive).</summary>
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;

        /// <summary>Int in [min, max) (max exclusive); min when the range is empty.</summary>
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (maxExclusive <= minInclusive) return minInclusive;
            return rng.Next(minInclusive, maxExclusive);
        }

        public static Vector2 insideUnitCircle
        {
            get
            {
                float angle = (float)(rng.NextDouble() * Math.PI * 2.0);
                float r = (float)Math.Sqrt(rng.NextDouble());
                return new Vector2((float)Math.Cos(angle) * r, (float)Math.Sin(angle) * r);
            }
        }

        public static Vector3 onUnitSphere
        {
            get
            {
                float z = (float)(rng.NextDouble() * 2.0 - 1.0);
                float angle = (float)(rng.NextDouble() * Math.PI * 2.0);
                float r = (float)Math.Sqrt(1.0 - z * z);
                return new Vector3((float)Math.Cos(angle) * r, (float)Math.Sin(angle) * r, z);
            }
        }

        public static Vector3 insideUnitSphere => onUnitSphere * (float)Math.Pow(rng.NextDouble(), 1.0 / 3.0);
    }
}
