/*
 * Applies a short-range push between penguins using a sweep along the x axis. Each update copies
 * every penguin's logical position into an array, sorts it by x, builds a map from query index to
 * sorted slot, then lets each penguin scan its sorted neighbours outward and sum a linear falloff
 * push. The jobs share two TempJob arrays and are chained through state.Dependency in that order,
 * and the arrays are disposed only after the last job finishes.
 */
using Unity.Burst;
using Unity.Entities;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;
using Unity.Transforms;
using ProjSun.ECS.Components;

namespace ProjSun.ECS.Systems
{
    [BurstCompile]
    [UpdateInGroup(typeof(SimulationSystemGroup))]
    [UpdateAfter(typeof(PenguinMovementSystem))]
    public partial struct PenguinRepulsion : ISystem
    {
        /// <summary>
        /// Orders entries by x alone, which is what lets the neighbour scans stop early.
        /// </summary>
        private struct SortByX : System.Collections.Generic.IComparer<PenguinSortEntry>
        {
            public int Compare(PenguinSortEntry a, PenguinSortEntry b) => a.Position.x.CompareTo(b.Position.x);
        }

        private const float RepulsionRadius = 1.5f;
        private const float RepulsionStrength = 0.8f;
        private EntityQuery _penguinQuery;

        [BurstCompile]
        public void OnCreate(ref SystemState state)
        {
            // The system is created disabled, so OnUpdate runs only after its Enabled flag is set
            // to true.
            state.Enabled = false;
            state.RequireForUpdate<PenguinTag>();
            _penguinQuery = new EntityQueryBuilder(Allocator.Temp)
                .WithAll<PenguinTag, LogicalPosition, PenguinRepulsionForce>()
                .Build(ref state);
        }

        [BurstCompile]
        public void OnUpdate(ref SystemState state)
        {
            // Nothing runs until a LevelLoadState singleton exists and reports the terrain as
            // ready.
            if (!SystemAPI.TryGetSingleton<LevelLoadState>(out var loadState) || !loadState.IsTerrainReady)
                return;

            int penguinCount = _penguinQuery.CalculateEntityCount();
            if (penguinCount == 0)
                return;

            // Sized from the query count because the gather job writes one slot per
            // EntityIndexInQuery.
            var penguinPositions = new NativeArray<PenguinSortEntry>(penguinCount, Allocator.TempJob);

            // 1. Gather
            state.Dependency = new GatherJob
            {
                PenguinPositions = penguinPositions
            }.Schedule(state.Dependency);

            // 2. Sort
            state.Dependency = penguinPositions.SortJob(new SortByX()).Schedule(state.Dependency);

            // 3. Repulsion Job
            NativeArray<int> indicesArray = new NativeArray<int>(penguinCount, Allocator.TempJob);
            
            // Inverts the sort so RepulsionJob, which runs in query order, can find its own slot
            // in SortedData.
            state.Dependency = new LookupIndicesJob
            {
                SortedData = penguinPositions,
                IndicesArray = indicesArray
            }.Schedule(penguinCount, 256, state.Dependency);

            state.Dependency = new RepulsionJob
            {
                SortedData = penguinPositions,
                IndicesArray = indicesArray,
                Radius = RepulsionRadius,
                Strength = RepulsionStrength
            }.ScheduleParallel(state.Dependency);

            // Dispose native arrays after repulsion
            state.Dependency = penguinPositions.Dispose(state.Dependency);
            // Both arrays are disposed through the dependency chain, so they stay alive until the
            // repulsion job has completed.
            state.Dependency = indicesArray.Dispose(state.Dependency);
        }

        private struct PenguinSortEntry
        {
            /// <summary>
            /// The query index from the gather step, not the entity's Index.
            /// </summary>
            public int EntityIndex;
            public float3 Position;
        }



        [BurstCompile]
        [WithAll(typeof(PenguinTag))]
        partial struct GatherJob : IJobEntity
        {
            public NativeArray<PenguinSortEntry> PenguinPositions;

            void Execute([EntityIndexInQuery] int index, in LogicalPosition position)
            {
                PenguinPositions[index] = new PenguinSortEntry
                {
                    EntityIndex = index,
                    Position = position.Value
                };
            }
        }

        [BurstCompile]
        [WithAll(typeof(PenguinTag))]
        partial struct RepulsionJob : IJobEntity
        {
            [ReadOnly] public NativeArray<PenguinSortEntry> SortedData;
            [ReadOnly] public NativeArray<int> IndicesArray;
            public float Radius;
            public float Strength;

            /// <summary>
            /// Returns false once the x gap alone exceeds Radius. Entries further along the sorted
            /// array are even farther in x, so the caller stops scanning there. Pairs that are
            /// coincident, or closer in x but not within Radius in 3D, add nothing and still return
            /// true.
            /// </summary>
            private bool EvaluateRepulsion(ref float3 accumulatedRepulsion, int entryID, in LogicalPosition position)
            {
                var other = SortedData[entryID];
                if (math.abs(position.Value.x - other.Position.x) > Radius)
                    return false;

                var delta = position.Value - other.Position;
                float distSq = math.lengthsq(delta);

                if (distSq < Radius * Radius && distSq > math.EPSILON)
                {
                    // Linear falloff: at Radius 1.5, a neighbour 0.5 away pushes with length 1.0,
                    // which Strength 0.8 later scales to 0.8.
                    accumulatedRepulsion += math.normalize(delta) * (Radius - math.sqrt(distSq));
                }
                return true;
            }

            void Execute([EntityIndexInQuery] int index, in LogicalPosition position, ref PenguinRepulsionForce repulsionForce)
            {
                // Each loop starts one slot from this index, so a penguin never repels itself.
                int lookupIndex = IndicesArray[index];
                float3 accumulatedRepulsion = float3.zero;

                // Search before
                for (int i = lookupIndex - 1; i >= 0; i--)
                {
                    if (!EvaluateRepulsion(ref accumulatedRepulsion, i, position))
                        break;
                }

                // Search after
                for (int i = lookupIndex + 1; i < SortedData.Length; i++)
                {
                    if (!EvaluateRepulsion(ref accumulatedRepulsion, i, position))
                        break;
                }

                repulsionForce.Value = accumulatedRepulsion * Strength;
            }
        }

        [BurstCompile]
        struct LookupIndicesJob : IJobParallelFor
        {
            [ReadOnly] public NativeArray<PenguinSortEntry> SortedData;
            /// <summary>
            /// Writes go to EntityIndex rather than the loop index. Each EntityIndex appears once,
            /// so no two iterations write the same slot. For example, sorted EntityIndex values [2,
            /// 0, 1] give IndicesArray [1, 2, 0].
            /// </summary>
            [WriteOnly][NativeDisableParallelForRestriction] public NativeArray<int> IndicesArray;

            public void Execute(int index)
            {
                IndicesArray[SortedData[index].EntityIndex] = index;
            }
        }
    }
}
