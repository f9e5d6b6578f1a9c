// Stand-in for UnityEngine's Random: one shared generator; Range(int, int) never returns max,
// Range(float, float) and value include both ends.
using System;

namespace UnityEngine
{
    public static class Random
    {
        static readonly System.Random generator = new System.Random();
        static readonly byte[] buffer = new byte[4];

        // A float in [0, 1], both ends included.
        public static float value
        {
            get
            {
                lock (generator)
                {
                    generator.NextBytes(buffer);
                    return (float)(BitConverter.ToUInt32(buffer, 0) / (double)uint.MaxValue);
                }
            }
        }

        public static float Range(float min, float max) { return min + (max - min) * value; }

        // From min up to but not including max; min when both are equal; with max below min,
        // from max (excluded) up to min.
        public static int Range(int min, int max)
        {
            if (min == max) return min;
            long span = Math.Abs((long)max - min);
            long offset;
            lock (generator)
                offset = (long)(generator.NextDouble() * span);
            return (int)(min < max ? min + offset : min - offset);
        }

        public static Vector3 insideUnitSphere
        {
            get
            {
                while (true)
                {
                    var p = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
                    if (p.sqrMagnitude <= 1f) return p;
                }
            }
        }

        public static Vector2 insideUnitCircle
        {
            get
            {
                while (true)
                {
                    var p = new Vector2(Range(-1f, 1f), Range(-1f, 1f));
                    if (p.x * p.x + p.y * p.y <= 1f) return p;
                }
            }
        }
    }
}
