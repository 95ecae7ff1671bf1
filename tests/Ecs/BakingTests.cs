/*
 * Bakes each kind of authoring object through the Level helper and checks the ECS data that comes
 * out. Each baking test builds a fresh Level, sets fields on authoring components, calls Load to
 * bake them into the default world, and then reads entities back with All, Get and Single. The
 * last test bakes nothing: it activates a plain GameObject to check what a live authoring
 * component does to its child.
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
    /// <summary>
    /// Shares the Engine collection with the other engine tests, so xUnit runs them one after
    /// another against the same static world.
    /// </summary>
    [Collection("Engine")]
    public class BakingTests
    {
        /// <summary>
        /// True only when the entity carries both the Prefab tag and T. This checks that a baked
        /// reference points at a prefab entity of the right kind, not at a live instance.
        /// </summary>
        private static bool IsPrefab<T>(Level level, Entity entity) =>
            level.Em.HasComponent<Prefab>(entity) && level.Em.HasComponent<T>(entity);

        [Fact]
        public void GameSpawnerBakesItsSettingsTransformAndGameplayState()
        {
            var level = new Level();
            // A yaw of 90 degrees turns +z to +x, which is why the baked Forward is expected to be
            // (1, 0, 0). The position (1, 2, 3) is expected back as CenterPos.
            var authoring = level.Author<GameSpawnerAuthoring>("Spawner", new Vector3(1f, 2f, 3f), 90f);
            authoring.PenguinPrefab = Level.Prefab<PenguinAuthoring>("Penguin");
            (authoring.TotalCount, authoring.SpawnRate, authoring.Width, authoring.Length) = (40, 25f, 6f, 3f);
            level.Load();

            Entity entity = level.All<GameSpawner>().Single();
            GameSpawner spawner = level.Get<GameSpawner>(entity);
            Assert.True(IsPrefab<PenguinTag>(level, spawner.Prefab));
            // The two spawn counters, NumAlreadySpawned and LeftOverSpawns, are expected to start
            // at zero; the other four values come straight from the authoring fields.
            Assert.Equal((40, 25f, 6f, 3f, 0, 0f), (spawner.TotalCount, spawner.SpawnRate, spawner.Width, spawner.Length, spawner.NumAlreadySpawned, spawner.LeftOverSpawns));
            Level.Near(new float3(1f, 0f, 0f), spawner.Forward);
            Level.Near(new float3(1f, 2f, 3f), spawner.CenterPos);
            // GameplayState sits on the spawner's own entity, and its TotalPenguins is taken from
            // TotalCount.
            Assert.Equal(new GameplayState { TotalPenguins = 40, Phase = GameplayPhase.WaitingForSpawn }, level.Get<GameplayState>(entity));
            Assert.True(level.Em.HasComponent<LevelEntity>(entity));
        }

        [Fact]
        public void GameSpawnerWithoutPrefabLogsAndBakesNothing()
        {
            var level = new Level();
            level.Author<GameSpawnerAuthoring>("Spawner", Vector3.zero);

            // Level.Output swaps Console.Out for the duration of Load, so the baker's error text
            // can be matched. Without a prefab, neither the spawner nor the gameplay state is
            // baked.
            Assert.Contains("[Error] [GameSpawnerAuthoring] PenguinPrefab is not assigned.", Level.Output(() => level.Load()));
            Assert.Empty(level.All<GameSpawner>());
            Assert.Empty(level.All<GameplayState>());
        }

        [Fact]
        public void PenguinBakesItsComponentsWithOnSlideDisabled()
        {
            var level = new Level();
            level.Author<PenguinAuthoring>("Penguin", Vector3.zero).MoveSpeed = 3.5f;
            Entity penguin = level.Load().All<PenguinTag>().Single();

            bool Has<T>() => level.Em.HasComponent<T>(penguin);
            // The penguin's full component set must be present after baking, LocalTransform
            // included.
            Assert.True(Has<PenguinAnimation>() && Has<LogicalDirection>() && Has<PenguinScale>() && Has<PenguinRandom>() && Has<LogicalPosition>()
                && Has<LocalTerrainHeight>() && Has<PenguinRepulsionForce>() && Has<TerrainRepulsionForce>() && Has<LevelEntity>() && Has<LocalTransform>());
            Assert.Equal(3.5f, level.Get<MoveSpeed>(penguin).Value);
            Assert.Equal(new float3(0f, 0f, 1f), level.Get<PenguinHeading>(penguin).Direction);
            Assert.Equal(Entity.Null, level.Get<PenguinAttractorMemory>(penguin).IgnoredAttractor);
            Assert.False(level.Get<PenguinState>(penguin).IsInWater);
            // OnSlide is baked in but disabled. Systems can then switch it on and off as an
            // enableable component, with no structural change.
            Assert.True(level.Em.HasComponent<OnSlide>(penguin));
            Assert.False(level.Em.IsComponentEnabled<OnSlide>(penguin));
        }

        [Fact]
        public void LevelTargetBakesItsPositionAndRadius()
        {
            var level = new Level();
            level.Author<LevelTargetAuthoring>("Goal", new Vector3(4f, 0f, 9f)).Radius = 3f;
            // A radius of 0 is expected to bake as 2.5, not 0.
            level.Author<LevelTargetAuthoring>("Unset", new Vector3(0f, 0f, -9f)).Radius = 0f;
            level.Load();

            // Sorting by z fixes the order for the comparison, so the target at z = -9 comes
            // first.
            var targets = level.All<LevelTarget>().Select(level.Get<LevelTarget>).OrderBy(t => t.Position.z).ToArray();
            Assert.Equal(new[] { (new float3(0f, 0f, -9f), 2.5f), (new float3(4f, 0f, 9f), 3f) }, targets.Select(t => (t.Position, t.Radius)));
        }

        [Fact]
        public void InfluencersBakeTheirValuesAndFootprints()
        {
            var level = new Level();
            var bear = level.Author<AttractorAuthoring>("Bear", new Vector3(1f, 0f, 2f));
            (bear.Radius, bear.Strength) = (6f, 3f);
            var orca = level.Author<RepulsorAuthoring>("Orca", new Vector3(3f, 0f, 4f));
            (orca.Radius, orca.Strength) = (8f, 5f);
            // The box is 3 by 4, so half of it is 1.5 by 2, and √(1.5² + 2²) = 2.5 is the
            // repulsor's expected circle radius. The attractor has no collider and gets 0.75.
            orca.gameObject.AddComponent<BoxCollider>().size = new Vector3(3f, 1f, 4f); // footprint radius √(1.5² + 2²)
            var slide = level.Author<SlideAuthoring>("Slide", new Vector3(5f, 0f, 6f));
            (slide.Radius, slide.Length, slide.SpeedMul) = (2f, 10f, 3f);
            level.Load();

            Entity a = level.All<Attractor>().Single(), r = level.All<Repulsor>().Single(), s = level.All<Slide>().Single();
            Assert.Equal(new Attractor { Radius = 6f, Strength = 3f }, level.Get<Attractor>(a));
            Assert.Equal(new PlacementFootprint { Shape = PlacementFootprintShape.Circle, Radius = 0.75f }, level.Get<PlacementFootprint>(a));
            Assert.Equal(new Repulsor { Radius = 8f, Strength = 5f }, level.Get<Repulsor>(r));
            Assert.Equal(new PlacementFootprint { Shape = PlacementFootprintShape.Circle, Radius = 2.5f }, level.Get<PlacementFootprint>(r));
            Assert.Equal(new Slide { Radius = 2f, Length = 10f, SpeedMul = 3f }, level.Get<Slide>(s));
            // With Radius 2 and Length 10, the slide's footprint is a box 2 to each side and 5 to
            // front and back, pushed forward by 5. That puts it ahead of the slide's position,
            // which stays at (5, 0, 6).
            Assert.Equal(new PlacementFootprint { Shape = PlacementFootprintShape.Box, HalfWidth = 2f, HalfLength = 5f, ForwardOffset = 5f }, level.Get<PlacementFootprint>(s));
            Assert.Equal(new float3(5f, 0f, 6f), level.Get<LocalTransform>(s).Position);
            Assert.All(new[] { a, r, s }, e => Assert.True(level.Em.HasComponent<LevelEntity>(e)));
        }

        [Fact]
        public void PlacementPrefabsBakesTaggedPrefabsAndAnEmptyRequestBuffer()
        {
            var level = new Level();
            var authoring = level.Author<PlacementPrefabsAuthoring>("Placement", Vector3.zero);
            authoring.AttractorPrefab = Level.Prefab<AttractorAuthoring>("Bear");
            authoring.RepulsorPrefab = Level.Prefab<RepulsorAuthoring>("Orca");
            authoring.AttractorStrengthStep = 2f;
            Entity entity = level.Load().All<PlacementPrefabs>().Single();

            PlacementPrefabs prefabs = level.Get<PlacementPrefabs>(entity);
            Assert.True(IsPrefab<Attractor>(level, prefabs.AttractorPrefab));
            Assert.True(IsPrefab<Repulsor>(level, prefabs.RepulsorPrefab));
            // No slide prefab was assigned, so SlidePrefab is Entity.Null. AttractorCount starts
            // at 0.
            Assert.Equal((Entity.Null, 2f, 0), (prefabs.SlidePrefab, prefabs.AttractorStrengthStep, prefabs.AttractorCount));
            Assert.Equal(0, level.Em.GetBuffer<PlacementRequest>(entity).Length);
        }

        [Fact]
        public void PenguinSpawnerBakesItsSettingsWithANonZeroSeed()
        {
            var level = new Level();
            var authoring = level.Author<PenguinSpawnerAuthoring>("Spawner", Vector3.zero);
            authoring.PenguinPrefab = Level.Prefab<PenguinAuthoring>("Penguin");
            (authoring.Count, authoring.AreaSize, authoring.Seed) = (7, 5f, 0u);
            Entity entity = level.Load().All<PenguinSpawner>().Single();

            PenguinSpawner spawner = level.Get<PenguinSpawner>(entity);
            Assert.True(IsPrefab<PenguinTag>(level, spawner.Prefab));
            Assert.Equal((7, 5f, 1u), (spawner.Count, spawner.AreaSize, spawner.Seed));
            // This spawner also gets a GameplayState, with its total taken from Count.
            Assert.Equal(new GameplayState { TotalPenguins = 7, Phase = GameplayPhase.WaitingForSpawn }, level.Get<GameplayState>(entity));
        }

        [Fact]
        public void ALiveInfluencerSizesItsRangeVisualToItsRadius()
        {
            // The Level is created only for its constructor, which resets the player and binds the
            // default world.
            new Level();
            Vector3 Scale<T>(System.Action<T> configure) where T : Component
            {
                var go = new GameObject(typeof(T).Name);
                var visual = new GameObject("RangeVisual");
                visual.transform.SetParent(go.transform, false);
                // The component is added and configured while the object is inactive, and the
                // object is activated only afterwards. That way the component reacts with Radius
                // already set.
                go.SetActive(false);
                configure(go.AddComponent<T>());
                go.SetActive(true);
                return visual.transform.localScale;
            }

            // The range visual spans the diameter on x and z and keeps a flat 0.06 on y: a radius
            // of 4 gives 8, and 2.5 gives 5.
            Assert.Equal(new Vector3(8f, 0.06f, 8f), Scale<AttractorAuthoring>(bear => bear.Radius = 4f));
            Assert.Equal(new Vector3(5f, 0.06f, 5f), Scale<RepulsorAuthoring>(orca => orca.Radius = 2.5f));
        }
    }
}
