// Stand-in for Unity's Camera (UnityEngine): a perspective camera as plain state plus screen-ray math.
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000f;
        public RenderTexture targetTexture;

        // The first enabled Camera on an active GameObject tagged "MainCamera", or null.
        public static Camera main
        {
            get
            {
                foreach (var c in Object.FindObjectsByType<Camera>(FindObjectsSortMode.None))
                    if (c != null && c.enabled && c.gameObject.tag == "MainCamera") return c;
                return null;
            }
        }

        // Perspective ray through a screen pixel (origin bottom-left), starting on the near clip plane as in Unity.
        public Ray ScreenPointToRay(Vector3 pos)
        {
            float w = Screen.width, h = Screen.height;
            float half = h > 0f ? h / 2f : 1f;
            float t = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            Transform tr = transform;
            Vector3 dir = tr.forward
                        + tr.right * ((pos.x - w / 2f) / half * t)
                        + tr.up * ((pos.y - h / 2f) / half * t);
            return new Ray(tr.position + dir * nearClipPlane, dir.normalized);
        }
    }
}
