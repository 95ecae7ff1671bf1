// Stand-in for Unity's Mathematics: bool2, the component-wise result of comparing float2/int2 values.
using System;

namespace Unity.Mathematics
{
    /// <summary>
    /// Combines two bools lane by lane, and Equals needs both lanes to match.
    /// </summary>
    public struct bool2 : IEquatable<bool2>
    {
        public bool x;
        public bool y;

        public bool2(bool x, bool y)
        {
            this.x = x;
            this.y = y;
        }

        public bool2(bool v)
        {
            x = v;
            y = v;
        }

        public static bool2 operator &(bool2 a, bool2 b) => new bool2(a.x & b.x, a.y & b.y);
        public static bool2 operator |(bool2 a, bool2 b) => new bool2(a.x | b.x, a.y | b.y);
        public static bool2 operator ^(bool2 a, bool2 b) => new bool2(a.x ^ b.x, a.y ^ b.y);
        public static bool2 operator !(bool2 a) => new bool2(!a.x, !a.y);

        public bool Equals(bool2 other) => x == other.x && y == other.y;
        public override bool Equals(object obj) => obj is bool2 other && Equals(other);
        public override int GetHashCode() => HashCode.Combine(x, y);
        public override string ToString() => $"bool2({x}, {y})";
    }
}
