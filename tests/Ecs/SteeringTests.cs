/*
 * Tests penguin steering. A penguin heads for the attractor with the largest Strength × (1 −
 * distance/Radius). It ignores an attractor it came within capture distance of until it leaves
 * that attractor's radius. Repulsors push walkers but not penguins in water, and close penguins
 * push each other apart. Each test authors influencers, loads, places penguins and steps frames
 * before reading heading or force components.
 */
using ProjSun.ECS.Authoring;
using ProjSun.ECS.Components;
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;
using Xunit;

namespace ProjSun.Tests.Ecs
{
    [Collection("Engine")]
    public class SteeringTests
    {
        /// <summary>
        /// Authors an attractor at ground level with the given radius and strength.
        /// </summary>
        private static void Bear(Level level, float x, float z, float radius, float strength)
        {
            var bear = level.Author<AttractorAuthoring>("Bear", new Vector3(x, 0f, z));
            (bear.Radius, bear.Strength) = (radius, strength);
        }

        [Fact]
        public void HeadsForTheAttractorWithTheStrongestFalloff()
        {
            var level = new Level().Land(-20f, -20f, 20f, 20f).PenguinPrefab();
            Bear(level, 3f, 0f, 4f, 3f);   // nearer, higher Strength, but 3 × (1 − 3/4) = 0.75
            Bear(level, -6f, 0f, 20f, 2f); // 2 × (1 − 6/20) = 1.4
            Entity penguin = level.Load().Penguin(0f, 0f);

            // From the origin the penguin heads −x, toward the farther bear at −6, whose 1.4 beats
            // the nearer bear's 0.75.
            Level.Near(new float3(-1f, 0f, 0f), level.Step(2).Get<PenguinHeading>(penguin).Direction);
        }

        [Fact]
        public void AnAttractorWithinCaptureDistanceIsIgnoredUntilThePenguinLeavesItsRadius()
        {
            var level = new Level().Land(-20f, -20f, 20f, 20f).PenguinPrefab();
            Bear(level, 0f, 0f, 5f, 4f); // capture distance clamp(0.2 × 5, 0.75, 3) = 1
            Entity penguin = level.Load().Penguin(0.5f, 0f);
            Entity bear = level.All<Attractor>()[0];

            // Starting at 0.5, inside the capture distance of 1, the penguin records the bear as
            // ignored.
            Assert.Equal(bear, level.Step(2).Get<PenguinAttractorMemory>(penguin).IgnoredAttractor);
            level.Set(penguin, new LogicalPosition { Value = new float3(3f, 0f, 0f) }).Step(1);
            Assert.Equal(bear, level.Get<PenguinAttractorMemory>(penguin).IgnoredAttractor);
            // At x 3, still inside radius 5, the bear stays ignored and the heading is +z rather
            // than toward it.
            Level.Near(new float3(0f, 0f, 1f), level.Get<PenguinHeading>(penguin).Direction);

            level.Set(penguin, new LogicalPosition { Value = new float3(6f, 0f, 0f) }).Step(1);
            // At x 6 the penguin is outside radius 5, so the memory is cleared to Entity.Null.
            Assert.Equal(Entity.Null, level.Get<PenguinAttractorMemory>(penguin).IgnoredAttractor);
            level.Set(penguin, new LogicalPosition { Value = new float3(3f, 0f, 0f) }).Step(1);
            // Back at x 3, past the capture distance and no longer ignored, the bear attracts
            // again: heading −x, toward it.
            Level.Near(new float3(-1f, 0f, 0f), level.Get<PenguinHeading>(penguin).Direction);
        }

        [Fact]
        public void RepulsorPushesAwayWithFalloffButNotSwimmers()
        {
            // The land starts at x −2, so the penguin placed at −6 is in water.
            var level = new Level().Land(-2f, -20f, 20f, 20f).PenguinPrefab();
            var orca = level.Author<RepulsorAuthoring>("Orca", Vector3.zero);
            (orca.Radius, orca.Strength) = (10f, 6f);
            level.Load();
            Entity walker = level.Penguin(4f, 0f), swimmer = level.Penguin(-6f, 0f);
            level.Step(2);

            // At distance 4 the walker gets 6 × (1 − 4/10) = 3.6, pointing +x, away from the orca.
            Level.Near(new float3(6f * (1f - 4f / 10f), 0f, 0f), level.Get<PenguinRepulsionForce>(walker).Value);
            Assert.True(level.Get<PenguinState>(swimmer).IsInWater);
            // The swimmer is within radius 10 yet gets no force.
            Level.Near(float3.zero, level.Get<PenguinRepulsionForce>(swimmer).Value);
        }

        [Fact]
        public void ClosePenguinsPushEachOtherApart()
        {
            var level = new Level().Land(-20f, -20f, 20f, 20f).PenguinPrefab().Load();
            Entity a = level.Penguin(3f, 3f), b = level.Penguin(3.4f, 3f);
            // c and d share one position, so their offset gives no direction.
            Entity c = level.Penguin(-3f, -3f), d = level.Penguin(-3f, -3f);
            level.Step(2);

            // 3 × (0.8² − 0.4²) / 0.8² = 2.25, away from the other penguin.
            Level.Near(new float3(-2.25f, 0f, 0f), level.Get<PenguinRepulsionForce>(a).Value);
            Level.Near(new float3(2.25f, 0f, 0f), level.Get<PenguinRepulsionForce>(b).Value);
            // Stacked penguins part too, at full strength and to opposite sides.
            Level.Near(new float3(-3f, 0f, 0f), level.Get<PenguinRepulsionForce>(c).Value);
            Level.Near(new float3(3f, 0f, 0f), level.Get<PenguinRepulsionForce>(d).Value);
        }
    }
}
