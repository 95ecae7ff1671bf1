// Stand-in for Unity.Entities' World: entities, component stores, the default world with every ISystem
// of the project, and the time the systems read.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Unity.Entities
{
    public struct TimeData
    {
        public float DeltaTime;
        public double ElapsedTime;
    }

    public struct WorldUnmanaged
    {
        internal World World;

        public TimeData Time => World.Time;

        public bool IsCreated => World != null && World.IsCreated;
    }

    public sealed class World : IDisposable
    {
        private static World _defaultWorld;

        private readonly Dictionary<Type, ComponentStore> _stores = new Dictionary<Type, ComponentStore>();
        private readonly Dictionary<Type, EntityQuery> _defaultQueries = new Dictionary<Type, EntityQuery>();
        private readonly Stack<int> _freeIndices = new Stack<int>();
        private int _capacity = 256;

        internal int[] Versions;
        internal bool[] Alive;
        internal string[] Names;
        internal int EntityEnd = 1;
        internal int StructuralVersion;

        // The world whose system is being created or updated (SystemAPI works on it).
        internal static World Current;
        internal SystemState CurrentSystem;

        public World(string name)
        {
            Name = name;
            Versions = new int[_capacity];
            Alive = new bool[_capacity];
            Names = new string[_capacity];
            IsCreated = true;
            Initialization = new InitializationSystemGroup(this);
            Simulation = new SimulationSystemGroup(this);
            // Unlike Unity, where a newly constructed World has no systems until they are added,
            // this world already owns the two groups and one entity holding the end-of-simulation
            // command-buffer singleton.
            EntityManager.CreateEntity(typeof(EndSimulationEntityCommandBufferSystem.Singleton));
        }

        // Created on first use with every ISystem of the loaded project assemblies, as Unity's bootstrap does.
        public static World DefaultGameObjectInjectionWorld
        {
            // Reading this creates and fills the world on first use, or again after it was
            // disposed, whereas in Unity it stays null until a bootstrap or other code assigns it.
            get
            {
                if (_defaultWorld == null || !_defaultWorld.IsCreated)
                {
                    _defaultWorld = new World("Default World");
                    _defaultWorld.CreateProjectSystems();
                }

                return _defaultWorld;
            }
            set => _defaultWorld = value;
        }

        internal static void DisposeDefault()
        {
            _defaultWorld?.Dispose();
            _defaultWorld = null;
        }

        public string Name { get; }

        public bool IsCreated { get; private set; }

        public EntityManager EntityManager => new EntityManager { World = this };

        public WorldUnmanaged Unmanaged => new WorldUnmanaged { World = this };

        /// <summary>
        /// Read from UnityEngine.Time on every access, unlike Unity, where a system writes the
        /// world's time once per update.
        /// </summary>
        public TimeData Time => new TimeData { DeltaTime = UnityEngine.Time.deltaTime, ElapsedTime = UnityEngine.Time.time };

        public InitializationSystemGroup Initialization { get; }

        public SimulationSystemGroup Simulation { get; }

        public void Update()
        {
            // Only these two groups update; there is no presentation group as in Unity.
            Initialization.Update();
            Simulation.Update();
        }

        public void Dispose()
        {
            if (!IsCreated)
            {
                return;
            }

            Simulation.Destroy();
            Initialization.Destroy();
            IsCreated = false;
            if (_defaultWorld == this)
            {
                _defaultWorld = null;
            }
        }

        private void CreateProjectSystems()
        {
            var systemTypes = ProjectAssemblies.Types()
                .Where(type => typeof(ISystem).IsAssignableFrom(type) && !type.IsAbstract && !type.IsInterface)
                .ToList();
            foreach (Type type in systemTypes)
            {
                // Any group other than the initialization group, including Unity's presentation
                // group or a custom group, lands in the simulation group here.
                Type group = type.GetCustomAttribute<UpdateInGroupAttribute>()?.GroupType;
                (group == typeof(InitializationSystemGroup) ? (ComponentSystemGroup)Initialization : Simulation).Add(type);
            }

            Initialization.SortAndCreate();
            Simulation.SortAndCreate();
        }

        // Entities.
        internal Entity NewEntity()
        {
            int index;
            if (_freeIndices.Count > 0)
            {
                index = _freeIndices.Pop();
            }
            else
            {
                if (EntityEnd == _capacity)
                {
                    Grow();
                }

                index = EntityEnd++;
            }

            Versions[index]++;
            Alive[index] = true;
            Names[index] = null;
            StructuralVersion++;
            return new Entity { Index = index, Version = Versions[index] };
        }

        internal void FreeEntity(int index)
        {
            foreach (ComponentStore store in _stores.Values)
            {
                if (store.Has[index])
                {
                    store.Remove(index);
                }
            }

            Alive[index] = false;
            Versions[index]++;
            _freeIndices.Push(index);
            StructuralVersion++;
        }

        internal bool Exists(Entity entity)
        {
            return entity.Index > 0 && entity.Index < EntityEnd && Alive[entity.Index] && Versions[entity.Index] == entity.Version;
        }

        internal Entity EntityAt(int index) => new Entity { Index = index, Version = Versions[index] };

        private void Grow()
        {
            _capacity *= 2;
            Array.Resize(ref Versions, _capacity);
            Array.Resize(ref Alive, _capacity);
            Array.Resize(ref Names, _capacity);
            foreach (ComponentStore store in _stores.Values)
            {
                store.Resize(_capacity);
            }
        }

        // Stores.
        internal IEnumerable<ComponentStore> Stores => _stores.Values;

        internal ComponentStore Store(Type type)
        {
            if (!_stores.TryGetValue(type, out ComponentStore store))
            {
                store = ComponentStore.Create(type, _capacity);
                _stores.Add(type, store);
            }

            return store;
        }

        internal ComponentStore<T> Store<T>() => (ComponentStore<T>)Store(typeof(T));

        internal BufferStore<T> BufferStore<T>() => (BufferStore<T>)Store(typeof(T));

        // The plain query of one type (singletons, RequireForUpdate).
        internal EntityQuery DefaultQuery(Type type)
        {
            if (!_defaultQueries.TryGetValue(type, out EntityQuery query))
            {
                query = new EntityQuery(this, new EntityQueryDesc { All = new ComponentType[] { type } });
                _defaultQueries.Add(type, query);
            }

            return query;
        }
    }

    // Loaded assemblies that use the stand-in: the project's own, where its systems, bakers and bootstraps are.
    internal static class ProjectAssemblies
    {
        private static int _scannedCount = -1;
        private static List<Type> _types = new List<Type>();

        internal static List<Type> Types()
        {
            Assembly[] loaded = AppDomain.CurrentDomain.GetAssemblies();
            if (loaded.Length == _scannedCount)
            {
                return _types;
            }

            string standIn = typeof(World).Assembly.GetName().Name;
            var users = new List<Assembly>();
            var pending = new Queue<Assembly>(loaded);
            var seen = new HashSet<string>();
            while (pending.Count > 0)
            {
                Assembly assembly = pending.Dequeue();
                if (!seen.Add(assembly.FullName) || assembly.IsDynamic)
                {
                    continue;
                }

                AssemblyName[] references = assembly.GetReferencedAssemblies();
                if (!references.Any(reference => reference.Name == standIn))
                {
                    continue;
                }

                users.Add(assembly);
                foreach (AssemblyName reference in references)
                {
                    try
                    {
                        pending.Enqueue(Assembly.Load(reference));
                    }
                    catch (System.IO.IOException)
                    {
                    }
                }
            }

            _types = users.SelectMany(assembly => assembly.GetTypes()).ToList();
            _scannedCount = AppDomain.CurrentDomain.GetAssemblies().Length;
            return _types;
        }
    }
}
