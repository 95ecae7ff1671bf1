// Stand-in for Unity's Mathematics: the static math class (scalar/vector helpers, quaternion and matrix products, hashing).
using System;

namespace Unity.Mathematics
{
    public static class math
    {
        public const float PI = 3.14159265358979323846f;
        public const float PI2 = 6.28318530717958647692f;
        public const float EPSILON = 1.1920928955078125e-7f;

        // Smallest normal float: below this a squared length is treated as zero.
        private const float MinNormal = 1.17549435e-38f;

        public static int max(int a, int b) => a > b ? a : b;
        public static uint max(uint a, uint b) => a > b ? a : b;
        /// <summary>
        /// MathF.Max gives NaN if either argument is NaN; Unity's math.max returns x when y is NaN,
        /// and min and clamp differ the same way.
        /// </summary>
        public static float max(float a, float b) => MathF.Max(a, b);
        public static float2 max(float2 a, float2 b) => new float2(max(a.x, b.x), max(a.y, b.y));
        public static float3 max(float3 a, float3 b) => new float3(max(a.x, b.x), max(a.y, b.y), max(a.z, b.z));

        public static int min(int a, int b) => a < b ? a : b;
        public static uint min(uint a, uint b) => a < b ? a : b;
        public static float min(float a, float b) => MathF.Min(a, b);
        public static float2 min(float2 a, float2 b) => new float2(min(a.x, b.x), min(a.y, b.y));
        public static float3 min(float3 a, float3 b) => new float3(min(a.x, b.x), min(a.y, b.y), min(a.z, b.z));

        public static int clamp(int x, int a, int b) => max(a, min(b, x));
        public static float clamp(float x, float a, float b) => max(a, min(b, x));
        public static float2 clamp(float2 x, float2 a, float2 b) => max(a, min(b, x));
        public static float3 clamp(float3 x, float3 a, float3 b) => max(a, min(b, x));

        public static int abs(int x) => x < 0 ? -x : x;
        public static float abs(float x) => MathF.Abs(x);
        public static float2 abs(float2 x) => new float2(abs(x.x), abs(x.y));
        public static float3 abs(float3 x) => new float3(abs(x.x), abs(x.y), abs(x.z));

        public static float sqrt(float x) => MathF.Sqrt(x);
        public static float floor(float x) => MathF.Floor(x);
        public static float2 floor(float2 x) => new float2(floor(x.x), floor(x.y));
        public static float3 floor(float3 x) => new float3(floor(x.x), floor(x.y), floor(x.z));
        public static float frac(float x) => x - MathF.Floor(x);
        public static float sin(float x) => MathF.Sin(x);
        public static float cos(float x) => MathF.Cos(x);
        public static float radians(float degrees) => degrees * (PI / 180f);
        public static float dot(float2 a, float2 b) => a.x * b.x + a.y * b.y;
        public static float dot(float3 a, float3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static float dot(float4 a, float4 b) => a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;

        public static float3 cross(float3 a, float3 b)
        {
            return new float3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        }

        public static float lengthsq(float2 v) => dot(v, v);
        public static float lengthsq(float3 v) => dot(v, v);
        public static float length(float2 v) => MathF.Sqrt(dot(v, v));
        public static float length(float3 v) => MathF.Sqrt(dot(v, v));
        public static float distancesq(float2 a, float2 b) => lengthsq(b - a);
        public static float distancesq(float3 a, float3 b) => lengthsq(b - a);
        public static float distance(float2 a, float2 b) => length(b - a);
        public static float distance(float3 a, float3 b) => length(b - a);

        // normalize of a zero vector gives NaNs, as in Unity; normalizesafe returns the fallback instead.
        public static float2 normalize(float2 v) => v / length(v);
        public static float3 normalize(float3 v) => v / length(v);

        public static float2 normalizesafe(float2 v, float2 defaultvalue = default)
        {
            float len2 = lengthsq(v);
            return len2 > MinNormal ? v / MathF.Sqrt(len2) : defaultvalue;
        }

        public static float3 normalizesafe(float3 v, float3 defaultvalue = default)
        {
            float len2 = lengthsq(v);
            return len2 > MinNormal ? v / MathF.Sqrt(len2) : defaultvalue;
        }

        public static quaternion normalize(quaternion q)
        {
            return new quaternion(q.value / MathF.Sqrt(dot(q.value, q.value)));
        }

        public static bool all(bool2 b) => b.x && b.y;
        public static bool all(bool3 b) => b.x && b.y && b.z;

        public static float3 up() => new float3(0f, 1f, 0f);
        // Hamilton product: the result applies b first, then a.
        public static quaternion mul(quaternion a, quaternion b)
        {
            float3 av = a.value.xyz;
            float3 bv = b.value.xyz;
            float3 v = a.value.w * bv + b.value.w * av + cross(av, bv);
            return new quaternion(new float4(v, a.value.w * b.value.w - dot(av, bv)));
        }

        public static float3 mul(quaternion q, float3 v) => rotate(q, v);

        public static float3 rotate(quaternion q, float3 v)
        {
            float3 u = q.value.xyz;
            float3 t = 2f * cross(u, v);
            return v + q.value.w * t + cross(u, t);
        }

        public static uint hash(int2 v)
        {
            unchecked
            {
                uint h = (uint)v.x * 0x8DA6B343u ^ (uint)v.y * 0xD8163841u;
                return Mix(h + 0x2C1B3C6Du);
            }
        }

        // Avalanche step: every input bit affects every output bit.
        internal static uint Mix(uint h)
        {
            unchecked
            {
                h ^= h >> 16;
                h *= 0x7FEB352Du;
                h ^= h >> 15;
                h *= 0x846CA68Bu;
                h ^= h >> 16;
                return h;
            }
        }
    }
}
