/*
 * Tests terrain. Penguins off every land piece are in water and drop out of AlivePenguins.
 * Obstacle edges push penguins outward, and the local height comes from the land piece under a
 * penguin. The terrain system logs the pieces and points it built and sets IsTerrainReady.
 */
using ProjSun.ECS.Components;
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;
using Xunit;

namespace ProjSun.Tests.Ecs
{
    [Collection("Engine")]
    public class TerrainTests
    {
        [Fact]
        public void OffLandAPenguinIsInTheWaterAndNoLongerAlive()
        {
            var level = new Level().Land(-5f, -5f, 5f, 5f).PenguinPrefab().Load();
            Entity stays = level.Penguin(0f, 0f), leaves = level.Penguin(3f, 0f);
            // Both penguins start on land and count as alive.
            Assert.Equal(2, level.Step(2).Single<GameplayState>().AlivePenguins);

            // x 9 is past the land's edge at 5, so two frames later that penguin is in water.
            level.Set(leaves, new LogicalPosition { Value = new float3(9f, 0f, 0f) }).Step(2);
            Assert.True(level.Get<PenguinState>(leaves).IsInWater);
            Assert.False(level.Get<PenguinState>(stays).IsInWater);
            Assert.Equal(1, level.Single<GameplayState>().AlivePenguins);
        }

        [Fact]
        public void AnObstacleEdgePushesPenguinsOut()
        {
            var level = new Level().Land(-10f, -10f, 10f, 10f)
                .Terrain("Rock", true, 0f, new Vector2(2f, 2f), new Vector2(4f, 2f), new Vector2(4f, 4f), new Vector2(2f, 4f))
                .PenguinPrefab().Load();
            Entity outside = level.Penguin(1.5f, 3f), inside = level.Penguin(2.2f, 3f), deep = level.Penguin(3f, 3f);
            level.Step(1);

            // 20 × (0.8² − d²) / 0.8² away from the edge x = 2, toward −x on both sides.
            Level.Near(new float3(-12.1875f, 0f, 0f), level.Get<TerrainRepulsionForce>(outside).Value);
            Level.Near(new float3(-18.75f, 0f, 0f), level.Get<TerrainRepulsionForce>(inside).Value);
            // Deeper than the radius (1 from every edge; x = 2 is found first): 20 × (1 − 0.8²) / 0.8², still out.
            Level.Near(new float3(-11.25f, 0f, 0f), level.Get<TerrainRepulsionForce>(deep).Value);
        }

        [Fact]
        public void TheHeightUnderAPenguinIsItsLandPiecesHeightOffset()
        {
            var level = new Level().Land(-10f, -10f, 0f, 10f, 0.5f).Land(0f, -10f, 10f, 10f, 1.5f).PenguinPrefab().Load();
            Entity west = level.Penguin(-5f, 0f), east = level.Penguin(5f, 0f);
            level.Step(1);

            // The west penguin stands on the 0.5 piece and the east one on the 1.5 piece. Their
            // shared edge at x 0 is not tested.
            Assert.Equal(0.5f, level.Get<LocalTerrainHeight>(west).Value);
            Assert.Equal(1.5f, level.Get<LocalTerrainHeight>(east).Value);
        }

        [Fact]
        public void LogsThePiecesAndPointsItBuilt()
        {
            var level = new Level().Land(-10f, -10f, 10f, 10f)
                .Terrain("Rock", true, 0f, new Vector2(2f, 2f), new Vector2(4f, 2f), new Vector2(3f, 4f))
                .Load();

            // Captures what is logged during the first frame, which builds the terrain.
            string output = Level.Output(() => level.Step(1));

            // The land rectangle's 4 points plus the triangular rock's 3 make 7.
            Assert.Contains("[TerrainSystem] Initialized with 2 terrain piece(s), 7 total points.", output);
            Assert.True(level.Single<LevelLoadState>().IsTerrainReady);
        }
    }
}
