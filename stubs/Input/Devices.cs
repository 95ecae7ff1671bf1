// Stand-in for the Input System's devices: the one Keyboard and the one Mouse, always present.
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public class Keyboard
    {
        private readonly Dictionary<string, KeyControl> _keys = new Dictionary<string, KeyControl>(System.StringComparer.OrdinalIgnoreCase);

        private Keyboard()
        {
            for (char c = 'a'; c <= 'z'; c++)
            {
                AddKey(c.ToString());
            }
            for (int i = 0; i <= 9; i++)
            {
                AddKey(i.ToString());
            }
            for (int i = 1; i <= 12; i++)
            {
                AddKey("f" + i);
            }
            // Only these keys exist; Unity's keyboard also has punctuation, numpad and other keys,
            // for which FindKey returns null here.
            foreach (string name in new[] { "escape", "space", "enter", "tab", "backspace", "upArrow", "downArrow", "leftArrow",
                "rightArrow", "leftShift", "rightShift", "leftAlt", "rightAlt", "leftCtrl", "rightCtrl" })
            {
                AddKey(name);
            }
        }

        public static Keyboard current { get; } = new Keyboard();

        public KeyControl f3Key => _keys["f3"];
        public KeyControl qKey => _keys["q"];
        public KeyControl eKey => _keys["e"];
        public KeyControl wKey => _keys["w"];
        public KeyControl aKey => _keys["a"];
        public KeyControl sKey => _keys["s"];
        public KeyControl dKey => _keys["d"];
        public KeyControl upArrowKey => _keys["upArrow"];
        public KeyControl downArrowKey => _keys["downArrow"];
        public KeyControl leftArrowKey => _keys["leftArrow"];
        public KeyControl rightArrowKey => _keys["rightArrow"];
        public KeyControl leftShiftKey => _keys["leftShift"];
        public KeyControl rightShiftKey => _keys["rightShift"];
        public KeyControl leftAltKey => _keys["leftAlt"];
        public KeyControl rightAltKey => _keys["rightAlt"];
        internal IEnumerable<KeyControl> allKeys => _keys.Values;

        // A key by its control name, any case ("q", "1", "f3", "escape", "leftArrow" or "leftarrow"); null if none.
        internal KeyControl FindKey(string name)
        {
            return _keys.TryGetValue(name, out KeyControl key) ? key : null;
        }

        private void AddKey(string name)
        {
            _keys.Add(name, new KeyControl(name));
        }
    }

    public class Mouse
    {
        private Mouse()
        {
        }

        public static Mouse current { get; } = new Mouse();

        public Vector2Control position { get; } = new Vector2Control();
        public Vector2Control delta { get; } = new Vector2Control();
        public Vector2Control scroll { get; } = new Vector2Control();
        public ButtonControl leftButton { get; } = new ButtonControl("leftButton");
        public ButtonControl rightButton { get; } = new ButtonControl("rightButton");
        /// <summary>
        /// Unity's mouse also has forward and back buttons, which this stub lacks.
        /// </summary>
        public ButtonControl middleButton { get; } = new ButtonControl("middleButton");

        internal ButtonControl[] buttons => new[] { leftButton, rightButton, middleButton };

        // A button by its control name ("leftButton") or the player's short name ("left"), any case; null if none.
        internal ButtonControl FindButton(string name)
        {
            foreach (ButtonControl button in buttons)
            {
                if (string.Equals(button.name, name, System.StringComparison.OrdinalIgnoreCase)
                    || string.Equals(button.name, name + "Button", System.StringComparison.OrdinalIgnoreCase))
                {
                    return button;
                }
            }
            return null;
        }
    }
}
