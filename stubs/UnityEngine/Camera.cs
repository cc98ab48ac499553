// Stands in for the Unity engine (UnityEngine.Camera with real projection, Screen).
using System;

namespace UnityEngine
{
    public static class Screen
    {
        public static int width { get; set; } = 1080;
        public static int height { get; set; } = 1920;
        public static float dpi { get; set; } = 480;
    }

    /// <summary>
    /// Looks down its transform's +Z. Screen (x, y) in pixels with (0, 0) at the bottom left; z is the
    /// distance in front of the camera. Render draws nothing.
    /// </summary>
    public sealed class Camera : Behaviour
    {
        float m_Aspect = -1;

        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public RenderTexture targetTexture { get; set; }

        public int pixelWidth => targetTexture is null ? Screen.width : targetTexture.width;
        public int pixelHeight => targetTexture is null ? Screen.height : targetTexture.height;
        public float aspect { get => m_Aspect > 0 ? m_Aspect : (float)pixelWidth / pixelHeight; set => m_Aspect = value; }

        /// <summary>The first enabled, active camera tagged MainCamera, else the first enabled one.</summary>
        public static Camera main
        {
            get
            {
                Camera first = null;
                foreach (Camera c in World.FindLive(typeof(Camera)))
                {
                    if (!c.enabled) continue;
                    if (c.gameObject.tag == "MainCamera") return c;
                    first ??= c;
                }
                return first;
            }
        }

        public void Render() { }

        // Half extents of the view at distance d (1 for orthographic, which ignores d).
        Vector2 Half(float d)
        {
            float h = orthographic ? orthographicSize : (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * d;
            return new Vector2(h * aspect, h);
        }

        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            Vector2 half = Half(p.z);
            var local = new Vector3((p.x / pixelWidth * 2 - 1) * half.x, (p.y / pixelHeight * 2 - 1) * half.y, p.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 WorldToScreenPoint(Vector3 w)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (w - transform.position);
            Vector2 half = Half(local.z);
            return new Vector3((local.x / half.x + 1) * 0.5f * pixelWidth, (local.y / half.y + 1) * 0.5f * pixelHeight, local.z);
        }

        /// <summary>From the near plane through the screen point.</summary>
        public Ray ScreenPointToRay(Vector3 p)
        {
            Vector3 o = ScreenToWorldPoint(new Vector3(p.x, p.y, nearClipPlane));
            return new Ray(o, orthographic ? transform.forward : o - transform.position);
        }
    }
}
