/*
 * Each simulation frame, once the terrain is ready and any tutorial state allows penguin
 * simulation, the system copies the position, radius and strength of every attractor into a
 * temporary array. Then, for each penguin that is not sliding, it picks the attractor with the
 * highest linearly falling-off strength and turns the penguin's planar heading toward it.
 * Attractors inside a capture distance are excluded, and the nearest of them is stored in the
 * penguin's memory so it stays ignored until the penguin leaves its radius. The gather job, the
 * heading job and the array disposal are chained in that order through state.Dependency.
 */
using Unity.Burst;
using Unity.Burst.Intrinsics;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using ProjSun.ECS.Components;

namespace ProjSun.ECS.Systems
{
    /// <summary>
    /// 企鹅朝向选择系统：吸引点作为候选，输出"企鹅想朝哪个方向走"。
    ///
    /// 吸引点作为企鹅的"目标候选"——选出最合适的一个吸收到 Heading.Direction 上。
    /// 方向被改写，而不是速度被叠加。
    ///
    /// 选择策略：
    /// 1. 对每个吸引点 i，只有离企鹅的平面距离 ≤ R_i、且不是当前忽略的吸引点时才参与。
    /// 2. 进入捕获距离的吸引点不参与选择，其中最近的一个被记为忽略对象，
    ///    直到企鹅离开它的半径为止。
    /// 3. 其余候选按 Strength * (1 - 距离 / R_i) 取最大者。
    /// 4. 没有候选时保持原 Heading。
    ///
    /// 设计取舍：
    /// - 不读噪声场 / 速度场。
    /// - 不做归一化：硬选最大更直观。
    /// - 不做角速度平滑：让方向读起来"硬"，便于调试。
    /// </summary>
    [BurstCompile]
    [UpdateInGroup(typeof(SimulationSystemGroup))]
    [UpdateAfter(typeof(SlideDetectionSystem))]
    [UpdateBefore(typeof(RepulsorSystem))]
    public partial struct PenguinHeadingSystem : ISystem
    {
        private EntityQuery _attractorQuery;
        private EntityQuery _penguinQuery;

        public void OnCreate(ref SystemState state)
        {
            _attractorQuery = new EntityQueryBuilder(Allocator.Temp)
                .WithAll<Attractor, LocalTransform>()
                .Build(ref state);

            // 只处理 OnSlide 处于禁用状态的企鹅；滑行阶段方向锁定。
            _penguinQuery = new EntityQueryBuilder(Allocator.Temp)
                .WithAll<PenguinTag, LogicalPosition, PenguinHeading, PenguinAttractorMemory>()
                .WithDisabled<OnSlide>()
                .Build(ref state);

            // OnUpdate is skipped entirely when no non-sliding penguin exists.
            state.RequireForUpdate(_penguinQuery);
        }

        [BurstCompile]
        public void OnUpdate(ref SystemState state)
        {
            // With no LevelLoadState singleton, penguins are treated as not ready and nothing
            // changes.
            if (!SystemAPI.HasSingleton<LevelLoadState>() ||
                !SystemAPI.GetSingleton<LevelLoadState>().IsTerrainReady)
            {
                return;
            }

            // A missing tutorial state does not block simulation; only an existing one with
            // AllowPenguinSimulation false does.
            if (SystemAPI.TryGetSingleton<TutorialRuntimeState>(out var tutorialRuntimeState) &&
                !tutorialRuntimeState.AllowPenguinSimulation)
            {
                return;
            }

            var attractorCount = _attractorQuery.CalculateEntityCount();
            // With zero attractors, the gather job is not scheduled and HeadingJob loops over an
            // empty array. No heading is chosen, but every penguin's ignored attractor is cleared.
            var attractors = new NativeArray<InfluencePoint>(attractorCount, Allocator.TempJob);
            if (attractorCount > 0)
            {
                state.Dependency = new GatherAttractorJob
                {
                    Points = attractors,
                }.ScheduleParallel(_attractorQuery, state.Dependency);
            }

            state.Dependency = new HeadingJob
                {
                    Attractors = attractors,
                }
                .ScheduleParallel(_penguinQuery, state.Dependency);
            // Disposal is scheduled after HeadingJob, so the array stays alive until the job has
            // read it.
            attractors.Dispose(state.Dependency);
        }

        [BurstCompile]
        private partial struct GatherAttractorJob : IJobEntity
        {
            /// <summary>
            /// Each entity writes only to its own EntityIndexInQuery slot, so parallel writes land
            /// in distinct elements of the array sized from the same query's count.
            /// </summary>
            [NativeDisableParallelForRestriction]
            public NativeArray<InfluencePoint> Points;

            private void Execute(
                [EntityIndexInQuery] int index,
                Entity entity,
                in LocalTransform transform,
                in Attractor attractor
            )
            {
                // RadiusSq is stored so the heading job can reject out-of-range attractors without
                // a square root.
                Points[index] = new InfluencePoint
                {
                    Entity = entity,
                    Position = transform.Position,
                    Radius = attractor.Radius,
                    RadiusSq = attractor.Radius * attractor.Radius,
                    Strength = attractor.Strength,
                };
            }
        }

        [BurstCompile]
        private partial struct HeadingJob : IJobEntity
        {
            [ReadOnly] public NativeArray<InfluencePoint> Attractors;

            private void Execute(
                in LogicalPosition position,
                ref PenguinHeading heading,
                ref PenguinAttractorMemory attractorMemory
            )
            {
                // When no candidate is found, the heading is kept, but the attractor memory may
                // still have been updated.
                if (TryChooseAttractor(position.Value, ref attractorMemory, out var chosenPos))
                {
                    UpdateHeading(ref heading, position.Value, chosenPos);
                }
            }

            private bool TryChooseAttractor(float3 penguinPos, ref PenguinAttractorMemory attractorMemory, out float3 chosenPos)
            {
                var bestStrength = 0f;
                var hasBest = false;
                chosenPos = default;
                var ignoredAttractor = attractorMemory.IgnoredAttractor;
                var ignoredAttractorStillInRange = false;
                var escapeAttractor = Entity.Null;
                var escapeDistanceSq = float.MaxValue;

                for (int i = 0; i < Attractors.Length; i++)
                {
                    var ap = Attractors[i];
                    // Height is dropped, so every range test in this loop is on the XZ plane.
                    var toAttractor = new float3(ap.Position.x - penguinPos.x, 0f, ap.Position.z - penguinPos.z);
                    var planarDistSq = math.lengthsq(toAttractor);
                    // The ignored attractor is tested before the normal radius check. While the
                    // penguin is inside its radius, it is skipped and flagged so the memory keeps
                    // it. Outside, it falls through and fails the radius test below.
                    if (ap.Entity == ignoredAttractor && planarDistSq <= ap.RadiusSq)
                    {
                        ignoredAttractorStillInRange = true;
                        continue;
                    }

                    if (planarDistSq > ap.RadiusSq)
                    {
                        continue;
                    }

                    var planarDist = math.sqrt(planarDistSq);
                    var captureDistance = ComputeCaptureDistance(ap.Radius);
                    // Capture distance is 20% of the radius, clamped to the range 0.75 to 3. For
                    // example, a radius of 10 gives 2, a radius of 2 gives 0.75 and a radius of 20
                    // gives 3. When the radius is below 0.75, every in-range attractor is captured
                    // and none can be chosen.
                    if (planarDist <= captureDistance)
                    {
                        // 已进入捕获距离：不参与选择，记下最近的一个作为忽略对象。
                        if (planarDistSq < escapeDistanceSq)
                        {
                            escapeAttractor = ap.Entity;
                            escapeDistanceSq = planarDistSq;
                        }
                        continue;
                    }

                    // 线性衰减：strength = Strength * (1 - planarDist / R)。
                    var falloff = 1f - (planarDist / ap.Radius);
                    // For example, a strength of 5, a radius of 10 and a distance of 4 give 5 ×
                    // 0.6 = 3. Because bestStrength starts at 0 and the comparison is strict,
                    // attractors with zero or negative strength are never chosen, and on a tie the
                    // earlier array entry wins.
                    var effStrength = ap.Strength * falloff;
                    if (effStrength > bestStrength)
                    {
                        bestStrength = effStrength;
                        chosenPos = ap.Position;
                        hasBest = true;
                    }
                }

                // A new capture replaces the stored one, even when the old ignored attractor is
                // still in range, so the old one becomes eligible again next frame. The memory is
                // cleared only when nothing was captured and the ignored attractor was not found
                // within its radius, which includes the case where it is no longer in the array.
                if (escapeAttractor != Entity.Null)
                {
                    attractorMemory.IgnoredAttractor = escapeAttractor;
                }
                else if (!ignoredAttractorStillInRange)
                {
                    attractorMemory.IgnoredAttractor = Entity.Null;
                }

                return hasBest;
            }

            private static float ComputeCaptureDistance(float attractorRadius)
            {
                return math.clamp(
                    attractorRadius * CaptureRadiusFraction,
                    MinCaptureDistance,
                    MaxCaptureDistance
                );
            }

            private static void UpdateHeading(ref PenguinHeading heading, float3 penguinPos, float3 targetPos)
            {
                var dir = targetPos - penguinPos;
                dir.y = 0f;
                // normalizesafe keeps the existing direction if the planar offset is zero.
                heading.Direction = math.normalizesafe(dir, heading.Direction);
            }
        }

        /// <summary>
        /// The capture distance is clamped between these two limits after scaling the radius by
        /// CaptureRadiusFraction.
        /// </summary>
        private const float MinCaptureDistance = 0.75f;
        private const float MaxCaptureDistance = 3f;
        private const float CaptureRadiusFraction = 0.20f;
    }
}
