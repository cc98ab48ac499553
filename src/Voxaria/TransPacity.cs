namespace Voxaria.Painting
{
    /// <summary>
    /// Voxel alpha codes: 77 a wrong colour, 110 a wrong colour of the selected button, 128 an
    /// unpainted voxel of the selected button, 179 the hint on one of the last voxels.
    /// </summary>
    public enum TransPacity : byte
    {
        Trans77 = 77,
        Trans110 = 110,
        Trans128 = 128,
        Trans179 = 179,
    }
}
