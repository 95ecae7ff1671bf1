// Stand-in for Unity.Entities' basic types: Entity, the component interfaces, ComponentType and the attributes.
using System;

namespace Unity.Entities
{
    public struct Entity : IEquatable<Entity>
    {
        public int Index;
        public int Version;

        public static Entity Null => default;

        public bool Equals(Entity other) => Index == other.Index && Version == other.Version;

        public override bool Equals(object obj) => obj is Entity other && Equals(other);

        public override int GetHashCode() => Index * 397 ^ Version;

        public static bool operator ==(Entity a, Entity b) => a.Equals(b);

        public static bool operator !=(Entity a, Entity b) => !a.Equals(b);

        public override string ToString() => this == Null ? "Entity.Null" : $"Entity({Index}:{Version})";
    }

    public interface IComponentData
    {
    }

    public interface IBufferElementData
    {
    }

    public interface IEnableableComponent
    {
    }

    // Tags the engine itself gives: baked prefabs, and disabled entities.
    public struct Prefab : IComponentData
    {
    }

    public struct Disabled : IComponentData
    {
    }

    public struct LinkedEntityGroup : IBufferElementData
    {
        public Entity Value;
    }

    public struct ComponentType
    {
        public enum AccessMode
        {
            ReadWrite,
            ReadOnly,
        }

        /// <summary>
        /// This holds the System.Type itself, where Unity holds a numeric TypeIndex.
        /// </summary>
        public Type TypeIndex;
        public AccessMode AccessModeType;

        public static ComponentType ReadOnly<T>() => new ComponentType { TypeIndex = typeof(T), AccessModeType = AccessMode.ReadOnly };

        public static ComponentType ReadWrite<T>() => new ComponentType { TypeIndex = typeof(T) };

        public static implicit operator ComponentType(Type type) => new ComponentType { TypeIndex = type };
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    public sealed class UpdateInGroupAttribute : Attribute
    {
        public UpdateInGroupAttribute(Type groupType)
        {
            GroupType = groupType;
        }

        public Type GroupType { get; }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = true)]
    public sealed class UpdateBeforeAttribute : Attribute
    {
        public UpdateBeforeAttribute(Type systemType)
        {
            SystemType = systemType;
        }

        public Type SystemType { get; }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = true)]
    public sealed class UpdateAfterAttribute : Attribute
    {
        public UpdateAfterAttribute(Type systemType)
        {
            SystemType = systemType;
        }

        public Type SystemType { get; }
    }

    // Query attributes of an IJobEntity.
    public abstract class JobQueryAttribute : Attribute
    {
        protected JobQueryAttribute(Type[] types)
        {
            Types = types;
        }

        public Type[] Types { get; }
    }

    [AttributeUsage(AttributeTargets.Struct, AllowMultiple = true)]
    public sealed class WithAllAttribute : JobQueryAttribute
    {
        public WithAllAttribute(params Type[] types) : base(types)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Struct, AllowMultiple = true)]
    public sealed class WithNoneAttribute : JobQueryAttribute
    {
        public WithNoneAttribute(params Type[] types) : base(types)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Struct, AllowMultiple = true)]
    public sealed class WithPresentAttribute : JobQueryAttribute
    {
        public WithPresentAttribute(params Type[] types) : base(types)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Struct, AllowMultiple = true)]
    public sealed class WithDisabledAttribute : JobQueryAttribute
    {
        public WithDisabledAttribute(params Type[] types) : base(types)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class EntityIndexInQuery : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class ChunkIndexInQuery : Attribute
    {
    }
}
