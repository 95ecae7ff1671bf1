using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    /// <summary>
    /// Cycles Time.timeScale through 3 tiers each click:
    ///   Normal (1x) → Fast (5x) → Ultra (10x) → Normal …
    ///
    /// Attach to the fast-forward button. Optionally assign a <see cref="Graphic"/>
    /// (the button's own Image) so its color changes with the active tier.
    /// </summary>
    public class FastForwardToggle : MonoBehaviour
    {
        [SerializeField]
        private Color inactiveColor = new Color(1f,1f,1f,1f);

        [SerializeField]
        private Color fastColor = new Color( 0.85f, 0.45f, 0.10f, 1f);

        [SerializeField]
        private Color ultraColor = new Color(0.85f, 0.10f, 0.10f, 1f);

        private const float SpeedNormal = 1f;
        private const float SpeedFast   = 5f;
        private const float SpeedUltra  = 10f;

        private Graphic _icon;
        /// <summary>
        /// Starts at 0 and is never read back from Time.timeScale, so the first click always sets
        /// 5x.
        /// </summary>
        private int     _tier; // 0 = normal | 1 = fast | 2 = ultra

        private void Awake()
        {
            // Only a Graphic on this same GameObject is used; without one the speed still changes
            // but no color does.
            _icon = GetComponent<Graphic>();
        }

        public void Toggle()
        {
            // Wraps 2 back to 0, so the third click restores 1x.
            _tier = (_tier + 1) % 3;
            switch (_tier)
            {
                case 1:  Time.timeScale = SpeedFast;  break;
                case 2:  Time.timeScale = SpeedUltra; break;
                default: Time.timeScale = SpeedNormal; break;
            }

            if (_icon != null)
            {
                _icon.color = _tier == 1 ? fastColor : _tier == 2 ? ultraColor : inactiveColor;
            }
        }
    }
}
