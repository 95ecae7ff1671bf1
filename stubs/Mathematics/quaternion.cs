// Stand-in for Unity's Mathematics: quaternion, a unit rotation stored as float4 (x, y, z = axis * sin(a/2), w = cos(a/2)).
using System;
using System.Globalization;

namespace Unity.Mathematics
{
    public struct quaternion : IEquatable<quaternion>
    {
        public float4 value;

        public static readonly quaternion identity = new quaternion(0f, 0f, 0f, 1f);

        public quaternion(float x, float y, float z, float w)
        {
            value = new float4(x, y, z, w);
        }

        public quaternion(float4 value)
        {
            this.value = value;
        }

        // Rotation about +y; (0, 0, 1) turns toward (sin a, 0, cos a).
        public static quaternion RotateY(float angle)
        {
            return new quaternion(0f, MathF.Sin(angle * 0.5f), 0f, MathF.Cos(angle * 0.5f));
        }

        // Rotation whose +z goes to forward and whose +y leans toward up; both are expected to be non-zero and not parallel.
        public static quaternion LookRotation(float3 forward, float3 up)
        {
            // This stub normalises forward itself. Unity's LookRotation assumes forward and up are
            // already unit length and does not normalise, so the two differ for a non-unit
            // forward.
            float3 z = math.normalize(forward);
            float3 x = math.normalize(math.cross(up, z));
            float3 y = math.cross(z, x);
            return FromBasis(x, y, z);
        }

        // Same as LookRotation, but gives identity when forward is zero or parallel to up.
        public static quaternion LookRotationSafe(float3 forward, float3 up)
        {
            float3 z = math.normalizesafe(forward);
            float3 x = math.normalizesafe(math.cross(up, z));
            if (math.lengthsq(z) < 0.5f || math.lengthsq(x) < 0.5f)
            {
                return identity;
            }
            float3 y = math.cross(z, x);
            return FromBasis(x, y, z);
        }

        // Builds the rotation that maps the unit axes to the orthonormal columns x, y, z.
        internal static quaternion FromBasis(float3 x, float3 y, float3 z)
        {
            float trace = x.x + y.y + z.z;
            float4 q;
            if (trace > 0f)
            {
                float s = MathF.Sqrt(trace + 1f) * 2f;
                q = new float4((y.z - z.y) / s, (z.x - x.z) / s, (x.y - y.x) / s, 0.25f * s);
            }
            else if (x.x > y.y && x.x > z.z)
            {
                float s = MathF.Sqrt(1f + x.x - y.y - z.z) * 2f;
                q = new float4(0.25f * s, (y.x + x.y) / s, (z.x + x.z) / s, (y.z - z.y) / s);
            }
            else if (y.y > z.z)
            {
                float s = MathF.Sqrt(1f + y.y - x.x - z.z) * 2f;
                q = new float4((y.x + x.y) / s, 0.25f * s, (z.y + y.z) / s, (z.x - x.z) / s);
            }
            else
            {
                float s = MathF.Sqrt(1f + z.z - x.x - y.y) * 2f;
                q = new float4((z.x + x.z) / s, (z.y + y.z) / s, 0.25f * s, (x.y - y.x) / s);
            }
            return math.normalize(new quaternion(q));
        }

        public bool Equals(quaternion other) => value.Equals(other.value);
        public override bool Equals(object obj) => obj is quaternion other && Equals(other);
        public override int GetHashCode() => value.GetHashCode();

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "quaternion({0}f, {1}f, {2}f, {3}f)", value.x, value.y, value.z, value.w);
        }
    }
}
