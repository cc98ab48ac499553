// Stands in for the Unity engine (renderers, particles, Animation, Canvas, CanvasGroup: they keep values and draw nothing).
using System;

namespace UnityEngine
{
    public class Renderer : Component
    {
        Material m_Material;
        [NonSerialized] bool m_Instanced;

        public bool enabled { get; set; } = true;
        public int sortingOrder { get; set; }

        public Material sharedMaterial
        {
            get => m_Material;
            set { m_Material = value; m_Instanced = false; }
        }

        /// <summary>This renderer's own copy of its material, made on first use as Unity does (a blank one if it has none).</summary>
        public Material material
        {
            get
            {
                if (!m_Instanced)
                {
                    m_Material = m_Material is null ? new Material((Shader)null) : Object.Instantiate(m_Material);
                    m_Instanced = true;
                }
                return m_Material;
            }
            set { m_Material = value; m_Instanced = true; }
        }
    }

    public class MeshRenderer : Renderer { }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public Vector2 size { get; set; } = Vector2.one;
    }

    public sealed class ParticleSystemRenderer : Renderer { }

    /// <summary>Plays for main.duration of virtual time (forever when looping); no particles are drawn.</summary>
    [RequireComponent(typeof(ParticleSystemRenderer))]
    public sealed class ParticleSystem : Component
    {
        float m_Duration = 5f, m_Start = float.NegativeInfinity;
        bool m_Loop = true, m_Stopped = true;
        MinMaxGradient m_StartColor = new MinMaxGradient(Color.white);

        public struct MinMaxGradient
        {
            public Color color;
            public MinMaxGradient(Color color) { this.color = color; }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }

        public struct MainModule
        {
            readonly ParticleSystem m_System;
            internal MainModule(ParticleSystem ps) { m_System = ps; }
            public MinMaxGradient startColor { get => m_System.m_StartColor; set => m_System.m_StartColor = value; }
            public float duration { get => m_System.m_Duration; set => m_System.m_Duration = value; }
        }

        public MainModule main => new MainModule(this);
        public bool loop { get => m_Loop; set => m_Loop = value; }
        public int maxParticles { get; set; } = 1000;
        public bool isPlaying => !m_Stopped && (m_Loop || Time.time < m_Start + m_Duration);
        public bool isStopped => !isPlaying;

        public void Play() { m_Stopped = false; m_Start = Time.time; }
        public void Stop() { m_Stopped = true; }
    }

    /// <summary>No clips: Play reports success and the animation is over at once.</summary>
    public sealed class Animation : Behaviour
    {
        public bool isPlaying => false;
        public bool Play() => true;
        public void Stop() { }
    }

    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public Camera worldCamera { get; set; }

        /// <summary>From a CanvasScaler on the same object, else 1.</summary>
        public float scaleFactor => gameObject.GetComponent<UI.CanvasScaler>()?.ScaleFor(Screen.width, Screen.height) ?? 1f;
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }
}
