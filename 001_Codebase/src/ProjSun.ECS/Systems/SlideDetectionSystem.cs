/*
 * Each simulation frame, once terrain is ready and any tutorial allows penguin simulation, the
 * system copies every slide's position, facing and size into a temporary array. It then tests each
 * penguin's logical position against those volumes and turns its OnSlide component on or off. The
 * gather job and the apply job are chained through state.Dependency, so the array is fully written
 * before it is read. Work grows with slides times penguins.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using ProjSun.ECS.Components;

namespace ProjSun.ECS.Systems
{
    /// <summary>
    /// O(Slides * Penguins) 的滑行检测系统
    /// </summary>
    [BurstCompile]
    [UpdateInGroup(typeof(SimulationSystemGroup))]
    public partial struct SlideDetectionSystem : ISystem
    {
        private EntityQuery _slideQuery;
        private EntityQuery _penguinQuery;

        public void OnCreate(ref SystemState state)
        {
            _slideQuery = SystemAPI.QueryBuilder()
                .WithAll<Slide, LocalTransform>()
                .Build();

            // WithPresent also matches penguins whose OnSlide is currently disabled, so the apply
            // job can switch it back on.
            _penguinQuery = SystemAPI.QueryBuilder()
                .WithAll<PenguinTag, LogicalPosition>()
                .WithPresent<OnSlide>()
                .Build();

            // Only penguins are required, so the update still runs with zero slides and then
            // clears every penguin's OnSlide.
            state.RequireForUpdate(_penguinQuery);
        }

        [BurstCompile]
        public void OnUpdate(ref SystemState state)
        {
            // A missing LevelLoadState singleton skips the frame just as an unready terrain does.
            if (!SystemAPI.HasSingleton<LevelLoadState>() || !SystemAPI.GetSingleton<LevelLoadState>().IsTerrainReady)
                return;
            if (SystemAPI.HasSingleton<TutorialRuntimeState>() && !SystemAPI.GetSingleton<TutorialRuntimeState>().AllowPenguinSimulation)
                return;

            int slideCount = _slideQuery.CalculateEntityCount();
            // With a count of zero, the array is empty, the apply loop never runs, and every
            // penguin ends up disabled.
            var volumes = new NativeArray<SlideVolume>(slideCount, Allocator.TempJob);

            if (slideCount > 0)
            {
                state.Dependency = new GatherSlidesJob
                {
                    Volumes = volumes
                }.ScheduleParallel(_slideQuery, state.Dependency);
            }

            state.Dependency = new ApplySlideJob
            {
                Volumes = volumes
            }.ScheduleParallel(_penguinQuery, state.Dependency);

            // Disposal is scheduled behind the apply job, so the array outlives both jobs.
            volumes.Dispose(state.Dependency);
        }

        /// <summary>
        /// 并行收集所有 Slide 体积数据
        /// </summary>
        [BurstCompile]
        private partial struct GatherSlidesJob : IJobEntity
        {
            /// <summary>
            /// EntityIndexInQuery gives each slide its own slot, so parallel writes never overlap.
            /// </summary>
            [NativeDisableParallelForRestriction]
            public NativeArray<SlideVolume> Volumes;

            private void Execute([EntityIndexInQuery] int index, in LocalTransform t, in Slide s)
            {
                // Forward is the slide's local +Z axis after rotation, falling back to +Z if
                // normalizing fails.
                Volumes[index] = new SlideVolume
                {
                    Position = t.Position,
                    Forward = math.normalizesafe(math.mul(t.Rotation, new float3(0, 0, 1)), new float3(0, 0, 1)),
                    HalfWidth = s.Radius,
                    Length = s.Length,
                    SpeedMul = s.SpeedMul
                };
            }
        }

        /// <summary>
        /// 并行应用滑行状态
        /// </summary>
        [BurstCompile]
        private partial struct ApplySlideJob : IJobEntity
        {
            [ReadOnly]
            public NativeArray<SlideVolume> Volumes;

            private void Execute(
                in LogicalPosition position,
                EnabledRefRW<OnSlide> onSlideEnabled,
                ref OnSlide onSlide)
            {
                float3 pos = position.Value;
                bool inSlide = false;
                float3 slideDir = float3.zero;
                float speedMul = 1.0f;

                // 线性遍历所有 Slide（在 burst 中非常快）
                for (int i = 0; i < Volumes.Length; i++)
                {
                    var vol = Volumes[i];
                    
                    // 检查是否在体积内
                    float3 toPoint = pos - vol.Position;
                    // dotF is the distance along the slide. For a slide at the origin facing +Z
                    // with Length 5, a penguin at (1,0,3) gets dotF 3, which is inside.
                    float dotF = math.dot(toPoint, vol.Forward);
                    if (dotF < 0 || dotF > vol.Length)
                        continue;
                    
                    // 检查侧向距离
                    float3 projected = toPoint - vol.Forward * dotF;
                    // Height is dropped. Here projected is (1,0,0), lengthsq 1, which is within a
                    // HalfWidth of 2 (squared 4).
                    projected.y = 0;
                    if (math.lengthsq(projected) > vol.HalfWidth * vol.HalfWidth)
                        continue;
                    
                    // 进入滑行区域
                    inSlide = true;
                    slideDir = vol.Forward;
                    speedMul = vol.SpeedMul;
                    // When volumes overlap, the slide earliest in query order wins.
                    break; // 只取第一个命中
                }

                // 直接写 Enableable 组件（无结构性变化）
                if (inSlide)
                {
                    onSlide.ForcedDirection = slideDir;
                    onSlide.SpeedMultiplier = speedMul;
                    onSlideEnabled.ValueRW = true;
                }
                else
                {
                    // Disabling leaves ForcedDirection and SpeedMultiplier holding their last
                    // values.
                    onSlideEnabled.ValueRW = false;
                }
            }
        }
    }
}
