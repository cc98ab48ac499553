/*
 * Builds one tappable banner of the map's top strip from a BannerItemData and acts on taps.
 * CreateItem instantiates the prefab under the given parent and fills it through InitItem.
 * OnPointerClick reports the tap through GameDDNA, then picks the action by the data's actionType.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using ZenmeNia;
using Game;
using TabTale;

/// <summary>
/// One banner of the map's top strip, made from the "MapBannerItem" prefab and filled from a
/// BannerItemData. A tap acts by the data's actionType.
/// </summary>
public class MapBannerItem : MonoBehaviour, IPointerClickHandler
{
    public Image iconImage;
    public Image topBgImage;
    public Text titleText;
    public Text btnText;

    public MapSelectVoxelUiControl selectVoxelUiControl;
    /// <summary>
    /// Set only by InitItem. OnPointerClick reads its id and actionType.
    /// </summary>
    private BannerItemData itemData;

    public static MapBannerItem CreateItem(BannerItemData pData, Transform pParent)
    {
        MapBannerItem newItem = TallenorLoad.Instantiate<MapBannerItem>("MapBannerItem", pParent);
        newItem.InitItem(pData);
        return newItem;
    }

    private void InitItem(BannerItemData pData)
    {
        itemData = pData;
        // The same "Banner_" plus id string is the element name reported on tap.
        gameObject.name = "Banner_" + pData.id;
        iconImage.sprite = Resources.Load<Sprite>(pData.icon);
        topBgImage.color = pData.topBgColor;
        // title and btn are localization keys; a key missing from the texts shows as the key
        // itself.
        titleText.text = GameLocalization.Get(pData.title);
        titleText.color = pData.titleColor;
        titleText.fontSize = pData.titleSize;
        btnText.text = GameLocalization.Get(pData.btn);
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        GameDDNA.DeltaDNA_UiInteraction("MapScene", "Banner_" + itemData.id);
        // An actionType not listed here does nothing beyond the report.
        switch (itemData.actionType)
        {
            case BannerClickType.OpenCategory:
                selectVoxelUiControl.BannerItemOpenCate(itemData);
                break;
            case BannerClickType.OpenStore:
                // Set before the store opens, so the store is recorded as opened from the banner.
                GameDDNA.curStoreLocation = "MapBanner";
                TallenorMainController.Instance.ShowMainStorePopup(Vector3.zero, TallenorStoreID.FullVersion);
                break;
            case BannerClickType.OpenPromotionImages:
                TallenorMainController.ShowPopup("MapPromotionImagesPopup", IModalMaskType.NonMasked, TallenorAudioID.None, false);
                break;
            case BannerClickType.OpenSpecialOffer:
                TallenorMainController.ShowPopup<GameStoreSpecialOfferPop>("SpecialOffer", IModalMaskType.NonMasked, TallenorAudioID.None);
                break;
        }
    }
}
