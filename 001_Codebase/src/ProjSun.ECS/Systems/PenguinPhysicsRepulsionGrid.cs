/*
 * Each simulation update, ahead of PenguinMovementSystem, works out a repulsion vector for
 * penguins from the other penguins within a fixed radius. OnUpdate chains three steps on
 * state.Dependency. First, BuildGrid stores each penguin's entity and position in a temporary
 * multi-hash map, keyed by the hash of its 7-unit xy cell. Next, CalculatePhysicsRepulsion reads
 * that map in parallel and adds up pushes from its own cell and the neighbouring cells its radius
 * reaches. Last, the map is disposed, so it lives only for that one job chain.
 */
using ProjSun.ECS.Components;
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;
using Unity.Burst.Intrinsics;

namespace ProjSun.ECS.Systems
{
    /// <summary>
    /// Spatial hash grid that computes repulsion between nearby penguins.
    /// </summary>
    [BurstCompile]
    [UpdateInGroup(typeof(SimulationSystemGroup))]
    [UpdateBefore(typeof(PenguinMovementSystem))]
    public partial struct PenguinPhysicsRepulsionGrid : ISystem
    {
        /// <summary>
        /// Positions are divided by this value, so a cell covers 7 units on x and on y; for
        /// example, position (15.2, -0.5) falls in cell (2, -1).
        /// </summary>
        static readonly int cellSize = 7;
        
        EntityQuery _penguinQuery;

        [BurstCompile]
        public void OnCreate(ref SystemState state)
        {
            _penguinQuery = new EntityQueryBuilder(Allocator.Temp)
                .WithAll<PenguinTag, LogicalPosition, PenguinRepulsionForce>()
                .Build(ref state);
        }

        [BurstCompile]
        public void OnUpdate(ref SystemState state)
        {
            // Until the terrain is ready, no job is scheduled and PenguinRepulsionForce keeps
            // whatever value it last held.
            if (!SystemAPI.HasSingleton<LevelLoadState>() || !SystemAPI.GetSingleton<LevelLoadState>().IsTerrainReady)
                return;

            int penguinCount = _penguinQuery.CalculateEntityCount();
            if (penguinCount == 0)
                return;

            // Create the grid with one slot per penguin.
            var grid = new NativeParallelMultiHashMap<uint, GridEntry>(penguinCount, Allocator.TempJob);

            // Phase 1: Build Grid
            var buildGridJob = new BuildGrid
            {
                Grid = grid
            };
            // Schedule runs BuildGrid as a single job rather than in parallel, and that job adds
            // to the map through its ordinary writer.
            state.Dependency = buildGridJob.Schedule(state.Dependency);

            // Phase 2: Calculate repulsion via grid
            var calcRepulsionJob = new CalculatePhysicsRepulsion
            {
                Grid = grid,
                Radius = 0.8f,
                Strength = 3f
            };
            // This job is chained after BuildGrid, so it only reads a finished map; the map's
            // ReadOnly field lets its chunks run in parallel.
            state.Dependency = calcRepulsionJob.ScheduleParallel(state.Dependency);

            // Dispose is chained after the reading job, so the map is freed only once every read
            // has finished.
            state.Dependency = grid.Dispose(state.Dependency);
        }

        /// <summary>
        /// Spatial hashing grid coordinate helper.
        /// </summary>
        static int2 GridCell(float2 position)
        {
            return (int2)math.floor(position / cellSize);
        }

        /// <summary>
        /// Allocation-free list of up to 9 neighboring grid cell hashes to check against.
        /// </summary>
        static FixedList128Bytes<uint> NearbyCells(float2 position, float radius)
        {
            FixedList128Bytes<uint> nearby = default;
            int2 center = GridCell(position);

            // Always include center cell
            nearby.Add(math.hash(center));

            // Offset inside the cell, in the range 0 to 7 on each axis; for example, (14.5, 3) in
            // cell (2, 0) gives (0.5, 3).
            float2 local = position - (float2)center * cellSize;
            
            // Evaluates bounds along each axis independently
            bool left = local.x < radius;
            // With a radius of 0.8 this is true when local.x is above 6.2, so the circle reaches
            // into the cell on the right.
            bool right = local.x > cellSize - radius;
            bool bottom = local.y < radius;
            bool top = local.y > cellSize - radius;

            if (left)
            {
                nearby.Add(math.hash(center + new int2(-1, 0)));
            }
            if (right)
            {
                nearby.Add(math.hash(center + new int2(1, 0)));
            }
            if (bottom)
            {
                nearby.Add(math.hash(center + new int2(0, -1)));
            }
            if (top)
            {
                nearby.Add(math.hash(center + new int2(0, 1)));
            }
            // A diagonal cell is added only when the position is near both of its edges, so a
            // penguin near one side checks two cells instead of nine.
            if (left && bottom)
            {
                nearby.Add(math.hash(center + new int2(-1, -1)));
            }
            if (left && top)
            {
                nearby.Add(math.hash(center + new int2(-1, 1)));
            }
            if (right && bottom)
            {
                nearby.Add(math.hash(center + new int2(1, -1)));
            }
            if (right && top)
            {
                nearby.Add(math.hash(center + new int2(1, 1)));
            }

            return nearby;
        }


        /// <summary>
        /// Hash function for our spatial coordinates.
        /// </summary>
        static uint GridCellHash(float2 position)
        {
            return math.hash(GridCell(position));
        }

        /// <summary>
        /// A penguin in the grid: the entity tells it from another penguin at the same position.
        /// </summary>
        struct GridEntry
        {
            public Entity Entity;
            public float3 Position;
        }

        [BurstCompile]
        [WithAll(typeof(PenguinTag))]
        partial struct BuildGrid : IJobEntity
        {
            public NativeParallelMultiHashMap<uint, GridEntry> Grid;

            void Execute(Entity entity, in LogicalPosition position)
            {
                // Only x and y choose the bucket, but the full float3 is stored so the repulsion
                // job needs no component lookups.
                Grid.Add(GridCellHash(position.Value.xy), new GridEntry { Entity = entity, Position = position.Value });
            }
        }

        [BurstCompile]
        [WithAll(typeof(PenguinTag))]
        partial struct CalculatePhysicsRepulsion : IJobEntity
        {
            [ReadOnly]
            public NativeParallelMultiHashMap<uint, GridEntry> Grid;
            public float Radius;
            public float Strength;

            void Execute(Entity entity, in LogicalPosition position, ref PenguinRepulsionForce repulsion)
            {
                // The force is reset on every run and then built up over all neighbours, so it
                // never carries over from the last frame.
                repulsion.Value = float3.zero;

                float rSqr = Radius * Radius;

                foreach (var key in NearbyCells(position.Value.xy, Radius))
                {
                    // Two different cells can hash to the same key; their entries then show up
                    // here, but the distance test below drops any that are out of range.
                    if (Grid.TryGetFirstValue(key, out var neighbor, out var it))
                    {
                        do
                        {
                            // Skip self
                            if (entity == neighbor.Entity)
                                continue;

                            float3 neighborPos = neighbor.Position;
                            // Cells are picked by xy alone, but this distance also counts the z
                            // difference.
                            float distSqr = math.distancesq(position.Value, neighborPos);
                            if (distSqr > rSqr)
                                continue;

                            // Weight is 1 at zero distance and 0 at the radius; for example,
                            // distSqr 0.16 against rSqr 0.64 gives t 0.75, a push of 2.25.
                            float t = (rSqr - distSqr) / rSqr; // weight 0..1
                            // Penguins at the same position part along x, each to the side its entity index gives.
                            float3 direction = math.normalizesafe(position.Value - neighborPos,
                                new float3(entity.Index < neighbor.Entity.Index ? -1f : 1f, 0f, 0f));
                            repulsion.Value += direction * t * Strength;
                        }
                        while (Grid.TryGetNextValue(out neighbor, ref it));
                    }
                }
            }
        }
    }
}
