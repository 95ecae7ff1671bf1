// Stand-in for Unity's Mathematics: int2, a two-component integer vector (grid cells), with casts to and from float2.
using System;

namespace Unity.Mathematics
{
    public struct int2 : IEquatable<int2>
    {
        public int x;
        public int y;

        public static readonly int2 zero = default;

        public int2(int x, int y)
        {
            this.x = x;
            this.y = y;
        }

        public int2(int v)
        {
            x = v;
            y = v;
        }

        // Truncates toward zero, like a C# (int) cast; floor first for grid cells.
        public static explicit operator int2(float2 v) => new int2((int)v.x, (int)v.y);
        /// <summary>
        /// Explicit here, while Unity's Mathematics converts int2 to float2 implicitly.
        /// </summary>
        public static explicit operator float2(int2 v) => new float2(v.x, v.y);

        public static int2 operator +(int2 a, int2 b) => new int2(a.x + b.x, a.y + b.y);
        public static int2 operator -(int2 a, int2 b) => new int2(a.x - b.x, a.y - b.y);
        public static int2 operator *(int2 a, int2 b) => new int2(a.x * b.x, a.y * b.y);
        public static int2 operator *(int2 a, int s) => new int2(a.x * s, a.y * s);
        public static int2 operator *(int s, int2 a) => new int2(s * a.x, s * a.y);
        public static int2 operator -(int2 a) => new int2(-a.x, -a.y);

        public static bool2 operator ==(int2 a, int2 b) => new bool2(a.x == b.x, a.y == b.y);
        public static bool2 operator !=(int2 a, int2 b) => new bool2(a.x != b.x, a.y != b.y);

        public bool Equals(int2 other) => x == other.x && y == other.y;
        public override bool Equals(object obj) => obj is int2 other && Equals(other);
        public override int GetHashCode() => (int)math.hash(this);
        public override string ToString() => $"int2({x}, {y})";
    }
}
