/*
 * Bakes an attractor object into an ECS entity that carries its Attractor radius and strength, a
 * circular placement footprint and a LevelEntity marker. In the editor it also keeps an optional
 * child range visual sized to the radius. Awake, Reset, OnValidate and OnEnable all call
 * SyncRangeVisual. SyncRangeVisual first resolves the child reference by name, then sets that
 * child's local position and scale.
 */
using ProjSun.ECS.Components;
using Unity.Entities;
using UnityEngine;

namespace ProjSun.ECS.Authoring {
    [DisallowMultipleComponent]
    public class AttractorAuthoring : MonoBehaviour {
        [Min(0.1f)]
        public float Radius = 15f;
        [Min(0f)]
        public float Strength = 4f;
        [Header("Range Visual")]
        [SerializeField]
        [Min(0.01f)]
        private float _rangeVisualThickness = 0.06f;
        [SerializeField]
        private float _rangeVisualYOffset = 0.03f;
        [SerializeField]
        private Transform _rangeVisual;

        private void Awake() {
            SyncRangeVisual();
        }

        private void Reset() {
            CacheRangeVisual();
            SyncRangeVisual();
        }

        private void OnValidate() {
            SyncRangeVisual();
        }

        private void OnEnable() {
            SyncRangeVisual();
        }

        private void OnDrawGizmos() {
            Gizmos.color = new Color(0.2f, 1f, 0.4f, 0.35f);
            Gizmos.DrawWireSphere(transform.position + Vector3.up * _rangeVisualYOffset, Radius);
        }

        /// <summary>
        /// Only searches when no transform is assigned, so a reference set in the inspector is
        /// kept. Transform.Find with a plain name looks only at direct children.
        /// </summary>
        private void CacheRangeVisual() {
            if (_rangeVisual == null) {
                _rangeVisual = transform.Find("RangeVisual");
            }
        }

        private void SyncRangeVisual() {
            CacheRangeVisual();

            // An object without a "RangeVisual" child is left untouched.
            if (_rangeVisual == null) {
                return;
            }

            // Radius 15 with thickness 0.06 gives a local scale of (30, 0.06, 30), raised by the Y
            // offset.
            var diameter = Radius * 2f;
            _rangeVisual.localPosition = new Vector3(0f, _rangeVisualYOffset, 0f);
            _rangeVisual.localScale = new Vector3(diameter, _rangeVisualThickness, diameter);
        }

        private class Baker : Baker<AttractorAuthoring> {
            public override void Bake(AttractorAuthoring authoring) {
                var entity = GetEntity(TransformUsageFlags.Dynamic);

                AddComponent(entity, new Attractor {
                    Radius = authoring.Radius,
                    Strength = authoring.Strength,
                });
                // The footprint radius comes from a BoxCollider on this object if one exists,
                // otherwise from the 0.75 fallback.
                AddComponent(entity, PlacementFootprintAuthoringUtility.CreateCircularFootprint(authoring, 0.75f));
                AddComponent(entity, new LevelEntity());
            }
        }
    }
}
