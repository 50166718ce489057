// Stand-in for Unity's Random (UnityEngine): a seeded pseudo-random source.
namespace UnityEngine
{
    public static class Random
    {
        static System.Random random = new System.Random(0);
        public static float value => (float)random.NextDouble();
        public static float Range(float min, float max) => min + (float)random.NextDouble() * (max - min);
        public static int Range(int min, int max) => max <= min ? min : random.Next(min, max);
    }
}
