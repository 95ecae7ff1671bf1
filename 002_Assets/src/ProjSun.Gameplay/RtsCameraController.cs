/*
 * Moves a strategy-style camera. Keys and screen-edge panning move it across the ground plane, the
 * scroll wheel moves it along its view direction within a height range, and middle-drag or
 * Alt+left-drag changes yaw and pitch. Yaw and pitch live in fields and are written to the
 * transform every frame, so an outside change of rotation must be followed by SyncFromTransform,
 * as SnapToPose does; otherwise the next Update overwrites it. Each frame ends by clamping the
 * height and, when enabled, the ground position. No input is handled during a scene transition or
 * without a keyboard.
 */
using UnityEngine;

namespace ProjSun.Gameplay
{
    public sealed class RtsCameraController : MonoBehaviour
    {
        [Header("Movement")]
        [Min(0f)] public float MoveSpeed = 18f;
        [Min(0f)] public float FastMoveMultiplier = 2f;
        [Tooltip("When enabled, moving the mouse to screen border pans camera.")]
        public bool UseEdgePan = true;
        /// <summary>
        /// Width in pixels of the screen-border zone that triggers edge panning.
        /// </summary>
        [Min(0f)] public float EdgePanPixels = 18f;

        [Header("Zoom")]
        [Min(0f)] public float ZoomStep = 6f;
        [Min(0f)] public float MinHeight = 8f;
        [Min(0f)] public float MaxHeight = 45f;

        [Header("Rotation")]
        [Min(0f)] public float YawSpeed = 0.15f;
        [Min(0f)] public float PitchSpeed = 0.12f;
        [Range(5f, 89f)] public float MinPitch = 20f;
        [Range(5f, 89f)] public float MaxPitch = 75f;

        [Header("Bounds")]
        public bool UseBounds = true;
        /// <summary>
        /// The vector's y component limits world Z, not height.
        /// </summary>
        public Vector2 MinBounds = new Vector2(-80f, -80f);
        public Vector2 MaxBounds = new Vector2(80f, 80f);
        public bool ShowBounds = true;

        private float _yaw;
        private float _pitch;

        private void Awake()
        {
            // Adopts the pose placed in the scene, clamped to the pitch and position limits.
            SyncFromTransform();
        }

        public void SnapToPose(Vector3 position, Quaternion rotation)
        {
            transform.SetPositionAndRotation(position, rotation);
            SyncFromTransform();
        }

        public void SyncFromTransform()
        {
            var euler = transform.rotation.eulerAngles;
            _yaw = euler.y;
            // eulerAngles.x lies in 0 to 360, so 350 becomes -10 here and then clamps up to
            // MinPitch.
            _pitch = NormalizePitch(euler.x);
            _pitch = Mathf.Clamp(_pitch, MinPitch, MaxPitch);
            ApplyRotation();
            ClampPosition();
        }

        private void Update()
        {
            if (ProjSun.Scene.SceneTransitionManager.IsTransitionActive)
                return;

            var keyboard = UnityEngine.InputSystem.Keyboard.current;
            if (keyboard == null)
                return;

            // Unscaled time keeps the camera moving when the game's time scale is zero.
            var dt = Time.unscaledDeltaTime;
            // Rotation is applied before movement, so panning uses this frame's facing.
            HandleRotation(keyboard);
            ApplyRotation();
            HandleMovement(keyboard, dt);
            HandleZoom();
            ClampPosition();
        }

        private void HandleMovement(UnityEngine.InputSystem.Keyboard keyboard, float deltaTime)
        {
            var moveInput = ReadKeyboardMove(keyboard);

            var mouse = UnityEngine.InputSystem.Mouse.current;
            // Edge panning is suppressed while rotating, because the dragged cursor may rest on a
            // screen edge.
            if (UseEdgePan && mouse != null && !IsRotating(keyboard, mouse))
                moveInput += ReadEdgePan(mouse.position.ReadValue());

            // Caps diagonal or combined input at length 1; (1, 1) becomes about (0.71, 0.71), and
            // keys plus edge pan (2, 0) become (1, 0).
            if (moveInput.sqrMagnitude > 1f)
                moveInput.Normalize();

            if (moveInput.sqrMagnitude <= 0f)
                return;

            float speed = MoveSpeed;
            if (keyboard.leftShiftKey.isPressed || keyboard.rightShiftKey.isPressed)
                speed *= FastMoveMultiplier;

            // Flattening to the ground plane keeps pitch from changing pan speed or height.
            var forward = transform.forward;
            forward.y = 0f;
            if (forward.sqrMagnitude > 0.0001f)
                forward.Normalize();

            var right = transform.right;
            right.y = 0f;
            if (right.sqrMagnitude > 0.0001f)
                right.Normalize();

            var worldMove = (forward * moveInput.y + right * moveInput.x) * (speed * deltaTime);
            transform.position += worldMove;
        }

        private void HandleZoom()
        {
            var mouse = UnityEngine.InputSystem.Mouse.current;
            if (mouse == null)
                return;

            float scrollY = mouse.scroll.ReadValue().y;
            if (Mathf.Abs(scrollY) < 0.01f)
                return;

            // For example a scroll value of 120 gives one step, so 6 units along the view
            // direction with the default ZoomStep.
            float steps = scrollY / 120f;
            var zoom = transform.forward * (steps * ZoomStep);
            // Shorten the step to what the height limits allow, so the camera stops instead of sliding on.
            float height = Mathf.Clamp(transform.position.y + zoom.y, MinHeight, MaxHeight);
            // At height 10 with MinHeight 8 and forward.y -0.7, the step's y is -4.2 and the
            // target 5.8 clamps to 8, so the vector is scaled by 2 / 4.2 and the camera moves down
            // exactly 2. The check avoids dividing by zero for a level view.
            if (zoom.y != 0f)
                zoom *= (height - transform.position.y) / zoom.y;
            transform.position += zoom;
        }

        private void HandleRotation(UnityEngine.InputSystem.Keyboard keyboard)
        {
            var mouse = UnityEngine.InputSystem.Mouse.current;
            if (mouse == null)
                return;

            if (!IsRotating(keyboard, mouse))
                return;

            var delta = mouse.delta.ReadValue();
            // Yaw grows without wrapping, which Quaternion.Euler accepts; only pitch is clamped.
            _yaw += delta.x * YawSpeed;
            _pitch -= delta.y * PitchSpeed;
            _pitch = Mathf.Clamp(_pitch, MinPitch, MaxPitch);
        }

        private bool IsRotating(UnityEngine.InputSystem.Keyboard keyboard, UnityEngine.InputSystem.Mouse mouse)
        {
            bool altHeld = keyboard.leftAltKey.isPressed || keyboard.rightAltKey.isPressed;
            // Either the middle button or Alt with the left button starts rotating.
            return mouse.middleButton.isPressed || (altHeld && mouse.leftButton.isPressed);
        }

        private void ApplyRotation()
        {
            // Roll is always zero.
            transform.rotation = Quaternion.Euler(_pitch, _yaw, 0f);
        }

        private void ClampPosition()
        {
            var p = transform.position;
            // The height clamp also catches heights set through SnapToPose or left out of range by
            // zoom.
            p.y = Mathf.Clamp(p.y, MinHeight, MaxHeight);
            if (UseBounds)
            {
                p.x = Mathf.Clamp(p.x, MinBounds.x, MaxBounds.x);
                p.z = Mathf.Clamp(p.z, MinBounds.y, MaxBounds.y);
            }

            transform.position = p;
        }

        /// <summary>
        /// Opposite keys cancel to zero; each axis is -1, 0 or 1.
        /// </summary>
        private static Vector2 ReadKeyboardMove(UnityEngine.InputSystem.Keyboard keyboard)
        {
            float x = 0f;
            float y = 0f;

            if (keyboard.aKey.isPressed || keyboard.leftArrowKey.isPressed)
                x -= 1f;
            if (keyboard.dKey.isPressed || keyboard.rightArrowKey.isPressed)
                x += 1f;
            if (keyboard.sKey.isPressed || keyboard.downArrowKey.isPressed)
                y -= 1f;
            if (keyboard.wKey.isPressed || keyboard.upArrowKey.isPressed)
                y += 1f;

            return new Vector2(x, y);
        }

        private Vector2 ReadEdgePan(Vector2 mousePosition)
        {
            // A cursor outside the window does not pan.
            if (mousePosition.x < 0f || mousePosition.x > Screen.width ||
                mousePosition.y < 0f || mousePosition.y > Screen.height)
            {
                return Vector2.zero;
            }

            float x = 0f;
            float y = 0f;

            // else-if gives the left and bottom edges priority when the two zones overlap on a
            // very small screen.
            if (mousePosition.x <= EdgePanPixels)
                x -= 1f;
            else if (mousePosition.x >= Screen.width - EdgePanPixels)
                x += 1f;

            if (mousePosition.y <= EdgePanPixels)
                y -= 1f;
            else if (mousePosition.y >= Screen.height - EdgePanPixels)
                y += 1f;

            return new Vector2(x, y);
        }

        private static float NormalizePitch(float pitch)
        {
            // Maps angles above 180 to negative ones, so a slight upward tilt stays near zero
            // instead of becoming almost 360.
            if (pitch > 180f)
                pitch -= 360f;

            return pitch;
        }
    }
}
