namespace Game
{
    /// <summary>
    /// Background kind of an imported photo; only the type is named by the import signal.
    /// </summary>
    public enum PhotoBgType
    {
    }
}
