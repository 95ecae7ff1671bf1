using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ProjSun.ECS.Authoring;
using ProjSun.ECS.Components;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Scenes;
using UnityEngine;
using Xunit;
using Terrain = ProjSun.ECS.Authoring.Terrain;

namespace ProjSun.Tests.Ecs
{
    // The engine's state is static: these tests run one at a time.
    [CollectionDefinition("Engine", DisableParallelization = true)]
    public sealed class EngineCollection
    {
    }

    // A level as the game joins it: terrain in the active scene, authoring objects baked through a SubScene into
    // the default world with all its systems, and LevelLoadState made ready as the level loader does.
    internal sealed class Level
    {
        private readonly List<GameObject> _content = new List<GameObject>();

        public Level()
        {
            // World is read after Player.Reset, so it is the default world that reset leaves.
            Player.Reset();
            World = World.DefaultGameObjectInjectionWorld;
        }

        public World World { get; }

        public EntityManager Em => World.EntityManager;

        public Level Terrain(string name, bool obstacle, float heightOffset, params Vector2[] points)
        {
            // A plain GameObject, not an asset, so the terrain sits in the active scene and is not
            // baked through the SubScene.
            var terrain = new GameObject(name).AddComponent<Terrain>();
            terrain.Points = points;
            terrain.IsObstacle = obstacle;
            terrain.HeightOffset = heightOffset;
            return this;
        }

        // A land rectangle from (minX, minZ) to (maxX, maxZ).
        public Level Land(float minX, float minZ, float maxX, float maxZ, float heightOffset = 0f) =>
            Terrain("Land", false, heightOffset, new Vector2(minX, minZ), new Vector2(maxX, minZ), new Vector2(maxX, maxZ), new Vector2(minX, maxZ));

        // An authoring object of the subscene (created as an asset, as the host does: baked, not live).
        public T Author<T>(string name, Vector3 position, float yawDegrees = 0f) where T : Component
        {
            // Assets go into the SubScene content; only _content is baked, in the order Author was
            // called.
            GameObject go = Player.CreateAsset(name);
            go.transform.SetPositionAndRotation(position, Quaternion.Euler(0f, yawDegrees, 0f));
            _content.Add(go);
            return go.AddComponent<T>();
        }

        public static GameObject Prefab<T>(string name) where T : Component
        {
            // Not added to _content: a prefab is baked only through an authoring field that
            // references it.
            GameObject prefab = Player.CreateAsset(name);
            prefab.AddComponent<T>();
            return prefab;
        }

        // Bakes the authoring objects, then marks the level loaded; the first frames build the terrain.
        public Level Load(bool ready = true)
        {
            var go = new GameObject("SubScene");
            // The content is added while the SubScene is inactive, so activation sees the full
            // list. Call Load once: each call adds another SubScene and another LevelLoadState
            // entity.
            go.SetActive(false);
            go.AddComponent<SubScene>().SceneContent.AddRange(_content);
            go.SetActive(true);
            // Passing ready false lets a test keep the level from counting as loaded.
            Em.SetComponentData(Em.CreateEntity(typeof(LevelLoadState)), new LevelLoadState { IsReady = ready });
            return this;
        }

        // A spawner that never spawns (rate 0): it bakes the Penguin prefab that Penguin() instantiates.
        public Level PenguinPrefab()
        {
            var spawner = Author<GameSpawnerAuthoring>("Spawner", Vector3.zero);
            spawner.PenguinPrefab = Prefab<PenguinAuthoring>("Penguin");
            // Penguin() needs exactly one PenguinTag prefab, so a level using it must not author
            // another penguin prefab.
            spawner.SpawnRate = 0f;
            return this;
        }

        // A penguin instantiated from the baked prefab, as the spawners do, at (x, 0, z) heading +z.
        public Entity Penguin(float x, float z, float speed = 0f)
        {
            using EntityQuery prefabs = Em.CreateEntityQuery(typeof(PenguinTag), typeof(Prefab));
            // GetSingletonEntity throws unless exactly one penguin prefab exists. Instantiate
            // gives a copy without the Prefab tag, so the systems process it.
            Entity penguin = Em.Instantiate(prefabs.GetSingletonEntity());
            Set(penguin, new LogicalPosition { Value = new float3(x, 0f, z) });
            Set(penguin, new MoveSpeed { Value = speed });
            return penguin;
        }

        // TutorialRuntimeState as the tutorial sets it.
        public Level Tutorial(bool spawning, bool simulation)
        {
            // Each call adds another entity, so call it at most once per level.
            Em.AddComponentData(Em.CreateEntity(), new TutorialRuntimeState { AllowSpawning = spawning, AllowPenguinSimulation = simulation });
            return this;
        }

        public Level Step(int frames = 1)
        {
            for (int i = 0; i < frames; i++)
            {
                Player.Frame();
            }

            return this;
        }

        public Entity[] All<T>()
        {
            using EntityQuery query = Em.CreateEntityQuery(ComponentType.ReadOnly<T>());
            // The Temp array is copied into a managed array, so the result outlives the query,
            // which the using statement disposes.
            return query.ToEntityArray(Unity.Collections.Allocator.Temp).ToArray();
        }

        // What the engine writes to Console.Out while the action runs.
        public static string Output(Action action)
        {
            TextWriter console = Console.Out;
            var output = new StringWriter();
            // Only Console.Out is captured. It is restored in finally, so an action that throws
            // does not leave the console redirected.
            Console.SetOut(output);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(console);
            }

            return output.ToString();
        }

        /// <summary>
        /// The check uses Euclidean distance and is strict: a distance equal to tolerance fails.
        /// </summary>
        public static void Near(float3 expected, float3 actual, float tolerance = 1e-4f) =>
            Assert.True(math.distance(expected, actual) < tolerance, $"expected {expected}, got {actual}");

        public T Get<T>(Entity entity) where T : unmanaged, IComponentData => Em.GetComponentData<T>(entity);

        /// <summary>
        /// Throws unless exactly one entity has T.
        /// </summary>
        public T Single<T>() where T : unmanaged, IComponentData => Get<T>(All<T>().Single());

        public Level Set<T>(Entity entity, T value) where T : unmanaged, IComponentData
        {
            Em.SetComponentData(entity, value);
            return this;
        }
    }
}
