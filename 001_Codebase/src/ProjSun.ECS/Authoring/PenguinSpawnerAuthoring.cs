/*
 * Bakes a spawner entity that holds PenguinSpawner settings: the prefab entity, the count, the
 * square area size and a seed. It also bakes a GameplayState whose total equals Count, with every
 * other counter at zero, in the WaitingForSpawn phase. A LevelEntity marker is added as well.
 */
using ProjSun.ECS.Components;
using Unity.Entities;
using UnityEngine;

namespace ProjSun.ECS.Authoring {
    public class PenguinSpawnerAuthoring : MonoBehaviour {
        [Tooltip("Prefab with the PenguinAuthoring component.")]
        public GameObject PenguinPrefab;

        [Min(1)]
        public int Count = 5000;

        [Tooltip("Half-size of the square area where penguins are spawned (meters).")]
        public float AreaSize = 100f;

        [Tooltip("Seed for determinism. 0 will be replaced with 1.")]
        public uint Seed = 1234;

        private class SpawnerBaker : Baker<PenguinSpawnerAuthoring> {
            public override void Bake(PenguinSpawnerAuthoring authoring) {
                // A missing prefab logs an error and stops the bake before any component is added.
                if(authoring.PenguinPrefab == null) {
                    Debug.LogError("[PenguinSpawnerAuthoring] PenguinPrefab is not assigned.", authoring);
                    return;
                }

                // The spawner entity needs no transform; only the prefab reference is baked with
                // Dynamic usage.
                var entity = GetEntity(TransformUsageFlags.None);

                // Seed 0 is mapped to 1u and every other value is kept, because
                // Unity.Mathematics.Random does not accept a zero seed.
                AddComponent(entity, new PenguinSpawner {
                    Prefab = GetEntity(authoring.PenguinPrefab, TransformUsageFlags.Dynamic),
                    Count = authoring.Count,
                    AreaSize = authoring.AreaSize,
                    Seed = authoring.Seed == 0 ? 1u : authoring.Seed,
                });
                // These counters start at zero, and TotalPenguins is fixed to Count at bake time.
                AddComponent(entity, new GameplayState {
                    TotalPenguins = authoring.Count,
                    SpawnedPenguins = 0,
                    AlivePenguins = 0,
                    ReachedGoalPenguins = 0,
                    Phase = GameplayPhase.WaitingForSpawn,
                });
                AddComponent(entity, new LevelEntity());
            }
        }
    }
}
