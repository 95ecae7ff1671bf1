// Stand-in for Unity's UnityEngine.Events.UnityEvent: a list of parameterless callbacks, persistent (set up by the
// scene, as the inspector would) and runtime (AddListener), all called by Invoke.
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public class UnityEvent
    {
        private readonly List<UnityAction> _persistent = new List<UnityAction>();
        private readonly List<UnityAction> _runtime = new List<UnityAction>();

        public void AddListener(UnityAction call)
        {
            if (call != null)
            {
                _runtime.Add(call);
            }
        }

        // Removes every runtime listener equal to call (the same instance or a delegate of the same method and target).
        public void RemoveListener(UnityAction call)
        {
            _runtime.RemoveAll(listener => listener.Equals(call));
        }

        // For the host that builds a scene: a listener wired in the scene asset.
        public void AddPersistentListener(UnityAction call)
        {
            if (call != null)
            {
                _persistent.Add(call);
            }
        }

        public void Invoke()
        {
            // Listeners may add or remove listeners while being called: call the ones present at the start.
            var calls = new List<UnityAction>(_persistent);
            calls.AddRange(_runtime);
            foreach (var call in calls)
            {
                call();
            }
        }
    }
}
