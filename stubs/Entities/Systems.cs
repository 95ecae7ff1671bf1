// Stand-in for Unity.Entities' systems: ISystem (kept boxed so its fields last), SystemState, the two system
// groups with their ordering, the transform step, the end-of-simulation command buffers, and SystemAPI.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;
using Unity.Transforms;

namespace Unity.Entities
{
    public interface ISystem
    {
        void OnCreate(ref SystemState state)
        {
        }

        void OnUpdate(ref SystemState state)
        {
        }

        void OnDestroy(ref SystemState state)
        {
        }
    }

    /// <summary>
    /// SystemState is a class in this stub, unlike Unity, where it is a struct; the copy that Run
    /// passes by ref still points at the same object, so settings such as Enabled last between
    /// updates.
    /// </summary>
    public sealed class SystemState
    {
        private readonly List<EntityQuery> _required = new List<EntityQuery>();

        internal SystemState(World world, Type type)
        {
            World = world;
            SystemType = type;
        }

        internal Type SystemType { get; }

        public World World { get; }

        public bool Enabled { get; set; } = true;

        public JobHandle Dependency { get; set; }

        public EntityManager EntityManager => World.EntityManager;

        public WorldUnmanaged WorldUnmanaged => World.Unmanaged;

        public void RequireForUpdate<T>()
        {
            _required.Add(World.DefaultQuery(typeof(T)));
        }

        public void RequireForUpdate(EntityQuery query)
        {
            _required.Add(query);
        }

        internal bool RequirementsMet => _required.All(query => query.CalculateEntityCount() > 0);
    }

    public abstract class ComponentSystemGroup
    {
        private sealed class Entry
        {
            internal ISystem System;
            internal SystemState State;
        }

        private readonly List<Type> _types = new List<Type>();
        private List<Entry> _systems = new List<Entry>();

        protected ComponentSystemGroup(World world)
        {
            World = world;
        }

        protected World World { get; }

        internal void Add(Type systemType) => _types.Add(systemType);

        // Orders by UpdateBefore/UpdateAfter; among systems free to go next, by type name. Then OnCreate each.
        internal void SortAndCreate()
        {
            var after = _types.ToDictionary(type => type, type => new HashSet<Type>());
            foreach (Type type in _types)
            {
                foreach (UpdateAfterAttribute attribute in type.GetCustomAttributes<UpdateAfterAttribute>())
                {
                    if (after.ContainsKey(attribute.SystemType))
                    {
                        after[type].Add(attribute.SystemType);
                    }
                }

                foreach (UpdateBeforeAttribute attribute in type.GetCustomAttributes<UpdateBeforeAttribute>())
                {
                    if (after.ContainsKey(attribute.SystemType))
                    {
                        after[attribute.SystemType].Add(type);
                    }
                }
            }

            var remaining = new List<Type>(_types);
            while (remaining.Count > 0)
            {
                Type next = remaining.Where(type => after[type].All(dependency => !remaining.Contains(dependency)))
                    .OrderBy(type => type.FullName, StringComparer.Ordinal)
                    .FirstOrDefault() ?? throw new InvalidOperationException($"Circular system ordering among {string.Join(", ", remaining)}");
                remaining.Remove(next);
                var entry = new Entry { System = (ISystem)Activator.CreateInstance(next), State = new SystemState(World, next) };
                _systems.Add(entry);
                Run(entry, (ISystem system, ref SystemState state) => system.OnCreate(ref state));
            }
        }

        internal void Destroy()
        {
            foreach (Entry entry in _systems)
            {
                Run(entry, (ISystem system, ref SystemState state) => system.OnDestroy(ref state));
            }

            _systems = new List<Entry>();
        }

        public virtual void Update()
        {
            foreach (Entry entry in _systems)
            {
                if (entry.State.Enabled && entry.State.RequirementsMet)
                {
                    Run(entry, (ISystem system, ref SystemState state) => system.OnUpdate(ref state));
                }
            }
        }

        private delegate void SystemCall(ISystem system, ref SystemState state);

        private void Run(Entry entry, SystemCall call)
        {
            World previousWorld = World.Current;
            SystemState previousSystem = World.CurrentSystem;
            World.Current = World;
            World.CurrentSystem = entry.State;
            try
            {
                SystemState state = entry.State;
                call(entry.System, ref state);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogException(e);
            }
            finally
            {
                World.Current = previousWorld;
                World.CurrentSystem = previousSystem;
            }
        }
    }

    public sealed class InitializationSystemGroup : ComponentSystemGroup
    {
        internal InitializationSystemGroup(World world) : base(world)
        {
        }
    }

    // The transform step first (LocalToWorld from LocalTransform), the end-of-simulation command buffers last.
    public sealed class SimulationSystemGroup : ComponentSystemGroup
    {
        private readonly EntityQuery _transforms;

        internal SimulationSystemGroup(World world) : base(world)
        {
            _transforms = new EntityQuery(world, new EntityQueryDesc { All = new ComponentType[] { typeof(LocalTransform), typeof(LocalToWorld) } });
        }

        /// <summary>
        /// LocalToWorld is built only from LocalTransform's position, rotation and uniform scale;
        /// Parent and PostTransformMatrix are not read, unlike Unity's transform systems, which
        /// combine a child's transform with its parent's.
        /// </summary>
        public override void Update()
        {
            ComponentStore<LocalTransform> local = World.Store<LocalTransform>();
            ComponentStore<LocalToWorld> toWorld = World.Store<LocalToWorld>();
            foreach (int index in _transforms.Matches())
            {
                LocalTransform transform = local.Data[index];
                toWorld.Data[index].Value = float4x4.TRS(transform.Position, transform.Rotation, new float3(transform.Scale));
            }

            base.Update();
            EndSimulationEntityCommandBufferSystem.Playback(World);
        }
    }

    public sealed class EndSimulationEntityCommandBufferSystem
    {
        public struct Singleton : IComponentData
        {
            internal List<EntityCommandBuffer> Pending;

            public EntityCommandBuffer CreateCommandBuffer(WorldUnmanaged world)
            {
                var buffer = new EntityCommandBuffer(Allocator.TempJob);
                PendingOf(world.World).Add(buffer);
                return buffer;
            }
        }

        private static List<EntityCommandBuffer> PendingOf(World world)
        {
            var query = world.DefaultQuery(typeof(Singleton));
            ComponentStore<Singleton> store = world.Store<Singleton>();
            int index = query.Matches()[0];
            return store.Data[index].Pending ??= new List<EntityCommandBuffer>();
        }

        internal static void Playback(World world)
        {
            List<EntityCommandBuffer> pending = PendingOf(world);
            EntityCommandBuffer[] buffers = pending.ToArray();
            pending.Clear();
            foreach (EntityCommandBuffer buffer in buffers)
            {
                buffer.Playback(world.EntityManager);
            }
        }
    }

    public static class SystemAPI
    {
        private static World CurrentWorld => World.Current ?? World.DefaultGameObjectInjectionWorld;

        private static int SingletonIndex<T>()
        {
            List<int> matches = CurrentWorld.DefaultQuery(typeof(T)).Matches();
            if (matches.Count != 1)
            {
                throw new InvalidOperationException($"GetSingleton<{typeof(T).Name}>() requires that exactly one entity exists that matches this query, but there are {matches.Count}.");
            }

            return matches[0];
        }

        public static bool HasSingleton<T>() => CurrentWorld.DefaultQuery(typeof(T)).CalculateEntityCount() == 1;

        public static T GetSingleton<T>() => CurrentWorld.Store<T>().Data[SingletonIndex<T>()];

        public static bool TryGetSingleton<T>(out T value)
        {
            if (HasSingleton<T>())
            {
                value = GetSingleton<T>();
                return true;
            }

            value = default;
            return false;
        }

        public static RefRW<T> GetSingletonRW<T>() where T : unmanaged, IComponentData
        {
            return new RefRW<T>(CurrentWorld.Store<T>(), SingletonIndex<T>());
        }

        public static void SetSingleton<T>(T value) => CurrentWorld.Store<T>().Data[SingletonIndex<T>()] = value;

        public static Entity GetSingletonEntity<T>() => CurrentWorld.EntityAt(SingletonIndex<T>());

        public static ComponentLookup<T> GetComponentLookup<T>(bool isReadOnly = false) where T : unmanaged, IComponentData
        {
            // isReadOnly is ignored, so the lookup can always be written through, whereas Unity's
            // read-only lookup rejects writes when safety checks are on.
            return new ComponentLookup<T>(CurrentWorld);
        }

        public static DynamicBuffer<T> GetBuffer<T>(Entity entity) where T : unmanaged, IBufferElementData
        {
            return CurrentWorld.EntityManager.GetBuffer<T>(entity);
        }

        public static EntityQueryBuilder QueryBuilder() => new EntityQueryBuilder(Allocator.Temp) { BoundWorld = CurrentWorld };
    }
}
