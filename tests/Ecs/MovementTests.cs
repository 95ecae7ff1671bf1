/*
 * Checks penguin movement in a loaded ECS level: a slide forcing the direction and scaling the
 * speed, the tutorial state freezing the simulation, and the rendered transform sitting at the
 * land height. Each test authors a level with the Level helper, loads it, places penguins, steps
 * frames and reads components back.
 */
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
    public class MovementTests
    {
        [Fact]
        public void OnASlideAPenguinMovesAlongItAtSpeedMulTimesItsSpeed()
        {
            var level = new Level().PenguinPrefab();
            var slide = level.Author<SlideAuthoring>("Slide", Vector3.zero, 90f); // forward +x
            (slide.Radius, slide.Length, slide.SpeedMul) = (2f, 10f, 3f);
            Entity penguin = level.Load().Penguin(2f, 0.5f, speed: 2f);
            level.Step(3); // two moving frames

            Assert.True(level.Em.IsComponentEnabled<OnSlide>(penguin));
            Level.Near(new float3(1f, 0f, 0f), level.Get<OnSlide>(penguin).ForcedDirection);
            // Expected x is the start 2 plus two frames of speed 2 × SpeedMul 3 at 1/60 s each: 2
            // + 0.2 = 2.2. z stays at 0.5 because the forced motion is along +x only.
            Level.Near(new float3(2f + 2 * 3f * 2f / 60f, 0f, 0.5f), level.Get<LogicalPosition>(penguin).Value);

            // At z 5 the penguin lies farther than the slide radius of 2 from the +x axis, so one
            // frame later OnSlide is disabled.
            level.Set(penguin, new LogicalPosition { Value = new float3(2f, 0f, 5f) }).Step(1);
            Assert.False(level.Em.IsComponentEnabled<OnSlide>(penguin));
        }

        [Fact]
        public void TutorialHoldsTheSimulation()
        {
            var level = new Level().Land(-10f, -10f, 10f, 10f).PenguinPrefab().Load().Tutorial(spawning: true, simulation: false);
            Entity penguin = level.Penguin(1f, 2f, speed: 2f);

            // Ten frames with simulation disallowed leave the penguin where it was placed, despite
            // its speed of 2.
            Level.Near(new float3(1f, 0f, 2f), level.Step(10).Get<LogicalPosition>(penguin).Value);
        }

        [Fact]
        public void TheWaddlePlacesThePenguinAtItsPositionOnTheTerrain()
        {
            var level = new Level().Land(-10f, -10f, 10f, 10f, 1.5f).PenguinPrefab().Load();
            Entity penguin = level.Penguin(3f, 4f);

            // x and z follow the logical position, and y takes the land piece's 1.5 height.
            Level.Near(new float3(3f, 1.5f, 4f), level.Step(2).Get<LocalToWorld>(penguin).Position);
        }
    }
}
