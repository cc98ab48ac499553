using System.Collections.Generic;

namespace ColorZPixel
{
    /// <summary>
    /// A colour of the chunk-quad scene (colorIndex = index into pictureColors) with its cells.
    /// </summary>
    public class PixelColor
    {
        public int              colorIndex;
        public int              totalNum;
        public int              remainingNum;
        public List<PixelQuad>  allPixelQuads = new List<PixelQuad>();
    }
}
