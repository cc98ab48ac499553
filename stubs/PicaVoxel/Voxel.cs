// Stands in for the game's modified PicaVoxel (voxel data types).
using UnityEngine;

namespace PicaVoxel
{
    /// <summary>Inactive is the zero value, so a default Voxel is not Active.</summary>
    public enum VoxelState : byte
    {
        Inactive,
        Active,
        Hidden,
    }

    /// <summary>The game's paint state; Gray, the zero value, means not yet painted correctly.</summary>
    public enum VoxelColorState
    {
        Gray,
        Normal,
        Error,
    }

    public enum FillMode
    {
        None,
    }

    public struct PointI
    {
        public int X;
        public int Y;
        public int Z;

        public PointI(int x, int y, int z)
        {
            X = x;
            Y = y;
            Z = z;
        }
    }

    /// <summary>
    /// One cell of a frame. Value is the MagicaVoxel colour index, OriginColor its palette colour,
    /// Color the shown colour (a field, so its alpha can be set in place; the game uses alpha as
    /// a paint marker). ArrayIndex is the cell's position and Index = X + XSize * (Y + YSize * Z).
    /// </summary>
    public struct Voxel
    {
        public VoxelState State;
        public byte Value;
        public Color32 Color;
        public Color32 OriginColor;
        public VoxelColorState ColorState;
        public int PaletteIndex;
        public PointI ArrayIndex;
        public int Index;

        public bool Active
        {
            get { return State == VoxelState.Active; }
        }
    }
}
