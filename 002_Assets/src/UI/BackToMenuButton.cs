/*
 * Loads the scene named by mainMenuSceneName through SceneTransitionManager when GoToMainMenu is
 * called; without a manager instance it only logs an error and no scene is loaded.
 */
using ProjSun.Scene;
using UnityEngine;

namespace UI
{
    /// <summary>
    /// Returns to the main menu scene.
    /// </summary>
    public class BackToMenuButton : MonoBehaviour
    {
        [SerializeField]
        private string mainMenuSceneName = "MainMenu";

        public void GoToMainMenu()
        {
            if (SceneTransitionManager.Instance != null)
            {
                SceneTransitionManager.Instance.LoadScene(mainMenuSceneName);
            }
            else
            {
                Debug.LogError("SceneTransitionManager.Instance is missing in the scene.");
            }
        }
    }

}
