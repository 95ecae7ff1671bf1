/*
 * Each test resets the shared static Player, then registers scene builders with AddScene, starts
 * the player and advances frames. It then checks the logged output captured by Level.Output or the
 * resulting scene state. The cases are menu buttons with no SceneTransitionManager, loading an
 * unregistered scene, a tutorial with no PlacementInputBridge, a goal menu with a next-level
 * override, and a destroyed LevelLoadCoordinator.
 */
using System.Reflection;
using System.Text.RegularExpressions;
using DefaultNamespace;
using ProjSun.ECS.Authoring;
using ProjSun.ECS.Components;
using ProjSun.Scene;
using ProjSun.Tests.Ecs;
using ProjSun.UI;
using UI;
using Unity.Entities;
using Unity.Scenes;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace ProjSun.Tests.Game
{
    // Paths that the example's scenes never reach (they always hold these parts, and no scene its own goal menu or an
    // override, nor does anything destroy the coordinator): scenes built here, in-process.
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

            // Each of the two buttons logs the error once.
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
                // loadingRoot is non-public, so reflection points it at the child object that the
                // test checks afterwards.
                typeof(SceneTransitionManager).GetField("loadingRoot", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(manager, loading);
            });

            string output = Level.Output(() =>
            {
                Player.Start();
                // No scene named Nowhere was registered with AddScene.
                SceneTransitionManager.Instance.LoadScene("Nowhere");
                Player.Frames(3);
            });

            Assert.Contains("[Error] Failed to load scene 'Nowhere'.", output);
            // After the failure the loading object is hidden again and no transition is left
            // marked active.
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
                // The scene has a camera, a TutorialController and a SubScene with a spawner and a
                // goal, but no PlacementInputBridge.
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
            // Reads the tutorial state from the default world, where the scene's entities were
            // baked.
            EntityManager entityManager = World.DefaultGameObjectInjectionWorld.EntityManager;
            using EntityQuery query = entityManager.CreateEntityQuery(typeof(TutorialRuntimeState));
            TutorialRuntimeState state = query.GetSingleton<TutorialRuntimeState>();
            // Despite the error, spawning and simulation both end up allowed.
            Assert.True(state.AllowSpawning && state.AllowPenguinSimulation);
        }

        [Fact]
        public void ASceneGoalMenuLoadsItsOverrideAndAPersistentOneTakesOverWhenItGoes()
        {
            Player.Reset();
            Button nextLevel = null;
            Player.AddScene("Level_1", () =>
            {
                var menu = new GameObject("GoalMenu").AddComponent<GoalReachedMenuController>();
                // The override field is non-public, so reflection sets the menu to load Level_3
                // rather than Level_2, which is also registered.
                typeof(GoalReachedMenuController).GetField("NextLeveloverride", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(menu, "Level_3");
                nextLevel = new GameObject("NextLevel").AddComponent<Button>();
                nextLevel.transform.SetParent(new GameObject("GoalReached").transform);
            });
            Player.AddScene("Level_2", () => { });
            GameObject goalReached = null;
            // Keeps a handle on Level_3's own GoalReached object so its visibility can be checked
            // after the load.
            Player.AddScene("Level_3", () => goalReached = new GameObject("GoalReached"));

            Player.Start();
            Player.Frames(1);
            nextLevel.onClick.Invoke(); // no SceneTransitionManager: the menu loads the scene itself
            Player.Frames(1);

            // The override wins: Level_3 is active, not Level_2.
            Assert.Equal("Level_3", SceneManager.GetActiveScene().name);
            Assert.False(goalReached.activeSelf); // hidden by the persistent controller until a penguin arrives
        }

        [Fact]
        public void ADestroyedLevelLoadCoordinatorIsReplacedAndTheNextLevelGetsReady()
        {
            Player.Reset();
            Player.AddScene("Level_1", () => { });
            Player.Start();

            // Unity runs Object.Destroy at the end of the frame, so one frame passes before the
            // reload starts.
            Object.Destroy(Object.FindFirstObjectByType<LevelLoadCoordinator>().gameObject);
            Player.Frames(1);
            SceneManager.LoadScene("Level_1");
            Player.Frames(5);

            // Readiness after the reload shows that a new coordinator took over.
            Assert.True(LevelLoadCoordinator.IsCurrentSceneReady);
        }
    }
}
