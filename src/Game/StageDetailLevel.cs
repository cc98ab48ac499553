/*
 * Detail level reported with mission events; only one level exists.
 */
namespace Game
{
    public enum StageDetailLevel
    {
        IMAGE_LEVEL,
    }
}
