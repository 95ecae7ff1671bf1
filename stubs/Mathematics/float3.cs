// Stand-in for Unity's Mathematics: float3, a three-component float vector.
using System;
using System.Globalization;

namespace Unity.Mathematics
{
    /// <summary>
    /// A three-lane float vector built from floats or from a float2 plus z. Arithmetic and
    /// comparisons work lane by lane.
    /// </summary>
    public struct float3 : IEquatable<float3>
    {
        public float x;
        public float y;
        public float z;

        public static readonly float3 zero = default;

        public float3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public float3(float v)
        {
            x = v;
            y = v;
            z = v;
        }

        public float3(float2 xy, float z)
        {
            x = xy.x;
            y = xy.y;
            this.z = z;
        }

        /// <summary>
        /// This stub has only these two swizzles, and both are read-only, unlike Unity's float3,
        /// which has every swizzle.
        /// </summary>
        public float2 xy => new float2(x, y);
        public float2 xz => new float2(x, z);

        public static float3 operator +(float3 a, float3 b) => new float3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static float3 operator -(float3 a, float3 b) => new float3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static float3 operator *(float3 a, float3 b) => new float3(a.x * b.x, a.y * b.y, a.z * b.z);
        public static float3 operator /(float3 a, float3 b) => new float3(a.x / b.x, a.y / b.y, a.z / b.z);
        public static float3 operator +(float3 a, float s) => new float3(a.x + s, a.y + s, a.z + s);
        public static float3 operator +(float s, float3 a) => new float3(s + a.x, s + a.y, s + a.z);
        public static float3 operator -(float3 a, float s) => new float3(a.x - s, a.y - s, a.z - s);
        public static float3 operator -(float s, float3 a) => new float3(s - a.x, s - a.y, s - a.z);
        public static float3 operator *(float3 a, float s) => new float3(a.x * s, a.y * s, a.z * s);
        public static float3 operator *(float s, float3 a) => new float3(s * a.x, s * a.y, s * a.z);
        public static float3 operator /(float3 a, float s) => new float3(a.x / s, a.y / s, a.z / s);
        public static float3 operator /(float s, float3 a) => new float3(s / a.x, s / a.y, s / a.z);
        public static float3 operator -(float3 a) => new float3(-a.x, -a.y, -a.z);

        public static bool3 operator <(float3 a, float3 b) => new bool3(a.x < b.x, a.y < b.y, a.z < b.z);
        public static bool3 operator >(float3 a, float3 b) => new bool3(a.x > b.x, a.y > b.y, a.z > b.z);
        public static bool3 operator <=(float3 a, float3 b) => new bool3(a.x <= b.x, a.y <= b.y, a.z <= b.z);
        public static bool3 operator >=(float3 a, float3 b) => new bool3(a.x >= b.x, a.y >= b.y, a.z >= b.z);
        public static bool3 operator ==(float3 a, float3 b) => new bool3(a.x == b.x, a.y == b.y, a.z == b.z);
        public static bool3 operator !=(float3 a, float3 b) => new bool3(a.x != b.x, a.y != b.y, a.z != b.z);

        public bool Equals(float3 other) => x.Equals(other.x) && y.Equals(other.y) && z.Equals(other.z);
        public override bool Equals(object obj) => obj is float3 other && Equals(other);
        public override int GetHashCode() => HashCode.Combine(x, y, z);

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "float3({0}f, {1}f, {2}f)", x, y, z);
        }
    }
}
