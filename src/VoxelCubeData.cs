using UnityEngine;

/// <summary>
/// One painted cube of the operation record: o is the flat index x + XSize * (y + YSize * z) of the
/// model set up by GameData.InitVoxelData, ok marks the right colour and mColor is the colour shown.
/// </summary>
public class VoxelCubeData
{
    public int o;
    public bool ok;
    public Color32 mColor;

    public VoxelCubeData()
    {
    }

    public VoxelCubeData(int x, int y, int z)
    {
        var tCubes = GameData.instance.getVoxelCubesData;
        o = x + tCubes.XSize * (y + tCubes.YSize * z);
    }
}
