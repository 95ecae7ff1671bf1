// Stand-in for Unity's Mathematics: bool3, the component-wise result of comparing float3 values.
using System;

namespace Unity.Mathematics
{
    /// <summary>
    /// Combines three bools lane by lane with &amp;, |, ^ and !, and Equals needs all three lanes
    /// to match.
    /// </summary>
    public struct bool3 : IEquatable<bool3>
    {
        public bool x;
        public bool y;
        public bool z;

        public bool3(bool x, bool y, bool z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public bool3(bool v)
        {
            x = v;
            y = v;
            z = v;
        }

        public static bool3 operator &(bool3 a, bool3 b) => new bool3(a.x & b.x, a.y & b.y, a.z & b.z);
        public static bool3 operator |(bool3 a, bool3 b) => new bool3(a.x | b.x, a.y | b.y, a.z | b.z);
        public static bool3 operator ^(bool3 a, bool3 b) => new bool3(a.x ^ b.x, a.y ^ b.y, a.z ^ b.z);
        public static bool3 operator !(bool3 a) => new bool3(!a.x, !a.y, !a.z);

        public bool Equals(bool3 other) => x == other.x && y == other.y && z == other.z;
        public override bool Equals(object obj) => obj is bool3 other && Equals(other);
        public override int GetHashCode() => HashCode.Combine(x, y, z);
        public override string ToString() => $"bool3({x}, {y}, {z})";
    }
}
