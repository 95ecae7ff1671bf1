// Stand-in for Unity's Mathematics: Random, a small deterministic xorshift32 generator held by value.
using System;

namespace Unity.Mathematics
{
    public struct Random
    {
        public uint state;

        public Random(uint seed)
        {
            if (seed == 0)
            {
                throw new ArgumentException("Random seed must be non-zero.", nameof(seed));
            }
            state = seed;
            NextState();
        }

        // A well-spread non-zero seed for each index, so consecutive indices give unrelated streams.
        public static Random CreateFromIndex(uint index)
        {
            uint seed = math.Mix(unchecked(index * 0x9E3779B9u + 0x6A09E667u));
            return new Random(seed == 0 ? 0x6A09E667u : seed);
        }

        // Returns the previous state and advances; the state is never zero.
        private uint NextState()
        {
            uint previous = state;
            state ^= state << 13;
            state ^= state >> 17;
            state ^= state << 5;
            return previous;
        }

        // Uniform in [0, uint.MaxValue - 1].
        public uint NextUInt() => NextState() - 1u;

        // Uniform in [min, max).
        public uint NextUInt(uint min, uint max)
        {
            if (max <= min)
            {
                return min;
            }
            ulong range = max - min;
            return min + (uint)((NextUInt() * range) >> 32);
        }

        // Uniform in [0, 1).
        public float NextFloat() => (NextState() >> 9) * (1f / 8388608f);

        // Uniform in [min, max).
        public float NextFloat(float min, float max) => min + NextFloat() * (max - min);

        public float3 NextFloat3(float3 min, float3 max)
        {
            float x = NextFloat(min.x, max.x);
            float y = NextFloat(min.y, max.y);
            float z = NextFloat(min.z, max.z);
            return new float3(x, y, z);
        }
    }
}
