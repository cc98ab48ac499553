using UnityEngine;
using ZenmeNia;
using Game;

/// <summary>
/// Special-offer popup opened as "SpecialOffer". Its buy button "SpecialOfferBuy" opens the store
/// on the special-offer product; it closes itself once a subscription becomes active.
/// </summary>
public class GameStoreSpecialOfferPop : GameGenericPopupBase
{
    [Inject]
    public GameGlobalData globalData { get; set; }

    protected override void AddListeners()
    {
        base.AddListeners();
        globalData.inSpecialOffer = true;
        globalData.subscriptionStatusChangedSigal.AddListener(OnSubscriptionStatusChanged);
    }

    protected override void RemoveListeners()
    {
        globalData.inSpecialOffer = false;
        globalData.subscriptionStatusChangedSigal.RemoveListener(OnSubscriptionStatusChanged);
        base.RemoveListeners();
    }

    protected override void OnButtonClickWithButtonName(string buttonName)
    {
        if (buttonName != "SpecialOfferBuy")
        {
            base.OnButtonClickWithButtonName(buttonName);
            return;
        }
        GameDDNA.curStoreName = "SpecialOffer";
        GameDDNA.curStoreLocation = "MapScene";
        TallenorMainController.Instance.ShowMainStorePopup(Vector3.zero, TallenorStoreID.SpecialOffer);
    }

    private void OnSubscriptionStatusChanged(bool pActive)
    {
        if (pActive)
            CloseBtnClick();
    }
}
