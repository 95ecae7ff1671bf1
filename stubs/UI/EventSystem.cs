// Stand-in for Unity's EventSystem: `current` is the first enabled one; there are no screen rects, so the pointer
// is never over a UI object (the player clicks buttons by name instead).
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        private static readonly List<EventSystem> _enabled = new List<EventSystem>();

        public static EventSystem current => _enabled.Count > 0 ? _enabled[0] : null;

        public bool IsPointerOverGameObject()
        {
            return false;
        }

        private void OnEnable()
        {
            if (!_enabled.Contains(this))
            {
                _enabled.Add(this);
            }
        }

        private void OnDisable()
        {
            _enabled.Remove(this);
        }
    }
}
