/*
 * Bakes a level target entity with its bake-time world position, a radius and a LevelEntity
 * marker.
 */
using ProjSun.ECS.Components;
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

namespace ProjSun.ECS.Authoring {
    public class LevelTargetAuthoring : MonoBehaviour {
        [Min(0.1f)]
        public float Radius = 2.5f;

        private class LevelTargetBaker : Baker<LevelTargetAuthoring> {
            public override void Bake(LevelTargetAuthoring authoring) {
                var entity = GetEntity(TransformUsageFlags.None);

                // A zero or negative radius falls back to 2.5, and the result is then floored at
                // 0.1. For example, -1 becomes 2.5 and 0.05 becomes 0.1.
                var radius = authoring.Radius > 0f
                    ? authoring.Radius
                    : 2.5f;
                AddComponent(entity, new LevelTarget {
                    Position = authoring.transform.position,
                    Radius = math.max(radius, 0.1f),
                });

                AddComponent(entity, new LevelEntity());
            }
        }
    }
}
