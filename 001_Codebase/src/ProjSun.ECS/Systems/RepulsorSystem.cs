/*
 * Each frame, once terrain is ready and any tutorial state allows penguin simulation, every
 * repulsor's position, radius and strength is copied into a temporary array, and a push-away force
 * is then added to each penguin that is neither sliding nor in water. The gather job and the apply
 * job are chained through state.Dependency, so the apply job reads the array only after it is
 * filled, and the array is disposed only after both jobs finish. Force falls off linearly with
 * horizontal distance and reaches zero at each repulsor's radius.
 */
using ProjSun.ECS.Components;
using Unity.Burst;
using Unity.Burst.Intrinsics;
using Unity.Collections;
using Unity.Entities;
using Unity.Jobs;
using Unity.Mathematics;
using Unity.Transforms;

namespace ProjSun.ECS.Systems
{
    [BurstCompile]
    [UpdateInGroup(typeof(SimulationSystemGroup))]
    [UpdateAfter(typeof(PenguinHeadingSystem))]
    [UpdateBefore(typeof(PenguinMovementSystem))]
    public partial struct RepulsorSystem : ISystem
    {
        /// <summary>
        /// Multiplier on each penguin's summed force; 1 leaves the contributions unscaled.
        /// </summary>
        private const float SteeringWeight = 1.0f;
        /// <summary>
        /// Squared horizontal distance below which a repulsor is ignored, since the push direction
        /// is undefined and the division by distance would blow up near zero.
        /// </summary>
        private const float MinDistanceSq = 0.0001f;

        private EntityQuery _repulsorQuery;
        private EntityQuery _penguinQuery;

        public void OnCreate(ref SystemState state)
        {
            _repulsorQuery = new EntityQueryBuilder(Allocator.Temp)
                .WithAll<Repulsor, LocalTransform>()
                .Build(ref state);

            // Penguins whose OnSlide component is enabled are excluded, so sliding penguins get no
            // repulsion.
            _penguinQuery = new EntityQueryBuilder(Allocator.Temp)
                .WithAll<PenguinTag, LogicalPosition, PenguinRepulsionForce, PenguinState>()
                .WithDisabled<OnSlide>()
                .Build(ref state);

            // The system does not update while no matching penguin exists.
            state.RequireForUpdate(_penguinQuery);
        }

        [BurstCompile]
        public void OnUpdate(ref SystemState state)
        {
            // Nothing runs until a LevelLoadState singleton exists and reports the terrain ready,
            // whereas a missing TutorialRuntimeState does not block the update.
            if (!SystemAPI.TryGetSingleton<LevelLoadState>(out var loadState)
                || !loadState.IsTerrainReady)
                return;
            if (SystemAPI.TryGetSingleton<TutorialRuntimeState>(out var tutorialState)
                && !tutorialState.AllowPenguinSimulation)
                return;

            // The count sizes the array; with zero repulsors the method returns and every
            // penguin's force keeps its current value.
            int count = _repulsorQuery.CalculateEntityCount();
            if (count == 0) return;

            var points = new NativeArray<InfluencePoint>(count, Allocator.TempJob);

            var gatherJob = new GatherRepulsorJob { Points = points };
            state.Dependency = gatherJob.ScheduleParallel(_repulsorQuery, state.Dependency);

            var applyJob = new ApplyRepulsorsJob
            {
                Points = points,
                Weight = SteeringWeight,
            };
            state.Dependency = applyJob.ScheduleParallel(_penguinQuery, state.Dependency);

            // Disposal is scheduled on the combined dependency so the array outlives both jobs.
            points.Dispose(state.Dependency);
        }

        /// <summary>
        /// Setiap Repulsor entity menyumbang satu InfluencePoint.
        /// Tag-driven: tambah cukup LocalTransform + Repulsor di subscene.
        /// </summary>
        [BurstCompile]
        private partial struct GatherRepulsorJob : IJobEntity
        {
            /// <summary>
            /// Each entity writes only its own EntityIndexInQuery slot, which runs from 0 to
            /// count-1, so parallel writes never overlap.
            /// </summary>
            [NativeDisableParallelForRestriction]
            public NativeArray<InfluencePoint> Points;

            private void Execute(
                [EntityIndexInQuery] int index,
                in LocalTransform t,
                in Repulsor r)
            {
                // RadiusSq is stored so the per-penguin range test needs no square root for
                // out-of-range points.
                Points[index] = new InfluencePoint
                {
                    Position = t.Position,
                    Radius = r.Radius,
                    RadiusSq = r.Radius * r.Radius,
                    Strength = r.Strength,
                };
            }
        }

        /// <summary>
        /// Terapkan total force dari semua Repulsor ke tiap penguin,
        /// DENGAN cek InWater. Penguin yang berenang dilewati.
        /// </summary>
        [BurstCompile]
        private partial struct ApplyRepulsorsJob : IJobEntity
        {
            [ReadOnly] public NativeArray<InfluencePoint> Points;
            public float Weight;

            /// <summary>
            /// Pakai ref karena kita WRITE PenguinRepulsionForce.
            /// </summary>
            private void Execute(
                in LogicalPosition position,
                ref PenguinRepulsionForce repulsionForce,
                PenguinState state)
            {
                // Swimming penguins keep their force value unchanged.
                if (state.IsInWater) return;     // skip explicitly

                // Adds to the force rather than replacing it, so whatever value the component
                // already holds is kept and summed.
                repulsionForce.Value += AccumulateForce(position.Value) * Weight;
            }

            private float3 AccumulateForce(float3 penguinPos)
            {
                var total = float3.zero;
                for (int i = 0; i < Points.Length; i++)
                    total += ContributionFrom(Points[i], penguinPos);
                return total;
            }

            /// <summary>
            /// Rumus steering, versi param-driven (bukan pakai lookup).
            /// </summary>
            private static float3 ContributionFrom(in InfluencePoint point, float3 penguinPos)
            {
                // d points from the penguin to the repulsor, and zeroing Y keeps height
                // differences out of both distance and direction.
                var d = point.Position - penguinPos;
                d.y = 0;                                // sumbu Y terrain, abaikan

                float distSq = math.lengthsq(d);
                // A penguin exactly at the radius passes this test but still gets zero, because
                // falloff is 0 there.
                if (distSq > point.RadiusSq) return float3.zero;
                if (distSq < MinDistanceSq) return float3.zero;

                float dist = math.sqrt(distSq);
                float3 dir = -(d / dist);               // dorong menjauhi titik
                // Example: radius 4, strength 2 and a penguin 1 unit away give a falloff of 0.75
                // and a push of 1.5 directly away from the point.
                float falloff = 1f - (dist / point.Radius);

                return dir * point.Strength * falloff;
            }
        }
    }
}
