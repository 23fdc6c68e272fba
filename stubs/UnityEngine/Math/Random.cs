// Stand-in for Unity's Random (UnityEngine): static pseudo-random numbers backed by System.Random.
namespace UnityEngine
{
    public static class Random
    {
        static System.Random s_Rng = new System.Random();

        // Inclusive of both ends, like Unity.
        public static float value => (float)(s_Rng.Next(0, 16777217) / 16777216.0);
    }
}
