// Stand-in for Unity.Entities' EntityManager: structural changes and component access on a World.
using System;
using System.Collections.Generic;
using Unity.Collections;

namespace Unity.Entities
{
    public struct EntityManager
    {
        internal World World;

        private int Index(Entity entity)
        {
            if (!World.Exists(entity))
            {
                throw new ArgumentException($"{entity} does not exist.");
            }

            return entity.Index;
        }

        private ComponentStore StoreWith(Entity entity, Type type)
        {
            ComponentStore store = World.Store(type);
            if (!store.Has[Index(entity)])
            {
                throw new ArgumentException($"{entity} has no component {type.Name}.");
            }

            return store;
        }

        public bool Exists(Entity entity) => World.Exists(entity);

        public Entity CreateEntity(params ComponentType[] types)
        {
            Entity entity = World.NewEntity();
            foreach (ComponentType type in types)
            {
                AddComponent(entity, type);
            }

            return entity;
        }

        /// <summary>
        /// Only this one entity is copied, whereas Unity instantiates every entity in the prefab's
        /// LinkedEntityGroup and remaps the references among them.
        /// </summary>
        public Entity Instantiate(Entity prefab)
        {
            int source = Index(prefab);
            Entity entity = World.NewEntity();
            foreach (ComponentStore store in World.Stores)
            {
                if (store.Has[source] && store.Type != typeof(Prefab))
                {
                    store.CopyTo(source, entity.Index);
                }
            }

            World.Names[entity.Index] = World.Names[source];
            return entity;
        }

        public NativeArray<Entity> Instantiate(Entity prefab, int count, Allocator allocator)
        {
            var entities = new NativeArray<Entity>(Math.Max(count, 0), allocator);
            for (int i = 0; i < entities.Length; i++)
            {
                entities[i] = Instantiate(prefab);
            }

            return entities;
        }

        public void DestroyEntity(Entity entity)
        {
            if (!World.Exists(entity))
            {
                return;
            }

            // Only this entity is freed, whereas Unity also destroys the entities listed in its
            // LinkedEntityGroup.
            World.FreeEntity(entity.Index);
        }

        public bool HasComponent<T>(Entity entity) => World.Exists(entity) && World.Store(typeof(T)).Has[entity.Index];

        public bool HasBuffer<T>(Entity entity) where T : unmanaged, IBufferElementData => HasComponent<T>(entity);

        public bool AddComponent<T>(Entity entity) => AddComponent(entity, typeof(T));

        public bool AddComponent(Entity entity, ComponentType type)
        {
            ComponentStore store = World.Store(type.TypeIndex);
            if (store.Has[Index(entity)])
            {
                return false;
            }

            store.Add(entity.Index);
            World.StructuralVersion++;
            return true;
        }

        public bool AddComponentData<T>(Entity entity, T componentData)
        {
            bool added = AddComponent<T>(entity);
            SetComponentData(entity, componentData);
            return added;
        }

        public bool RemoveComponent<T>(Entity entity)
        {
            ComponentStore store = World.Store(typeof(T));
            if (!store.Has[Index(entity)])
            {
                return false;
            }

            store.Remove(entity.Index);
            World.StructuralVersion++;
            return true;
        }

        public T GetComponentData<T>(Entity entity) => ((ComponentStore<T>)StoreWith(entity, typeof(T))).Data[entity.Index];

        public void SetComponentData<T>(Entity entity, T componentData)
        {
            ((ComponentStore<T>)StoreWith(entity, typeof(T))).Data[entity.Index] = componentData;
        }

        public bool IsComponentEnabled<T>(Entity entity) => StoreWith(entity, typeof(T)).Enabled[entity.Index];

        public void SetComponentEnabled<T>(Entity entity, bool value)
        {
            StoreWith(entity, typeof(T)).Enabled[entity.Index] = value;
        }

        public DynamicBuffer<T> GetBuffer<T>(Entity entity) where T : unmanaged, IBufferElementData
        {
            return new DynamicBuffer<T>(((BufferStore<T>)StoreWith(entity, typeof(T))).Data[entity.Index]);
        }

        public DynamicBuffer<T> AddBuffer<T>(Entity entity) where T : unmanaged, IBufferElementData
        {
            AddComponent<T>(entity);
            return GetBuffer<T>(entity);
        }

        public T GetComponentObject<T>(Entity entity) => GetComponentData<T>(entity);

        public void AddComponentObject(Entity entity, object componentData)
        {
            AddComponent(entity, componentData.GetType());
            World.Store(componentData.GetType()).SetBoxed(entity.Index, componentData);
        }

        public string GetName(Entity entity) => World.Names[Index(entity)] ?? "";

        public void SetName(Entity entity, string name)
        {
            World.Names[Index(entity)] = name;
        }

        public EntityQuery CreateEntityQuery(params ComponentType[] requiredComponents)
        {
            return new EntityQuery(World, new EntityQueryDesc { All = requiredComponents });
        }

        public EntityQuery CreateEntityQuery(params EntityQueryDesc[] queryDesc)
        {
            // Only the first description is used, whereas Unity matches entities that fit any of
            // the given descriptions.
            return new EntityQuery(World, queryDesc[0]);
        }

        // Jobs run at once, so there is never a pending job to wait for.
        public void CompleteDependencyBeforeRO<T>()
        {
        }

        public void CompleteDependencyBeforeRW<T>()
        {
        }
    }
}
