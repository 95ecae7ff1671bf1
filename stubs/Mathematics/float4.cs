// Stand-in for Unity's Mathematics: float4, a four-component float vector (quaternion storage, matrix columns).
using System;
using System.Globalization;

namespace Unity.Mathematics
{
    /// <summary>
    /// A four-lane float vector with lane-by-lane arithmetic and xy, xz and xyz reads.
    /// </summary>
    public struct float4 : IEquatable<float4>
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public static readonly float4 zero = default;

        public float4(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public float4(float v)
        {
            x = v;
            y = v;
            z = v;
            w = v;
        }

        public float4(float3 xyz, float w)
        {
            x = xyz.x;
            y = xyz.y;
            z = xyz.z;
            this.w = w;
        }

        public float2 xy => new float2(x, y);
        public float2 xz => new float2(x, z);
        public float3 xyz => new float3(x, y, z);

        public static float4 operator +(float4 a, float4 b) => new float4(a.x + b.x, a.y + b.y, a.z + b.z, a.w + b.w);
        public static float4 operator -(float4 a, float4 b) => new float4(a.x - b.x, a.y - b.y, a.z - b.z, a.w - b.w);
        public static float4 operator *(float4 a, float4 b) => new float4(a.x * b.x, a.y * b.y, a.z * b.z, a.w * b.w);
        public static float4 operator *(float4 a, float s) => new float4(a.x * s, a.y * s, a.z * s, a.w * s);
        public static float4 operator *(float s, float4 a) => new float4(s * a.x, s * a.y, s * a.z, s * a.w);
        public static float4 operator /(float4 a, float s) => new float4(a.x / s, a.y / s, a.z / s, a.w / s);
        public static float4 operator -(float4 a) => new float4(-a.x, -a.y, -a.z, -a.w);

        /// <summary>
        /// This stub has no comparison operators, unlike Unity's float4, which compares lane by
        /// lane.
        /// </summary>
        public bool Equals(float4 other) => x.Equals(other.x) && y.Equals(other.y) && z.Equals(other.z) && w.Equals(other.w);
        public override bool Equals(object obj) => obj is float4 other && Equals(other);
        public override int GetHashCode() => HashCode.Combine(x, y, z, w);

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "float4({0}f, {1}f, {2}f, {3}f)", x, y, z, w);
        }
    }
}
