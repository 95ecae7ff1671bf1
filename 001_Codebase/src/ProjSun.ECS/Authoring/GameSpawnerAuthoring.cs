/*
 * Bakes a spawner entity that holds GameSpawner settings: the penguin prefab entity, total count,
 * spawn rate, spawn rectangle size, a flattened forward direction, a fixed-seed random generator
 * and the bake-time centre. It also bakes a GameplayState with every counter at zero in the
 * WaitingForSpawn phase. The gizmo draws the same Width × Length rectangle, centred on the
 * transform and aligned with its right and forward axes.
 */
using ProjSun.ECS.Components;
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;
using Random = Unity.Mathematics.Random;

namespace ProjSun.ECS.Authoring {
    public class GameSpawnerAuthoring : MonoBehaviour {
        [Tooltip("Prefab with the PenguinAuthoring component.")]
        public GameObject PenguinPrefab;

        [Min(1)]
        public int TotalCount = 11000;
        public float SpawnRate = 100;
        public float Width = 10f;
        public float Length = 2f;

        private class SpawnerBaker : Baker<GameSpawnerAuthoring> {
            public override void Bake(GameSpawnerAuthoring authoring) {
                // With no prefab the bake returns before adding anything, so this object yields
                // neither a GameSpawner nor a GameplayState.
                if (authoring.PenguinPrefab == null) {
                    Debug.LogError("[GameSpawnerAuthoring] PenguinPrefab is not assigned.", authoring);
                    return;
                }

                // The spawner needs no runtime transform; its position is copied into CenterPos as
                // a plain value instead.
                var entity = GetEntity(TransformUsageFlags.None);

                // Forward drops the Y component and then normalises, so a tilted object still
                // spawns along the ground plane. If the transform faces straight up or down,
                // normalizesafe returns a zero vector. Random.CreateFromIndex(2344) gives the same
                // sequence on every bake.
                AddComponent(entity, new GameSpawner {
                    Prefab = GetEntity(authoring.PenguinPrefab, TransformUsageFlags.Dynamic),
                    TotalCount = authoring.TotalCount,
                    Width = authoring.Width,
                    Length = authoring.Length,
                    SpawnRate = authoring.SpawnRate,

                    Forward = math.normalizesafe(new float3(authoring.transform.forward.x, 0f, authoring.transform.forward.z)),
                    NumAlreadySpawned = 0,
                    Random = Random.CreateFromIndex(2344),

                    CenterPos = authoring.transform.position
                });

                // TotalPenguins mirrors TotalCount, and the spawned, alive and reached-goal
                // counters all start at zero.
                AddComponent(entity, new GameplayState {
                    TotalPenguins = authoring.TotalCount,
                    SpawnedPenguins = 0,
                    AlivePenguins = 0,
                    ReachedGoalPenguins = 0,
                    Phase = GameplayPhase.WaitingForSpawn,
                });
                AddComponent(entity, new LevelEntity());
            }
        }

        private void OnDrawGizmos() {
            Gizmos.color = Color.yellow;

            var t = transform;
            var center = t.position;
            // Width 10 and Length 2 put the corners at ±5 along right and ±1 along forward.
            var halfRight = t.right * (Width * 0.5f);
            var halfForward = t.forward * (Length * 0.5f);

            var p0 = center - halfRight + halfForward;
            var p1 = center + halfRight + halfForward;
            var p2 = center - halfRight - halfForward;
            var p3 = center + halfRight - halfForward;

            // Drawing the edges in the order p0, p1, p3, p2 traces the perimeter without drawing a
            // diagonal.
            Gizmos.DrawLine(p0, p1);
            Gizmos.DrawLine(p1, p3);
            Gizmos.DrawLine(p3, p2);
            Gizmos.DrawLine(p2, p0);
        }
    }
}
