/*
 * Builds PlacementFootprint values for the bakers. A circle is sized from the object's BoxCollider
 * or from a fallback radius. A box describes a slide that starts at the object's origin and runs
 * forward. Every extent is floored at 0.05, so no footprint has zero size.
 */
using ProjSun.ECS.Components;
using UnityEngine;

namespace ProjSun.ECS.Authoring {
    internal static class PlacementFootprintAuthoringUtility {
        private const float MinimumRadius = 0.05f;

        public static PlacementFootprint CreateCircularFootprint(Component authoring, float fallbackRadius) {
            return new PlacementFootprint {
                Shape = PlacementFootprintShape.Circle,
                Radius = ComputeCircleRadius(authoring, fallbackRadius),
            };
        }

        /// <summary>
        /// Radius 3 and length 15 give half width 3 and half length 7.5. ForwardOffset 7.5 moves
        /// the box centre forward, so the box spans from the origin to 15 units ahead.
        /// </summary>
        public static PlacementFootprint CreateSlideFootprint(float halfWidth, float length) {
            var resolvedHalfWidth = Mathf.Max(halfWidth, MinimumRadius);
            var resolvedHalfLength = Mathf.Max(length * 0.5f, MinimumRadius);
            return new PlacementFootprint {
                Shape = PlacementFootprintShape.Box,
                HalfWidth = resolvedHalfWidth,
                HalfLength = resolvedHalfLength,
                ForwardOffset = resolvedHalfLength,
            };
        }

        /// <summary>
        /// The radius is half the collider's XZ diagonal in world scale. Size (2, 1, 2) at unit
        /// scale gives sqrt(1 + 1) ≈ 1.41. The collider's centre offset and rotation are not taken
        /// into account.
        /// </summary>
        private static float ComputeCircleRadius(Component authoring, float fallbackRadius) {
            var collider = authoring.GetComponent<BoxCollider>();
            if (collider == null) {
                return Mathf.Max(fallbackRadius, MinimumRadius);
            }

            var size = Vector3.Scale(collider.size, collider.transform.lossyScale);
            // Abs keeps the radius positive under negative scale.
            var halfWidth = Mathf.Abs(size.x) * 0.5f;
            var halfDepth = Mathf.Abs(size.z) * 0.5f;
            return Mathf.Max(Mathf.Sqrt(halfWidth * halfWidth + halfDepth * halfDepth), MinimumRadius);
        }
    }
}
