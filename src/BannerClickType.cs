/// <summary>
/// What tapping a map banner does.
/// </summary>
public enum BannerClickType
{
    OpenCategory,
    OpenStore,
    OpenPromotionImages,
    OpenSpecialOffer,
}
