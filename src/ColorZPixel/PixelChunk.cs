using UnityEngine;

namespace ColorZPixel
{
    /// <summary>
    /// A square block of cells drawn with one texture (one texel per cell).
    /// </summary>
    public class PixelChunk
    {
        public int          chunkX;
        public int          chunkY;
        public PixelQuad[,] quads;
        public Texture2D    texture;
    }
}
