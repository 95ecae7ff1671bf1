/*
 * Drives the obstacle panel. Start finds the Bear, KillerWhale and IceSlide icons, and the Reset
 * graphic if none is assigned, by child name and gives each a Button; clicks go either to
 * PlacementInputBridge.ToggleKind or to a scene restart. The bridge is looked up once in Start,
 * and its OnSelectionChanged event recolors the icons. Update copies the bridge's three limits
 * into each icon's "Uses" label every frame. OnDestroy removes the handler so the bridge no longer
 * calls into a destroyed panel.
 */
using ProjSun.ECS.Components;
using ProjSun.Scene;
using UnityEngine;
using UnityEngine.UI;

namespace ProjSun.Gameplay
{
    /// <summary>
    /// ObstaclePanelController manages the UI controls for toggling influencer types and restarting the level.
    /// </summary>
    public sealed class ObstaclePanelController : MonoBehaviour
    {
        // Colors
        private static readonly Color SelectedColor   = new Color(0.53f, 0.81f, 0.98f, 1.0f);
        private static readonly Color DeselectedColor = Color.white;

        // Child graphics
        private Graphic _bearIcon;
        private Graphic _killerWhaleIcon;
        private Graphic _iceSlideIcon;
        /// <summary>
        /// Only the reset button can be set in the Inspector; when it is left empty, Start looks
        /// for a child named "Reset".
        /// </summary>
        [SerializeReference]
        private Graphic _resetButton;

        // Child text
        TMPro.TextMeshProUGUI _bearUses;
        TMPro.TextMeshProUGUI _killerWhaleUses;
        TMPro.TextMeshProUGUI _iceSlideUses;

        // Reference to the placement bridge (for toggling placement mode)
        private PlacementInputBridge _bridge;

        private void Start()
        {
            // Resolve child graphics
            _bearIcon        = GetChildGraphic("Bear");
            _killerWhaleIcon = GetChildGraphic("KillerWhale");
            _iceSlideIcon    = GetChildGraphic("IceSlide");
            if (!_resetButton)
            {
                _resetButton = GetChildGraphic("Reset");
            }
            // Resolve the Uses text
            _bearUses        = _bearIcon.transform.Find("Uses").gameObject.GetComponent<TMPro.TextMeshProUGUI>();
            _killerWhaleUses = _killerWhaleIcon.transform.Find("Uses").gameObject.GetComponent<TMPro.TextMeshProUGUI>();
            _iceSlideUses    = _iceSlideIcon.transform.Find("Uses").gameObject.GetComponent<TMPro.TextMeshProUGUI>();

            // Wire Button components for click detection
            WireButton(_bearIcon,        InfluencerKind.Attractor);
            WireButton(_killerWhaleIcon, InfluencerKind.Repulsor);
            WireButton(_iceSlideIcon,    InfluencerKind.Slide  );
            WireButton(_resetButton,     () => SceneTransitionManager.Instance.RestartCurrentScene());

            // Find the placement bridge in the scene and subscribe to selection changes
            _bridge = FindFirstObjectByType<PlacementInputBridge>();
            if (_bridge != null)
            {
                _bridge.OnSelectionChanged += RefreshColors;
            }

            // Initial color pass
            RefreshColors(_bridge?.SelectedKind);
        }

        private void Update()
        {
            if (_bridge == null)
            {
                return;
            }

            // Unity's bool conversion is false for both null and destroyed components, so a
            // missing label is skipped instead of written.
            if (_bearUses)
            {
                _bearUses.text = $"{_bridge.AttractorLimit}";
            }

            if (_killerWhaleUses)
            {
                _killerWhaleUses.text = $"{_bridge.RepulsorLimit}";
            }

            if (_iceSlideUses)
            {
                _iceSlideUses.text = $"{_bridge.SlideLimit}";
            }
        }

        private void OnDestroy()
        {
            if (_bridge != null)
            {
                _bridge.OnSelectionChanged -= RefreshColors;
            }
        }

        /// <summary>
        /// Looks only at direct children, because Find is given a plain name; it returns null when
        /// the child or its Graphic is absent, and WireButton and RefreshColors both accept that
        /// null.
        /// </summary>
        private Graphic GetChildGraphic(string childName)
        {
            Transform child = transform.Find(childName);
            return child != null ? child.GetComponent<Graphic>() : null;
        }

        // Attach a Button to the icon GameObject and wire onClick to call.
        // Uses Transition.None so no tinting interferes with our color logic.
        private void WireButton(Graphic icon, UnityEngine.Events.UnityAction call)
        {
            if (icon == null) return;

            Button btn = icon.gameObject.GetComponent<Button>();
            if (btn == null)
            {
                btn = icon.gameObject.AddComponent<Button>();
            }

            btn.transition = Selectable.Transition.None;

            // Listeners are only ever added here, so wiring the same icon twice would run the
            // action twice per click.
            btn.onClick.AddListener(call);
        }

        // Shorthand overload for wiring InfluencerKind toggles.
        private void WireButton(Graphic icon, InfluencerKind kind)
        {
            // The lambda checks _bridge again when clicked, since no bridge may exist in the
            // scene.
            WireButton(icon, () => { if (_bridge != null) _bridge.ToggleKind(kind); });
        }

        /// <summary>
        /// Compares the nullable selection against each kind: for example, Repulsor tints only the
        /// KillerWhale icon blue, and null leaves all three white.
        /// </summary>
        private void RefreshColors(InfluencerKind? selected)
        {
            if (_bearIcon != null)
            {
                _bearIcon.color = selected == InfluencerKind.Attractor ? SelectedColor : DeselectedColor;
            }

            if (_killerWhaleIcon != null)
            {
                _killerWhaleIcon.color = selected == InfluencerKind.Repulsor ? SelectedColor : DeselectedColor;
            }

            if (_iceSlideIcon != null)
            {
                _iceSlideIcon.color = selected == InfluencerKind.Slide ? SelectedColor : DeselectedColor;
            }
        }
    }
}
