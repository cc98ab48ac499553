/*
 * Three language options; English comes first, so it is the default value.
 */
namespace Game
{
    public enum TallenorLanguage
    {
        English,
        ChineseSimplified,
        ChineseTraditional,
    }
}
