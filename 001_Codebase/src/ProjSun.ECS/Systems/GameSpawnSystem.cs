using ProjSun.ECS.Components;
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Jobs;
using Unity.Mathematics;

namespace ProjSun.ECS.Systems
{
    /// <summary>
    /// Generic gameplay spawner. Reads GameSpawner singleton (authored on the
    /// Spawner GameObject, configured per-mode via LevelConfig) and spawns the
    /// configured prefab over time. NOT a tutorial system — it works for any
    /// mode that authored a GameSpawnerAuthoring.
    /// </summary>
    [UpdateInGroup(typeof(InitializationSystemGroup))]
    public partial struct GameSpawnSystem : ISystem
    {
        public void OnCreate(ref SystemState state)
        {
            state.RequireForUpdate<GameSpawner>();
        }

        public void OnUpdate(ref SystemState state)
        {
            // Wait until the terrain is loaded so spawned entities don't all
            // sit at the next-frame-bootstrap TerrainHeight default of (0,1,0).
            // Without this gate the first few frames of a freshly-loaded level
            // produce penguins whose first sample bilinear-blends the
            // already-cleared default mesh (= zero), making them sink below
            // the water.
            if (!SystemAPI.HasSingleton<LevelLoadState>() ||
                !SystemAPI.GetSingleton<LevelLoadState>().IsTerrainReady)
            {
                return;
            }
            // The tutorial gate applies only when a TutorialRuntimeState singleton exists;
            // otherwise spawning proceeds.
            if (SystemAPI.HasSingleton<TutorialRuntimeState>() &&
                !SystemAPI.GetSingleton<TutorialRuntimeState>().AllowSpawning)
            {
                return;
            }

            // The Random calls below go through ValueRW so the advanced generator state is stored
            // back on the singleton. Advancing a ValueRO copy would repeat the same positions
            // every frame.
            RefRW<GameSpawner> spawner = SystemAPI.GetSingletonRW<GameSpawner>();
            // Returning here leaves LeftOverSpawns and NumAlreadySpawned untouched.
            if (spawner.ValueRO.Prefab == Entity.Null || spawner.ValueRO.SpawnRate <= 0f)
            {
                return;
            }

            // Spawn count accumulates fractionally across frames. For example, DeltaTime 0.016 at
            // SpawnRate 100 gives 1.6; with 0.5 left over that is 2.1, so 2 spawn now and 0.1
            // carries to the next frame.
            float numToSpawnFloat = state.WorldUnmanaged.Time.DeltaTime * spawner.ValueRO.SpawnRate + spawner.ValueRO.LeftOverSpawns;
            int numToSpawn = (int)math.floor(numToSpawnFloat);
            spawner.ValueRW.LeftOverSpawns = numToSpawnFloat - numToSpawn;
            // Caps the batch at the remaining quota. The fractional leftover above is kept even
            // when the cap cuts the batch, and once the quota is met every later batch is 0.
            numToSpawn = math.min(numToSpawn, spawner.ValueRO.TotalCount - spawner.ValueRO.NumAlreadySpawned);
            spawner.ValueRW.NumAlreadySpawned += numToSpawn;

            EntityManager entityManager = state.EntityManager;
            // A zero count yields an empty array, so the loop is skipped. The Temp array is
            // disposed after the loop.
            NativeArray<Entity> spawnedEntities = entityManager.Instantiate(spawner.ValueRO.Prefab, numToSpawn, Allocator.Temp);
            for (int i = 0; i < spawnedEntities.Length; ++i)
            {
                Entity spawnedEntity = spawnedEntities[i];
                var randomPos = new float3(
                    spawner.ValueRW.Random.NextFloat(-spawner.ValueRO.Width / 2f, spawner.ValueRO.Width / 2),
                    0,
                    spawner.ValueRW.Random.NextFloat(-spawner.ValueRO.Length / 2f, spawner.ValueRO.Length / 2)
                );

                // Coordinates in randomPos is based on an arbitrary coordinate local to
                // the spawn area origin; since the goal and the spawn origin doesn't actually
                // align (unless 'Align with Goal' is ticked in the spawn config)
                // the look rotation needs to be used to make the spawn's local space match
                // the spawn movement space.
                var goalMovementSpaceRotation = quaternion.LookRotationSafe(spawner.ValueRO.Forward, math.up());
                var entityPos = spawner.ValueRO.CenterPos + math.rotate(goalMovementSpaceRotation, randomPos);

                // Unity.Mathematics Random rejects a zero seed, so the per-penguin seed is drawn
                // from [1, uint.MaxValue). Each penguin's stream derives from the spawner's
                // stream.
                var penguinRandom = new Random(spawner.ValueRW.Random.NextUInt(1, uint.MaxValue));

                entityManager.SetComponentData(spawnedEntity, new LogicalPosition { Value = entityPos });
                entityManager.SetComponentData(spawnedEntity, new LogicalDirection { Value = spawner.ValueRO.Forward });
                entityManager.SetComponentData(spawnedEntity, new PenguinAnimation { WaddleRate = penguinRandom.NextFloat(0.8f, 1.2f) });
                entityManager.SetComponentData(spawnedEntity, new PenguinScale
                {
                    Value = penguinRandom.NextFloat3(new float3(0.8f), new float3(1.2f))
                });
                entityManager.SetComponentData(spawnedEntity, new PenguinRandom { Value = penguinRandom });
                entityManager.SetComponentData(spawnedEntity, new PenguinHeading { Direction = spawner.ValueRO.Forward });
                // Sane base speed so any spawn-config that forgets to set
                // BaseMoveSpeed still produces living penguins.
                entityManager.SetComponentData(spawnedEntity, new MoveSpeed { Value = 2f });
            }
            spawnedEntities.Dispose();
        }
    }

    /// <summary>
    /// Aggregates total / spawned / alive / reached penguins into the singleton
    /// GameplayState. Authoritative source is now the generic GameSpawner;
    /// the legacy PenguinSpawner path is retained as a fallback so any
    /// not-yet-migrated scene still produces a GameplayState value.
    /// </summary>
    [UpdateInGroup(typeof(SimulationSystemGroup))]
    [UpdateAfter(typeof(PenguinGoalSystem))]
    public partial struct GameplayStateSystem : ISystem
    {
        public void OnCreate(ref SystemState state)
        {
            state.RequireForUpdate<GameplayState>();
        }

        public void OnUpdate(ref SystemState state)
        {
            // Wait for terrain load before classifying — pre-terrain we
            // haven't authored PenguinState yet, so AlivePenguins would be 0
            // → phase would flip to Finished on the first frame and the game
            // would end as soon as it starts.
            if (!SystemAPI.HasSingleton<LevelLoadState>() ||
                !SystemAPI.GetSingleton<LevelLoadState>().IsTerrainReady)
            {
                return;
            }

            // If neither spawner singleton exists, total stays 0 and ResolvePhase reports
            // Finished.
            int totalPenguins = 0;
            int spawnedPenguins = 0;

            // Prefer the generic spawner's tracking. Falls back to the
            // legacy PenguinSpawner shape for older scenes.
            if (SystemAPI.HasSingleton<GameSpawner>())
            {
                var gameSpawner = SystemAPI.GetSingleton<GameSpawner>();
                totalPenguins = gameSpawner.TotalCount;
                spawnedPenguins = gameSpawner.NumAlreadySpawned;
            }
            else if (SystemAPI.HasSingleton<PenguinSpawner>())
            {
                var penguinSpawner = SystemAPI.GetSingleton<PenguinSpawner>();
                totalPenguins = penguinSpawner.Count;
                // The legacy path has no progress counter: spawned is either 0 or the full Count,
                // depending on the completion tag.
                spawnedPenguins = SystemAPI.HasSingleton<PenguinSpawnCompleted>() ? penguinSpawner.Count : 0;
            }

            var counter = new NativeReference<int>(0, Allocator.TempJob);
            // Scheduled on a single thread, so the non-atomic Counter increment never runs
            // concurrently.
            state.Dependency = new CountAlivePenguinsJob
            {
                Counter = counter,
            }.Schedule(state.Dependency);

            // Chained on the counting job, so Counter is final when read. DeriveSpawnedFromCounter
            // is not set here, so it stays false and the passed totals are written as given.
            state.Dependency = new WriteGameplayStateJob
            {
                Counter = counter,
                TotalPenguins = totalPenguins,
                SpawnedPenguins = spawnedPenguins,
                GameplayStateEntity = SystemAPI.GetSingletonEntity<GameplayState>(),
                GameplayStateLookup = SystemAPI.GetComponentLookup<GameplayState>(false),
            }.Schedule(state.Dependency);

            // The TempJob reference is disposed only after both jobs complete.
            state.Dependency = counter.Dispose(state.Dependency);
        }
    }

    [WithAll(typeof(PenguinTag))]
    [BurstCompile]
    public partial struct CountAlivePenguinsJob : IJobEntity
    {
        [NativeDisableParallelForRestriction]
        public NativeReference<int> Counter;

        private void Execute(in PenguinState penguinState)
        {
            if (!penguinState.IsInWater)
            {
                // Any penguin not in the water counts as alive.
                Counter.Value++;
            }
        }
    }

    [BurstCompile]
    public struct WriteGameplayStateJob : IJob
    {
        [ReadOnly] public NativeReference<int> Counter;
        public int TotalPenguins;
        public int SpawnedPenguins;
        public bool DeriveSpawnedFromCounter;
        public Entity GameplayStateEntity;
        public ComponentLookup<GameplayState> GameplayStateLookup;

        public void Execute()
        {
            int alivePenguins = Counter.Value;
            // ReachedGoalPenguins is not computed here; the existing value is carried into the new
            // GameplayState.
            int reachedGoal = GameplayStateLookup[GameplayStateEntity].ReachedGoalPenguins;

            if (DeriveSpawnedFromCounter)
            {
                // Generic spawner tracks NumAlreadySpawned only on the
                // authoring entity — derive spawned/total from runtime state.
                SpawnedPenguins = alivePenguins + reachedGoal;
                // For example, 3 alive and 5 reached give 8 spawned, and total is raised to at
                // least 8.
                TotalPenguins = math.max(TotalPenguins, SpawnedPenguins);
            }

            GameplayStateLookup[GameplayStateEntity] = new GameplayState
            {
                TotalPenguins = TotalPenguins,
                SpawnedPenguins = SpawnedPenguins,
                AlivePenguins = alivePenguins,
                ReachedGoalPenguins = reachedGoal,
                Phase = ResolvePhase(TotalPenguins, SpawnedPenguins, alivePenguins, reachedGoal),
            };
        }

        private static GameplayPhase ResolvePhase(int totalPenguins, int spawnedPenguins, int alivePenguins, int reachedGoalPenguins)
        {
            // Checked first, so a level with no quota ends at once.
            if (totalPenguins <= 0)
            {
                return GameplayPhase.Finished;
            }

            // Checked after the total check and before Finished, so a level that has spawned
            // nothing yet is never reported Finished.
            if (spawnedPenguins == 0 && alivePenguins == 0 && reachedGoalPenguins == 0)
            {
                return GameplayPhase.WaitingForSpawn;
            }

            // For example, total 10, spawned 10, alive 0 and reached 4 is Finished; any alive
            // penguin keeps the phase Running.
            if (spawnedPenguins >= totalPenguins && alivePenguins == 0)
            {
                return GameplayPhase.Finished;
            }

            return GameplayPhase.Running;
        }
    }
}
