/*
 * Shows a goal-reached menu once enough penguins reach the goal and wires its NextLevel button to
 * load the following scene. A controller is created after the first scene loads and kept in the
 * DontDestroyOnLoad scene. On Start and on every sceneLoaded event it resolves the menu, button,
 * placement input and camera again for that scene, hides the menu, and caches the next scene from
 * Build Settings. Update then polls the ECS GameplayState singleton and shows the menu once per
 * scene when ReachedGoalPenguins meets the threshold.
 */
using System.IO;
using ProjSun.ECS.Components;
using ProjSun.Gameplay;
using ProjSun.Scene;
using Unity.Entities;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace ProjSun.UI
{
    using Scene = UnityEngine.SceneManagement.Scene;

    /// <summary>
    /// Scene-safe GoalReached UI controller.
    /// Keeps a stable runtime hook alive across scene loads and wires the
    /// NextLevel button in whichever scene is currently active.
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class GoalReachedMenuController : MonoBehaviour
    {
        /// <summary>
        /// When non-empty, this scene name replaces the Build Settings successor: HasNextScene then
        /// reports true and LoadNextLevel loads this name.
        /// </summary>
        [SerializeField]
        private string NextLeveloverride = "";

        /// <summary>
        /// These references are optional; when they are empty, ResolveGoalReachedRoot and
        /// ResolveNextLevelButton fall back to a canvas lookup and a search by name.
        /// </summary>
        [Header("UI References")]
        [SerializeField]
        private GameObject goalReachedRoot;

        [SerializeField]
        private Transform goalReachedPanel;

        [SerializeField]
        private Button nextLevelButton;

        [Header("Goal Reached Conditions")]
        [SerializeField]
        private int minimumReachedPenguins = 1;

        /// <summary>
        /// Static, so one controller is tracked across scenes; Awake and OnDestroy keep it pointing
        /// at the surviving instance.
        /// </summary>
        private static GoalReachedMenuController Instance;
        /// <summary>
        /// Set by OnApplicationQuit so objects destroyed during shutdown do not create a new
        /// bootstrap object.
        /// </summary>
        private static bool _isQuitting;

        private const string BootstrapObjectName = "__GoalReachedMenuController";
        private const string GoalReachedRootName = "GoalReached";
        private const string GoalReachedPanelName = "TutorialHintPanel";
        private const string NextLevelButtonName = "NextLevel";

        private GameObject _goalReachedRoot;
        private Button _nextLevelButton;
        private PlacementInputBridge _placementInput;
        private RtsCameraController _cameraController;
        /// <summary>
        /// -1 means there is no next scene; CacheNextScene sets it, and LoadNextLevel sets it to 0
        /// when the override is used.
        /// </summary>
        private int _nextSceneBuildIndex = -1;
        private string _nextSceneName;
        /// <summary>
        /// Latches once the menu is shown so Update stops polling until InitializeForScene clears
        /// it for the next scene.
        /// </summary>
        private bool _menuShown;

        /// <summary>
        /// Runs after the first scene has loaded, so a controller exists even when no scene
        /// contains one.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        private static void Bootstrap()
        {
            EnsureBootstrapInstance();
        }

        private static GoalReachedMenuController FindExistingInstance(GoalReachedMenuController destroyed)
        {
            // FindObjectsOfType only returns loaded scene objects, so it misses
            // persistent controllers living in the DDOL scene. Resources includes those hidden runtime instances.
            // The controller being destroyed is still found while its OnDestroy runs: it does not count.
            var candidates = Resources.FindObjectsOfTypeAll<GoalReachedMenuController>();
            // Returns the first controller other than the one being destroyed, or null when there
            // is none.
            return System.Array.Find(candidates, candidate => candidate != destroyed);
        }

        private static void EnsureBootstrapInstance(GoalReachedMenuController destroyed = null)
        {
            // Creation is skipped while quitting or when any other controller already exists.
            if (_isQuitting || FindExistingInstance(destroyed) != null)
            {
                return;
            }

            var bootstrapObject = new GameObject(BootstrapObjectName);
            DontDestroyOnLoad(bootstrapObject);
            bootstrapObject.AddComponent<GoalReachedMenuController>();
        }

        /// <summary>
        /// True for objects in a scene with a negative build index, such as the DontDestroyOnLoad
        /// scene.
        /// </summary>
        private bool IsPersistentRuntimeInstance => gameObject.scene.buildIndex < 0;

        private void Awake()
        {
            // When a second controller wakes, a scene-local newcomer replaces an existing
            // persistent instance; in every other pairing the newcomer destroys itself and returns
            // before any further setup.
            if (Instance != null && Instance != this)
            {
                // Prefer the persistent runtime instance so a stale scene-local controller
                // cannot hijack button wiring after a scene reload.
                if (!IsPersistentRuntimeInstance && Instance.IsPersistentRuntimeInstance)
                {
                    Destroy(Instance.gameObject);
                    Instance = this;
                }
                else
                {
                    Destroy(gameObject);
                    return;
                }
            }
            else
            {
                Instance = this;
            }

            if (IsPersistentRuntimeInstance)
            {
                DontDestroyOnLoad(gameObject);
            }
        }

        private void OnEnable()
        {
            SceneManager.sceneLoaded += HandleSceneLoaded;
        }

        private void Start()
        {
            InitializeForScene(SceneManager.GetActiveScene());
        }

        private void OnDisable()
        {
            SceneManager.sceneLoaded -= HandleSceneLoaded;
            // Removes the LoadNextLevel listener so the last wired button no longer calls into
            // this controller.
            UnwireNextLevelButton();
        }

        private void OnDestroy()
        {
            // Only the registered instance clears Instance; duplicates destroyed in Awake leave it
            // unchanged.
            if (Instance != this)
            {
                return;
            }

            Instance = null;
            // When a scene-local controller is destroyed, a new persistent one is bootstrapped;
            // passing this keeps the dying object out of the existence check.
            if (Application.isPlaying && !_isQuitting && !IsPersistentRuntimeInstance)
            {
                EnsureBootstrapInstance(this);
            }
        }

        private void OnApplicationQuit()
        {
            _isQuitting = true;
        }

        // Poll the goal count that lives in an ECS singleton.
        private void Update()
        {
            // Polling stops when the scene has no menu, when the menu is already shown, or while a
            // scene transition runs.
            if (_goalReachedRoot == null || _menuShown || SceneTransitionManager.IsTransitionActive)
            {
                return;
            }

            if (!TryGetGameplayState(out GameplayState gameplayState))
            {
                return;
            }

            // With the default threshold of 1, the first penguin to reach the goal shows the menu.
            if (gameplayState.ReachedGoalPenguins < minimumReachedPenguins)
            {
                return;
            }

            ShowGoalReachedMenu();
        }

        private void HandleSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            InitializeForScene(scene);
        }

        private void InitializeForScene(Scene scene)
        {
            // Resets the time scale so a speed change made in the previous scene, such as
            // fast-forward, does not carry into this one.
            Time.timeScale = 1f;
            _menuShown = false;
            // Listeners are removed before the fields are overwritten, while the old button
            // reference is still held.
            UnwireNextLevelButton();

            // The root is resolved first because ResolveNextLevelButton searches beneath
            // _goalReachedRoot.
            _goalReachedRoot = ResolveGoalReachedRoot(scene);
            _nextLevelButton = ResolveNextLevelButton();
            _placementInput = FindSceneComponent<PlacementInputBridge>(scene);
            _cameraController = FindSceneComponent<RtsCameraController>(scene);

            // Cached even when the scene has no menu, so HasNextScene always reflects the scene
            // initialized last.
            CacheNextScene(scene);

            if (_goalReachedRoot == null)
            {
                return;
            }

            _goalReachedRoot.SetActive(false);

            if (_nextLevelButton == null)
            {
                Debug.LogWarning("[GoalReachedMenuController] Found GoalReached UI but no NextLevel button.");
                return;
            }

            _nextLevelButton.onClick.AddListener(LoadNextLevel);
            // With no successor in Build Settings and no override, the button is shown but cannot
            // be clicked.
            _nextLevelButton.interactable = HasNextScene();
        }

        private void ShowGoalReachedMenu()
        {
            _menuShown = true;

            if (_goalReachedRoot != null)
            {
                _goalReachedRoot.SetActive(true);
            }
        }

        private void LoadNextLevel()
        {
            if (!HasNextScene())
            {
                Debug.LogWarning("[GoalReachedMenuController] No next scene was found in Build Settings.");
                return;
            }
            
            Time.timeScale = 1f;
            if (!string.IsNullOrEmpty(NextLeveloverride))
            {
                _nextSceneName = NextLeveloverride;
                // Index 0 only keeps the non-negative check true; loading goes by name, never by
                // index.
                _nextSceneBuildIndex = 0;
            }

            // Uses the transition manager when one exists and otherwise falls back to a direct
            // single-mode load.
            if (SceneTransitionManager.Instance != null)
            {
                SceneTransitionManager.Instance.LoadScene(_nextSceneName);
            }
            else
            {
                SceneManager.LoadScene(_nextSceneName, LoadSceneMode.Single);
            }

        }

        /// <summary>
        /// Example: a scene at build index 2 with 4 scenes in Build Settings caches index 3 and
        /// that scene's file name without folder or ".unity". A scene at index 3 of 4 gives 4,
        /// which is out of range, so the index becomes -1 and the name stays null.
        /// </summary>
        private void CacheNextScene(Scene scene)
        {
            if (scene.buildIndex < 0)
            {
                _nextSceneBuildIndex = -1;
                _nextSceneName = null;
                return;
            }

            _nextSceneBuildIndex = scene.buildIndex + 1;
            _nextSceneName = null;

            if (_nextSceneBuildIndex < 0 || _nextSceneBuildIndex >= SceneManager.sceneCountInBuildSettings)
            {
                _nextSceneBuildIndex = -1;
                return;
            }

            string scenePath = SceneUtility.GetScenePathByBuildIndex(_nextSceneBuildIndex);
            if (string.IsNullOrWhiteSpace(scenePath))
            {
                _nextSceneBuildIndex = -1;
                return;
            }

            _nextSceneName = Path.GetFileNameWithoutExtension(scenePath);
        }

        private bool HasNextScene()
        {
            if (!string.IsNullOrEmpty(NextLeveloverride))
            {
                return true;
            }
            return _nextSceneBuildIndex >= 0 && !string.IsNullOrWhiteSpace(_nextSceneName);
        }

        private void UnwireNextLevelButton()
        {
            if (_nextLevelButton != null)
            {
                _nextLevelButton.onClick.RemoveListener(LoadNextLevel);
            }
        }

        /// <summary>
        /// Tries four sources in order: the assigned root, the outermost Canvas above the assigned
        /// panel, the outermost Canvas above the assigned button, and finally a scene-wide search
        /// for an object named "GoalReached".
        /// </summary>
        private GameObject ResolveGoalReachedRoot(Scene scene)
        {
            if (goalReachedRoot != null)
            {
                return goalReachedRoot;
            }

            GameObject fromPanel = TryGetCanvasRoot(goalReachedPanel);
            if (fromPanel != null)
            {
                return fromPanel;
            }

            GameObject fromButton = TryGetCanvasRoot(nextLevelButton);
            if (fromButton != null)
            {
                return fromButton;
            }

            return FindSceneObject(scene, GoalReachedRootName);
        }

        private Button ResolveNextLevelButton()
        {
            if (nextLevelButton != null)
            {
                return nextLevelButton;
            }

            // Without an assigned panel, the search runs under a "TutorialHintPanel" descendant of
            // the root if one exists, and otherwise under the whole root.
            Transform searchRoot = goalReachedPanel;
            if (searchRoot == null && _goalReachedRoot != null)
            {
                searchRoot = FindDescendant(_goalReachedRoot.transform, GoalReachedPanelName) ?? _goalReachedRoot.transform;
            }

            if (searchRoot == null)
            {
                return null;
            }

            Transform child = FindDescendant(searchRoot, NextLevelButtonName);
            return child != null ? child.GetComponent<Button>() : null;
        }

        private static bool TryGetGameplayState(out GameplayState gameplayState)
        {
            gameplayState = default;

            World world = World.DefaultGameObjectInjectionWorld;
            if (world == null || !world.IsCreated)
            {
                return false;
            }

            EntityManager entityManager = world.EntityManager;
            // Completes any scheduled jobs that write GameplayState so the main thread reads a
            // finished value.
            entityManager.CompleteDependencyBeforeRO<GameplayState>();

            using EntityQuery query = entityManager.CreateEntityQuery(ComponentType.ReadOnly<GameplayState>());
            // GetSingleton needs exactly one matching entity; this check returns false when there
            // are none.
            if (query.IsEmptyIgnoreFilter)
            {
                return false;
            }

            gameplayState = query.GetSingleton<GameplayState>();
            return true;
        }

        private static T FindSceneComponent<T>(Scene scene) where T : Component
        {
            if (!scene.IsValid() || !scene.isLoaded)
            {
                return null;
            }

            GameObject[] roots = scene.GetRootGameObjects();
            for (int index = 0; index < roots.Length; index++)
            {
                // Passing true also finds components on inactive objects; the first root in
                // hierarchy order that yields one wins.
                T component = roots[index].GetComponentInChildren<T>(true);
                if (component != null)
                {
                    return component;
                }
            }

            return null;
        }

        private static GameObject TryGetCanvasRoot(Component component)
        {
            if (component == null)
            {
                return null;
            }

            Canvas[] canvases = component.GetComponentsInParent<Canvas>(true);
            // GetComponentsInParent lists the nearest Canvas first, so the last entry is the
            // outermost Canvas, and its GameObject is used as the menu root.
            return canvases != null && canvases.Length > 0 ? canvases[canvases.Length - 1].gameObject : null;
        }

        private static GameObject FindSceneObject(Scene scene, string objectName)
        {
            if (!scene.IsValid() || !scene.isLoaded)
            {
                return null;
            }

            GameObject[] roots = scene.GetRootGameObjects();
            for (int index = 0; index < roots.Length; index++)
            {
                if (roots[index].name == objectName)
                {
                    return roots[index];
                }

                // The whole subtree of one root is searched before the next root, and the first
                // name match wins.
                Transform found = FindDescendant(roots[index].transform, objectName);
                if (found != null)
                {
                    return found.gameObject;
                }
            }

            return null;
        }

        /// <summary>
        /// Recursive pre-order search over descendants only: the parent itself is never matched,
        /// and null means no match.
        /// </summary>
        private static Transform FindDescendant(Transform parent, string targetName)
        {
            for (int index = 0; index < parent.childCount; index++)
            {
                Transform child = parent.GetChild(index);
                if (child.name == targetName)
                {
                    return child;
                }

                Transform found = FindDescendant(child, targetName);
                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }
    }
}
