/*
 * Bakes the penguin prefab with its full set of per-penguin components, mostly at default values.
 * MoveSpeed is taken from the inspector, the heading starts at +Z, the penguin starts out of the
 * water, the ignored attractor starts as Entity.Null, and OnSlide is present but disabled.
 */
using ProjSun.ECS.Components;
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

namespace ProjSun.ECS.Authoring {
    public class PenguinAuthoring : MonoBehaviour {
        [Tooltip("Default speed, overwritten by the spawner on instantiate.")]
        public float MoveSpeed = 2f;

        private class PenguinBaker : Baker<PenguinAuthoring> {
            public override void Bake(PenguinAuthoring authoring) {
                var entity = GetEntity(TransformUsageFlags.Dynamic);

                AddComponent(entity, new PenguinTag());
                AddComponent(entity, new PenguinAnimation());
                AddComponent(entity, new LogicalDirection());
                AddComponent(entity, new PenguinAttractorMemory {
                    IgnoredAttractor = Entity.Null,
                });

                AddComponent(entity, new PenguinScale());
                AddComponent(entity, new PenguinRandom());
                AddComponent(entity, new LogicalPosition());
                AddComponent(entity, new LocalTerrainHeight());
                AddComponent(entity, new PenguinRepulsionForce());
                AddComponent(entity, new TerrainRepulsionForce());
                AddComponent(entity, new MoveSpeed {
                    Value = authoring.MoveSpeed
                });
                // The initial heading is world +Z, a unit vector.
                AddComponent(entity, new PenguinHeading {
                    Direction = new float3(0, 0, 1),
                });

                AddComponent(entity, new PenguinState {
                    IsInWater = false
                });

                // Adding OnSlide and then disabling it keeps the component on every penguin.
                // Toggling the enabled state later therefore never changes the entity's archetype.
                AddComponent(entity, new OnSlide());
                SetComponentEnabled<OnSlide>(entity, false);
                AddComponent(entity, new LevelEntity());
            }
        }
    }
}
