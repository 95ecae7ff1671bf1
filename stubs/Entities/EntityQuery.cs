// Stand-in for Unity.Entities' queries: required, any, none, disabled and present components. Prefab and
// Disabled entities are left out unless asked for; an enableable component counts only when enabled
// (WithAll), only when disabled (WithDisabled) or either way (WithPresent).
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Collections;

namespace Unity.Entities
{
    /// <summary>
    /// Builds and runs entity queries: the builder gathers component types into lists, Desc copies
    /// them into an EntityQueryDesc, and the query turns those into Type arrays. Matching has two
    /// passes. RefreshStructural keeps the live entities that have the required components, and
    /// reruns only when the world's StructuralVersion changes. Matches then filters that cached
    /// list by enabled bits on each call. When no enableable store, Disabled list or Any list takes
    /// part, Matches returns the cached structural list itself. The builder's parameterless Build
    /// takes BoundWorld first, then World.Current, then the default world.
    /// </summary>
    public class EntityQueryDesc
    {
        public ComponentType[] All = Array.Empty<ComponentType>();
        public ComponentType[] Any = Array.Empty<ComponentType>();
        public ComponentType[] None = Array.Empty<ComponentType>();
        public ComponentType[] Disabled = Array.Empty<ComponentType>();
        public ComponentType[] Present = Array.Empty<ComponentType>();
    }

    public sealed class EntityQuery : IDisposable
    {
        private readonly World _world;
        private readonly Type[] _all;
        private readonly Type[] _any;
        private readonly Type[] _none;
        private readonly Type[] _disabled;
        private readonly Type[] _present;
        private readonly bool _includePrefab;
        private readonly bool _includeDisabled;
        private readonly List<int> _structural = new List<int>();
        private readonly List<int> _matches = new List<int>();
        private int _structuralVersion = -1;

        internal EntityQuery(World world, EntityQueryDesc desc)
        {
            _world = world;
            Type[] Types(ComponentType[] types) => (types ?? Array.Empty<ComponentType>()).Select(type => type.TypeIndex).ToArray();
            _all = Types(desc.All);
            _any = Types(desc.Any);
            _none = Types(desc.None);
            _disabled = Types(desc.Disabled);
            _present = Types(desc.Present);
            Type[] asked = _all.Concat(_any).Concat(_present).ToArray();
            _includePrefab = asked.Contains(typeof(Prefab));
            _includeDisabled = asked.Contains(typeof(Disabled));
        }

        // Entity indices that match, in index order (stable between calls).
        internal List<int> Matches()
        {
            if (_structuralVersion != _world.StructuralVersion)
            {
                RefreshStructural();
            }

            ComponentStore[] mustBeEnabled = Stores(_all).Where(store => store.Enableable).ToArray();
            ComponentStore[] mustBeDisabled = Stores(_disabled).ToArray();
            ComponentStore[] none = Stores(_none).Where(store => store.Enableable).ToArray();
            ComponentStore[] any = Stores(_any).ToArray();
            if (mustBeEnabled.Length + mustBeDisabled.Length + none.Length + any.Length == 0)
            {
                return _structural;
            }

            _matches.Clear();
            foreach (int index in _structural)
            {
                if (Matches(index, mustBeEnabled, mustBeDisabled, none, any))
                {
                    _matches.Add(index);
                }
            }

            return _matches;
        }

        private static bool Matches(int index, ComponentStore[] mustBeEnabled, ComponentStore[] mustBeDisabled, ComponentStore[] none, ComponentStore[] any)
        {
            foreach (ComponentStore store in mustBeEnabled)
            {
                if (!store.Enabled[index])
                {
                    return false;
                }
            }

            foreach (ComponentStore store in mustBeDisabled)
            {
                if (store.Enabled[index])
                {
                    return false;
                }
            }

            foreach (ComponentStore store in none)
            {
                if (store.Has[index] && store.Enabled[index])
                {
                    return false;
                }
            }

            if (any.Length == 0)
            {
                return true;
            }

            foreach (ComponentStore store in any)
            {
                if (store.Has[index] && (!store.Enableable || store.Enabled[index]))
                {
                    return true;
                }
            }

            return false;
        }

        private IEnumerable<ComponentStore> Stores(Type[] types) => types.Select(_world.Store);

        private void RefreshStructural()
        {
            _structuralVersion = _world.StructuralVersion;
            _structural.Clear();
            ComponentStore[] required = Stores(_all.Concat(_disabled).Concat(_present).ToArray()).ToArray();
            ComponentStore[] excluded = Stores(_none).Where(store => !store.Enableable).ToArray();
            ComponentStore[] any = Stores(_any).ToArray();
            ComponentStore prefab = _includePrefab ? null : _world.Store(typeof(Prefab));
            ComponentStore disabled = _includeDisabled ? null : _world.Store(typeof(Disabled));
            for (int index = 1; index < _world.EntityEnd; index++)
            {
                if (!_world.Alive[index]
                    || (prefab != null && prefab.Has[index])
                    || (disabled != null && disabled.Has[index]))
                {
                    continue;
                }

                bool matches = true;
                foreach (ComponentStore store in required)
                {
                    matches &= store.Has[index];
                }

                foreach (ComponentStore store in excluded)
                {
                    matches &= !store.Has[index];
                }

                if (matches && (any.Length == 0 || any.Any(store => store.Has[index])))
                {
                    _structural.Add(index);
                }
            }
        }

        public int CalculateEntityCount() => Matches().Count;

        public bool IsEmptyIgnoreFilter
        {
            get
            {
                if (_structuralVersion != _world.StructuralVersion)
                {
                    RefreshStructural();
                }

                return _structural.Count == 0;
            }
        }

        /// <summary>
        /// The allocator is ignored in this stub, unlike Unity, which allocates the array with it.
        /// </summary>
        public NativeArray<Entity> ToEntityArray(Allocator allocator)
        {
            return new NativeArray<Entity>(Matches().Select(_world.EntityAt).ToArray());
        }

        /// <summary>
        /// The allocator is ignored here too, unlike Unity.
        /// </summary>
        public NativeArray<T> ToComponentDataArray<T>(Allocator allocator) where T : unmanaged, IComponentData
        {
            T[] data = _world.Store<T>().Data;
            return new NativeArray<T>(Matches().Select(index => data[index]).ToArray());
        }

        public T GetSingleton<T>() => _world.Store<T>().Data[SingleIndex()];

        public Entity GetSingletonEntity() => _world.EntityAt(SingleIndex());

        private int SingleIndex()
        {
            List<int> matches = Matches();
            if (matches.Count != 1)
            {
                throw new InvalidOperationException($"GetSingleton() requires that exactly one entity exists that matches this query, but there are {matches.Count}.");
            }

            return matches[0];
        }

        public void Dispose()
        {
        }
    }

    public sealed class EntityQueryBuilder
    {
        private readonly List<ComponentType> _all = new List<ComponentType>();
        private readonly List<ComponentType> _any = new List<ComponentType>();
        private readonly List<ComponentType> _none = new List<ComponentType>();
        private readonly List<ComponentType> _disabled = new List<ComponentType>();
        private readonly List<ComponentType> _present = new List<ComponentType>();

        internal World BoundWorld;

        /// <summary>
        /// The allocator is ignored and the builder has no Dispose in this stub, unlike Unity's
        /// builder, which holds allocated memory and is disposed.
        /// </summary>
        public EntityQueryBuilder(Allocator allocator)
        {
        }

        private EntityQueryBuilder With(List<ComponentType> list, params Type[] types)
        {
            list.AddRange(types.Select(type => (ComponentType)type));
            return this;
        }

        public EntityQueryBuilder WithAll<T1>() => With(_all, typeof(T1));

        public EntityQueryBuilder WithAll<T1, T2>() => With(_all, typeof(T1), typeof(T2));

        public EntityQueryBuilder WithAll<T1, T2, T3>() => With(_all, typeof(T1), typeof(T2), typeof(T3));

        public EntityQueryBuilder WithAll<T1, T2, T3, T4>() => With(_all, typeof(T1), typeof(T2), typeof(T3), typeof(T4));

        public EntityQueryBuilder WithAny<T1, T2>() => With(_any, typeof(T1), typeof(T2));

        public EntityQueryBuilder WithAny<T1, T2, T3, T4>() => With(_any, typeof(T1), typeof(T2), typeof(T3), typeof(T4));

        public EntityQueryBuilder WithNone<T1>() => With(_none, typeof(T1));

        public EntityQueryBuilder WithNone<T1, T2>() => With(_none, typeof(T1), typeof(T2));

        public EntityQueryBuilder WithDisabled<T1>() => With(_disabled, typeof(T1));

        public EntityQueryBuilder WithPresent<T1>() => With(_present, typeof(T1));

        private EntityQueryDesc Desc() => new EntityQueryDesc
        {
            All = _all.ToArray(),
            Any = _any.ToArray(),
            None = _none.ToArray(),
            Disabled = _disabled.ToArray(),
            Present = _present.ToArray(),
        };

        public EntityQuery Build(ref SystemState state) => new EntityQuery(state.World, Desc());

        public EntityQuery Build(EntityManager entityManager) => new EntityQuery(entityManager.World, Desc());

        public EntityQuery Build() => new EntityQuery(BoundWorld ?? World.Current ?? World.DefaultGameObjectInjectionWorld, Desc());
    }
}
