using UnityEngine;
using ProjSun.Scene; // Required for SceneTransitionManager

namespace UI
{
    /// <summary>
    /// Each load goes through the SceneTransitionManager singleton; if it is absent the load
    /// methods only log an error and no scene changes.
    /// </summary>
    public class MainMenuUI : MonoBehaviour
    {
        /// <summary>
        /// StarsController hides itself in any scene whose name contains "Tutorial", so renaming
        /// this scene also decides whether stars show.
        /// </summary>
        [SerializeField] private string firstLevelSceneName = "TutorialLevel"; // Set this in the Inspector
        [SerializeField] private string LevelOneSceneName = "Level_1"; // Set this in the Inspector
        [SerializeField] private string LevelTwoSceneName = "Level_2"; // Set this in the Inspector
        [SerializeField] private string LevelThreeSceneName = "Level_3"; // Set this in the Inspector

        // Call this from your UI Button
        public void StartTutorial()
        {
            if (SceneTransitionManager.Instance != null)
            {
                // Tell the Singleton to handle the transition
                SceneTransitionManager.Instance.LoadScene(firstLevelSceneName);
            }
            else
            {
                Debug.LogError("SceneTransitionManager.Instance is missing in the scene.");
            }
        }

        public void StartLevelOne()
        {
            if (SceneTransitionManager.Instance != null)
            {
                SceneTransitionManager.Instance.LoadScene(LevelOneSceneName);
            }
            else
            {
                Debug.LogError("SceneTransitionManager.Instance is missing in the scene.");
            }
        }
        public void StartLevelTwo()
        {
            if (SceneTransitionManager.Instance != null)
            {
                SceneTransitionManager.Instance.LoadScene(LevelTwoSceneName);
            }
            else
            {
                Debug.LogError("SceneTransitionManager.Instance is missing in the scene.");
            }
        }
        public void StartLevelThree()
        {
            if (SceneTransitionManager.Instance != null)
            {
                SceneTransitionManager.Instance.LoadScene(LevelThreeSceneName);
            }
            else
            {
                Debug.LogError("SceneTransitionManager.Instance is missing in the scene.");
            }
        }

        // Call this from the Exit Button
        public void QuitGame()
        {
            // Unlike the load methods, quitting still works without the manager. Application.Quit
            // has no effect in the Editor.
            if (SceneTransitionManager.Instance != null)
            {
                SceneTransitionManager.Instance.QuitGame();
            }
            else
            {
                // Fallback just in case the manager isn't in this scene
                Application.Quit();
            }
        }
    }
}
