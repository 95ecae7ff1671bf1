/*
 * Runs a scripted tutorial as a single coroutine started from Start. It waits until the ECS world
 * has a spawner, a level target and a camera, then pans the camera to the goal and back while
 * showing hints. Penguin spawning and simulation are gated through a TutorialRuntimeState
 * singleton entity. Once spawning has finished, the player must place an attractor, a repulsor and
 * a slide in that order. During each step a validator on the placement bridge rejects other kinds,
 * and the bridge's placement event moves the tutorial on.
 */
using System.Collections;
using ProjSun.ECS;
using ProjSun.ECS.Components;
using ProjSun.Gameplay;
using TMPro;
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

namespace DefaultNamespace
{
    /// <summary>
    /// An order of -1000 runs Awake, OnEnable and Start ahead of scripts at the default order of 0,
    /// so the camera, HUD and tutorial state are locked before they run.
    /// </summary>
    [DefaultExecutionOrder(-1000)]
    public class TutorialController : MonoBehaviour
    {
        [Header("UI")]
        [SerializeField] private TMP_Text hintText;
        /// <summary>
        /// May be left empty in the inspector; ResolveReferences then looks for an object named
        /// TutorialHintPanel.
        /// </summary>
        [SerializeField] private GameObject hintPanel;
        /// <summary>
        /// Looked up as an object named HUD when empty; it stays hidden until the placement steps
        /// begin.
        /// </summary>
        [SerializeField] private GameObject tutorialHudRoot;

        [Header("Timing")]
        [SerializeField, Min(0f)] private float initialDelay = 1f;
        [SerializeField, Min(0f)] private float introTextDuration = 3.5f;
        [SerializeField, Min(0f)] private float goalTextDuration = 2.5f;
        /// <summary>
        /// Min only limits inspector input; MoveCameraTo still snaps straight to the target if this
        /// is zero or negative.
        /// </summary>
        [SerializeField, Min(0.01f)] private float cameraMoveDuration = 2f;
        /// <summary>
        /// Used twice: as the minimum spawn wait in WaitForSpawnerPreview and again as the pause
        /// after that wait.
        /// </summary>
        [SerializeField, Min(0f)] private float postSpawnDelay = 0.5f;
        [SerializeField, Min(0f)] private float finalPanelHideDelay = 1f;

        [Header("Text")]
        [TextArea(2, 5)]
        [SerializeField] private string introText =
            "Pengweni vychazeji z jeskyne a musi se dostat do bezpeci. Neumeji plavat, tak je nenech spadnout do vody.";
        [TextArea(2, 5)]
        [SerializeField] private string goalText = "Sem je musis dovest. Tohle je jejich cil.";
        [TextArea(2, 5)]
        [SerializeField] private string attractorText =
            "Pengweni zatim cekaji. Klikni na zem a poloz attractor, ktery je povede spravnym smerem.";
        [TextArea(2, 5)]
        [SerializeField] private string repulsorText =
            "Dobre. Ted poloz repulsor, ktery je odtahne od nebezpeci.";
        [TextArea(2, 5)]
        [SerializeField] private string slideText =
            "Nakonec poloz slider, aby mohli bezpecne prejet pres vodu. Pred polozenim ho muzes otocit klavesami Q a E.";

        private Camera _mainCamera;
        private RtsCameraController _cameraController;
        private PlacementInputBridge _placementInput;

        /// <summary>
        /// True only while WaitForPlacementStep is running; outside a step, the validator allows
        /// every kind and placement events are ignored.
        /// </summary>
        private bool _waitingForPlacement;
        /// <summary>
        /// Set by HandlePlacementRequested when the expected kind is placed; WaitForPlacementStep
        /// polls it every frame.
        /// </summary>
        private bool _expectedPlacementPlaced;
        private InfluencerKind _expectedPlacementKind;

        /// <summary>
        /// The spawner pose is the camera pose captured at setup. The goal pose is the same pose
        /// shifted by the offset from spawner to goal.
        /// </summary>
        private Vector3 _spawnerCameraPosition;
        private Quaternion _spawnerCameraRotation;
        private Vector3 _goalCameraPosition;
        private Quaternion _goalCameraRotation;
        /// <summary>
        /// Entity.Null means the state entity has not been found or created yet, or was already
        /// destroyed.
        /// </summary>
        private Entity _tutorialStateEntity = Entity.Null;

        /// <summary>
        /// Both flags start false, so nothing spawns or moves during the intro. If no world exists
        /// yet, the state calls do nothing here, and WaitForGameplaySetup retries creating the
        /// entity.
        /// </summary>
        private void Awake()
        {
            ResolveReferences();
            SetHintPanelVisible(false);
            SetTutorialHudVisible(false);
            SetCameraInputEnabled(false);
            EnsureTutorialStateEntity();
            SetTutorialState(false, false);
        }

        private void OnEnable()
        {
            ResolveReferences();
            // SubscribePlacementEvents removes the handler before adding it, so repeated calls
            // from here and from the setup loop leave exactly one subscription.
            SubscribePlacementEvents();
        }

        private void Start()
        {
            StartCoroutine(RunTutorial());
        }

        private void OnDisable()
        {
            UnsubscribePlacementEvents();
        }

        /// <summary>
        /// Clears the validator so the bridge stops calling into this destroyed component, then
        /// removes the state entity it created or adopted.
        /// </summary>
        private void OnDestroy()
        {
            if (_placementInput != null)
            {
                _placementInput.SetPlacementValidator(null);
            }

            DestroyTutorialState();
        }

        private IEnumerator RunTutorial()
        {
            yield return WaitForGameplaySetup();

            // Without the bridge, placements cannot be detected, so both flags are released and
            // the game runs without the tutorial.
            if (_placementInput == null)
            {
                Debug.LogError("[TutorialController] PlacementInputBridge was not found.");
                SetTutorialState(true, true);
                yield break;
            }

            yield return new WaitForSeconds(initialDelay);

            ShowHint(introText);
            yield return new WaitForSeconds(introTextDuration);

            yield return MoveCameraTo(_goalCameraPosition, _goalCameraRotation);
            ShowHint(goalText);
            yield return new WaitForSeconds(goalTextDuration);

            yield return MoveCameraTo(_spawnerCameraPosition, _spawnerCameraRotation);
            // Spawning is allowed but simulation stays off, so penguins appear while the camera
            // faces the spawner but do not move yet.
            SetTutorialState(true, false);

            yield return WaitForSpawnerPreview();

            SetCameraInputEnabled(true);
            SetTutorialHudVisible(true);

            ShowHint(attractorText);
            yield return WaitForPlacementStep(InfluencerKind.Attractor);

            ShowHint(repulsorText);
            yield return WaitForPlacementStep(InfluencerKind.Repulsor);

            ShowHint(slideText);
            yield return WaitForPlacementStep(InfluencerKind.Slide);

            // With the validator removed, every kind can be placed again, and both flags on resume
            // full gameplay.
            _placementInput.SetPlacementValidator(null);
            SetTutorialState(true, true);
            if (finalPanelHideDelay > 0f)
            {
                yield return new WaitForSeconds(finalPanelHideDelay);
            }

            SetHintPanelVisible(false);
        }

        /// <summary>
        /// Polls once per frame, re-resolving references each time. It never ends if the spawner,
        /// target or camera never appear.
        /// </summary>
        private IEnumerator WaitForGameplaySetup()
        {
            while (true)
            {
                ResolveReferences();
                SubscribePlacementEvents();
                EnsureTutorialStateEntity();

                if (TryGetSpawnerAndGoal(out var spawnerPosition, out var goalPosition) &&
                    TryCacheCameraPoses(spawnerPosition, goalPosition))
                {
                    yield break;
                }

                yield return null;
            }
        }

        private IEnumerator WaitForSpawnerPreview()
        {
            // The timeout is max(postSpawnDelay, TotalCount / SpawnRate + 0.25). For example, 20
            // penguins at 10 per second gives 2.25 s. With no spawner or a zero rate,
            // postSpawnDelay alone is used.
            var spawnTimeout = postSpawnDelay;

            if (TryGetGameSpawner(out var spawner) && spawner.SpawnRate > 0f)
            {
                spawnTimeout = Mathf.Max(spawnTimeout, spawner.TotalCount / spawner.SpawnRate + 0.25f);
            }

            var elapsed = 0f;
            while (elapsed < spawnTimeout)
            {
                // Exits early once every penguin has spawned. The TotalPenguins > 0 check stops an
                // empty state from ending the wait at once.
                if (TryGetGameplayState(out var gameplayState) &&
                    gameplayState.TotalPenguins > 0 &&
                    gameplayState.SpawnedPenguins >= gameplayState.TotalPenguins)
                {
                    break;
                }

                // Counts scaled frame time, so the timeout stretches or shrinks with
                // Time.timeScale.
                elapsed += Time.deltaTime;
                yield return null;
            }

            if (postSpawnDelay > 0f)
            {
                yield return new WaitForSeconds(postSpawnDelay);
            }
        }

        /// <summary>
        /// Flags are set before the validator is installed, so other kinds are rejected from the
        /// first frame. SelectKind preselects the expected tool. The step lasts until
        /// HandlePlacementRequested reports a matching kind.
        /// </summary>
        private IEnumerator WaitForPlacementStep(InfluencerKind kind)
        {
            _waitingForPlacement = true;
            _expectedPlacementPlaced = false;
            _expectedPlacementKind = kind;

            _placementInput.SetPlacementValidator(IsPlacementAllowedByTutorial);
            _placementInput.SelectKind(kind);

            while (!_expectedPlacementPlaced)
            {
                yield return null;
            }

            _waitingForPlacement = false;
        }

        /// <summary>
        /// Turns camera input off so the controller does not fight the tween. The input is not
        /// turned back on here; RunTutorial does that after the spawn preview.
        /// </summary>
        private IEnumerator MoveCameraTo(Vector3 targetPosition, Quaternion targetRotation)
        {
            if (_mainCamera == null)
            {
                yield break;
            }

            SetCameraInputEnabled(false);

            var cameraTransform = _mainCamera.transform;
            // With no positive duration, the camera jumps to the target, and the controller is
            // still synced.
            if (cameraMoveDuration <= 0f)
            {
                cameraTransform.SetPositionAndRotation(targetPosition, targetRotation);
                SyncCameraController();
                yield break;
            }

            var startPosition = cameraTransform.position;
            var startRotation = cameraTransform.rotation;
            var elapsed = 0f;

            while (elapsed < cameraMoveDuration)
            {
                elapsed += Time.deltaTime;
                // The eased fraction follows smoothstep. With a 2 s move, 0.5 s elapsed gives
                // 0.25, which eases to 0.15625; 1 s gives 0.5, which stays 0.5.
                var t = SmoothStep01(Mathf.Clamp01(elapsed / cameraMoveDuration));

                cameraTransform.SetPositionAndRotation(
                    Vector3.Lerp(startPosition, targetPosition, t),
                    Quaternion.Slerp(startRotation, targetRotation, t));

                yield return null;
            }

            // Reapplies the exact target and passes it to the controller through SyncFromTransform
            // once the loop ends.
            cameraTransform.SetPositionAndRotation(targetPosition, targetRotation);
            SyncCameraController();
        }

        private void HandlePlacementRequested(InfluencerKind kind)
        {
            // This check does not rely on the validator: requests outside a step, or of another
            // kind, never complete it.
            if (!_waitingForPlacement || kind != _expectedPlacementKind)
            {
                return;
            }

            _expectedPlacementPlaced = true;
        }

        private bool IsPlacementAllowedByTutorial(InfluencerKind kind)
        {
            return !_waitingForPlacement || kind == _expectedPlacementKind;
        }

        /// <summary>
        /// Keeps the same rotation and moves the camera by the world vector from spawner to goal.
        /// For example, spawner (0,0,0), goal (10,0,5) and camera (0,20,-15) give a goal camera at
        /// (10,20,-10). Returns false without a camera, so setup keeps waiting.
        /// </summary>
        private bool TryCacheCameraPoses(Vector3 spawnerPosition, Vector3 goalPosition)
        {
            if (_mainCamera == null)
            {
                return false;
            }

            _spawnerCameraPosition = _mainCamera.transform.position;
            _spawnerCameraRotation = _mainCamera.transform.rotation;

            var offset = goalPosition - spawnerPosition;
            _goalCameraPosition = _spawnerCameraPosition + offset;
            _goalCameraRotation = _spawnerCameraRotation;

            return true;
        }

        private void ShowHint(string text)
        {
            SetHintPanelVisible(true);

            if (hintText != null)
            {
                hintText.text = text;
            }
        }

        /// <summary>
        /// Toggles the whole panel when there is one; otherwise it toggles only the text's own
        /// GameObject.
        /// </summary>
        private void SetHintPanelVisible(bool visible)
        {
            if (hintPanel != null)
            {
                hintPanel.SetActive(visible);
                return;
            }

            if (hintText != null)
            {
                hintText.gameObject.SetActive(visible);
            }
        }

        private void SetCameraInputEnabled(bool enabled)
        {
            if (_cameraController == null)
            {
                return;
            }

            // The controller is synced to the current transform before it is enabled, so it starts
            // from the pose the tween left.
            if (enabled)
            {
                _cameraController.SyncFromTransform();
            }

            _cameraController.enabled = enabled;
        }

        private void SyncCameraController()
        {
            if (_cameraController != null)
            {
                _cameraController.SyncFromTransform();
            }
        }

        /// <summary>
        /// Only null references are looked up, so repeated calls keep earlier results. The text
        /// falls back to the panel's children, then to any TMP_Text in the scene, inactive ones
        /// included. The camera falls back from Camera.main to any Camera.
        /// </summary>
        private void ResolveReferences()
        {
            if (hintPanel == null)
            {
                hintPanel = GameObject.Find("TutorialHintPanel");
            }

            if (tutorialHudRoot == null)
            {
                tutorialHudRoot = GameObject.Find("HUD");
            }

            if (hintText == null && hintPanel != null)
            {
                hintText = hintPanel.GetComponentInChildren<TMP_Text>(true);
            }

            if (hintText == null)
            {
                hintText = FindFirstObjectByType<TMP_Text>(FindObjectsInactive.Include);
            }

            if (_mainCamera == null)
            {
                _mainCamera = Camera.main;
                if (_mainCamera == null)
                {
                    _mainCamera = FindFirstObjectByType<Camera>();
                }
            }

            if (_cameraController == null && _mainCamera != null)
            {
                _cameraController = _mainCamera.GetComponent<RtsCameraController>();
            }

            if (_placementInput == null)
            {
                _placementInput = FindFirstObjectByType<PlacementInputBridge>();
            }

            // Runs on every resolve, so graphics under the hint panel never act as raycast
            // targets.
            DisableHintPanelRaycasts();
        }

        private void SetTutorialHudVisible(bool visible)
        {
            if (tutorialHudRoot == null)
            {
                return;
            }

            tutorialHudRoot.SetActive(visible);
        }

        private void SubscribePlacementEvents()
        {
            if (_placementInput == null)
            {
                return;
            }

            _placementInput.OnPlacementRequested -= HandlePlacementRequested;
            _placementInput.OnPlacementRequested += HandlePlacementRequested;
        }

        private void UnsubscribePlacementEvents()
        {
            if (_placementInput == null)
            {
                return;
            }

            _placementInput.OnPlacementRequested -= HandlePlacementRequested;
        }

        /// <summary>
        /// Reuses the cached entity while it still exists; otherwise it adopts an existing
        /// TutorialRuntimeState entity or creates one. Returns false only when no world is
        /// available.
        /// </summary>
        private bool EnsureTutorialStateEntity()
        {
            if (!TryGetEntityManager(out var entityManager))
            {
                return false;
            }

            if (_tutorialStateEntity != Entity.Null && entityManager.Exists(_tutorialStateEntity))
            {
                return true;
            }

            using var query = entityManager.CreateEntityQuery(ComponentType.ReadOnly<TutorialRuntimeState>());
            // GetSingletonEntity requires exactly one matching entity, so duplicate state entities
            // made elsewhere would make it throw.
            _tutorialStateEntity = query.IsEmptyIgnoreFilter
                ? entityManager.CreateEntity(typeof(TutorialRuntimeState))
                : query.GetSingletonEntity();

            return true;
        }

        private void DestroyTutorialState()
        {
            if (_tutorialStateEntity == Entity.Null)
            {
                return;
            }

            // The field is reset even when the world is already gone, so a later call does
            // nothing.
            if (TryGetEntityManager(out var entityManager) && entityManager.Exists(_tutorialStateEntity))
            {
                entityManager.DestroyEntity(_tutorialStateEntity);
            }

            _tutorialStateEntity = Entity.Null;
        }

        private void SetTutorialState(bool allowSpawning, bool allowPenguinSimulation)
        {
            if (!EnsureTutorialStateEntity() || !TryGetEntityManager(out var entityManager))
            {
                return;
            }

            // Completes scheduled jobs that read or write TutorialRuntimeState before the main
            // thread writes it, which the job safety system requires.
            entityManager.CompleteDependencyBeforeRW<TutorialRuntimeState>();
            entityManager.SetComponentData(_tutorialStateEntity, new TutorialRuntimeState
            {
                AllowSpawning = allowSpawning,
                AllowPenguinSimulation = allowPenguinSimulation
            });
        }

        private bool TryGetSpawnerAndGoal(out Vector3 spawnerPosition, out Vector3 goalPosition)
        {
            spawnerPosition = default;
            goalPosition = default;

            if (!TryGetEntityManager(out var entityManager))
            {
                return false;
            }

            // Completes jobs that write these components before they are read on the main thread.
            entityManager.CompleteDependencyBeforeRO<GameSpawner>();
            entityManager.CompleteDependencyBeforeRO<LevelTarget>();

            using var spawnerQuery = entityManager.CreateEntityQuery(ComponentType.ReadOnly<GameSpawner>());
            using var targetQuery = entityManager.CreateEntityQuery(ComponentType.ReadOnly<LevelTarget>());

            // Keeps setup waiting until both the spawner and the target exist; GetSingleton below
            // still expects exactly one of each.
            if (spawnerQuery.IsEmptyIgnoreFilter || targetQuery.IsEmptyIgnoreFilter)
            {
                return false;
            }

            var spawner = spawnerQuery.GetSingleton<GameSpawner>();
            var target = targetQuery.GetSingleton<LevelTarget>();

            spawnerPosition = ToVector3(spawner.CenterPos);
            goalPosition = ToVector3(target.Position);
            return true;
        }

        private bool TryGetGameSpawner(out GameSpawner spawner)
        {
            spawner = default;

            if (!TryGetEntityManager(out var entityManager))
            {
                return false;
            }

            entityManager.CompleteDependencyBeforeRO<GameSpawner>();

            using var query = entityManager.CreateEntityQuery(ComponentType.ReadOnly<GameSpawner>());
            if (query.IsEmptyIgnoreFilter)
            {
                return false;
            }

            spawner = query.GetSingleton<GameSpawner>();
            return true;
        }

        private bool TryGetGameplayState(out GameplayState gameplayState)
        {
            gameplayState = default;

            if (!TryGetEntityManager(out var entityManager))
            {
                return false;
            }

            entityManager.CompleteDependencyBeforeRO<GameplayState>();

            using var query = entityManager.CreateEntityQuery(ComponentType.ReadOnly<GameplayState>());
            if (query.IsEmptyIgnoreFilter)
            {
                return false;
            }

            gameplayState = query.GetSingleton<GameplayState>();
            return true;
        }

        /// <summary>
        /// Fails when there is no default world or it has been disposed; every ECS helper here then
        /// reports false.
        /// </summary>
        private static bool TryGetEntityManager(out EntityManager entityManager)
        {
            var world = World.DefaultGameObjectInjectionWorld;
            if (world == null || !world.IsCreated)
            {
                entityManager = default;
                return false;
            }

            entityManager = world.EntityManager;
            return true;
        }

        private static Vector3 ToVector3(float3 value)
        {
            return new Vector3(value.x, value.y, value.z);
        }

        private static float SmoothStep01(float t)
        {
            // Clamps again, so out-of-range inputs return the curve's end values of 0 or 1.
            t = Mathf.Clamp01(t);
            return t * t * (3f - 2f * t);
        }

        private void DisableHintPanelRaycasts()
        {
            if (hintPanel == null)
            {
                return;
            }

            foreach (var graphic in hintPanel.GetComponentsInChildren<UnityEngine.UI.Graphic>(true))
            {
                graphic.raycastTarget = false;
            }
        }
    }
}
