// Stand-in for Unity's Component, Behaviour and MonoBehaviour (messages are sent by the Engine, coroutines run there).
using System.Collections;

namespace UnityEngine
{
    public class Component : Object
    {
        public GameObject gameObject { get; private set; }

        public Transform transform => gameObject.transform;

        public string tag
        {
            get => gameObject.tag;
            set => gameObject.tag = value;
        }

        public override string name
        {
            get => gameObject.name;
            set => gameObject.name = value;
        }

        internal void Attach(GameObject owner)
        {
            gameObject = owner;
        }

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T[] GetComponents<T>() => gameObject.GetComponents<T>();

        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);

        public T[] GetComponentsInParent<T>(bool includeInactive = false) => gameObject.GetComponentsInParent<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        private bool _enabled = true;

        // Lifecycle bookkeeping of the Engine.
        internal bool Awoken;
        internal bool EnableSent;
        internal bool Started;
        internal readonly int Sequence = Engine.NextSequence();

        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value)
                {
                    return;
                }

                _enabled = value;
                if (value)
                {
                    Engine.ActivateBehaviour(this);
                }
                else
                {
                    Engine.DisableBehaviour(this);
                }
            }
        }

        public bool isActiveAndEnabled => _enabled && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);

        /// <summary>
        /// Only the Coroutine overload exists here. Unity also stops a coroutine by IEnumerator or
        /// by method name, and offers StopAllCoroutines.
        /// </summary>
        public void StopCoroutine(Coroutine routine) => Engine.StopCoroutine(routine);
    }
}
