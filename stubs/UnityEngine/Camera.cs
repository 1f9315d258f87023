// Stand-in for the Unity engine (not Unity's code): Camera (a plain perspective camera) and Screen (a fixed 1920 x 1080 screen).
using System.Linq;

namespace UnityEngine
{
    public static class Screen
    {
        public static int width { get; internal set; } = 1920;
        public static int height { get; internal set; } = 1080;
    }

    public sealed class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public bool allowMSAA { get; set; } = true;
        /// <summary>
        /// Always derived from Screen and read-only here, unlike Unity's Camera.aspect, which can
        /// be set.
        /// </summary>
        public float aspect => Screen.width / (float)Screen.height;

        public static Camera main => Engine.Live<Camera>().FirstOrDefault(c => c.CompareTag("MainCamera"));

        float TanHalf => Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Transform t = transform; Vector3 d = position - t.position;
            float z = Vector3.Dot(d, t.forward), x = Vector3.Dot(d, t.right), y = Vector3.Dot(d, t.up);
            float th = TanHalf, nx = x / (z * th * aspect), ny = y / (z * th);
            return new Vector3((nx + 1f) * 0.5f * Screen.width, (ny + 1f) * 0.5f * Screen.height, z);
        }

        public Ray ScreenPointToRay(Vector3 position) =>
            ViewportPointToRay(new Vector3(position.x / Screen.width, position.y / Screen.height, 0f));

        public Ray ViewportPointToRay(Vector3 position)
        {
            Transform t = transform; float th = TanHalf;
            Vector3 through = t.forward + t.right * ((position.x * 2f - 1f) * th * aspect) + t.up * ((position.y * 2f - 1f) * th);
            return new Ray(t.position + through * nearClipPlane, through.normalized);
        }
    }
}
