using Voxaria.Painting;

/// <summary>
/// Data of the voxel model being painted, shared by the painting scene's parts.
/// </summary>
public class GameData
{
    private static readonly GameData mInstance = new GameData();

    public static GameData instance
    {
        get { return mInstance; }
    }

    public VoxelUIData curVoxelData { get; set; }

    private VolumeVoxelCubesData mVoxelCubesData = new VolumeVoxelCubesData(0, 0, 0);

    public VolumeVoxelCubesData getVoxelCubesData
    {
        get { return mVoxelCubesData; }
    }

    public void InitVoxelData(int x, int y, int z)
    {
        mVoxelCubesData = new VolumeVoxelCubesData(x, y, z);
    }

    public void ClearVoxelCubesData()
    {
        mVoxelCubesData = new VolumeVoxelCubesData(0, 0, 0);
    }
}
