// Stand-in for Unity's uGUI controls: Selectable, Button (onClick) and Slider (a clamped value).
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Selectable : Behaviour
    {
        public enum Transition { None, ColorTint, SpriteSwap, Animation }

        public bool interactable { get; set; } = true;
        public Transition transition { get; set; } = Transition.ColorTint;
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        // A click as the EventSystem delivers it: only an active, enabled and interactable button reacts.
        internal bool Press()
        {
            if (!isActiveAndEnabled || !interactable)
            {
                return false;
            }
            onClick.Invoke();
            return true;
        }
    }

    public class Slider : Selectable
    {
        private float _minValue;
        private float _maxValue = 1f;
        private float _value;

        public float minValue
        {
            get => _minValue;
            set { _minValue = value; this.value = _value; }
        }

        public float maxValue
        {
            get => _maxValue;
            set { _maxValue = value; this.value = _value; }
        }

        /// <summary>
        /// Setting value here raises no onValueChanged and does no wholeNumbers rounding, unlike
        /// Unity's Slider, which does both.
        /// </summary>
        public float value
        {
            get => _value;
            set => _value = System.Math.Clamp(value, System.Math.Min(_minValue, _maxValue), System.Math.Max(_minValue, _maxValue));
        }
    }
}
