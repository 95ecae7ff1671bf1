/*
 * Tests the placement pipeline. Requests appended to the PlacementRequest buffer on the single
 * PlacementPrefabs entity become instances of the requested kind's prefab at the requested pose.
 * Overlapping requests are refused, and attractor strength grows with each placement. The
 * footprint overlap routine is also checked directly. The helpers query the loaded world, so
 * requests are added only after Load.
 */
using System.Linq;
using ProjSun.ECS.Authoring;
using ProjSun.ECS.Components;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using UnityEngine;
using Xunit;

namespace ProjSun.Tests.Ecs
{
    [Collection("Engine")]
    public class PlacementTests
    {
        // A level with the three placeable prefabs (attractor Strength 4, AttractorStrengthStep 1.5).
        private static Level Placeable()
        {
            var level = new Level();
            var prefabs = level.Author<PlacementPrefabsAuthoring>("Placement", Vector3.zero);
            prefabs.AttractorPrefab = Level.Prefab<AttractorAuthoring>("Bear");
            prefabs.AttractorPrefab.GetComponent<AttractorAuthoring>().Strength = 4f;
            prefabs.RepulsorPrefab = Level.Prefab<RepulsorAuthoring>("Orca");
            prefabs.SlidePrefab = Level.Prefab<SlideAuthoring>("Slide");
            prefabs.AttractorStrengthStep = 1.5f;
            return level;
        }

        /// <summary>
        /// Single throws unless exactly one entity carries PlacementPrefabs.
        /// </summary>
        private static DynamicBuffer<PlacementRequest> Requests(Level level) =>
            level.Em.GetBuffer<PlacementRequest>(level.All<PlacementPrefabs>().Single());

        /// <summary>
        /// Yaw is in degrees and becomes a rotation about +y. The request's y is always 0.
        /// </summary>
        private static void Request(Level level, InfluencerKind kind, float x, float z, float yaw = 0f) =>
            Requests(level).Add(new PlacementRequest { Kind = kind, Position = new float3(x, 0f, z), Rotation = quaternion.RotateY(math.radians(yaw)) });

        /// <summary>
        /// Returns the LocalTransform positions of every entity with T, in query order.
        /// </summary>
        private static float3[] Positions<T>(Level level) =>
            level.All<T>().Select(e => level.Get<LocalTransform>(e).Position).ToArray();

        [Fact]
        public void ARequestPlacesItsKindsPrefabAtItsPoseAndIsConsumed()
        {
            var level = Placeable().Load();
            Request(level, InfluencerKind.Attractor, 10f, 0f);
            Request(level, InfluencerKind.Repulsor, 0f, 10f, 90f);
            Request(level, InfluencerKind.Slide, -10f, -20f, 45f);
            level.Step(2);

            foreach (var (placed, position, yaw) in new[]
            {
                (level.All<Attractor>().Single(), new float3(10f, 0f, 0f), 0f),
                (level.All<Repulsor>().Single(), new float3(0f, 0f, 10f), 90f),
                (level.All<Slide>().Single(), new float3(-10f, 0f, -20f), 45f),
            })
            {
                LocalTransform transform = level.Get<LocalTransform>(placed);
                Level.Near(position, transform.Position);
                // Rotations are compared exactly, component by component, so the placed entity
                // must carry the requested quaternion unchanged.
                Assert.Equal(quaternion.RotateY(math.radians(yaw)).value, transform.Rotation.value);
            }

            // An empty buffer after two frames shows that every handled request was removed.
            Assert.Equal(0, Requests(level).Length);
        }

        [Fact]
        public void AnOverlappingRequestIsRefused()
        {
            var level = Placeable();
            level.Author<RepulsorAuthoring>("Orca", new Vector3(0f, 0f, 10f));
            level.Load();
            Request(level, InfluencerKind.Attractor, 0f, 10.5f); // on the level's repulsor
            Request(level, InfluencerKind.Attractor, 5f, 0f);
            Request(level, InfluencerKind.Repulsor, 6f, 0f);     // on the attractor just placed (0.75 + 0.75 > 1)
            level.Step(2);

            // Only the second attractor exists. The first fell on the authored repulsor, and the
            // later repulsor overlapped the new attractor, so the authored repulsor is the only
            // one.
            Assert.Equal(new[] { new float3(5f, 0f, 0f) }, Positions<Attractor>(level));
            Assert.Equal(new[] { new float3(0f, 0f, 10f) }, Positions<Repulsor>(level));
        }

        [Fact]
        public void EachPlacedAttractorIsStrongerByTheStep()
        {
            var level = Placeable().Load();
            Request(level, InfluencerKind.Attractor, 0f, 0f);
            Request(level, InfluencerKind.Attractor, 5f, 0f);
            // The first two requests are handled together and the third in a later frame, so the
            // placement count carries across frames.
            level.Step(2);
            Request(level, InfluencerKind.Attractor, 10f, 0f);
            level.Step(1);

            float[] strengths = level.All<Attractor>().OrderBy(e => level.Get<LocalTransform>(e).Position.x)
                .Select(e => level.Get<Attractor>(e).Strength).ToArray();
            // Each new attractor adds 1.5 to the base 4 for every earlier one: 4, 5.5, 7. Sorting
            // by x puts them in placement order.
            Assert.Equal(new[] { 4f, 5.5f, 7f }, strengths);
            // AttractorCount records all three placements.
            Assert.Equal(3, level.Single<PlacementPrefabs>().AttractorCount);
        }

        [Fact]
        public void FootprintsOverlapOnlyWhenTheyCross()
        {
            var circle = new PlacementFootprint { Shape = PlacementFootprintShape.Circle, Radius = 1f };
            // The box is 2 wide and 4 long, and its centre is shifted 2 along its forward axis.
            var box = new PlacementFootprint { Shape = PlacementFootprintShape.Box, HalfWidth = 1f, HalfLength = 2f, ForwardOffset = 2f };
            var square = new PlacementFootprint { Shape = PlacementFootprintShape.Box, HalfWidth = 1f, HalfLength = 1f };
            LocalTransform At(float x, float z, float yaw = 0f) =>
                LocalTransform.FromPositionRotationScale(new float3(x, 0f, z), quaternion.RotateY(math.radians(yaw)), 1f);
            bool Overlaps(PlacementFootprint a, LocalTransform at, PlacementFootprint b, LocalTransform bt) =>
                PlacementOverlapUtility.Overlaps(a, at, b, bt);

            // Radii 1 + 1 = 2, so centres 1.9 apart overlap, while exactly 2 only touches, and
            // touching counts as no overlap.
            Assert.True(Overlaps(circle, At(0f, 0f), circle, At(1.9f, 0f)));
            Assert.False(Overlaps(circle, At(0f, 0f), circle, At(2f, 0f))); // touching
            // The box yawed 90° reaches from x 0 to 4 (forward offset 2) and z −1 to 1.
            Assert.True(Overlaps(circle, At(3.5f, 1.9f), box, At(0f, 0f, 90f)));
            Assert.False(Overlaps(box, At(0f, 0f, 90f), circle, At(3.5f, 2f))); // touching
            // The circle at x −1.5 reaches only to −0.5, short of the box's near end at x 0.
            Assert.False(Overlaps(circle, At(-1.5f, 0f), box, At(0f, 0f, 90f)));
            // A square yawed 45° reaches 1.41 from its centre along x; corner to corner it is apart along one of its own axes.
            Assert.True(Overlaps(square, At(0f, 0f), square, At(2.3f, 0f, 45f)));
            // At 2.3 the yawed square's near point is 2.3 − 1.41 = 0.89, inside the edge at 1. At
            // 2.5 it is 1.09, clear of it.
            Assert.False(Overlaps(square, At(0f, 0f), square, At(2.5f, 0f, 45f)));
            // Projected on x or z alone, these squares still overlap (0.49 to 3.31 against −1 to
            // 1). These cases therefore fail if only the first square's axes are tested.
            Assert.False(Overlaps(square, At(0f, 0f), square, At(1.9f, 1.9f, 45f)));
            Assert.False(Overlaps(square, At(0f, 0f), square, At(1.9f, -1.9f, 45f)));
            Assert.False(Overlaps(square, At(0f, 0f), square, At(2f, 0f))); // touching
        }
    }
}
