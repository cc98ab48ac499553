// Stands in for the Unity engine (UnityEngine.Video: nothing is decoded or played).
using System;
using System.IO;

namespace UnityEngine.Video
{
    public enum VideoSource { VideoClip, Url }

    /// <summary>Prepared once its url names a file that exists; its texture is then a blank frame.</summary>
    public sealed class VideoPlayer : Behaviour
    {
        Texture2D m_Frame;
        bool m_Playing;

        public VideoSource source { get; set; }
        public string url { get; set; }
        public float playbackSpeed { get; set; } = 1f;
        public RenderTexture targetTexture { get; set; }

        string FilePath => url is null ? null : url.StartsWith("file://", StringComparison.OrdinalIgnoreCase) ? url.Substring(7) : url;
        public bool isPrepared => source == VideoSource.Url && !string.IsNullOrEmpty(url) && File.Exists(FilePath);
        public bool isPlaying => m_Playing && isPrepared;
        public Texture texture => !isPrepared ? null : (Texture)targetTexture ?? (m_Frame ??= new Texture2D(16, 16));

        public void Play() => m_Playing = true;
        public void Pause() => m_Playing = false;
        public void Stop() => m_Playing = false;
    }
}
