// Stand-in for Unity's GameObject: components, activation (with Awake/OnEnable/OnDisable) and lookup by name.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class GameObject : Object
    {
        internal readonly List<Component> Components = new List<Component>();
        internal SceneData Scene;
        internal bool IsAsset;
        private bool _activeSelf = true;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform();
            transform.Attach(this);
            Components.Add(transform);
            Engine.Register(this);
        }

        public Transform transform { get; }

        public GameObject gameObject => this;

        /// <summary>
        /// Any string is accepted as a tag in this stub, while Unity throws for a tag that is not
        /// defined in the Tag Manager.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        public bool activeSelf => _activeSelf;

        public bool activeInHierarchy => _activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public SceneManagement.Scene scene => new SceneManagement.Scene(Scene);

        public void SetActive(bool value)
        {
            if (_activeSelf == value)
            {
                return;
            }

            var before = Engine.CaptureActivity(this);
            _activeSelf = value;
            Engine.ApplyActivity(before);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            var component = (Component)Activator.CreateInstance(componentType, nonPublic: true);
            component.Attach(this);
            Components.Add(component);
            if (component is Behaviour behaviour)
            {
                Engine.ActivateBehaviour(behaviour);
            }

            return component;
        }

        public T GetComponent<T>()
        {
            foreach (Component component in Components)
            {
                if (component is T match)
                {
                    return match;
                }
            }

            return default;
        }

        public T[] GetComponents<T>()
        {
            var found = new List<T>();
            foreach (Component component in Components)
            {
                if (component is T match)
                {
                    found.Add(match);
                }
            }

            return found.ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            T[] found = GetComponentsInChildren<T>(includeInactive);
            return found.Length > 0 ? found[0] : default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            CollectInChildren(transform, includeInactive, found);
            return found.ToArray();
        }

        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            for (Transform current = transform; current != null; current = current.parent)
            {
                if (includeInactive || current.gameObject.activeInHierarchy)
                {
                    found.AddRange(current.gameObject.GetComponents<T>());
                }
            }

            return found.ToArray();
        }

        // Active GameObjects of the loaded scenes only, as in Unity.
        public static GameObject Find(string name)
        {
            foreach (GameObject go in Engine.SceneObjects())
            {
                // Only a whole-name match counts here, so a name containing '/' finds only an
                // object literally called that, while Unity reads '/' in the name as a path
                // through the hierarchy.
                if (go.name == name && go.activeInHierarchy)
                {
                    return go;
                }
            }

            return null;
        }

        private static void CollectInChildren<T>(Transform current, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !current.gameObject.activeInHierarchy)
            {
                return;
            }

            found.AddRange(current.gameObject.GetComponents<T>());
            for (int i = 0; i < current.childCount; i++)
            {
                CollectInChildren(current.GetChild(i), includeInactive, found);
            }
        }
    }
}
