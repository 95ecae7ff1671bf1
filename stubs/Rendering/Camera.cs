// Stand-in for Unity's Camera and Screen: a perspective camera over a fixed 1280×720 screen that turns pixels
// into world rays; nothing is rendered.
namespace UnityEngine
{
    public static class Screen
    {
        public static int width { get; internal set; } = 1280;
        public static int height { get; internal set; } = 720;
    }

    public class Camera : Behaviour
    {
        // The first enabled camera on an active GameObject tagged MainCamera.
        public static Camera main
        {
            get
            {
                foreach (Camera camera in FindObjectsByType<Camera>(FindObjectsSortMode.None))
                {
                    if (camera != null && camera.isActiveAndEnabled && camera.gameObject.tag == "MainCamera")
                    {
                        return camera;
                    }
                }
                return null;
            }
        }

        // Vertical field of view in degrees.
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float aspect => (float)Screen.width / Screen.height;

        // The ray from the near plane through the pixel (x, y), origin bottom-left, along the camera's view.
        public Ray ScreenPointToRay(Vector3 pos)
        {
            float tanHalf = System.MathF.Tan(fieldOfView * 0.5f * System.MathF.PI / 180f);
            float x = (2f * pos.x / Screen.width - 1f) * tanHalf * aspect;
            float y = (2f * pos.y / Screen.height - 1f) * tanHalf;
            Transform t = transform;
            Vector3 direction = t.rotation * new Vector3(x, y, 1f);
            return new Ray(t.position + direction * nearClipPlane, direction.normalized);
        }
    }
}
