// Stand-in for UnityEngine (Unity 4.6 API): Random. Range(int, int) excludes max; Range(float, float) includes it.
namespace UnityEngine
{
    public static class Random
    {
        static int s_Seed = System.Environment.TickCount;
        static System.Random s_Random = new System.Random(s_Seed);

        /// <summary>Setting the seed restarts the sequence (tests use it; the game never seeds).</summary>
        public static int seed
        {
            get { return s_Seed; }
            set
            {
                s_Seed = value;
                s_Random = new System.Random(value);
            }
        }

        /// <summary>A float in [0, 1], both ends included.</summary>
        public static float value { get { return (float)(s_Random.Next(0, 16777217) / 16777216.0); } }

        public static float Range(float min, float max) { return min + (max - min) * value; }

        public static int Range(int min, int max)
        {
            if (max <= min) return min;
            return s_Random.Next(min, max);
        }

        public static Vector3 onUnitSphere
        {
            get
            {
                // Uniform on the sphere: z uniform in [-1, 1], angle uniform around it.
                double z = s_Random.NextDouble() * 2.0 - 1.0;
                double a = s_Random.NextDouble() * 2.0 * System.Math.PI;
                double r = System.Math.Sqrt(1.0 - z * z);
                return new Vector3((float)(r * System.Math.Cos(a)), (float)(r * System.Math.Sin(a)), (float)z);
            }
        }
    }
}
