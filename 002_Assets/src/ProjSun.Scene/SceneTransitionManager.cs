/*
 * Runs scene changes behind a loading screen from a single instance that persists across loads.
 * LoadScene starts at most one coroutine at a time. That coroutine resets time scale, clears
 * readiness through LevelLoadCoordinator.BeginSceneLoad and destroys the old level entities. It
 * then loads the target scene asynchronously and holds activation until loading reaches 0.9 and a
 * minimum time has passed. After activation it waits for LevelLoadCoordinator to report the scene
 * ready, stays at 100% for a set time, then hides the UI and sets time scale back to 1.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;
using UnityEngine.UI;

namespace ProjSun.Scene
{
    public sealed class SceneTransitionManager : MonoBehaviour
    {
        public static SceneTransitionManager Instance { get; private set; }
        /// <summary>
        /// This is false when no manager exists, as well as between loads.
        /// </summary>
        public static bool IsTransitionActive => Instance != null && Instance.isLoading;

        [Header("Loading UI")]
        [SerializeField] private GameObject loadingRoot;
        [SerializeField] private Slider progressSlider;
        [SerializeField] private TMP_Text progressText;

        [Header("Timing")]
        [SerializeField] private float minimumLoadingTime = 0.5f;
        [SerializeField, Min(0f)] private float postSceneActivationHoldTime = 0.5f;
        /// <summary>
        /// Time scale is paused only when the hold time is positive, and the hold itself counts
        /// unscaled time.
        /// </summary>
        [SerializeField] private bool pauseScaledTimeDuringPostSceneHold = true;

        private bool isLoading;

        private void Awake()
        {
            if (Instance != null && Instance != this)
            {
                Destroy(gameObject);
                return;
            }

            Instance = this;
            DontDestroyOnLoad(gameObject);

            if (loadingRoot != null)
            {
                loadingRoot.SetActive(false);
            }
        }

        public void LoadScene(string sceneName)
        {
            // A request made while a load is running is dropped rather than queued.
            if (isLoading)
            {
                return;
            }

            StartCoroutine(LoadSceneRoutine(sceneName));
        }

        public void RestartCurrentScene()
        {
            LoadScene(SceneManager.GetActiveScene().name);
        }

        public void QuitGame()
        {
            Application.Quit();
        }

        private IEnumerator LoadSceneRoutine(string sceneName)
        {
            isLoading = true;
            // This undoes a time scale of 0 left by a previous transition's hold or by a pause.
            Time.timeScale = 1f;
            LevelLoadCoordinator.BeginSceneLoad();
            ShowLoading(0f);
            
            // Destroy old level entities immediately to prevent entity accumulation
            DefaultNamespace.EcsLevelCleaner.DestroyLevelEntities();

            // Give a frame for cleanup to complete
            yield return null;

            AsyncOperation operation = SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Single);

            // LoadSceneAsync returns null when the scene cannot be found, and the screen is hidden
            // and the flag cleared before giving up.
            if (operation == null)
            {
                Debug.LogError($"Failed to load scene '{sceneName}'. Is it added to Build Settings / Build Profile?");
                HideLoading();
                isLoading = false;
                yield break;
            }

            // Prevent automatic activation so we can control the timing
            operation.allowSceneActivation = false;

            float elapsed = 0f;

            // Phase 1: Wait for scene to load (0% - 90%)
            while (operation.progress < 0.9f || elapsed < minimumLoadingTime)
            {
                elapsed += Time.unscaledDeltaTime;
                
                // Progress reaches 90% when scene is loaded
                float sceneLoadProgress = Mathf.Clamp01(operation.progress / 0.9f);
                
                // Ensure minimum loading time
                float minTimeProgress = Mathf.Clamp01(elapsed / minimumLoadingTime);
                
                // Use the slower of the two to ensure minimum time
                float displayedProgress = Mathf.Min(sceneLoadProgress, minTimeProgress);
                
                ShowLoading(displayedProgress);
                yield return null;
            }

            // Phase 2: Scene loaded, show 100% progress (90% - 100%)
            ShowLoading(1f);

            // Optionally pause game time for smooth visual transition
            if (pauseScaledTimeDuringPostSceneHold && postSceneActivationHoldTime > 0f)
            {
                // With time scale at 0, the loops below still advance because they count unscaled
                // time.
                Time.timeScale = 0f;
            }

            // Phase 3: Activate scene
            operation.allowSceneActivation = true;

            // Wait for scene activation to complete
            while (!operation.isDone)
            {
                yield return null;
            }

            // There is no time limit, so the screen stays up until the coordinator marks the new
            // active scene ready.
            while (!LevelLoadCoordinator.IsCurrentSceneReady)
            {
                ShowLoading(1f);
                yield return null;
            }

            // Phase 4: Post-scene activation hold (keep showing 100% for consistent UX)
            if (postSceneActivationHoldTime > 0f)
            {
                float holdElapsed = 0f;
                while (holdElapsed < postSceneActivationHoldTime)
                {
                    // Unscaled delta lets the hold finish even while time scale is paused at 0.
                    holdElapsed += Time.unscaledDeltaTime;
                    ShowLoading(1f); // Continue showing 100%
                    yield return null;
                }
            }

            // Hide loading screen and restore game time
            HideLoading();
            // Time scale is restored only after the hold, so a paused scene stays frozen until the
            // loading screen is gone.
            Time.timeScale = 1f;
            isLoading = false;
        }

        private void ShowLoading(float progress)
        {
            // The activeSelf check avoids calling SetActive on every frame of the loop.
            if (loadingRoot != null && !loadingRoot.activeSelf)
            {
                loadingRoot.SetActive(true);
            }

            if (progressSlider != null)
            {
                progressSlider.value = progress;
            }

            if (progressText != null)
            {
                // For example, a progress of 0.456 rounds to "Loading 46%".
                progressText.text = $"Loading {Mathf.RoundToInt(progress * 100f)}%";
            }
        }

        private void HideLoading()
        {
            if (loadingRoot != null)
            {
                loadingRoot.SetActive(false);
            }
        }
    }
}
