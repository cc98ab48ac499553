using UnityEngine;

namespace Voxaria.Painting
{
    /// <summary>
    /// What a palette button shows: the voxel value it paints, its place in the palette, its colour
    /// and how many voxels of that colour are left.
    /// </summary>
    public class PaletteButtonData
    {
        public byte colorIndex;
        public int paletteIndex;
        public Color32 color;
        public int count;

        public PaletteButtonData(byte pColorIndex, int pPaletteIndex, Color32 pColor, int pCount)
        {
            colorIndex = pColorIndex;
            paletteIndex = pPaletteIndex;
            color = pColor;
            count = pCount;
        }
    }
}
