/*
 * Bakes one entity that holds the prefab entity references for the three placeable kinds
 * (attractor, repulsor, slide). It also holds the attractor strength step, an attractor counter
 * starting at zero, an empty PlacementRequest buffer and a LevelEntity marker.
 */
using ProjSun.ECS.Components;
using Unity.Entities;
using UnityEngine;

namespace ProjSun.ECS.Authoring {
    [DisallowMultipleComponent]
    public class PlacementPrefabsAuthoring : MonoBehaviour {
        [Tooltip("Prefab with AttractorAuthoring.")]
        public GameObject AttractorPrefab;

        [Tooltip("Prefab with RepulsorAuthoring.")]
        public GameObject RepulsorPrefab;

        [Tooltip("Prefab with SlideAuthoring.")]
        public GameObject SlidePrefab;

        [Tooltip("How much each newly placed attractor's Strength grows compared to the previous one. Final strength = prefab base Strength + (placements so far) * this value.")]
        [Min(0f)]
        public float AttractorStrengthStep = 1f;

        private class Baker : Baker<PlacementPrefabsAuthoring> {
            public override void Bake(PlacementPrefabsAuthoring authoring) {
                var entity = GetEntity(TransformUsageFlags.None);

                // An unassigned prefab is stored as Entity.Null instead of being passed to
                // GetEntity, so readers of these fields see Entity.Null for a missing prefab.
                AddComponent(entity, new PlacementPrefabs {
                    AttractorPrefab = authoring.AttractorPrefab != null
                        ? GetEntity(authoring.AttractorPrefab, TransformUsageFlags.Dynamic) : Entity.Null,
                    RepulsorPrefab = authoring.RepulsorPrefab != null
                        ? GetEntity(authoring.RepulsorPrefab, TransformUsageFlags.Dynamic) : Entity.Null,
                    SlidePrefab = authoring.SlidePrefab != null
                        ? GetEntity(authoring.SlidePrefab, TransformUsageFlags.Dynamic) : Entity.Null,
                    AttractorStrengthStep = authoring.AttractorStrengthStep,
                    AttractorCount = 0,
                });

                // The request buffer starts empty and lives on the same entity as the prefab
                // references.
                AddBuffer<PlacementRequest>(entity);
                AddComponent(entity, new LevelEntity());
            }
        }
    }
}
