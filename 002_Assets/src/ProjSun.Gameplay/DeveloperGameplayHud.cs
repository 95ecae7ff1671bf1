/*
 * Creates one persistent on-screen debug panel after the first scene loads and fills it with
 * counts read from the GameplayState singleton in the default ECS world. Update toggles visibility
 * with F3 and rebuilds the text every frame, even while the panel is hidden. OnGUI only draws the
 * cached string. The GUI styles are built lazily on the first visible OnGUI call and are shared
 * statically by every instance.
 */
using System;
using System.Text;
using ProjSun.ECS.Components;
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.InputSystem;
using Object = UnityEngine.Object;

namespace ProjSun.Gameplay
{
    [DisallowMultipleComponent]
    public sealed class DeveloperGameplayHud : MonoBehaviour
    {
        private const string BootstrapObjectName = "__DeveloperGameplayHud";

        /// <summary>
        /// Built together by EnsureStyles, which runs inside OnGUI where GUI.skin is read; a
        /// non-null _panelStyle means all three exist.
        /// </summary>
        private static GUIStyle _panelStyle;
        private static GUIStyle _titleStyle;
        private static GUIStyle _bodyStyle;

        /// <summary>
        /// Reused by every refresh and cleared before each rebuild, so only the final string is new
        /// each frame.
        /// </summary>
        private readonly StringBuilder _text = new StringBuilder(256);
        private bool _visible;
        /// <summary>
        /// Shown until a refresh finds a created default world; it is also reset to this text
        /// whenever the world disappears.
        /// </summary>
        private string _body = "ECS world not ready.";

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        private static void Bootstrap()
        {
            // Skips bootstrapping when any HUD already exists, for example one placed in the
            // scene, so at most one is added this way.
            if (FindFirstObjectByType<DeveloperGameplayHud>() != null)
                return;

            var bootstrapObject = new GameObject(BootstrapObjectName);
            // Keeps the added HUD alive across later scene loads, since this bootstrap runs only
            // once after the first scene.
            DontDestroyOnLoad(bootstrapObject);
            bootstrapObject.AddComponent<DeveloperGameplayHud>();
        }

        private void Update()
        {
            // With no keyboard the null-conditional yields null, which is not equal to true, so
            // the panel simply does not toggle.
            if (Keyboard.current?.f3Key.wasPressedThisFrame == true)
                _visible = !_visible;

            RefreshBodyText();
        }

        private void OnGUI()
        {
            if (!_visible)
                return;

            EnsureStyles();

            // The panel has a fixed size; the title plus the six body lines must fit in 152
            // pixels.
            const float width = 260f;
            const float height = 152f;
            var rect = new Rect(12f, 12f, width, height);
            GUI.Box(rect, GUIContent.none, _panelStyle);
            GUILayout.BeginArea(rect);
            GUILayout.Label("Developer HUD [F3]", _titleStyle);
            GUILayout.Label(_body, _bodyStyle);
            GUILayout.EndArea();
        }

        private void RefreshBodyText()
        {
            var world = World.DefaultGameObjectInjectionWorld;
            if (world == null || !world.IsCreated)
            {
                _body = "ECS world not ready.";
                return;
            }

            var entityManager = world.EntityManager;
            // Completes any scheduled jobs that write GameplayState before the main thread reads
            // it, so the read does not race with them.
            entityManager.CompleteDependencyBeforeRO<GameplayState>();

            // The query is created each refresh and disposed when the method returns.
            using var query = entityManager.CreateEntityQuery(ComponentType.ReadOnly<GameplayState>());
            // GetSingleton requires exactly one match, so an empty query is reported as text first
            // instead of being read.
            if (query.IsEmptyIgnoreFilter)
            {
                _body = "GameplayState singleton missing.";
                return;
            }

            var state = query.GetSingleton<GameplayState>();
            // Spawns still to come; for example Total 20 and Spawned 12 give 8, and the clamp
            // shows 0 if Spawned ever exceeds Total.
            var pending = math.max(0, state.TotalPenguins - state.SpawnedPenguins);
            // Spawned penguins that are neither alive nor at the goal; for example 12 spawned, 7
            // alive and 3 at the goal give 2 missing.
            var missing = math.max(0, state.SpawnedPenguins - state.AlivePenguins - state.ReachedGoalPenguins);

            _text.Clear();
            _text.Append("Phase: ").Append(state.Phase).AppendLine();
            _text.Append("Spawned: ").Append(state.SpawnedPenguins).Append(" / ").Append(state.TotalPenguins).AppendLine();
            _text.Append("Alive: ").Append(state.AlivePenguins).AppendLine();
            _text.Append("Reached goal: ").Append(state.ReachedGoalPenguins).AppendLine();
            _text.Append("Pending spawn: ").Append(pending).AppendLine();
            _text.Append("Missing: ").Append(missing);
            _body = _text.ToString();
        }

        private static void EnsureStyles()
        {
            if (_panelStyle != null)
                return;

            _panelStyle = new GUIStyle(GUI.skin.box)
            {
                alignment = TextAnchor.UpperLeft,
                padding = new RectOffset(12, 12, 10, 10),
            };

            _titleStyle = new GUIStyle(GUI.skin.label)
            {
                fontSize = 13,
                fontStyle = FontStyle.Bold,
            };

            _bodyStyle = new GUIStyle(GUI.skin.label)
            {
                fontSize = 12,
            };
        }
    }
}
