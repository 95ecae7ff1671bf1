/*
 * Builds the placement action map in code and hands it out through a small struct that looks each
 * action up by name. The map starts disabled, so callers enable it before any action fires, and
 * Dispose releases it.
 */
using System;
using UnityEngine.InputSystem;

namespace ProjSun.Gameplay
{
    /// <summary>
    /// The placement action map, in the form the Input System generates from PlacementInput.inputactions:
    /// Click places, Cancel clears the selection, the Select actions pick the influencer kind.
    /// </summary>
    public sealed class PlacementInput : IDisposable
    {
        private readonly InputActionMap _placement = new InputActionMap("Placement");

        public PlacementInput()
        {
            _placement.AddAction("Click", "<Mouse>/leftButton");
            // Cancel carries two bindings, so Escape and the right mouse button both trigger it.
            _placement.AddAction("Cancel", "<Keyboard>/escape").AddBinding("<Mouse>/rightButton");
            _placement.AddAction("SelectAttractor", "<Keyboard>/1");
            _placement.AddAction("SelectRepulsor", "<Keyboard>/2");
            _placement.AddAction("SelectSlide", "<Keyboard>/3");
        }

        /// <summary>
        /// Each access makes a new struct, but every copy wraps the same map, so enabling through
        /// one copy enables them all.
        /// </summary>
        public PlacementActions Placement => new PlacementActions(_placement);

        public void Dispose()
        {
            _placement.Dispose();
        }

        public readonly struct PlacementActions
        {
            private readonly InputActionMap _map;

            public PlacementActions(InputActionMap map)
            {
                _map = map;
            }

            /// <summary>
            /// FindAction gives null if a name here differs from one added in the constructor.
            /// </summary>
            public InputAction Click => _map.FindAction("Click");
            public InputAction Cancel => _map.FindAction("Cancel");
            public InputAction SelectAttractor => _map.FindAction("SelectAttractor");
            public InputAction SelectRepulsor => _map.FindAction("SelectRepulsor");
            public InputAction SelectSlide => _map.FindAction("SelectSlide");

            public void Enable() => _map.Enable();
            public void Disable() => _map.Disable();
        }
    }
}
