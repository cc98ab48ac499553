using System;
using UnityEngine;
using PicaVoxel;
using Voxaria.Painting;

/// <summary>
/// Makes the map thumbnail of a voxel model without a renderer: a front view (from -Z) where each
/// (x, y) column shows its nearest active voxel as a square of pixels, on a clear background.
/// </summary>
public static class VoxelPreviewGenerator
{
    const int PreviewSize = 256;

    /// <summary>
    /// Rightly painted voxels (or all of them when pAllColor is set) show their own colour, wrongly
    /// painted ones the colour put on them, unpainted ones the grey of their own colour.
    /// </summary>
    public static Texture2D CreatePreviewTexture(Volume pVolume, VoxelItemHolder pHolder, bool pAllColor)
    {
        Voxel[] tVoxels = pVolume.Frames[0].Voxels;
        int tX = pVolume.XSize;
        int tY = pVolume.YSize;
        int tCell = Math.Max(1, PreviewSize / Math.Max(1, Math.Max(tX, tY)));
        int tSize = tCell * Math.Max(1, Math.Max(tX, tY));
        int tOffX = (tSize - tCell * tX) / 2;
        int tOffY = (tSize - tCell * tY) / 2;
        Color32[] tPixels = new Color32[tSize * tSize];
        for (int x = 0; x < tX; x++)
        {
            for (int y = 0; y < tY; y++)
            {
                for (int z = 0; z < pVolume.ZSize; z++)
                {
                    Voxel tVoxel = tVoxels[x + tX * (y + tY * z)];
                    if (!tVoxel.Active)
                    {
                        continue;
                    }
                    Color32 tColor = PreviewColor(tVoxel, pAllColor);
                    for (int i = 0; i < tCell * tCell; i++)
                    {
                        tPixels[(tOffY + y * tCell + i / tCell) * tSize + tOffX + x * tCell + i % tCell] = tColor;
                    }
                    break;
                }
            }
        }
        Texture2D tTex = new Texture2D(tSize, tSize, TextureFormat.RGBA32, false);
        tTex.SetPixels32(tPixels);
        tTex.Apply();
        return tTex;
    }

    static Color32 PreviewColor(Voxel pVoxel, bool pAllColor)
    {
        Color32 tColor = pVoxel.OriginColor;
        if (!pAllColor && pVoxel.ColorState != VoxelColorState.Normal)
        {
            if (pVoxel.Color.a == (byte)TransPacity.Trans77 || pVoxel.Color.a == (byte)TransPacity.Trans110)
            {
                tColor = pVoxel.Color;
            }
            else
            {
                byte tGrey = (byte)((tColor.r * 30 + tColor.g * 59 + tColor.b * 11) / 100);
                tColor = new Color32(tGrey, tGrey, tGrey, 255);
            }
        }
        tColor.a = 255;
        return tColor;
    }
}
