namespace Game
{
    /// <summary>
    /// Which map page a grid shows: every picture, or only the ones with a paint record.
    /// </summary>
    public enum VoxelGridType
    {
        None,
        AllPixel,
        Painted,
    }
}
