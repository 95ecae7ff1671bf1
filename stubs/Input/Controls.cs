// Stand-in for the Input System's controls: buttons and keys with their per-frame edges, and 2D values
// (mouse position, delta, scroll). The player sets them through InputHost.
namespace UnityEngine.InputSystem
{
    public class ButtonControl
    {
        internal ButtonControl(string name)
        {
            this.name = name;
        }

        // The control's name in binding paths ("escape", "1", "leftButton").
        public string name { get; }
        public bool isPressed { get; private set; }
        public bool wasPressedThisFrame { get; private set; }
        public bool wasReleasedThisFrame { get; private set; }

        internal void Set(bool down)
        {
            if (down == isPressed)
            {
                return;
            }
            isPressed = down;
            if (down)
            {
                wasPressedThisFrame = true;
            }
            else
            {
                wasReleasedThisFrame = true;
            }
        }

        internal void BeginFrame()
        {
            wasPressedThisFrame = false;
            wasReleasedThisFrame = false;
        }

        internal void Reset()
        {
            isPressed = false;
            BeginFrame();
        }
    }

    public class KeyControl : ButtonControl
    {
        internal KeyControl(string name) : base(name)
        {
        }
    }

    public class Vector2Control
    {
        internal Vector2 Value;

        public Vector2 ReadValue()
        {
            return Value;
        }
    }
}
