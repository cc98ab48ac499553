using UnityEngine;

namespace ColorZPixel
{
    /// <summary>
    /// One cell of the chunk-quad scene. id is the dot (y * columns + x); x and y are the place inside
    /// chunk (chunkX, chunkY). A cell is finished once it shows its correct colour.
    /// </summary>
    public class PixelQuad
    {
        public int      id;
        public int      x;
        public int      y;
        public int      chunkX;
        public int      chunkY;
        public int      colorIndex;
        public Color    curColor;
        public Color    correctColor;
        public bool     showTip;

        public bool isFinished
        {
            get { return curColor.SameColor(correctColor); }
        }
    }
}
