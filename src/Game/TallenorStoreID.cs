/*
 * Store product identifiers; FullVersion, listed first, is the enum's default value.
 */
namespace Game
{
    public enum TallenorStoreID
    {
        FullVersion,
        Weekly,
        Monthly,
        Yearly,
        WeeklyBTest,
        MonthlyBTest,
        SpecialOffer,
    }
}
