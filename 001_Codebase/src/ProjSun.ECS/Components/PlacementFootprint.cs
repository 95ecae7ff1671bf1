/*
 * Defines the footprint a placed object occupies on the ground plane and tests two footprints for
 * overlap. The overlap tests work in 2D: the position's XZ gives the location, and the rotation's
 * forward is flattened to XZ. Circle pairs compare squared distances, a circle and a box use the
 * box point closest to the circle's centre, and two boxes use a separating-axis test on their four
 * axes. Each test shrinks its limit by a small epsilon, so shapes that only touch do not overlap.
 * The resolver reads a stored footprint or derives one from Slide, Attractor or Repulsor data.
 */
using Unity.Mathematics;
using Unity.Transforms;

namespace ProjSun.ECS.Components {
    /// <summary>
    /// Circle footprints use Radius; Box footprints use HalfWidth and HalfLength.
    /// </summary>
    public enum PlacementFootprintShape {
        Circle,
        Box,
    }

    // The ground area a placed influencer occupies; no two placements may overlap.
    public struct PlacementFootprint : Unity.Entities.IComponentData {
        public PlacementFootprintShape Shape;
        public float Radius;
        public float HalfWidth;
        public float HalfLength;
        /// <summary>
        /// ForwardOffset moves the centre along the flattened forward direction for either shape.
        /// Offsets within 0.0001 of zero are ignored.
        /// </summary>
        public float ForwardOffset;
    }

    public static class PlacementOverlapUtility {
        private const float SeparationEpsilon = 0.0001f;

        /// <summary>
        /// Box-versus-circle swaps the arguments so CircleBox always receives the circle first,
        /// which keeps the result symmetric. Any shape pair not handled here falls through to
        /// false.
        /// </summary>
        public static bool Overlaps(in PlacementFootprint aFootprint, in LocalTransform aTransform, in PlacementFootprint bFootprint, in LocalTransform bTransform) {
            switch (aFootprint.Shape) {
                case PlacementFootprintShape.Circle:
                    switch (bFootprint.Shape) {
                        case PlacementFootprintShape.Circle:
                            return CircleCircle(aFootprint, aTransform, bFootprint, bTransform);
                        case PlacementFootprintShape.Box:
                            return CircleBox(aFootprint, aTransform, bFootprint, bTransform);
                    }

                    break;
                case PlacementFootprintShape.Box:
                    switch (bFootprint.Shape) {
                        case PlacementFootprintShape.Circle:
                            return CircleBox(bFootprint, bTransform, aFootprint, aTransform);
                        case PlacementFootprintShape.Box:
                            return BoxBox(aFootprint, aTransform, bFootprint, bTransform);
                    }

                    break;
            }

            return false;
        }

        /// <summary>
        /// Radii 1 and 2 with centres 3 apart give 9 &lt; 8.9999, which is false, so touching
        /// circles pass. At 2.9 apart, 8.41 &lt; 8.9999, so they overlap.
        /// </summary>
        private static bool CircleCircle(in PlacementFootprint aFootprint, in LocalTransform aTransform, in PlacementFootprint bFootprint, in LocalTransform bTransform) {
            var center = GetCenter(aFootprint, aTransform) - GetCenter(bFootprint, bTransform);
            var r = aFootprint.Radius + bFootprint.Radius;
            var rr = math.max(r * r - SeparationEpsilon, 0f);
            return math.lengthsq(center) < rr;
        }

        /// <summary>
        /// The circle's centre is expressed in the box's right and forward axes and clamped to the
        /// box extents to find the closest box point. A centre inside the box clamps to itself,
        /// giving distance zero. Example: half extents 3 × 7.5, local (4, 0) and radius 1.5 give a
        /// gap of 1; 1 &lt; 2.2499, so they overlap.
        /// </summary>
        private static bool CircleBox(in PlacementFootprint circleFootprint, in LocalTransform circleTransform, in PlacementFootprint boxFootprint, in LocalTransform boxTransform) {
            var circleCenter = GetCenter(circleFootprint, circleTransform);
            var box = BuildBox(boxFootprint, boxTransform);
            var delta = circleCenter - box.Center;
            var localX = math.dot(delta, box.Right);
            var localZ = math.dot(delta, box.Forward);
            var clampedX = math.clamp(localX, -box.HalfWidth, box.HalfWidth);
            var clampedZ = math.clamp(localZ, -box.HalfLength, box.HalfLength);
            var closestDelta = new float2(localX - clampedX, localZ - clampedZ);
            // This holds the squared radius less epsilon. For a zero radius it is 0, and 0 < 0 is
            // false, so a zero-radius circle never overlaps, even inside the box.
            var radius = math.max(circleFootprint.Radius * circleFootprint.Radius - SeparationEpsilon, 0f);
            return math.lengthsq(closestDelta) < radius;
        }

        /// <summary>
        /// Two rectangles overlap only if none of the four edge directions (each box's right and
        /// forward) separates them.
        /// </summary>
        private static bool BoxBox(in PlacementFootprint aFootprint, in LocalTransform aTransform, in PlacementFootprint bFootprint, in LocalTransform bTransform) {
            var a = BuildBox(aFootprint, aTransform);
            var b = BuildBox(bFootprint, bTransform);
            var delta = b.Center - a.Center;
            return !IsSeparated(delta, a.Right, a, b)
                && !IsSeparated(delta, a.Forward, a, b)
                && !IsSeparated(delta, b.Right, a, b)
                && !IsSeparated(delta, b.Forward, a, b);
        }

        /// <summary>
        /// The centre distance along the axis is compared with the sum of both boxes' projected
        /// half extents. Using &gt;= with epsilon counts exact contact as separated. The axes are
        /// unit vectors because they come from a normalised forward.
        /// </summary>
        private static bool IsSeparated(float2 delta, float2 axis, in OrientedBox a, in OrientedBox b) {
            var distance = math.abs(math.dot(delta, axis));
            var radiusA = Project(a, axis);
            var radiusB = Project(b, axis);
            return distance >= radiusA + radiusB - SeparationEpsilon;
        }

        /// <summary>
        /// Gives the box's half extent along the axis. Along its own Right, this is HalfWidth × 1 +
        /// HalfLength × 0 = HalfWidth.
        /// </summary>
        private static float Project(in OrientedBox box, float2 axis) {
            return box.HalfWidth * math.abs(math.dot(box.Right, axis))
                + box.HalfLength * math.abs(math.dot(box.Forward, axis));
        }

        /// <summary>
        /// In (x, z) terms, Right = (f.z, -f.x). Forward (0, 1), which is +Z, gives right (1, 0),
        /// which is +X.
        /// </summary>
        private static OrientedBox BuildBox(in PlacementFootprint footprint, in LocalTransform transform) {
            var forward = GetForward(transform.Rotation);
            return new OrientedBox {
                Center = GetCenter(footprint, transform, forward),
                Forward = forward,
                Right = new float2(forward.y, -forward.x),
                HalfWidth = footprint.HalfWidth,
                HalfLength = footprint.HalfLength,
            };
        }

        private static float2 GetCenter(in PlacementFootprint footprint, in LocalTransform transform) {
            var forward = GetForward(transform.Rotation);
            return GetCenter(footprint, transform, forward);
        }

        /// <summary>
        /// A slide footprint at the origin facing +Z with ForwardOffset 7.5 has its centre at (0,
        /// 7.5).
        /// </summary>
        private static float2 GetCenter(in PlacementFootprint footprint, in LocalTransform transform, float2 forward) {
            var xz = transform.Position.xz;
            if (math.abs(footprint.ForwardOffset) > SeparationEpsilon) {
                xz += forward * footprint.ForwardOffset;
            }

            return xz;
        }

        /// <summary>
        /// Rotates +Z by the rotation and drops Y. If the result points straight up or down, the
        /// flattened vector is zero and the fallback (0, 1) is used.
        /// </summary>
        private static float2 GetForward(quaternion rotation) {
            var forward3 = math.mul(rotation, new float3(0f, 0f, 1f));
            return math.normalizesafe(new float2(forward3.x, forward3.z), new float2(0f, 1f));
        }

        /// <summary>
        /// A rectangle in the XZ plane. Forward and Right are perpendicular unit vectors, and the
        /// half extents lie along them.
        /// </summary>
        private struct OrientedBox {
            public float2 Center;
            public float2 Forward;
            public float2 Right;
            public float HalfWidth;
            public float HalfLength;
        }
    }

    public static class PlacementFootprintResolver {
        private const float MinimumCircleRadius = 0.75f;
        private const float MinimumExtent = 0.05f;

        /// <summary>
        /// The checks run in order: a null or non-existent entity fails, a stored
        /// PlacementFootprint is returned as is, a Slide gets the same forward-offset box the slide
        /// baker builds, and an Attractor or Repulsor gets a 0.75 circle. Any other entity fails
        /// with a default footprint.
        /// </summary>
        public static bool TryResolve(Unity.Entities.EntityManager entityManager, Unity.Entities.Entity entity, out PlacementFootprint footprint) {
            if (entity == Unity.Entities.Entity.Null || !entityManager.Exists(entity)) {
                footprint = default;
                return false;
            }

            if (entityManager.HasComponent<PlacementFootprint>(entity)) {
                footprint = entityManager.GetComponentData<PlacementFootprint>(entity);
                return true;
            }

            if (entityManager.HasComponent<Slide>(entity)) {
                var slide = entityManager.GetComponentData<Slide>(entity);
                // Slide radius 3 and length 15 give half extents 3 × 7.5 with offset 7.5; zero
                // values are floored at 0.05.
                var halfWidth = math.max(slide.Radius, MinimumExtent);
                var halfLength = math.max(slide.Length * 0.5f, MinimumExtent);
                footprint = new PlacementFootprint {
                    Shape = PlacementFootprintShape.Box,
                    HalfWidth = halfWidth,
                    HalfLength = halfLength,
                    ForwardOffset = halfLength,
                };
                return true;
            }

            if (entityManager.HasComponent<Attractor>(entity) || entityManager.HasComponent<Repulsor>(entity)) {
                footprint = new PlacementFootprint {
                    Shape = PlacementFootprintShape.Circle,
                    Radius = MinimumCircleRadius,
                };
                return true;
            }

            footprint = default;
            return false;
        }
    }
}
