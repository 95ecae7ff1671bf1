// Stand-in for Unity's Mathematics: float4x4, a column-major 4x4 matrix (c3.xyz holds the translation).
using System;

namespace Unity.Mathematics
{
    public struct float4x4 : IEquatable<float4x4>
    {
        public float4 c0;
        public float4 c1;
        public float4 c2;
        public float4 c3;

        public static readonly float4x4 identity = new float4x4(
            new float4(1f, 0f, 0f, 0f),
            new float4(0f, 1f, 0f, 0f),
            new float4(0f, 0f, 1f, 0f),
            new float4(0f, 0f, 0f, 1f));

        public static readonly float4x4 zero = default;

        public float4x4(float4 c0, float4 c1, float4 c2, float4 c3)
        {
            this.c0 = c0;
            this.c1 = c1;
            this.c2 = c2;
            this.c3 = c3;
        }

        // Scale, then rotate, then translate.
        public static float4x4 TRS(float3 translation, quaternion rotation, float3 scale)
        {
            return new float4x4(
                new float4(math.rotate(rotation, new float3(1f, 0f, 0f)) * scale.x, 0f),
                new float4(math.rotate(rotation, new float3(0f, 1f, 0f)) * scale.y, 0f),
                new float4(math.rotate(rotation, new float3(0f, 0f, 1f)) * scale.z, 0f),
                new float4(translation, 1f));
        }

        public bool Equals(float4x4 other) => c0.Equals(other.c0) && c1.Equals(other.c1) && c2.Equals(other.c2) && c3.Equals(other.c3);
        public override bool Equals(object obj) => obj is float4x4 other && Equals(other);
        public override int GetHashCode() => HashCode.Combine(c0, c1, c2, c3);
        /// <summary>
        /// Prints the four columns; Unity's float4x4 prints its sixteen elements row by row.
        /// </summary>
        public override string ToString() => $"float4x4({c0}, {c1}, {c2}, {c3})";
    }
}
