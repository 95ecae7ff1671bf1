/*
 * Runs a whole level by frames: five penguins spawn on a land rectangle, walk to a goal circle,
 * and the gameplay phase goes from waiting to running to finished.
 */
using ProjSun.ECS.Authoring;
using ProjSun.ECS.Components;
using Unity.Mathematics;
using UnityEngine;
using Xunit;

namespace ProjSun.Tests.Ecs
{
    [Collection("Engine")]
    public class FlowTests
    {
        [Fact]
        public void SpawnedPenguinsWalkOverLandIntoTheGoalAndTheLevelFinishes()
        {
            // The land covers x from -10 to 10 and z from -15 to 15, which takes in both the
            // spawner at z = -8 and the goal at z = 8.
            var level = new Level().Land(-10f, -15f, 10f, 15f);
            var spawner = level.Author<GameSpawnerAuthoring>("Spawner", new Vector3(0f, 0f, -8f));
            spawner.PenguinPrefab = Level.Prefab<PenguinAuthoring>("Penguin");
            spawner.TotalCount = 5;
            spawner.SpawnRate = 60f;
            spawner.Width = 4f;
            spawner.Length = 4f;
            level.Author<LevelTargetAuthoring>("Goal", new Vector3(0f, 0f, 8f)).Radius = 4f;
            level.Load();

            Assert.Equal(GameplayPhase.WaitingForSpawn, level.Step(1).Single<GameplayState>().Phase);
            Assert.Equal(GameplayPhase.Running, level.Step(10).Single<GameplayState>().Phase);

            level.Step(600);
            GameplayState state = level.Single<GameplayState>();
            Assert.Equal(5, state.ReachedGoalPenguins);
            Assert.Equal(GameplayPhase.Finished, state.Phase);
            // Penguins that reach the goal are removed.
            Assert.Empty(level.All<PenguinTag>());
        }
    }
}
