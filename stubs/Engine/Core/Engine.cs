// Stand-in for Unity's native engine core: the object registry, MonoBehaviour messages (by reflection),
// activation, destruction at frame end, coroutines and scene loading. Driven by the Player.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    internal static class Engine
    {
        internal sealed class BuildScene
        {
            internal string Name;
            internal Action Build;
        }

        private static readonly Dictionary<(Type, string), MethodInfo> _messages = new Dictionary<(Type, string), MethodInfo>();
        private static readonly Dictionary<Type, int> _executionOrders = new Dictionary<Type, int>();
        private static readonly List<GameObject> _objects = new List<GameObject>();
        private static readonly List<Object> _destroyQueue = new List<Object>();
        private static readonly List<Coroutine> _coroutines = new List<Coroutine>();
        private static readonly List<AsyncOperation> _sceneLoads = new List<AsyncOperation>();
        private static int _sequence;

        internal static readonly List<BuildScene> BuildScenes = new List<BuildScene>();
        internal static SceneData ActiveScene;
        internal static SceneData DontDestroyScene;
        internal static SceneData SceneBeingBuilt;
        internal static bool BuildingAssets;

        static Engine()
        {
            Reset();
        }

        internal static int NextSequence() => ++_sequence;

        // Every object vanishes (no messages, as when the player exits) and an empty active scene starts (tests).
        internal static void Reset()
        {
            foreach (GameObject go in _objects)
            {
                foreach (Component component in go.Components)
                {
                    component.IsDestroyed = true;
                }

                go.IsDestroyed = true;
            }

            _objects.Clear();
            _destroyQueue.Clear();
            _coroutines.Clear();
            _sceneLoads.Clear();
            SceneManager.ClearListeners();
            ActiveScene = new SceneData { Name = "Untitled" };
            DontDestroyScene = new SceneData { Name = "DontDestroyOnLoad" };
            SceneBeingBuilt = null;
            BuildingAssets = false;
            Application.QuitRequested = false;
            Time.Reset();
        }

        internal static void Register(GameObject go)
        {
            _objects.Add(go);
            go.IsAsset = BuildingAssets;
            go.Scene = BuildingAssets ? null : SceneBeingBuilt ?? ActiveScene;
        }

        // Live objects of the loaded scenes (the DontDestroyOnLoad scene included), in creation order.
        internal static List<GameObject> SceneObjects()
        {
            return _objects.FindAll(go => !go.IsAsset && go.Scene != null && go.Scene.IsLoaded && !go.IsDestroyed);
        }

        internal static List<T> FindObjects<T>(bool includeInactive, bool includeAssets) where T : Object
        {
            var found = new List<T>();
            foreach (GameObject go in includeAssets ? _objects.ToList() : SceneObjects())
            {
                if (go.IsDestroyed || (!includeInactive && !go.activeInHierarchy))
                {
                    continue;
                }

                if (go is T match)
                {
                    found.Add(match);
                    continue;
                }

                foreach (Component component in go.Components)
                {
                    if (component is T typed && !component.IsDestroyed)
                    {
                        found.Add(typed);
                    }
                }
            }

            return found;
        }

        internal static void MoveToScene(GameObject go, SceneData scene, bool asset = false)
        {
            go.Scene = scene;
            go.IsAsset = asset;
            for (int i = 0; i < go.transform.childCount; i++)
            {
                MoveToScene(go.transform.GetChild(i).gameObject, scene, asset);
            }
        }

        private static bool ReceivesMessages(GameObject go)
        {
            return !go.IsAsset && go.Scene != null && go.Scene != SceneBeingBuilt && !go.IsDestroyed;
        }

        internal static void ActivateBehaviour(Behaviour behaviour)
        {
            GameObject go = behaviour.gameObject;
            if (!ReceivesMessages(go) || !go.activeInHierarchy)
            {
                return;
            }

            if (!behaviour.Awoken)
            {
                behaviour.Awoken = true;
                Send(behaviour, "Awake");
            }

            if (behaviour.enabled && !behaviour.EnableSent && go.activeInHierarchy && !behaviour.IsDestroyed)
            {
                behaviour.EnableSent = true;
                Send(behaviour, "OnEnable");
            }
        }

        internal static void DisableBehaviour(Behaviour behaviour)
        {
            if (behaviour.EnableSent)
            {
                behaviour.EnableSent = false;
                Send(behaviour, "OnDisable");
            }
        }

        internal static List<(GameObject, bool)> CaptureActivity(GameObject root)
        {
            var states = new List<(GameObject, bool)>();
            foreach (GameObject go in Hierarchy(root))
            {
                states.Add((go, go.activeInHierarchy));
            }

            return states;
        }

        internal static void ApplyActivity(List<(GameObject, bool)> before)
        {
            foreach ((GameObject go, bool wasActive) in before)
            {
                bool isActive = go.activeInHierarchy;
                if (isActive == wasActive)
                {
                    continue;
                }

                foreach (Behaviour behaviour in go.Components.OfType<Behaviour>().ToArray())
                {
                    if (isActive)
                    {
                        ActivateBehaviour(behaviour);
                    }
                    else
                    {
                        DisableBehaviour(behaviour);
                        StopCoroutines(behaviour as MonoBehaviour);
                    }
                }
            }
        }

        internal static void QueueDestroy(Object obj)
        {
            if (!_destroyQueue.Contains(obj))
            {
                _destroyQueue.Add(obj);
            }
        }

        internal static void FlushDestroyQueue()
        {
            Object[] queued = _destroyQueue.ToArray();
            _destroyQueue.Clear();
            foreach (Object obj in queued)
            {
                DestroyNow(obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.IsDestroyed)
            {
                return;
            }

            if (obj is GameObject go)
            {
                List<GameObject> hierarchy = Hierarchy(go);
                foreach (Behaviour behaviour in hierarchy.SelectMany(g => g.Components.OfType<Behaviour>()).ToArray())
                {
                    DisableBehaviour(behaviour);
                }

                foreach (Behaviour behaviour in hierarchy.SelectMany(g => g.Components.OfType<Behaviour>()).ToArray())
                {
                    DestroyComponent(behaviour);
                }

                go.transform.DetachFromParent();
                foreach (GameObject member in hierarchy)
                {
                    foreach (Component component in member.Components)
                    {
                        component.IsDestroyed = true;
                    }

                    member.IsDestroyed = true;
                    _objects.Remove(member);
                }
            }
            else if (obj is Component component && !(component is Transform))
            {
                if (component is Behaviour behaviour)
                {
                    DisableBehaviour(behaviour);
                }

                DestroyComponent(component);
                component.gameObject.Components.Remove(component);
            }
            else
            {
                obj.IsDestroyed = true;
            }
        }

        private static void DestroyComponent(Component component)
        {
            if (component is Behaviour behaviour && behaviour.Awoken && !behaviour.IsDestroyed)
            {
                Send(behaviour, "OnDestroy");
            }

            StopCoroutines(component as MonoBehaviour);
            component.IsDestroyed = true;
        }

        private static List<GameObject> Hierarchy(GameObject root)
        {
            var all = new List<GameObject> { root };
            for (int i = 0; i < all.Count; i++)
            {
                Transform t = all[i].transform;
                for (int c = 0; c < t.childCount; c++)
                {
                    all.Add(t.GetChild(c).gameObject);
                }
            }

            return all;
        }

        // Messages, sent by reflection as Unity does; an exception is logged and the frame goes on.
        internal static void Send(Behaviour behaviour, string message)
        {
            MethodInfo method = FindMessage(behaviour.GetType(), message);
            if (method == null)
            {
                return;
            }

            try
            {
                method.Invoke(behaviour, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        internal static MethodInfo FindMessage(Type type, string message)
        {
            if (_messages.TryGetValue((type, message), out MethodInfo method))
            {
                return method;
            }

            for (Type current = type; current != null && current != typeof(MonoBehaviour); current = current.BaseType)
            {
                // Only parameterless methods match, since Send passes no arguments. Unity also
                // delivers messages that take an argument, such as OnTriggerEnter with its
                // Collider.
                method = current.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (method != null)
                {
                    break;
                }
            }

            _messages[(type, message)] = method;
            return method;
        }

        /// <summary>
        /// Only the DefaultExecutionOrder attribute counts here. Unity also applies the order set
        /// in the project's Script Execution Order settings.
        /// </summary>
        private static int ExecutionOrder(Type type)
        {
            if (!_executionOrders.TryGetValue(type, out int order))
            {
                order = type.GetCustomAttribute<DefaultExecutionOrderAttribute>()?.order ?? 0;
                _executionOrders[type] = order;
            }

            return order;
        }

        // Active, enabled behaviours in execution order (DefaultExecutionOrder, then creation).
        internal static List<Behaviour> ActiveBehaviours()
        {
            var behaviours = new List<Behaviour>();
            foreach (GameObject go in SceneObjects())
            {
                if (go.activeInHierarchy)
                {
                    behaviours.AddRange(go.Components.OfType<Behaviour>().Where(b => b.enabled && b.EnableSent));
                }
            }

            return Ordered(behaviours);
        }

        /// <summary>
        /// Equal orders fall back to creation sequence, so the order here is fixed, whereas Unity
        /// leaves the order of scripts with equal execution order undefined.
        /// </summary>
        private static List<Behaviour> Ordered(IEnumerable<Behaviour> behaviours)
        {
            return behaviours.OrderBy(b => ExecutionOrder(b.GetType())).ThenBy(b => b.Sequence).ToList();
        }

        internal static void SendToActive(string message, Func<Behaviour, bool> filter = null)
        {
            foreach (Behaviour behaviour in ActiveBehaviours())
            {
                if (behaviour.IsDestroyed || !behaviour.isActiveAndEnabled || (filter != null && !filter(behaviour)))
                {
                    continue;
                }

                Send(behaviour, message);
            }
        }

        internal static void SendStart()
        {
            SendToActive("Start", behaviour =>
            {
                if (behaviour.Started)
                {
                    return false;
                }

                behaviour.Started = true;
                return true;
            });
        }

        internal static void SendToStarted(string message) => SendToActive(message, behaviour => behaviour.Started);

        // Coroutines: run at once up to the first yield, then resumed once a frame after Update.
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{owner.name}' is inactive!");
                return null;
            }

            var coroutine = new Coroutine(owner, routine) { StartFrame = Time.frameCount };
            _coroutines.Add(coroutine);
            Advance(coroutine);
            return coroutine;
        }

        internal static void StopCoroutine(Coroutine coroutine)
        {
            if (coroutine != null)
            {
                coroutine.Done = true;
            }
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            if (owner is null)
            {
                return;
            }

            foreach (Coroutine coroutine in _coroutines)
            {
                if (ReferenceEquals(coroutine.Owner, owner))
                {
                    coroutine.Done = true;
                }
            }
        }

        internal static void RunCoroutines()
        {
            foreach (Coroutine coroutine in _coroutines.ToArray())
            {
                if (coroutine.Done || coroutine.StartFrame == Time.frameCount)
                {
                    continue;
                }

                // Any other yielded value, including WaitForEndOfFrame and WaitForFixedUpdate,
                // resumes on the next frame's pass. Unity resumes those at the end of the current
                // frame or after the physics step.
                switch (coroutine.WaitingFor)
                {
                    case WaitForSeconds _ when Time.time < coroutine.ResumeTime:
                    case Coroutine other when !other.Done:
                    case AsyncOperation operation when !operation.isDone:
                        continue;
                }

                coroutine.WaitingFor = null;
                Advance(coroutine);
            }

            _coroutines.RemoveAll(coroutine => coroutine.Done);
        }

        private static void Advance(Coroutine coroutine)
        {
            while (!coroutine.Done && coroutine.Stack.Count > 0)
            {
                IEnumerator top = coroutine.Stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    coroutine.Done = true;
                    return;
                }

                if (!moved)
                {
                    coroutine.Stack.Pop();
                    continue;
                }

                object yielded = top.Current;
                if (yielded is IEnumerator nested)
                {
                    coroutine.Stack.Push(nested);
                    continue;
                }

                if (yielded is WaitForSeconds wait)
                {
                    coroutine.ResumeTime = Time.time + wait.Seconds;
                }

                coroutine.WaitingFor = yielded;
                return;
            }

            coroutine.Done = true;
        }

        // Scene loading: progress climbs to 0.9 over a few frames, then the scene is activated when allowed.
        internal static AsyncOperation QueueSceneLoad(int buildIndex, float progress, bool allowActivation)
        {
            var operation = new AsyncOperation { BuildIndex = buildIndex, progress = progress, allowSceneActivation = allowActivation };
            _sceneLoads.Add(operation);
            return operation;
        }

        internal static void ProcessSceneLoads()
        {
            if (_sceneLoads.Count == 0)
            {
                return;
            }

            AsyncOperation operation = _sceneLoads[0];
            if (operation.progress < 0.9f)
            {
                // Starting from 0, progress reads 0.3, 0.6 and then 0.9 over three calls, whatever
                // the scene, and only the first queued load advances. Unity's progress follows the
                // actual loading work.
                operation.progress = Math.Min(0.9f, operation.progress + 0.3f);
                return;
            }

            if (!operation.allowSceneActivation)
            {
                return;
            }

            _sceneLoads.RemoveAt(0);
            LoadSceneNow(operation.BuildIndex);
            operation.progress = 1f;
            operation.isDone = true;
        }

        // Single mode: the old scenes' objects are destroyed, the new scene is built, then its objects wake up.
        internal static void LoadSceneNow(int buildIndex)
        {
            // Loading is Single mode only: each root object outside DontDestroyOnLoad is destroyed
            // at once, its children with it. Unity also offers additive loading, which keeps the
            // loaded scenes.
            foreach (GameObject go in SceneObjects())
            {
                if (go.Scene != DontDestroyScene && go.transform.parent == null)
                {
                    DestroyNow(go);
                }
            }

            ActiveScene.IsLoaded = false;
            var scene = new SceneData { Name = BuildScenes[buildIndex].Name, BuildIndex = buildIndex };
            ActiveScene = scene;
            SceneBeingBuilt = scene;
            try
            {
                BuildScenes[buildIndex].Build();
            }
            finally
            {
                SceneBeingBuilt = null;
            }

            var behaviours = SceneObjects().Where(go => go.Scene == scene).SelectMany(go => go.Components.OfType<Behaviour>());
            foreach (Behaviour behaviour in Ordered(behaviours))
            {
                ActivateBehaviour(behaviour);
            }

            SceneManager.RaiseSceneLoaded(new Scene(scene), LoadSceneMode.Single);
        }
    }
}
