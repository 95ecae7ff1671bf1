// Stand-in for Unity.Transforms: an entity's local transform and its world matrix.
using Unity.Entities;
using Unity.Mathematics;

namespace Unity.Transforms
{
    /// <summary>
    /// Both transform components are plain data here, with one factory and one position accessor.
    /// </summary>
    public struct LocalTransform : IComponentData
    {
        public float3 Position;
        public quaternion Rotation;
        public float Scale;

        public static LocalTransform FromPositionRotationScale(float3 position, quaternion rotation, float scale)
        {
            return new LocalTransform { Position = position, Rotation = rotation, Scale = scale };
        }
    }

    public struct LocalToWorld : IComponentData
    {
        public float4x4 Value;

        public float3 Position => Value.c3.xyz;
    }
}
