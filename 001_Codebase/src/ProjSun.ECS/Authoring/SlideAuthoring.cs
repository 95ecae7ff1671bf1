/*
 * Bakes a slide object into an entity with its radius, length and speed multiplier. It adds a box
 * placement footprint that starts at the origin and extends Length units forward, plus a
 * LevelEntity marker. The gizmo draws that same box and the forward line.
 */
using ProjSun.ECS.Components;
using Unity.Entities;
using UnityEngine;

namespace ProjSun.ECS.Authoring {
    [DisallowMultipleComponent]
    public class SlideAuthoring : MonoBehaviour {
        [Min(0.1f)]
        public float Radius = 3f;

        [Min(0.1f)]
        public float Length = 15f;

        [Min(1f)]
        public float SpeedMul = 3.5f;

        private void OnDrawGizmos() {
            var t = transform;
            var origin = t.position;
            var matrix = Gizmos.matrix;

            // The TRS matrix turns a unit cube into the slide box: 2 × Radius wide, 0.1 high and
            // Length deep, centred half a length ahead and rotated with the object. The previous
            // gizmo matrix is saved first and restored afterwards so later gizmos are drawn
            // unaffected.
            Gizmos.matrix = Matrix4x4.TRS(origin + t.forward * (Length * 0.5f), t.rotation, new Vector3(Radius * 2f, 0.1f, Length));
            Gizmos.color = new Color(0.3f, 0.7f, 1f, 0.35f);
            Gizmos.DrawCube(Vector3.zero, Vector3.one);
            Gizmos.color = new Color(0.3f, 0.7f, 1f, 1f);
            Gizmos.DrawWireCube(Vector3.zero, Vector3.one);
            Gizmos.matrix = matrix;

            Gizmos.color = Color.cyan;
            // The cyan line runs from the slide's start to its far end.
            Gizmos.DrawLine(origin, origin + t.forward * Length);
        }

        private class Baker : Baker<SlideAuthoring> {
            public override void Bake(SlideAuthoring authoring) {
                var entity = GetEntity(TransformUsageFlags.Dynamic);

                AddComponent(entity, new Slide {
                    Radius = authoring.Radius,
                    Length = authoring.Length,
                    SpeedMul = authoring.SpeedMul,
                });
                // Radius becomes the box's half width, matching the 2 × Radius gizmo width.
                AddComponent(entity, PlacementFootprintAuthoringUtility.CreateSlideFootprint(authoring.Radius, authoring.Length));
                AddComponent(entity, new LevelEntity());
            }
        }
    }
}
