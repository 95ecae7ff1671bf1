/*
 * Plain data for the penguin simulation: components on penguin, influencer and level entities, one
 * dynamic-buffer element for queued placements, and two structs (InfluencePoint, SlideVolume) that
 * are not components and so cannot be attached to entities. No type here holds logic, so every
 * rule lives in the systems that read and write them. Adding a component without a value
 * zero-fills it: flags false, numbers zero, Entity fields Entity.Null, enums their first member,
 * and quaternion and Random fields all-zero.
 */
using Unity.Entities;
using Unity.Mathematics;

namespace ProjSun.ECS.Components {
    // Influencers the player places.
    public enum InfluencerKind {
        /// <summary>
        /// Attractor is member 0, so a zero-filled PlacementRequest asks for an attractor.
        /// </summary>
        Attractor,
        Repulsor,
        Slide,
    }

    public struct Attractor : IComponentData {
        public float Radius;
        public float Strength;
    }

    public struct Repulsor : IComponentData {
        public float Radius;
        public float Strength;
    }

    public struct Slide : IComponentData {
        public float Radius;
        public float Length;
        public float SpeedMul;
    }

    // An influencer's position and reach, gathered once per frame for the penguin jobs.
    public struct InfluencePoint {
        public Entity Entity;
        public float3 Position;
        public float Radius;
        public float RadiusSq;
        public float Strength;
    }

    public struct SlideVolume {
        public float3 Position;
        public float3 Forward;
        public float HalfWidth;
        public float Length;
        public float SpeedMul;
    }

    // Level setup and state.
    public struct LevelEntity : IComponentData {
    }

    public struct LevelTarget : IComponentData {
        public float3 Position;
        public float Radius;
    }

    public struct LevelLoadState : IComponentData {
        public bool IsReady;
        public bool IsTerrainReady;
    }

    public struct TutorialRuntimeState : IComponentData {
        public bool AllowSpawning;
        public bool AllowPenguinSimulation;
    }

    public struct GameSpawner : IComponentData {
        public Entity Prefab;
        public int TotalCount;
        public float Width;
        public float Length;
        public float SpawnRate;
        public float3 Forward;
        public int NumAlreadySpawned;
        /// <summary>
        /// Unity.Mathematics Random is a value type: a copy that draws numbers must be written back
        /// here, or the next read starts from the old state and repeats the same values; a default,
        /// zero-state Random is invalid until seeded.
        /// </summary>
        public Random Random;
        public float3 CenterPos;
        public float LeftOverSpawns;
    }

    public struct PenguinSpawner : IComponentData {
        public Entity Prefab;
        public int Count;
        public float AreaSize;
        public uint Seed;
    }

    public struct PenguinSpawnCompleted : IComponentData {
    }

    public enum GameplayPhase {
        /// <summary>
        /// First member, so a zero-filled GameplayState starts in WaitingForSpawn.
        /// </summary>
        WaitingForSpawn,
        Running,
        Finished,
    }

    public struct GameplayState : IComponentData {
        public int TotalPenguins;
        public int SpawnedPenguins;
        public int AlivePenguins;
        public int ReachedGoalPenguins;
        public GameplayPhase Phase;
    }

    // Placement.
    public struct PlacementPrefabs : IComponentData {
        public Entity AttractorPrefab;
        public Entity RepulsorPrefab;
        public Entity SlidePrefab;
        public float AttractorStrengthStep;
        public int AttractorCount;
    }

    /// <summary>
    /// As a buffer element, requests gather in a DynamicBuffer on an entity, so several can be
    /// queued before they are handled.
    /// </summary>
    public struct PlacementRequest : IBufferElementData {
        public InfluencerKind Kind;
        public float3 Position;
        /// <summary>
        /// A zero-filled quaternion is (0, 0, 0, 0), not identity, so each request needs Rotation
        /// set explicitly.
        /// </summary>
        public quaternion Rotation;
    }

    // Penguins.
    public struct PenguinTag : IComponentData {
    }

    public struct PenguinAnimation : IComponentData {
        public float WaddleProgress;
        public float WaddleRate;
    }

    public struct LogicalPosition : IComponentData {
        public float3 Value;
    }

    public struct LogicalDirection : IComponentData {
        public float3 Value;
    }

    public struct PenguinHeading : IComponentData {
        public float3 Direction;
    }

    public struct PenguinAttractorMemory : IComponentData {
        /// <summary>
        /// Defaults to Entity.Null, which is never a live entity.
        /// </summary>
        public Entity IgnoredAttractor;
    }

    public struct PenguinScale : IComponentData {
        public float3 Value;
    }

    public struct PenguinRandom : IComponentData {
        public Random Value;
    }

    public struct LocalTerrainHeight : IComponentData {
        public float Value;
    }

    public struct PenguinRepulsionForce : IComponentData {
        public float3 Value;
    }

    public struct TerrainRepulsionForce : IComponentData {
        public float3 Value;
    }

    public struct MoveSpeed : IComponentData {
        public float Value;
    }

    public struct PenguinState : IComponentData {
        public bool IsInWater;
    }

    /// <summary>
    /// Enableable, so it can be switched off without a structural change; its values stay stored
    /// while disabled, and queries skip disabled instances by default.
    /// </summary>
    public struct OnSlide : IComponentData, IEnableableComponent {
        public float3 ForcedDirection;
        public float SpeedMultiplier;
    }
}
