/*
 * Keeps one coordinator alive across scene loads and publishes whether the active scene is ready,
 * both as the static IsCurrentSceneReady flag and as a LevelLoadState singleton entity in the
 * default ECS world. BeginSceneLoad and each load of the active scene increment a version counter
 * and reset readiness to false. The scene load also spawns a probe into the new scene, and the
 * probe's Start reports back with that version. A coroutine then waits frame by frame until the
 * state entity exists and every auto-loaded SubScene in the active scene is loaded, and only then
 * sets ready. A report or wait is dropped once its version or scene handle stops matching, so a
 * newer load cancels an older one.
 */
using System.Collections;
using ProjSun.ECS.Components;
using Unity.Collections;
using Unity.Entities;
using Unity.Scenes;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace ProjSun.Scene
{
    /// <summary>
    /// Its Awake and OnEnable run ahead of scripts with the default order of zero.
    /// </summary>
    [DefaultExecutionOrder(-10000)]
    [DisallowMultipleComponent]
    public sealed class LevelLoadCoordinator : MonoBehaviour
    {
        /// <summary>
        /// This is the live coordinator. Awake sets it and OnDestroy clears it, and the static
        /// entry points do nothing while it is null.
        /// </summary>
        private static LevelLoadCoordinator Instance;
        /// <summary>
        /// Set on application quit, this flag stops EnsureBootstrapInstance from creating a
        /// replacement coordinator during shutdown.
        /// </summary>
        private static bool _isQuitting;
        private const string BootstrapObjectName = "__LevelLoadCoordinator";
        private Coroutine _readinessRoutine;
        /// <summary>
        /// Incremented at every new load. Probes and finalize coroutines carry the value they
        /// started with and stop reporting once it differs.
        /// </summary>
        private int _readinessVersion;
        /// <summary>
        /// Cached handle of the LevelLoadState singleton, looked up again whenever it no longer
        /// exists.
        /// </summary>
        private Entity _levelLoadStateEntity = Entity.Null;

        public static bool IsCurrentSceneReady { get; private set; }

        /// <summary>
        /// This runs before the first scene loads, so a coordinator exists before any scene object
        /// can call into it.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        private static void Bootstrap()
        {
            EnsureBootstrapInstance();
        }

        public static void BeginSceneLoad()
        {
            EnsureBootstrapInstance();
            // Instance is still null only after quitting has begun, and in that case the call does
            // nothing.
            Instance?.BeginSceneLoadInternal();
        }

        private static void EnsureBootstrapInstance(LevelLoadCoordinator destroyed = null)
        {
            // Resources.FindObjectsOfTypeAll also returns inactive coordinators, so any loaded
            // instance other than the dying one stops a second one from being created.
            if (_isQuitting || FindExistingInstance(destroyed) != null)
            {
                return;
            }

            GameObject bootstrap = new GameObject(BootstrapObjectName);
            DontDestroyOnLoad(bootstrap);
            // AddComponent runs Awake at once, so Instance is set before this method returns.
            bootstrap.AddComponent<LevelLoadCoordinator>();
        }

        // The coordinator being destroyed is still found while its OnDestroy runs: it does not count.
        private static LevelLoadCoordinator FindExistingInstance(LevelLoadCoordinator destroyed)
        {
            LevelLoadCoordinator[] loaded = Resources.FindObjectsOfTypeAll<LevelLoadCoordinator>();
            return System.Array.Find(loaded, coordinator => coordinator != destroyed);
        }

        private void Awake()
        {
            // A second coordinator removes its whole GameObject and leaves the existing Instance
            // untouched.
            if (Instance != null && Instance != this)
            {
                Destroy(gameObject);
                return;
            }

            Instance = this;
            DontDestroyOnLoad(gameObject);
            IsCurrentSceneReady = false;
            EnsureLevelLoadStateEntity();
            // If the ECS world is not created yet, no entity is written here. FinalizeSceneReady
            // later waits for the entity to exist.
            SetLevelLoadState(isReady: false, isTerrainReady: false);
        }

        private void OnEnable()
        {
            SceneManager.sceneLoaded += HandleSceneLoaded;
        }

        private void OnDisable()
        {
            // Unsubscribing here, as well as stopping the routine, keeps a disabled coordinator
            // from reacting to scene loads.
            SceneManager.sceneLoaded -= HandleSceneLoaded;
            if (_readinessRoutine != null)
            {
                StopCoroutine(_readinessRoutine);
                _readinessRoutine = null;
            }
        }

        private void OnDestroy()
        {
            if (Instance != this)
            {
                return;
            }

            Instance = null;

            // Destruction during play, as opposed to shutdown, builds a replacement. Passing this
            // keeps the dying instance from counting as the existing one.
            if (Application.isPlaying && !_isQuitting)
            {
                EnsureBootstrapInstance(this);
            }
        }

        private void OnApplicationQuit()
        {
            _isQuitting = true;
        }

        private void HandleSceneLoaded(UnityEngine.SceneManagement.Scene scene, LoadSceneMode mode)
        {
            StartReadinessTracking(scene);
        }

        private void BeginSceneLoadInternal()
        {
            // Incrementing before the new scene arrives invalidates any probe or finalize
            // coroutine still running for the outgoing scene.
            _readinessVersion++;
            IsCurrentSceneReady = false;

            if (_readinessRoutine != null)
            {
                StopCoroutine(_readinessRoutine);
                _readinessRoutine = null;
            }

            EnsureLevelLoadStateEntity();
            SetLevelLoadState(isReady: false, isTerrainReady: false);
        }

        private void StartReadinessTracking(UnityEngine.SceneManagement.Scene scene)
        {
            // Readiness follows the active scene; a scene loaded additively beside it leaves it as it is.
            if (scene.handle != SceneManager.GetActiveScene().handle)
            {
                return;
            }

            // This is a second increment after BeginSceneLoad's, so only the probe spawned below
            // carries a current version.
            _readinessVersion++;
            IsCurrentSceneReady = false;
            SetLevelLoadState(isReady: false, isTerrainReady: false);

            if (_readinessRoutine != null)
            {
                StopCoroutine(_readinessRoutine);
            }

            // The probe has a late execution order, and its Start is what reports this scene and
            // version back.
            SpawnSceneReadyProbe(scene, _readinessVersion);
        }

        public static void NotifySceneReady(int sceneHandle, int readinessVersion)
        {
            // The probe reports through this static entry, and the report is ignored when no
            // coordinator exists.
            Instance?.HandleSceneReady(sceneHandle, readinessVersion);
        }

        private void SpawnSceneReadyProbe(UnityEngine.SceneManagement.Scene scene, int readinessVersion)
        {
            if (!scene.IsValid() || !scene.isLoaded)
            {
                return;
            }

            GameObject probeObject = new GameObject("__LevelSceneReadyProbe");
            SceneManager.MoveGameObjectToScene(probeObject, scene);
            LevelSceneReadyProbe probe = probeObject.AddComponent<LevelSceneReadyProbe>();
            probe.Initialize(scene.handle, readinessVersion);
        }

        private void HandleSceneReady(int sceneHandle, int readinessVersion)
        {
            // A report from a probe spawned before the latest load is stale and ignored.
            if (readinessVersion != _readinessVersion)
            {
                return;
            }

            UnityEngine.SceneManagement.Scene activeScene = SceneManager.GetActiveScene();
            if (activeScene.handle != (SceneHandle)sceneHandle)
            {
                return;
            }

            // Only one finalize coroutine runs at a time, and a repeat report restarts it.
            if (_readinessRoutine != null)
            {
                StopCoroutine(_readinessRoutine);
            }

            _readinessRoutine = StartCoroutine(FinalizeSceneReady(sceneHandle, readinessVersion));
        }

        private IEnumerator FinalizeSceneReady(int sceneHandle, int readinessVersion)
        {
            // This waits without limit for the default world to exist, because the readiness state
            // can only be published through its entity.
            while (!EnsureLevelLoadStateEntity())
            {
                yield return null;
            }

            yield return null;

            // BeginSceneLoad or another scene load may have run during the yields above, so the
            // version and the active scene are checked again.
            if (readinessVersion != _readinessVersion)
            {
                yield break;
            }

            if (SceneManager.GetActiveScene().handle != (SceneHandle)sceneHandle)
            {
                yield break;
            }

            // Wait until scene contents have actually materialized into ECS.
            while (!AreSceneContentReady(sceneHandle))
            {
                if (readinessVersion != _readinessVersion)
                {
                    yield break;
                }

                if (SceneManager.GetActiveScene().handle != (SceneHandle)sceneHandle)
                {
                    yield break;
                }

                yield return null;
            }

            // Every call in this class writes IsTerrainReady as false.
            SetLevelLoadState(isReady: true, isTerrainReady: false);
            IsCurrentSceneReady = true;
            _readinessRoutine = null;
        }

        private bool AreSceneContentReady(int sceneHandle)
        {
            UnityEngine.SceneManagement.Scene activeScene = SceneManager.GetActiveScene();
            if (!activeScene.IsValid() || !activeScene.isLoaded || activeScene.handle != (SceneHandle)sceneHandle)
            {
                return false;
            }

            return AreAutoLoadedSubScenesReady(activeScene);
        }

        /// <summary>
        /// Walks each root object and its children, inactive ones included. For every SubScene with
        /// AutoLoadScene set, it needs a matching ECS entity that SceneSystem reports as loaded.
        /// The first missing or unloaded one returns false, and a scene with no auto-loaded
        /// SubScenes counts as ready at once.
        /// </summary>
        private bool AreAutoLoadedSubScenesReady(UnityEngine.SceneManagement.Scene scene)
        {
            World world = World.DefaultGameObjectInjectionWorld;
            if (world == null || !world.IsCreated)
            {
                return false;
            }

            EntityManager entityManager = world.EntityManager;
            using EntityQuery subSceneQuery = entityManager.CreateEntityQuery(ComponentType.ReadOnly<SubScene>());
            using NativeArray<Entity> subSceneEntities = subSceneQuery.ToEntityArray(Allocator.Temp);

            GameObject[] rootGameObjects = scene.GetRootGameObjects();
            for (int rootIndex = 0; rootIndex < rootGameObjects.Length; rootIndex++)
            {
                SubScene[] subScenes = rootGameObjects[rootIndex].GetComponentsInChildren<SubScene>(true);
                for (int subSceneIndex = 0; subSceneIndex < subScenes.Length; subSceneIndex++)
                {
                    SubScene subScene = subScenes[subSceneIndex];
                    if (subScene == null || !subScene.AutoLoadScene)
                    {
                        continue;
                    }

                    if (!TryFindSubSceneEntity(entityManager, subSceneEntities, subScene, out Entity subSceneEntity))
                    {
                        return false;
                    }

                    if (!SceneSystem.IsSceneLoaded(world.Unmanaged, subSceneEntity))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// This is a linear search that matches the managed SubScene object stored on each entity
        /// against the one found in the scene hierarchy. It is called once per auto-loaded
        /// SubScene.
        /// </summary>
        private static bool TryFindSubSceneEntity(EntityManager entityManager, NativeArray<Entity> subSceneEntities, SubScene subScene, out Entity subSceneEntity)
        {
            for (int i = 0; i < subSceneEntities.Length; i++)
            {
                Entity candidate = subSceneEntities[i];
                if (!entityManager.Exists(candidate))
                {
                    continue;
                }

                SubScene candidateSubScene = entityManager.GetComponentObject<SubScene>(candidate);
                if (candidateSubScene != subScene)
                {
                    continue;
                }

                subSceneEntity = candidate;
                return true;
            }

            subSceneEntity = Entity.Null;
            return false;
        }

        private bool EnsureLevelLoadStateEntity()
        {
            World world = World.DefaultGameObjectInjectionWorld;
            if (world == null || !world.IsCreated)
            {
                return false;
            }

            EntityManager entityManager = world.EntityManager;
            // The cached handle is used only while it still exists, since a world reset can
            // invalidate it.
            if (_levelLoadStateEntity != Entity.Null && entityManager.Exists(_levelLoadStateEntity))
            {
                return true;
            }

            // Running jobs that touch LevelLoadState are completed before the query and any
            // structural change.
            entityManager.CompleteDependencyBeforeRW<LevelLoadState>();

            using EntityQuery query = entityManager.CreateEntityQuery(ComponentType.ReadOnly<LevelLoadState>());
            // If no LevelLoadState entity exists, one is created. Otherwise the existing one is
            // adopted, and GetSingletonEntity throws if more than one exists.
            _levelLoadStateEntity = query.IsEmptyIgnoreFilter
                ? entityManager.CreateEntity(typeof(LevelLoadState))
                : query.GetSingletonEntity();
            return true;
        }

        private void SetLevelLoadState(bool isReady, bool isTerrainReady)
        {
            if (!EnsureLevelLoadStateEntity())
            {
                return;
            }

            EntityManager entityManager = World.DefaultGameObjectInjectionWorld.EntityManager;
            // Writing from the main thread requires jobs that use LevelLoadState to finish first.
            entityManager.CompleteDependencyBeforeRW<LevelLoadState>();
            entityManager.SetComponentData(_levelLoadStateEntity, new LevelLoadState
            {
                IsReady = isReady,
                IsTerrainReady = isTerrainReady
            });
        }
    }

    /// <summary>
    /// Its late execution order places this Start after default-order scripts that start in the
    /// same frame.
    /// </summary>
    [DefaultExecutionOrder(10000)]
    public sealed class LevelSceneReadyProbe : MonoBehaviour
    {
        private int _sceneHandle;
        private int _readinessVersion;
        /// <summary>
        /// Stays false unless Initialize was called, and then Start destroys the probe without
        /// reporting.
        /// </summary>
        private bool _initialized;

        public void Initialize(int sceneHandle, int readinessVersion)
        {
            _sceneHandle = sceneHandle;
            _readinessVersion = readinessVersion;
            _initialized = true;
        }

        private void Start()
        {
            if (_initialized)
            {
                LevelLoadCoordinator.NotifySceneReady(_sceneHandle, _readinessVersion);
            }

            // The probe is one-shot and removes itself whether or not it reported.
            Destroy(gameObject);
        }
    }
}
