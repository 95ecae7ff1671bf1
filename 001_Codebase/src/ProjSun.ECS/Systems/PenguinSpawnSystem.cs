/*
 * Spawns the penguin flock once per level. Each update it waits until the LevelLoadState singleton
 * reports terrain ready and any TutorialRuntimeState allows spawning, then instantiates Count
 * copies of the spawner prefab in one batch. Each penguin is given a position, heading, speed and
 * its own random generator, all drawn from one stream seeded by the spawner. A
 * PenguinSpawnCompleted tag on the spawner entity marks the work done, and the next update
 * disables the system.
 */
using ProjSun.ECS.Components;
using Unity.Burst;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;

namespace ProjSun.ECS.Systems
{
    /// <summary>
    /// 企鹅生成系统：当关卡加载状态为地形已就绪时，
    /// 实例化企鹅预制体并设置初始位置和速度。
    /// </summary>
    [BurstCompile]
    [UpdateInGroup(typeof(InitializationSystemGroup))]
    public partial struct PenguinSpawnSystem : ISystem
    {
        /// <summary>
        /// NextFloat excludes its upper bound, so speeds fall in [1, 3).
        /// </summary>
        private const float DefaultMinSpeed = 1f;
        private const float DefaultMaxSpeed = 3f;

        [BurstCompile]
        public void OnCreate(ref SystemState state)
        {
            // Keeps OnUpdate from running until a PenguinSpawner exists, which the later
            // GetSingleton and GetSingletonEntity calls read.
            state.RequireForUpdate<PenguinSpawner>();
        }

        [BurstCompile]
        public void OnUpdate(ref SystemState state)
        {
            // 等待地形加载
            if (!SystemAPI.HasSingleton<LevelLoadState>())
                return;

            var loadState = SystemAPI.GetSingleton<LevelLoadState>();
            // Returning without disabling means the check repeats every frame until the terrain is
            // ready.
            if (!loadState.IsTerrainReady)
                return;

            // 检查是否允许生成
            if (SystemAPI.HasSingleton<TutorialRuntimeState>())
            {
                var tutorialState = SystemAPI.GetSingleton<TutorialRuntimeState>();
                // With no tutorial state at all, spawning is allowed.
                if (!tutorialState.AllowSpawning)
                    return;
            }

            // 检查是否已经完成企鹅生成
            if (SystemAPI.HasSingleton<PenguinSpawnCompleted>())
            {
                // 已完成，禁用系统
                state.Enabled = false;
                return;
            }

            var spawner = SystemAPI.GetSingleton<PenguinSpawner>();
            // A null prefab or a Count of zero or less returns without the completion tag, so the
            // check repeats every frame.
            if (spawner.Prefab == Entity.Null || spawner.Count <= 0)
                return;

            var entityManager = state.EntityManager;

            // 批量实例化企鹅
            var penguins = entityManager.Instantiate(spawner.Prefab, spawner.Count,
                Unity.Collections.Allocator.Temp);

            // The same Seed reproduces the same layout.
            var random = Unity.Mathematics.Random.CreateFromIndex(spawner.Seed);

            for (int i = 0; i < penguins.Length; i++)
            {
                var penguinEntity = penguins[i];

                // 随机初始位置
                float3 initialPos = new float3(
                    random.NextFloat(-spawner.AreaSize, spawner.AreaSize),
                    0f,
                    random.NextFloat(-spawner.AreaSize, spawner.AreaSize)
                );

                // 随机朝向 (水平面)
                float angle = random.NextFloat(0f, math.PI * 2f);
                // With sin on x and cos on z, an angle of 0 faces +z and π/2 faces +x; the vector
                // is always unit length.
                float3 initialHeading = new float3(
                    math.sin(angle),
                    0f,
                    math.cos(angle)
                );

                // 随机速度
                float speed = random.NextFloat(DefaultMinSpeed, DefaultMaxSpeed);

                // 设置企鹅状态
                entityManager.SetComponentData(penguinEntity, new LogicalPosition
                {
                    Value = initialPos
                });

                entityManager.SetComponentData(penguinEntity, new PenguinHeading
                {
                    Direction = initialHeading
                });

                entityManager.SetComponentData(penguinEntity, new MoveSpeed
                {
                    Value = speed
                });

                // The seed range skips 0, which Unity.Mathematics.Random does not accept as a
                // seed.
                entityManager.SetComponentData(penguinEntity, new PenguinRandom
                {
                    Value = new Unity.Mathematics.Random(random.NextUInt(1, uint.MaxValue))
                });

                // 标记为关卡级实体
                entityManager.SetComponentData(penguinEntity, new LevelEntity());
            }

            penguins.Dispose();

            // 标记生成已完成
            var spawnCompletedEntity = SystemAPI.GetSingletonEntity<PenguinSpawner>();
            // Setting this tag makes the next update disable the system.
            entityManager.AddComponent<PenguinSpawnCompleted>(spawnCompletedEntity);
        }
    }
}
