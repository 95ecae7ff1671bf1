// Stand-in for Unity's Mathematics: float2, a two-component float vector.
using System;
using System.Globalization;

namespace Unity.Mathematics
{
    /// <summary>
    /// A two-lane float vector. Arithmetic works lane by lane, and a scalar is applied to both
    /// lanes. Comparisons give a bool2.
    /// </summary>
    public struct float2 : IEquatable<float2>
    {
        public float x;
        public float y;

        public static readonly float2 zero = default;

        public float2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public float2(float v)
        {
            x = v;
            y = v;
        }

        public static float2 operator +(float2 a, float2 b) => new float2(a.x + b.x, a.y + b.y);
        public static float2 operator -(float2 a, float2 b) => new float2(a.x - b.x, a.y - b.y);
        public static float2 operator *(float2 a, float2 b) => new float2(a.x * b.x, a.y * b.y);
        public static float2 operator /(float2 a, float2 b) => new float2(a.x / b.x, a.y / b.y);
        public static float2 operator +(float2 a, float s) => new float2(a.x + s, a.y + s);
        public static float2 operator +(float s, float2 a) => new float2(s + a.x, s + a.y);
        public static float2 operator -(float2 a, float s) => new float2(a.x - s, a.y - s);
        public static float2 operator -(float s, float2 a) => new float2(s - a.x, s - a.y);
        public static float2 operator *(float2 a, float s) => new float2(a.x * s, a.y * s);
        public static float2 operator *(float s, float2 a) => new float2(s * a.x, s * a.y);
        public static float2 operator /(float2 a, float s) => new float2(a.x / s, a.y / s);
        public static float2 operator /(float s, float2 a) => new float2(s / a.x, s / a.y);
        public static float2 operator -(float2 a) => new float2(-a.x, -a.y);

        public static bool2 operator <(float2 a, float2 b) => new bool2(a.x < b.x, a.y < b.y);
        public static bool2 operator >(float2 a, float2 b) => new bool2(a.x > b.x, a.y > b.y);
        public static bool2 operator <=(float2 a, float2 b) => new bool2(a.x <= b.x, a.y <= b.y);
        public static bool2 operator >=(float2 a, float2 b) => new bool2(a.x >= b.x, a.y >= b.y);
        public static bool2 operator ==(float2 a, float2 b) => new bool2(a.x == b.x, a.y == b.y);
        public static bool2 operator !=(float2 a, float2 b) => new bool2(a.x != b.x, a.y != b.y);

        /// <summary>
        /// Unlike ==, which gives a bool2 such as (true, false) for (1, 2) against (1, 3), Equals
        /// gives one bool. Because it uses float.Equals, NaN equals NaN here while == gives false.
        /// </summary>
        public bool Equals(float2 other) => x.Equals(other.x) && y.Equals(other.y);
        public override bool Equals(object obj) => obj is float2 other && Equals(other);
        public override int GetHashCode() => HashCode.Combine(x, y);

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "float2({0}f, {1}f)", x, y);
        }
    }
}
