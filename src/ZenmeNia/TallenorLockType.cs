namespace ZenmeNia
{
    /// <summary>
    /// How an artwork is locked: not at all, behind a rewarded video, or behind a purchase.
    /// </summary>
    public enum TallenorLockType
    {
        Non,
        RV,
        IAP,
    }
}
