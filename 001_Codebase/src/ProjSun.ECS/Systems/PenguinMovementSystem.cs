/*
 * Each frame, once terrain is ready and any tutorial allows it, schedules a parallel job over
 * penguins that steps their logical position by direction × speed × delta time. On a slide the
 * slide's forced direction and speed multiplier win and also overwrite the heading. Off a slide
 * the direction comes from the repulsion and terrain forces, plus the heading when out of water.
 */
using ProjSun.ECS.Components;
using Unity.Burst;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;

namespace ProjSun.ECS.Systems
{
    /// <summary>
    /// 企鹅移动系统
    /// 计算每个企鹅的逻辑位置更新
    /// 注意：位置由 PenguinSmoothingSystem 平滑后写入 LocalTransform，此系统仅更新逻辑位置
    /// </summary>
    [BurstCompile]
    [UpdateInGroup(typeof(SimulationSystemGroup))]
    [UpdateAfter(typeof(RepulsorSystem))]
    public partial struct PenguinMovementSystem : ISystem
    {
        [BurstCompile]
        public void OnUpdate(ref SystemState state)
        {
            // Without a LevelLoadState singleton, or before the terrain is ready, no job is
            // scheduled and logical positions stay frozen.
            if (!SystemAPI.HasSingleton<LevelLoadState>() ||
                !SystemAPI.GetSingleton<LevelLoadState>().IsTerrainReady)
            {
                return;
            }

            // The tutorial gate applies only when its singleton exists; with no
            // TutorialRuntimeState, simulation runs.
            if (SystemAPI.HasSingleton<TutorialRuntimeState>() &&
                !SystemAPI.GetSingleton<TutorialRuntimeState>().AllowPenguinSimulation)
            {
                return;
            }

            // Chaining on state.Dependency makes the job wait for earlier scheduled writers of the
            // force components it reads.
            state.Dependency = new PenguinMoveJob
            {
                DeltaTime = state.WorldUnmanaged.Time.DeltaTime
            }.ScheduleParallel(state.Dependency);
        }

        /// <summary>
        /// 企鹅移动Job
        ///
        /// 注意：不直接修改 LocalTransform.Position，避免与 PenguinSmoothingSystem 冲突
        /// Heading 更新：滑动中强制对齐滑梯方向
        /// </summary>
        [BurstCompile]
        [WithAll(typeof(PenguinTag))]
        [WithPresent(typeof(OnSlide))]
        private partial struct PenguinMoveJob : IJobEntity
        {
            public float DeltaTime;

            /// <summary>
            /// WithPresent lets penguins with a disabled OnSlide match too, so the enabled bit
            /// chooses the branch.
            /// </summary>
            private void Execute(
                ref LogicalPosition logicalPosition,
                ref LogicalDirection direction,
                ref PenguinHeading heading,
                in MoveSpeed speed,
                in PenguinRepulsionForce repulsion,
                in TerrainRepulsionForce terrainForce,
                EnabledRefRO<OnSlide> onSlideEnabled,
                in OnSlide onSlide,
                in PenguinState state)
            {
                float3 targetDirection;
                float currentSpeed;

                if (onSlideEnabled.ValueRO)
                {
                    // 滑动过程中强制对齐滑梯方向，忽略排斥力
                    targetDirection = math.normalizesafe(onSlide.ForcedDirection, heading.Direction);
                    currentSpeed = speed.Value * onSlide.SpeedMultiplier;
                    heading.Direction = targetDirection;
                }
                else
                {
                    // 水中企鹅仅由排斥力与地形力决定方向；水外在朝向基础上叠加排斥力
                    if (state.IsInWater)
                    {
                        // Forces that cancel, e.g. (1,0,0) and (-1,0,0), give a zero direction, so
                        // the penguin stays put this frame.
                        targetDirection = math.normalizesafe(repulsion.Value + terrainForce.Value, new float3(0f, 0f, 0f));
                    }
                    else
                    {
                        // The heading has unit weight here: heading (0,0,1) plus repulsion (1,0,0)
                        // normalizes to about (0.707,0,0.707).
                        targetDirection = math.normalizesafe(
                            heading.Direction + repulsion.Value + terrainForce.Value,
                            new float3(0f, 0f, 0f));
                    }
                    currentSpeed = speed.Value;
                }

                logicalPosition.Value += targetDirection * currentSpeed * DeltaTime;
                // When the move direction is zero, the stored direction falls back to the heading
                // rather than becoming zero.
                direction.Value = math.normalizesafe(targetDirection, heading.Direction);
            }
        }
    }
}
