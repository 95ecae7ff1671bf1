// Stand-in for Unity.Entities' component access: RefRW/RefRO, enabled bits, ComponentLookup and DynamicBuffer,
// all reading and writing the world's stores directly.
using System.Collections.Generic;

namespace Unity.Entities
{
    public readonly struct RefRW<T> where T : unmanaged, IComponentData
    {
        private readonly ComponentStore<T> _store;
        private readonly int _index;

        internal RefRW(ComponentStore<T> store, int index)
        {
            _store = store;
            _index = index;
        }

        public ref T ValueRW => ref _store.Data[_index];

        public ref readonly T ValueRO => ref _store.Data[_index];
    }

    public readonly struct RefRO<T> where T : unmanaged, IComponentData
    {
        private readonly ComponentStore<T> _store;
        private readonly int _index;

        internal RefRO(ComponentStore<T> store, int index)
        {
            _store = store;
            _index = index;
        }

        public ref readonly T ValueRO => ref _store.Data[_index];
    }

    public readonly struct EnabledRefRW<T> where T : unmanaged, IEnableableComponent
    {
        private readonly ComponentStore _store;
        private readonly int _index;

        internal EnabledRefRW(ComponentStore store, int index)
        {
            _store = store;
            _index = index;
        }

        public bool ValueRO => _store.Enabled[_index];

        public bool ValueRW
        {
            get => _store.Enabled[_index];
            set => _store.Enabled[_index] = value;
        }
    }

    public readonly struct EnabledRefRO<T> where T : unmanaged, IEnableableComponent
    {
        private readonly ComponentStore _store;
        private readonly int _index;

        internal EnabledRefRO(ComponentStore store, int index)
        {
            _store = store;
            _index = index;
        }

        public bool ValueRO => _store.Enabled[_index];
    }

    /// <summary>
    /// Every read and write goes through the EntityManager at the moment of access, so, unlike
    /// Unity's lookup, this one is never out of date and has no Update step.
    /// </summary>
    public struct ComponentLookup<T> where T : unmanaged, IComponentData
    {
        private readonly World _world;

        internal ComponentLookup(World world)
        {
            _world = world;
        }

        public T this[Entity entity]
        {
            get => _world.EntityManager.GetComponentData<T>(entity);
            set => _world.EntityManager.SetComponentData(entity, value);
        }

        public bool HasComponent(Entity entity) => _world.EntityManager.HasComponent<T>(entity);
    }

    public struct DynamicBuffer<T> where T : unmanaged
    {
        /// <summary>
        /// This wraps the stored list itself, so, unlike Unity's buffer, it stays usable after
        /// later structural changes.
        /// </summary>
        private readonly List<T> _items;

        internal DynamicBuffer(List<T> items)
        {
            _items = items;
        }

        public int Length => _items.Count;

        public T this[int index]
        {
            get => _items[index];
            set => _items[index] = value;
        }

        public int Add(T item)
        {
            _items.Add(item);
            return _items.Count - 1;
        }

        public void Clear() => _items.Clear();
    }
}
