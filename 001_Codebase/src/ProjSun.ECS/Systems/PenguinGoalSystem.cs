/*
 * Each frame, once terrain is ready and any tutorial allows it, penguins whose XZ distance to the
 * level target is within its radius are counted and queued for destruction, and that count is then
 * added to the GameplayState singleton. The counting job and the applying job share one
 * NativeReference counter and are chained through state.Dependency, and the counter is disposed
 * only after both have finished.
 */
using ProjSun.ECS.Components;
using ProjSun.ECS.Systems;
using Unity.Burst;
using Unity.Burst.Intrinsics;
using Unity.Collections;
using Unity.Entities;
using Unity.Jobs;
using Unity.Mathematics;

namespace ProjSun.ECS.Systems
{
    /// <summary>
    /// 到达终点记分 + 销毁 —— 单 Job 合并版（ECB.Playback 内自带屏障）。
    /// 阶段：SimulationSystemGroup，在 PenguinMovementSystem 之后执行。
    /// </summary>
    [BurstCompile]
    [UpdateInGroup(typeof(SimulationSystemGroup))]
    [UpdateAfter(typeof(PenguinMovementSystem))]
    public partial struct PenguinGoalSystem : ISystem
    {
        /// <summary>
        /// Built once in OnCreate and used only to require at least one penguin with a
        /// LogicalPosition before the system updates.
        /// </summary>
        private EntityQuery _penguinQuery;

        public void OnCreate(ref SystemState state)
        {
            _penguinQuery = new EntityQueryBuilder(Allocator.Temp)
                .WithAll<PenguinTag, LogicalPosition>()
                .Build(ref state);

            state.RequireForUpdate<GameplayState>();
            state.RequireForUpdate<LevelTarget>();
            state.RequireForUpdate(_penguinQuery);
        }

        [BurstCompile]
        public void OnUpdate(ref SystemState state)
        {
            // If the LevelLoadState singleton is missing, the system returns without scheduling
            // anything, the same as when terrain is not ready.
            if (!SystemAPI.HasSingleton<LevelLoadState>()
                || !SystemAPI.GetSingleton<LevelLoadState>().IsTerrainReady)
                return;

            // The tutorial gate applies only when a TutorialRuntimeState singleton exists.
            if (SystemAPI.HasSingleton<TutorialRuntimeState>()
                && !SystemAPI.GetSingleton<TutorialRuntimeState>().AllowPenguinSimulation)
            {
                return;
            }

            var levelTarget = SystemAPI.GetSingleton<LevelTarget>();

            var endECB = SystemAPI
                .GetSingleton<EndSimulationEntityCommandBufferSystem.Singleton>();

            // Starts at 0 for every update, so the count covers this frame only.
            var reachedCount = new NativeReference<int>(0, Allocator.TempJob);

            var job = new PenguinGoalJob
            {
                GoalPosition = levelTarget.Position,
                GoalRadiusSq = levelTarget.Radius * levelTarget.Radius,
                Ecb = endECB.CreateCommandBuffer(state.WorldUnmanaged).AsParallelWriter(),
                ReachedCount = reachedCount
            };

            // Schedule rather than ScheduleParallel runs the job on a single thread, so the plain
            // increment of ReachedCount happens one entity at a time.
            state.Dependency = job.Schedule(state.Dependency);

            // 记分 join，避免与计数 Job 并行写同一个组件。
            state.Dependency = new ApplyGoalCountJob
            {
                Counter = reachedCount,
                GameplayStateEntity = SystemAPI.GetSingletonEntity<GameplayState>(),
                GameplayStateLookup = SystemAPI.GetComponentLookup<GameplayState>()
            }.Schedule(state.Dependency);

            // Disposal waits on the apply job, so the counter is still valid when it is read.
            state.Dependency = reachedCount.Dispose(state.Dependency);
        }

        [BurstCompile]
        [WithAll(typeof(PenguinTag))]
        private partial struct PenguinGoalJob : IJobEntity
        {
            public float3 GoalPosition;
            public float GoalRadiusSq;
            public EntityCommandBuffer.ParallelWriter Ecb;
            public NativeReference<int> ReachedCount;

            private void Execute(
                Entity entity,
                [ChunkIndexInQuery] int chunkIndex,
                in LogicalPosition position)
            {
                // 只比较 XZ 平面距离，忽略 Y（防坠落后误判）；
                // 用距离平方，避免开方，Job 里 sqrt 也昂贵。
                var delta = position.Value - GoalPosition;
                // For a penguin at (3, 9, 4) and a goal at the origin, lengthsq gives 25, and a
                // radius of 5 gives 25, which is not greater, so the penguin counts as reached.
                delta.y = 0f;
                if (math.lengthsq(delta) > GoalRadiusSq)
                    return;

                ReachedCount.Value++;

                // The entity is destroyed only when the end-simulation buffer plays back, so later
                // systems in this frame still see it.
                Ecb.DestroyEntity(chunkIndex, entity);
            }
        }

        // 将到达计数合并回 GameplayState 组件。
        [BurstCompile]
        private partial struct ApplyGoalCountJob : IJob
        {
            [ReadOnly] public NativeReference<int> Counter;
            public Entity GameplayStateEntity;
            public ComponentLookup<GameplayState> GameplayStateLookup;

            public void Execute()
            {
                var count = Counter.Value;
                // With no arrivals the lookup is not read or written.
                if (count == 0)
                    return;

                var gameplayState = GameplayStateLookup[GameplayStateEntity];
                gameplayState.ReachedGoalPenguins += count;
                GameplayStateLookup[GameplayStateEntity] = gameplayState;
            }
        }
    }
}
