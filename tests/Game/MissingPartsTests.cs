using System.Reflection;
using System.Text.RegularExpressions;
using DefaultNamespace;
using ProjSun.ECS.Authoring;
using ProjSun.ECS.Components;
using ProjSun.Scene;
using ProjSun.Tests.Ecs;
using UI;
using Unity.Entities;
using Unity.Scenes;
using UnityEngine;
using Xunit;

namespace ProjSun.Tests.Game
{
    // Error paths that the example's scenes never reach (they always hold these parts): scenes built here, in-process.
    [Collection("Engine")]
    public class MissingPartsTests
    {
        [Fact]
        public void MenuAndBackButtonsLogAnErrorWithoutASceneTransitionManager()
        {
            Player.Reset();
            string output = Level.Output(() =>
            {
                new GameObject("Menu").AddComponent<MainMenuUI>().StartLevelOne();
                new GameObject("BackToMenu").AddComponent<BackToMenuButton>().GoToMainMenu();
            });

            Assert.Equal(2, Regex.Matches(output, @"\[Error\] SceneTransitionManager.Instance is missing in the scene.").Count);
        }

        [Fact]
        public void AnUnknownSceneLogsItsFailureAndHidesTheLoadingScreen()
        {
            Player.Reset();
            GameObject loading = null;
            Player.AddScene("MainMenu", () =>
            {
                var manager = new GameObject("SceneTransitionManager").AddComponent<SceneTransitionManager>();
                loading = new GameObject("Loading");
                loading.transform.SetParent(manager.transform);
                typeof(SceneTransitionManager).GetField("loadingRoot", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(manager, loading);
            });

            string output = Level.Output(() =>
            {
                Player.Start();
                SceneTransitionManager.Instance.LoadScene("Nowhere");
                Player.Frames(3);
            });

            Assert.Contains("[Error] Failed to load scene 'Nowhere'.", output);
            Assert.False(loading.activeSelf);
            Assert.False(SceneTransitionManager.IsTransitionActive);
        }

        [Fact]
        public void TutorialWithoutAPlacementBridgeLogsItsErrorAndLetsTheLevelRun()
        {
            Player.Reset();
            Player.AddScene("TutorialLevel", () =>
            {
                new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
                new GameObject("Tutorial").AddComponent<TutorialController>();
                var subScene = new GameObject("SubScene").AddComponent<SubScene>();
                GameObject spawner = Player.CreateAsset("Spawner");
                spawner.AddComponent<GameSpawnerAuthoring>().PenguinPrefab = Player.CreateAsset("Penguin");
                GameObject goal = Player.CreateAsset("Goal");
                goal.AddComponent<LevelTargetAuthoring>();
                subScene.SceneContent.AddRange(new[] { spawner, goal });
            });

            string output = Level.Output(() =>
            {
                Player.Start();
                Player.Frames(2);
            });

            Assert.Contains("[Error] [TutorialController] PlacementInputBridge was not found.", output);
            EntityManager entityManager = World.DefaultGameObjectInjectionWorld.EntityManager;
            using EntityQuery query = entityManager.CreateEntityQuery(typeof(TutorialRuntimeState));
            TutorialRuntimeState state = query.GetSingleton<TutorialRuntimeState>();
            Assert.True(state.AllowSpawning && state.AllowPenguinSimulation);
        }
    }
}
