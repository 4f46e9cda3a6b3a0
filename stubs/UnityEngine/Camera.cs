// Stand-in for UnityEngine.Camera, Light, Screen and Cursor: plain holders of values; a camera's conversions
// between world, viewport and screen are plain arithmetic on its transform and size; nothing is rendered.
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public Camera()
        {
            orthographicSize = 5f;
            fieldOfView = 60f;
            nearClipPlane = 0.3f;
            farClipPlane = 1000f;
            // A camera starts orthographic in this stub, while a camera component added in Unity
            // starts with a perspective projection.
            orthographic = true;
            backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);
        }

        // The first enabled camera tagged "MainCamera".
        public static Camera main
        {
            get
            {
                foreach (Object o in Engine.EnumerateObjects(typeof(Camera)))
                {
                    Camera c = (Camera)o;
                    if (c.enabled && c.tag == "MainCamera") return c;
                }
                return null;
            }
        }

        public float orthographicSize { get; set; }
        public bool orthographic { get; set; }
        public float fieldOfView { get; set; }
        public float nearClipPlane { get; set; }
        public float farClipPlane { get; set; }
        public Color backgroundColor { get; set; }
        public float depth { get; set; }
        public RenderTexture targetTexture { get; set; }

        public int pixelWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
        public int pixelHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }
        public float aspect { get { return (float)pixelWidth / Mathf.Max(1, pixelHeight); } }

        // Half the view's size at distance z in front of the camera.
        Vector2 HalfSize(float z)
        {
            float h = orthographic ? orthographicSize : Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * z;
            return new Vector2(h * aspect, h);
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            Vector2 half = HalfSize(local.z);
            float x = half.x == 0f ? 0.5f : local.x / half.x * 0.5f + 0.5f;
            float y = half.y == 0f ? 0.5f : local.y / half.y * 0.5f + 0.5f;
            return new Vector3(x, y, local.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            Vector2 half = HalfSize(position.z);
            Vector3 local = new Vector3((position.x - 0.5f) * 2f * half.x, (position.y - 0.5f) * 2f * half.y, position.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return ViewportToWorldPoint(new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z));
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            Vector3 near = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            if (orthographic) return new Ray(near, transform.rotation * Vector3.forward);
            // A perspective ray starts at the camera's own position in this stub, while in Unity
            // it starts on the near clip plane.
            return new Ray(transform.position, near - transform.position);
        }

        // Nothing is drawn.
        public void Render() { }
    }

    public class Light : Behaviour
    {
        public Light()
        {
            color = Color.white;
        }

        public Color color { get; set; }
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
    }

    // A screen of 1920x1080 that nothing is shown on.
    public static class Screen
    {
        static int s_Width = 1920;
        static int s_Height = 1080;

        public static int width { get { return s_Width; } }
        public static int height { get { return s_Height; } }
        public static bool fullScreen { get; set; }

        public static Resolution currentResolution
        {
            get
            {
                Resolution r = new Resolution();
                r.width = s_Width;
                r.height = s_Height;
                return r;
            }
        }

        /// <summary>
        /// The new size applies at once in this stub, while in Unity the switch happens only when
        /// the current frame has finished.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            s_Width = width;
            s_Height = height;
            fullScreen = fullscreen;
        }
    }

    public enum CursorLockMode
    {
        None = 0,
        Locked = 1,
        Confined = 2
    }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; }
    }
}
