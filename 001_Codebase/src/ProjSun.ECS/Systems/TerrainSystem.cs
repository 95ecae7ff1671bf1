/*
 * Builds flattened 2D terrain polygons from the scene's Terrain authoring objects and, every
 * frame, runs a parallel job that decides for each penguin whether it stands on land, what terrain
 * height lies under it, and what force pushes it away from terrain edges. OnUpdate owns the native
 * arrays: it disposes them when the active scene changes or the level drops its terrain-ready
 * flag, and rebuilds them once LevelLoadState reports ready. After building it sets IsTerrainReady
 * on the singleton. All polygon vertices share one array, and each piece addresses its slice by
 * start and count. Before disposing, the previous frame's job is completed because it still reads
 * both arrays.
 */
using ProjSun.ECS.Components;
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace ProjSun.ECS.Systems
{
    [BurstCompile]
    public partial struct TerrainSystem : ISystem
    {
        /// <summary>
        /// Axis-aligned box on the XZ plane, used as a cheap test before the per-edge polygon work.
        /// </summary>
        private struct Bounds2D
        {
            public float2 Min;
            public float2 Max;

            /// <summary>
            /// Inclusive on both ends, so a point exactly on Min or Max counts as inside.
            /// </summary>
            public bool Contains(float2 point)
            {
                return math.all(point >= Min & point <= Max);
            }
        }

        /// <summary>
        /// One terrain polygon. Its vertices are Points[PointStart .. PointStart + PointCount - 1],
        /// and the last vertex joins back to the first.
        /// </summary>
        private struct TerrainPiece
        {
            // Bounding box for broad-phase check
            public Bounds2D Bounds;

            /// <summary>
            /// Obstacles push every nearby penguin away; other pieces push only penguins already in
            /// water.
            /// </summary>
            public bool IsObstacle;
            /// <summary>
            /// World-space height assigned to penguins standing on this piece.
            /// </summary>
            public float HeightOffset;

            // Vertex data pointers
            public int PointStart;
            public int PointCount;
        }

        /// <summary>
        /// Persistent allocation, valid only between BuildTerrainData and ResetTerrainData.
        /// </summary>
        private NativeArray<TerrainPiece> _terrainPieces;

        /// <summary>
        /// World XZ vertices of every piece, stored back to back.
        /// </summary>
        private NativeArray<float2> _terrainPoints;

        /// <summary>
        /// Set after a successful build so the data is built once per scene or ready cycle.
        /// </summary>
        private bool _initialized;
        private int _activeSceneHandle;

        /// <summary>
        /// Used both as padding on each piece's bounds and as the reach of the repulsion force, so
        /// any penguin within Radius of an edge passes the bounds check.
        /// </summary>
        const float Radius = 0.8f;

        // Distance to a terrain edge within which a penguin counts as standing on that terrain.
        const float FallInWaterOffset = 0.3f;

        // Magnitude of the repulsion applied to penguins.
        const float Strength = 20f;

        public void OnCreate(ref SystemState state)
        {
            // Keeps OnUpdate from running until a LevelLoadState entity exists for GetSingleton to
            // read.
            state.RequireForUpdate<LevelLoadState>();

            // Use sentinel value so the first check in OnUpdate treats any
            // valid scene as a new scene and builds terrain data.
            _activeSceneHandle = int.MinValue;
        }

        public void OnUpdate(ref SystemState state)
        {
            var activeScene = SceneManager.GetActiveScene();
            var currentHandle = activeScene.handle;

            // Detect scene change: reset terrain data so it can be rebuilt
            // for the new scene's Terrain components.
            if (currentHandle != _activeSceneHandle)
            {
                // The job scheduled last frame may still be reading the arrays, so it must finish
                // before they are disposed.
                state.Dependency.Complete();
                ResetTerrainData();
                _activeSceneHandle = currentHandle;
            }

            // This is a copy, so changes to it only take effect through SetSingleton.
            var levelLoadState = SystemAPI.GetSingleton<LevelLoadState>();

            if (!levelLoadState.IsReady)
            {
                // The level was unloaded or is reloading, so the built data is dropped and rebuilt
                // on the next ready frame.
                if (_initialized && !levelLoadState.IsTerrainReady)
                {
                    state.Dependency.Complete();
                    ResetTerrainData();
                }

                return;
            }

            if (!_initialized)
            {
                BuildTerrainData();

                _initialized = true;

                // Tells other systems that terrain data exists; written back on the next line.
                levelLoadState.IsTerrainReady = true;

                SystemAPI.SetSingleton(levelLoadState);
            }

            DrawTerrainDebug();

            // The same arrays are handed to every frame's job. Chaining onto state.Dependency is
            // what lets the Complete calls above wait for the job.
            state.Dependency = new TerrainOverlapJob
            {
                Pieces = _terrainPieces,
                Points = _terrainPoints
            }.ScheduleParallel(state.Dependency);
        }

        /// <summary>
        /// Draws each polygon at y = 0, with obstacles in red and land in green. The modulo closes
        /// the loop back to the piece's first vertex.
        /// </summary>
        private void DrawTerrainDebug()
        {
            for (int pieceIndex = 0; pieceIndex < _terrainPieces.Length; pieceIndex++)
            {
                var piece = _terrainPieces[pieceIndex];
                var color = piece.IsObstacle ? Color.red : Color.green;

                for (int pointIndex = 0; pointIndex < piece.PointCount; pointIndex++)
                {
                    var p0 = _terrainPoints[piece.PointStart + pointIndex];
                    var p1 = _terrainPoints[piece.PointStart + (pointIndex + 1) % piece.PointCount];

                    Debug.DrawLine(
                        new Vector3(p0.x, 0, p0.y),
                        new Vector3(p1.x, 0, p1.y),
                        color);
                }
            }
        }

        /// <summary>
        /// Must run only while the arrays are unallocated, because it overwrites the fields without
        /// disposing them.
        /// </summary>
        private void BuildTerrainData()
        {
            // 1. Scan all Terrain components in the scene
            var terrainComponents =
                UnityEngine.Object.FindObjectsByType<Authoring.Terrain>(
                    FindObjectsSortMode.None);

            // 2. Pre-calculate total vertex count
            int totalPoints = 0;

            for (int i = 0; i < terrainComponents.Length; i++)
            {
                // Summing first lets all vertices go into one array sized exactly for the whole
                // scene.
                totalPoints += terrainComponents[i].Points.Length;
            }

            // 3. Allocate memory
            _terrainPieces =
                new NativeArray<TerrainPiece>(
                    terrainComponents.Length,
                    Allocator.Persistent);

            _terrainPoints =
                new NativeArray<float2>(
                    totalPoints,
                    Allocator.Persistent);

            int currentPointIndex = 0;

            // 4. Fill data
            for (int pieceIndex = 0; pieceIndex < terrainComponents.Length; pieceIndex++)
            {
                var terrain = terrainComponents[pieceIndex];

                // Authored points are local 2D coordinates: x maps to local X and y to local Z,
                // then the transform brings them to world space, and the world Y is dropped.
                Transform transform = terrain.transform;

                var points = terrain.Points;

                // Starting from the extreme float values lets the first vertex set both bounds. A
                // piece with no points keeps an inverted box, so Contains never matches it.
                float2 min = new float2(float.MaxValue, float.MaxValue);
                float2 max = new float2(float.MinValue, float.MinValue);

                for (int i = 0; i < points.Length; i++)
                {
                    Vector3 worldPos =
                        transform.TransformPoint(
                            new Vector3(points[i].x, 0, points[i].y));

                    float2 worldPosFloat2 = new float2(worldPos.x, worldPos.z);

                    _terrainPoints[currentPointIndex + i] = worldPosFloat2;

                    // Update bounds
                    min = math.min(min, worldPosFloat2 - Radius);
                    max = math.max(max, worldPosFloat2 + Radius);
                }

                // For example, localPosition.y = 1, localScale.y = 2 and HeightOffset = 0.5 give a
                // height of 2.
                float localOffset = transform.localPosition.y + (transform.localScale.y * terrain.HeightOffset);

                _terrainPieces[pieceIndex] =
                    new TerrainPiece
                    {
                        Bounds =
                            new Bounds2D
                            {
                                Min = min,
                                Max = max
                            },

                        IsObstacle = terrain.IsObstacle,

                        HeightOffset = localOffset,

                        PointStart = currentPointIndex,

                        PointCount = points.Length
                    };

                // Advances the shared cursor so the next piece's slice begins right after this
                // one.
                currentPointIndex += points.Length;
            }

            Debug.Log(
                $"[TerrainSystem] Initialized with " +
                $"{terrainComponents.Length} terrain piece(s), " +
                $"{totalPoints} total points.");
        }

        [BurstCompile]
        public void OnDestroy(ref SystemState state)
        {
            ResetTerrainData();
        }

        /// <summary>
        /// Disposes native terrain arrays and resets the initialization flag so
        /// terrain data will be rebuilt when the next scene is set up.
        /// </summary>
        private void ResetTerrainData()
        {
            // The IsCreated checks make the method harmless before the first build and when called
            // twice.
            if (_terrainPieces.IsCreated)
            {
                _terrainPieces.Dispose();
            }

            if (_terrainPoints.IsCreated)
            {
                _terrainPoints.Dispose();
            }

            _initialized = false;
        }

        /// <summary>
        /// Runs for every penguin, reads the shared terrain data and writes the
        /// resulting repulsion force into the entity's
        /// <see cref="TerrainRepulsionForce"/> and the terrain height under it into
        /// <see cref="LocalTerrainHeight"/>.
        /// </summary>
        [BurstCompile]
        [WithAll(typeof(PenguinTag))]
        private partial struct TerrainOverlapJob : IJobEntity
        {
            [ReadOnly] public NativeArray<TerrainPiece> Pieces;
            [ReadOnly] public NativeArray<float2> Points;

            private void Execute(
                in LogicalPosition position,
                ref PenguinState state,
                ref TerrainRepulsionForce terrainForce,
                ref LocalTerrainHeight terrainHeight)
            {
                // Works on the ground plane only; the penguin's height plays no part.
                float2 penguinPos = position.Value.xz;
                // This is last frame's result. It decides both whether the land test runs and
                // whether non-obstacle pieces repel.
                bool wasInWater = state.IsInWater;
                bool isOnLand = false;

                // Reset accumulated force every frame.
                terrainForce.Value = float3.zero;
                // A penguin over no land reports height 0.
                terrainHeight.Value = 0f;

                for (int i = 0; i < Pieces.Length; i++)
                {
                    var piece = Pieces[i];

                    // Only pieces whose padded bounds contain the penguin do the per-edge work
                    // below.
                    if (piece.Bounds.Contains(penguinPos))
                    {
                        float2 closestPoint = float2.zero;
                        ClosestPointOnPolygon(
                            ref penguinPos, in Points,
                            piece.PointStart, piece.PointCount,
                            ref closestPoint);

                        // Within 0.3 of an edge counts as standing on the piece, even just outside
                        // the polygon.
                        bool isTerrainTouched = math.distancesq(penguinPos, closestPoint) < (FallInWaterOffset * FallInWaterOffset);

                        if (!wasInWater)
                        {
                            // The land test only runs for penguins that started the frame out of
                            // water.
                            if (isTerrainTouched || PointInPolygon(ref penguinPos, in Points,
                                 piece.PointStart, piece.PointCount))
                            {
                                isOnLand = true;

                                // Where pieces overlap, the highest one wins.
                                terrainHeight.Value =
                                    math.max(terrainHeight.Value, piece.HeightOffset);
                            }
                        }

                        if (piece.IsObstacle || wasInWater)
                        {
                            float3 force = float3.zero;
                            bool inside = PointInPolygon(ref penguinPos, in Points,
                                piece.PointStart, piece.PointCount);

                            CalculateTerrainRepulsionForce(
                                ref penguinPos, ref closestPoint, ref force, inside);

                            terrainForce.Value += force;
                        }
                    }
                }

                // A penguin that no piece marked as on land is flagged as in water for the next
                // frame.
                state.IsInWater = !isOnLand;
            }

            [BurstCompile]
            private static void CalculateTerrainRepulsionForce
            (
                ref float2 position,
                ref float2 closestPointOfTerrain,
                ref float3 terrainForce,
                bool isInside
            )
            {
                // Distance from the penguin to the nearest boundary point, squared.
                float distancesq = math.distancesq(position, closestPointOfTerrain);

                if (distancesq > Radius * Radius && !isInside)
                {
                    terrainForce = float3.zero;

                    return;
                }

                // Points from the edge toward the penguin. When the penguin is inside, that
                // direction points deeper into the polygon, so it is flipped to point back out
                // across the edge.
                float2 direction = math.normalize(position - closestPointOfTerrain);

                if (isInside)
                {
                    direction = -direction;
                }

                // Deeper inside than the radius the strength grows with the depth, so the force still pushes out.
                float strength = math.abs(Radius * Radius - distancesq) / (Radius * Radius);

                var force2f = direction * strength * Strength;

                terrainForce = new float3(force2f.x, 0, force2f.y);
            }

            [BurstCompile]
            private static bool PointInPolygon
            (
                ref float2 point,
                in NativeArray<float2> poly,
                int start,
                int count
            )
            {
                bool inside = false;

                // j starts at the last vertex, so the first edge tested is the closing edge from
                // last to first.
                int j = start + count - 1;

                for (int i = start; i < start + count; i++)
                {
                    var pi = poly[i];
                    var pj = poly[j];

                    // Even-odd ray cast toward +x. This edge spans the point's y, which also
                    // ensures pi.y differs from pj.y in the division below.
                    if ((pi.y > point.y) != (pj.y > point.y))
                    {
                        // The x where the edge crosses the horizontal line through the point. Each
                        // crossing to the point's right toggles inside.
                        float xCross =
                            (pj.x + (point.y - pj.y) / (pi.y - pj.y) * (pi.x - pj.x));

                        if (point.x < xCross)
                        {
                            inside = !inside;
                        }
                    }

                    j = i;
                }

                return inside;
            }

            [BurstCompile]
            private static void ClosestPointOnPolygon
            (
                ref float2 point,
                in NativeArray<float2> poly,
                int start,
                int count,
                ref float2 closestPoint
            )
            {
                float minDist = float.MaxValue;
                closestPoint = poly[start];

                // Each pass tests the edge from poly[j] to poly[i], starting with the closing
                // edge.
                int j = start + count - 1;

                for (int i = start; i < start + count; i++)
                {
                    var a = poly[j];
                    var b = poly[i] - a;

                    // Projects onto the edge and clamps to its endpoints. For example, with a =
                    // (0,0), b = (2,0) and point (3,1), t = 6/4 = 1.5, which clamps to 1 and gives
                    // (2,0).
                    float t = math.clamp(math.dot(point - a, b) / math.dot(b, b), 0f, 1f);
                    var projection = a + t * b;

                    float dist = math.distancesq(point, projection);

                    if (dist < minDist)
                    {
                        minDist = dist;
                        closestPoint = projection;
                    }

                    j = i;
                }
            }
        }
    }
}
