// Stand-in for Unity's scene management: build settings, asynchronous loading with activation, sceneLoaded.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive,
    }

    public readonly struct SceneHandle
    {
        private readonly int _value;

        private SceneHandle(int value)
        {
            _value = value;
        }

        public static implicit operator int(SceneHandle handle) => handle._value;

        public static explicit operator SceneHandle(int value) => new SceneHandle(value);

        public override string ToString() => _value.ToString();
    }

    public readonly struct Scene
    {
        private readonly SceneData _data;

        internal Scene(SceneData data)
        {
            _data = data;
        }

        internal SceneData Data => _data;

        public SceneHandle handle => (SceneHandle)(_data?.Handle ?? 0);

        public string name => _data?.Name;

        public string path => _data == null || _data.BuildIndex < 0 ? "" : SceneUtility.GetScenePathByBuildIndex(_data.BuildIndex);

        public int buildIndex => _data?.BuildIndex ?? -1;

        public bool isLoaded => _data != null && _data.IsLoaded;

        public bool IsValid() => _data != null;

        public GameObject[] GetRootGameObjects()
        {
            var roots = new List<GameObject>();
            foreach (GameObject go in Engine.SceneObjects())
            {
                if (go.Scene == _data && go.transform.parent == null)
                {
                    roots.Add(go);
                }
            }

            return roots.ToArray();
        }

        public static bool operator ==(Scene a, Scene b) => a._data == b._data;

        public static bool operator !=(Scene a, Scene b) => a._data != b._data;

        public override bool Equals(object obj) => obj is Scene other && other._data == _data;

        public override int GetHashCode() => _data?.Handle ?? 0;
    }

    public static class SceneManager
    {
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static int sceneCountInBuildSettings => Engine.BuildScenes.Count;

        public static Scene GetActiveScene() => new Scene(Engine.ActiveScene);

        // Null, with an error logged, for a scene that is not in the build settings.
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            // Only the bare scene name matches here, while Unity also accepts the scene's path.
            int buildIndex = Engine.BuildScenes.FindIndex(scene => scene.Name == sceneName);
            if (buildIndex < 0)
            {
                Debug.LogError($"Scene '{sceneName}' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                return null;
            }

            // mode is not passed on, so an Additive load is not told apart from a Single one,
            // while Unity keeps the scenes already loaded for Additive.
            return Engine.QueueSceneLoad(buildIndex, 0f, false);
        }

        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single)
        {
            if (sceneBuildIndex < 0 || sceneBuildIndex >= Engine.BuildScenes.Count)
            {
                Debug.LogError($"Cannot load scene: Invalid scene index {sceneBuildIndex}.");
                return;
            }

            // mode is dropped here as well, so Additive and Single reach the load queue alike.
            Engine.QueueSceneLoad(sceneBuildIndex, 0.9f, true);
        }

        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            // An unknown name becomes index -1 and logs the invalid-index error, not Unity's
            // message about the build settings.
            LoadScene(Engine.BuildScenes.FindIndex(scene => scene.Name == sceneName), mode);
        }

        public static void MoveGameObjectToScene(GameObject go, Scene scene)
        {
            // There is no root check here, while Unity moves only root GameObjects.
            Engine.MoveToScene(go, scene.Data);
        }

        internal static void ClearListeners()
        {
            sceneLoaded = null;
        }

        internal static void RaiseSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            sceneLoaded?.Invoke(scene, mode);
        }
    }

    public static class SceneUtility
    {
        public static string GetScenePathByBuildIndex(int buildIndex)
        {
            if (buildIndex < 0 || buildIndex >= Engine.BuildScenes.Count)
            {
                return "";
            }

            // The path is always built from the name under Assets/Scenes, while in Unity it is the
            // scene asset's real location.
            return $"Assets/Scenes/{Engine.BuildScenes[buildIndex].Name}.unity";
        }
    }
}

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        internal int BuildIndex;

        public float progress { get; internal set; }

        public bool isDone { get; internal set; }

        public bool allowSceneActivation { get; set; } = true;
    }

    // A loaded scene (or the DontDestroyOnLoad scene).
    internal sealed class SceneData
    {
        private static int _nextHandle;

        internal readonly int Handle = ++_nextHandle;
        internal string Name;
        internal int BuildIndex = -1;
        internal bool IsLoaded = true;
    }
}
