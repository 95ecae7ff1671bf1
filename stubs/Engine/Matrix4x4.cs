// Stand-in for Unity's engine Matrix4x4: a 4x4 transform (m<row><col>), convertible to/from Mathematics' float4x4.
using System;
using Unity.Mathematics;

namespace UnityEngine
{
    public struct Matrix4x4 : IEquatable<Matrix4x4>
    {
        public float m00;
        public float m10;
        public float m20;
        public float m30;
        public float m01;
        public float m11;
        public float m21;
        public float m31;
        public float m02;
        public float m12;
        public float m22;
        public float m32;
        public float m03;
        public float m13;
        public float m23;
        public float m33;

        public static Matrix4x4 identity => float4x4.identity;

        // Scale, then rotate, then translate.
        public static Matrix4x4 TRS(Vector3 position, Quaternion rotation, Vector3 scale)
        {
            return float4x4.TRS(position, rotation, scale);
        }

        public static implicit operator float4x4(Matrix4x4 m)
        {
            return new float4x4(
                new float4(m.m00, m.m10, m.m20, m.m30),
                new float4(m.m01, m.m11, m.m21, m.m31),
                new float4(m.m02, m.m12, m.m22, m.m32),
                new float4(m.m03, m.m13, m.m23, m.m33));
        }

        public static implicit operator Matrix4x4(float4x4 m)
        {
            return new Matrix4x4
            {
                m00 = m.c0.x, m10 = m.c0.y, m20 = m.c0.z, m30 = m.c0.w,
                m01 = m.c1.x, m11 = m.c1.y, m21 = m.c1.z, m31 = m.c1.w,
                m02 = m.c2.x, m12 = m.c2.y, m22 = m.c2.z, m32 = m.c2.w,
                m03 = m.c3.x, m13 = m.c3.y, m23 = m.c3.z, m33 = m.c3.w,
            };
        }

        public bool Equals(Matrix4x4 other) => ((float4x4)this).Equals((float4x4)other);
        public override bool Equals(object obj) => obj is Matrix4x4 other && Equals(other);
        public override int GetHashCode() => ((float4x4)this).GetHashCode();
    }
}
