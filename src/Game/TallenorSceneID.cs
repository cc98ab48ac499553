namespace Game
{
    /// <summary>
    /// The scenes; each name is also the scene's name. Painting is the 3D voxel scene, Vox and
    /// Storebook are the two 2D scenes, CoverPage is only a "came from" value.
    /// </summary>
    public enum TallenorSceneID
    {
        Map,
        Painting,
        Vox,
        Storebook,
        CoverPage,
    }
}
