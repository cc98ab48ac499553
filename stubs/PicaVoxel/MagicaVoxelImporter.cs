// Stands in for the game's modified PicaVoxel (MagicaVoxel .vox importer).
using System;
using System.IO;
using System.Text;
using UnityEngine;

namespace PicaVoxel
{
    public static class MagicaVoxelImporter
    {
        /// <summary>
        /// Reads a MagicaVoxel file ("VOX " + version, then chunks: MAIN holding SIZE, XYZI, RGBA…;
        /// only the first model is read) into root's Volume: the sizes and Frames[0]. MagicaVoxel is
        /// z-up, so file (x, y, z) becomes array (x, z, y): XSize = file x, YSize = file z (up),
        /// ZSize = file y. Each voxel gets State Active, Value = its colour index, and Color =
        /// OriginColor = palette entry (index i is RGBA entry i - 1), alpha 255 (unpainted).
        /// </summary>
        public static void MagicaVoxelLoadData(byte[] data, GameObject root)
        {
            Volume volume = root.GetComponent<Volume>();
            BinaryReader reader = new BinaryReader(new MemoryStream(data));
            if (Encoding.ASCII.GetString(reader.ReadBytes(4)) != "VOX ")
            {
                throw new InvalidDataException("Not a MagicaVoxel file");
            }
            reader.ReadInt32();
            byte[] voxels = null;
            Color32[] palette = null;
            while (reader.BaseStream.Position + 12 <= data.Length)
            {
                string id = Encoding.ASCII.GetString(reader.ReadBytes(4));
                int contentSize = reader.ReadInt32();
                reader.ReadInt32();
                long end = reader.BaseStream.Position + contentSize;
                if (id == "SIZE" && voxels == null)
                {
                    volume.XSize = reader.ReadInt32();
                    volume.ZSize = reader.ReadInt32();
                    volume.YSize = reader.ReadInt32();
                }
                else if (id == "XYZI" && voxels == null)
                {
                    voxels = reader.ReadBytes(reader.ReadInt32() * 4);
                }
                else if (id == "RGBA")
                {
                    palette = new Color32[256];
                    for (int i = 0; i < 256; i++)
                    {
                        byte[] c = reader.ReadBytes(4);
                        palette[i] = new Color32(c[0], c[1], c[2], 255);
                    }
                }
                // MAIN's children follow its (empty) content, so only the content is skipped.
                reader.BaseStream.Position = end;
            }
            if (volume.Frames.Count == 0)
            {
                volume.GenerateBasic(FillMode.None);
            }
            else
            {
                volume.Resize();
            }
            Frame frame = volume.Frames[0];
            for (int i = 0; voxels != null && i + 3 < voxels.Length; i += 4)
            {
                byte index = voxels[i + 3];
                Color32 color = palette != null ? palette[(index + 255) % 256] : DefaultColor(index);
                frame.SetVoxelAtArrayPosition(voxels[i], voxels[i + 2], voxels[i + 1],
                    new Voxel { State = VoxelState.Active, Value = index, Color = color, OriginColor = color });
            }
        }

        /// <summary>
        /// Stand-in default palette for files without RGBA (not a copy of MagicaVoxel's table): a
        /// 6x6x6 colour cube from white down (indices 1-215), then ten-step red, green, blue and
        /// grey ramps (216-255).
        /// </summary>
        private static Color32 DefaultColor(int index)
        {
            if (index <= 215)
            {
                int k = Math.Max(index, 1) - 1;
                return new Color32((byte)(255 - 51 * (k / 36)), (byte)(255 - 51 * (k / 6 % 6)), (byte)(255 - 51 * (k % 6)), 255);
            }
            byte v = (byte)(238 - 24 * ((index - 216) % 10));
            switch ((index - 216) / 10)
            {
                case 0: return new Color32(v, 0, 0, 255);
                case 1: return new Color32(0, v, 0, 255);
                case 2: return new Color32(0, 0, v, 255);
                default: return new Color32(v, v, v, 255);
            }
        }
    }
}
