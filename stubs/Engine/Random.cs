// Stand-in for Unity's engine Random: a shared, non-deterministic source for gameplay randomness.
namespace UnityEngine
{
    public static class Random
    {
        private static System.Random s_source = new System.Random();

        // Uniform in [0, 1].
        public static float value => (float)s_source.NextDouble();

        // Uniform in [min, max].
        public static float Range(float min, float max) => min + (max - min) * value;

        // Uniform in [min, max), like Unity's int overload.
        public static int Range(int min, int max) => max > min ? s_source.Next(min, max) : min;
    }
}
