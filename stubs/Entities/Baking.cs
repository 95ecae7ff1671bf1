// Stand-in for Unity.Entities' baking: each authoring component's nested Baker<T> is found by reflection and run.
// GetEntity(flags) is the authoring GameObject's entity (LocalTransform and LocalToWorld from its transform unless
// None); GetEntity(other GameObject) bakes that prefab once into an entity tagged Prefab.
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Mathematics;
using Unity.Transforms;
using UnityEngine;

namespace Unity.Entities
{
    [Flags]
    public enum TransformUsageFlags
    {
        None = 0,
        Renderable = 1,
        Dynamic = 2,
        WorldSpace = 4,
        NonUniformScale = 8,
        ManualOverride = 16,
    }

    public abstract class IBaker
    {
        internal BakingContext Context;
        internal GameObject Current;

        internal abstract void BakeComponent(Component authoring);

        private EntityManager EntityManager => Context.World.EntityManager;

        public Entity GetEntity(TransformUsageFlags flags) => Context.EntityOf(Current, flags);

        public Entity GetEntity(GameObject gameObject, TransformUsageFlags flags) => Context.EntityOf(gameObject, flags);

        public Entity GetEntity(Component component, TransformUsageFlags flags) => Context.EntityOf(component.gameObject, flags);

        public void AddComponent<T>(Entity entity) where T : unmanaged, IComponentData => EntityManager.AddComponent<T>(entity);

        public void AddComponent<T>(Entity entity, in T component) where T : unmanaged, IComponentData => EntityManager.AddComponentData(entity, component);

        public DynamicBuffer<T> AddBuffer<T>(Entity entity) where T : unmanaged, IBufferElementData => EntityManager.AddBuffer<T>(entity);

        public void SetComponentEnabled<T>(Entity entity, bool enabled) where T : unmanaged, IEnableableComponent => EntityManager.SetComponentEnabled<T>(entity, enabled);
    }

    public abstract class Baker<TAuthoring> : IBaker where TAuthoring : Component
    {
        public abstract void Bake(TAuthoring authoring);

        internal override void BakeComponent(Component authoring) => Bake((TAuthoring)authoring);
    }

    // One baking pass (a subscene load): the entity of each GameObject, and every entity it made.
    internal sealed class BakingContext
    {
        private static Dictionary<Type, Type[]> _bakers;
        private static int _bakersScannedFrom;

        private readonly Dictionary<GameObject, Entity> _entities = new Dictionary<GameObject, Entity>();
        private readonly HashSet<GameObject> _baking;

        internal readonly World World;
        internal readonly List<Entity> Created = new List<Entity>();

        internal BakingContext(World world, IEnumerable<GameObject> sceneObjects)
        {
            World = world;
            _baking = new HashSet<GameObject>(sceneObjects);
        }

        internal void BakeAll()
        {
            foreach (GameObject go in _baking.ToArray())
            {
                Bake(go);
            }
        }

        internal Entity EntityOf(GameObject go, TransformUsageFlags flags)
        {
            EntityManager entityManager = World.EntityManager;
            if (!_entities.TryGetValue(go, out Entity entity))
            {
                entity = entityManager.CreateEntity();
                entityManager.SetName(entity, go.name);
                _entities.Add(go, entity);
                Created.Add(entity);
                if (!_baking.Contains(go))
                {
                    // A prefab asset, referenced by an authoring component: baked once, tagged Prefab.
                    entityManager.AddComponent<Prefab>(entity);
                    Bake(go);
                }
            }

            // This stub does not tell apart any flags other than None: each of them gives
            // LocalTransform (world position, rotation and the x of the lossy scale) and
            // LocalToWorld, with no Parent. Unity gives a Renderable-only entity just LocalToWorld
            // and keeps the parent link of a dynamic child.
            if (flags != TransformUsageFlags.None && !entityManager.HasComponent<LocalTransform>(entity))
            {
                Transform transform = go.transform;
                entityManager.AddComponentData(entity, LocalTransform.FromPositionRotationScale(transform.position, transform.rotation, transform.lossyScale.x));
                entityManager.AddComponentData(entity, new LocalToWorld { Value = float4x4.TRS(transform.position, transform.rotation, transform.lossyScale) });
            }

            return entity;
        }

        private void Bake(GameObject go)
        {
            foreach (Component component in go.GetComponents<Component>())
            {
                foreach (Type bakerType in BakersOf(component.GetType()))
                {
                    var baker = (IBaker)Activator.CreateInstance(bakerType, nonPublic: true);
                    baker.Context = this;
                    baker.Current = go;
                    baker.BakeComponent(component);
                }
            }
        }

        private static Type[] BakersOf(Type authoringType)
        {
            List<Type> types = ProjectAssemblies.Types();
            if (_bakers == null || _bakersScannedFrom != types.Count)
            {
                _bakersScannedFrom = types.Count;
                _bakers = types
                    .Where(type => !type.IsAbstract && type.BaseType is { IsGenericType: true } && type.BaseType.GetGenericTypeDefinition() == typeof(Baker<>))
                    .GroupBy(type => type.BaseType.GetGenericArguments()[0])
                    .ToDictionary(group => group.Key, group => group.ToArray());
            }

            return _bakers.TryGetValue(authoringType, out Type[] bakers) ? bakers : Type.EmptyTypes;
        }
    }
}
