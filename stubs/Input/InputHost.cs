// Stand-in for the Input System's event feed: the player drives the Keyboard, the Mouse and the actions through
// this class, once a frame (BeginFrame, then the frame's input, then FireActions before the scripts update).
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    internal static class InputHost
    {
        // Clears the frame edges (pressed/released this frame), the mouse delta and the scroll; held state stays.
        internal static void BeginFrame()
        {
            foreach (ButtonControl control in AllButtons())
            {
                control.BeginFrame();
            }
            Mouse.current.delta.Value = Vector2.zero;
            Mouse.current.scroll.Value = Vector2.zero;
        }

        // name: a key as the script spells it ("1", "q", "f3", "escape", "uparrow", "leftshift", "leftalt"...) or a
        // mouse button ("left", "right", "middle"). False if no control has that name.
        internal static bool SetButton(string name, bool down)
        {
            ButtonControl control = Find(name);
            if (control == null)
            {
                return false;
            }
            control.Set(down);
            return true;
        }

        // Pixels, origin bottom-left; the move is added to this frame's delta.
        internal static void SetMousePosition(float x, float y)
        {
            Mouse mouse = Mouse.current;
            Vector2 old = mouse.position.Value;
            mouse.delta.Value = new Vector2(mouse.delta.Value.x + x - old.x, mouse.delta.Value.y + y - old.y);
            mouse.position.Value = new Vector2(x, y);
        }

        internal static void AddScroll(float y)
        {
            Mouse mouse = Mouse.current;
            mouse.scroll.Value = new Vector2(mouse.scroll.Value.x, mouse.scroll.Value.y + y);
        }

        // Each enabled action one of whose controls went down this frame performs once.
        internal static void FireActions()
        {
            Fire(null);
        }

        // The same, for the actions bound to this one control (named as in SetButton).
        internal static void FireActions(string name)
        {
            ButtonControl control = Find(name);
            if (control != null)
            {
                Fire(control);
            }
        }

        // Everything released, the mouse at (0, 0), every action disabled.
        internal static void Reset()
        {
            foreach (ButtonControl control in AllButtons())
            {
                control.Reset();
            }
            Mouse.current.position.Value = Vector2.zero;
            Mouse.current.delta.Value = Vector2.zero;
            Mouse.current.scroll.Value = Vector2.zero;
            foreach (InputAction action in InputAction.Enabled.ToArray())
            {
                action.Disable();
            }
        }

        private static ButtonControl Find(string name)
        {
            return Mouse.current.FindButton(name) ?? Keyboard.current.FindKey(name);
        }

        private static void Fire(ButtonControl only)
        {
            foreach (InputAction action in InputAction.Enabled.ToArray())
            {
                if (action.enabled && action.WentDownThisFrame(only))
                {
                    action.Perform();
                }
            }
        }

        private static IEnumerable<ButtonControl> AllButtons()
        {
            foreach (KeyControl key in Keyboard.current.allKeys)
            {
                yield return key;
            }
            foreach (ButtonControl button in Mouse.current.buttons)
            {
                yield return button;
            }
        }
    }
}
