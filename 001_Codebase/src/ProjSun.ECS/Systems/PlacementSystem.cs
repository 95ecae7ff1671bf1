/*
 * Once the level's terrain is ready, this system drains the placement requests queued on the
 * placement-prefab singleton and instantiates one influencer prefab for each accepted request. It
 * first collects the footprints and transforms of objects already in the world. It then tests each
 * request against that list in arrival order, adding every accepted placement so later requests in
 * the same batch are checked against it too. Attractor placements raise a running count, which is
 * written back to the singleton only when it changed. The queue is cleared whether requests were
 * accepted or rejected.
 */
using ProjSun.ECS.Components;
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;

namespace ProjSun.ECS.Systems
{
    /// <summary>
    /// Applies queued runtime placements and tracks the number of placed attractors.
    /// Runs before slide detection so newly placed influencers are seen in the same frame.
    /// </summary>
    [UpdateInGroup(typeof(SimulationSystemGroup))]
    [UpdateBefore(typeof(SlideDetectionSystem))]
    [BurstCompile]
    public partial struct PlacementSystem : ISystem
    {
        /// <summary>
        /// Matches enabled, non-prefab entities that have a LocalTransform and at least one of the
        /// footprint, attractor, repulsor or slide components. It is built once and reused every
        /// update.
        /// </summary>
        EntityQuery _occupiedQuery;

        /// <summary>
        /// Initialises the cached query used for dynamic occupied-shape collection.
        /// </summary>
        public void OnCreate(ref SystemState state)
        {
            // Updates are skipped until a PlacementPrefabs singleton exists, so the singleton
            // reads in OnUpdate have something to find.
            state.RequireForUpdate<PlacementPrefabs>();

            _occupiedQuery = new EntityQueryBuilder(Allocator.Temp)
                .WithAll<LocalTransform>()
                .WithAny<PlacementFootprint, Attractor, Repulsor, Slide>()
                .WithNone<Prefab, Disabled>()
                .Build(ref state);
        }

        /// <summary>
        /// Processes queued placement requests, applying validity and overlap filters.
        /// </summary>
        [BurstCompile]
        public void OnUpdate(ref SystemState state)
        {
            // Returning here also skips the clear at the end, so requests stay queued until the
            // terrain is ready.
            if (!SystemAPI.TryGetSingleton<LevelLoadState>(out var loadState) || !loadState.IsTerrainReady)
                return;

            var prefabsEntity = SystemAPI.GetSingletonEntity<PlacementPrefabs>();
            // This is a local copy. AttractorCount is incremented on the copy and only persisted
            // by the SetSingleton call below.
            var placementPrefabs = SystemAPI.GetSingleton<PlacementPrefabs>();
            var requests = SystemAPI.GetBuffer<PlacementRequest>(prefabsEntity);
            if (requests.Length == 0)
                return;

            var entityManager = state.EntityManager;
            var budgetsChanged = false;

            using var occupiedPlacements = new NativeList<OccupiedPlacement>(math.max(requests.Length, 4), Allocator.Temp);
            // Copying the requests out lets the placement loop keep reading them after Instantiate
            // makes structural changes.
            using var pendingRequests = new NativeList<PlacementRequest>(requests.Length, Allocator.Temp);

            using var occupiedEntities = _occupiedQuery.ToEntityArray(Allocator.Temp);
            using var occupiedTransforms = _occupiedQuery.ToComponentDataArray<LocalTransform>(Allocator.Temp);

            for (var i = 0; i < occupiedEntities.Length; i++)
            {
                // Entities whose footprint cannot be resolved are left out of the occupied list,
                // so they never block a placement.
                if (!PlacementFootprintResolver.TryResolve(entityManager, occupiedEntities[i], out var footprint))
                    continue;

                occupiedPlacements.Add(new OccupiedPlacement
                {
                    Footprint = footprint,
                    Transform = occupiedTransforms[i]
                });
            }

            for (var i = 0; i < requests.Length; i++)
            {
                pendingRequests.Add(requests[i]);
            }

            // Apply requested influencers in arrival order and reject overlap.
            for (var i = 0; i < pendingRequests.Length; i++)
            {
                var request = pendingRequests[i];
                var prefab = SelectPrefab(placementPrefabs, request.Kind);
                if (prefab == Entity.Null ||
                    !PlacementFootprintResolver.TryResolve(entityManager, prefab, out var footprint))
                {
                    continue;
                }

                // Scale is always forced to 1, whatever the prefab uses.
                var proposedTransform = LocalTransform.FromPositionRotationScale(request.Position, request.Rotation, 1.0f);
                if (HasOverlap(footprint, proposedTransform, occupiedPlacements))
                    continue;

                var instance = entityManager.Instantiate(prefab);
                entityManager.SetComponentData(instance, proposedTransform);
                // Recording the new instance here means the remaining requests in this batch are
                // overlap-tested against it.
                occupiedPlacements.Add(new OccupiedPlacement
                {
                    Footprint = footprint,
                    Transform = proposedTransform
                });

                // Each placed attractor gains extra strength for every attractor placed before it.
                if (request.Kind == InfluencerKind.Attractor && entityManager.HasComponent<Attractor>(instance))
                {
                    var attractor = entityManager.GetComponentData<Attractor>(instance);
                    // For example, with AttractorCount 2 and a step of 0.5, this attractor gains
                    // 1.0 strength and the count becomes 3.
                    attractor.Strength += placementPrefabs.AttractorCount * placementPrefabs.AttractorStrengthStep;
                    entityManager.SetComponentData(instance, attractor);
                    placementPrefabs.AttractorCount++;
                    budgetsChanged = true;
                }
            }

            // Flush processed (or rejected) requests to keep queue bounded. Instantiate invalidated the buffer handle.
            SystemAPI.GetBuffer<PlacementRequest>(prefabsEntity).Clear();

            if (budgetsChanged)
            {
                // This write is skipped when no attractor was placed, leaving the singleton
                // untouched.
                SystemAPI.SetSingleton(placementPrefabs);
            }
        }

        /// <summary>
        /// An unrecognised kind yields Entity.Null, which the caller treats as a rejected request.
        /// </summary>
        private static Entity SelectPrefab(in PlacementPrefabs prefabs, InfluencerKind kind)
        {
            return kind switch
            {
                InfluencerKind.Attractor => prefabs.AttractorPrefab,
                InfluencerKind.Repulsor => prefabs.RepulsorPrefab,
                InfluencerKind.Slide => prefabs.SlidePrefab,
                _ => Entity.Null
            };
        }

        /// <summary>
        /// Scans linearly and stops at the first overlapping entry. An empty list reports no
        /// overlap.
        /// </summary>
        private static bool HasOverlap(
            in PlacementFootprint candidateFootprint,
            in LocalTransform candidateTransform,
            in NativeList<OccupiedPlacement> occupiedPlacements)
        {
            for (var i = 0; i < occupiedPlacements.Length; i++)
            {
                var occupied = occupiedPlacements[i];
                if (PlacementOverlapUtility.Overlaps(
                        candidateFootprint,
                        candidateTransform,
                        occupied.Footprint,
                        occupied.Transform))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Pairs a resolved footprint with the transform it occupies, covering both existing
        /// objects and placements made this frame.
        /// </summary>
        private struct OccupiedPlacement
        {
            public PlacementFootprint Footprint;
            public LocalTransform Transform;
        }
    }
}
