/*
 * Tests the game spawner. Penguins appear at SpawnRate per second, with fractional remainders
 * carried between frames, and spawning stops at TotalCount. Spawn positions fall inside the
 * spawner's yawed width × length area. The tutorial state can hold spawning, and the legacy
 * spawner places its count only once. Spawner returns the level and its spawner authoring so a
 * test can adjust the spawner before Load.
 */
using System.Linq;
using ProjSun.ECS.Authoring;
using ProjSun.ECS.Components;
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;
using Xunit;

namespace ProjSun.Tests.Ecs
{
    [Collection("Engine")]
    public class SpawnTests
    {
        private static (Level, GameSpawnerAuthoring) Spawner(float rate, int total, float yaw = 0f, Vector3 at = default)
        {
            var level = new Level();
            var spawner = level.Author<GameSpawnerAuthoring>("Spawner", at, yaw);
            spawner.PenguinPrefab = Level.Prefab<PenguinAuthoring>("Penguin");
            spawner.SpawnRate = rate;
            spawner.TotalCount = total;
            return (level, spawner);
        }

        [Fact]
        public void SpawnsRateTimesDeltaTimeCarryingTheRemainder()
        {
            var (level, _) = Spawner(50f, 100);
            level.Load().Step(1); // the terrain frame: nothing spawns yet

            // Spawning frame k: floor(50 × k/60) in all (0.83 carried over the first frame).
            foreach (int expected in new[] { 0, 1, 2, 3, 4 })
            {
                // 50 per second at 1/60 s gives 0.83 a frame. The running totals 0.83, 1.67, 2.5,
                // 3.33 and 4.17 floor to 0, 1, 2, 3 and 4.
                Assert.Equal(expected, level.Step(1).All<PenguinTag>().Length);
            }
        }

        [Fact]
        public void StopsAtTotalCount()
        {
            var (level, _) = Spawner(600f, 25); // 10 a frame
            // At 10 a frame, the running totals are 10, 20, then 25 capped. The frames after that
            // add none, although five would allow 50.
            level.Load().Step(1 + 5);

            Assert.Equal(25, level.All<PenguinTag>().Length);
            Assert.Equal(25, level.Single<GameSpawner>().NumAlreadySpawned);
        }

        [Fact]
        public void SpawnsInsideTheRotatedArea()
        {
            var (level, spawner) = Spawner(6000f, 30, 90f, new Vector3(10f, 0f, -3f));
            spawner.Width = 6f;
            spawner.Length = 1f;
            // 6000 per second is 100 a frame, so all 30 come in the first spawning frame.
            // Simulation is held so they stay where they spawned.
            level.Load().Tutorial(spawning: true, simulation: false).Step(2);

            Entity[] penguins = level.All<PenguinTag>();
            Assert.Equal(30, penguins.Length);
            float3 right = new float3(0f, 0f, -1f), forward = new float3(1f, 0f, 0f); // yawed 90°
            foreach (var penguin in penguins)
            {
                float3 offset = level.Get<LogicalPosition>(penguin).Value - new float3(10f, 0f, -3f);
                // Width 6 spans ±3 along the yawed right axis and length 1 spans ±0.5 along
                // forward. The 0.0001 slack absorbs rounding.
                Assert.InRange(math.dot(offset, right), -3.0001f, 3.0001f);
                Assert.InRange(math.dot(offset, forward), -0.5001f, 0.5001f);
                Assert.Equal(0f, offset.y, 4);
            }
        }

        [Fact]
        public void TutorialHoldsSpawning()
        {
            var (level, _) = Spawner(600f, 100);
            level.Load().Tutorial(spawning: false, simulation: true).Step(10);
            Assert.Empty(level.All<PenguinTag>());

            // After spawning is allowed on the tutorial singleton, the next frame spawns 10, one
            // frame's worth at 600 per second. Nothing accrued during the held frames.
            level.Set(level.All<TutorialRuntimeState>().Single(), new TutorialRuntimeState { AllowSpawning = true, AllowPenguinSimulation = true });
            Assert.Equal(10, level.Step(1).All<PenguinTag>().Length);
        }

        [Fact]
        public void LegacySpawnerSpawnsCountOnceAndMarksCompletion()
        {
            var level = new Level();
            var spawner = level.Author<PenguinSpawnerAuthoring>("Spawner", Vector3.zero);
            spawner.PenguinPrefab = Level.Prefab<PenguinAuthoring>("Penguin");
            spawner.Count = 7;
            spawner.AreaSize = 5f;
            level.Load().Step(2);

            Assert.Equal(7, level.All<PenguinTag>().Length);
            // One PenguinSpawnCompleted marks the work done, and five more frames add no penguins.
            Assert.Single(level.All<PenguinSpawnCompleted>());
            Assert.Equal(7, level.Step(5).All<PenguinTag>().Length);
        }
    }
}
