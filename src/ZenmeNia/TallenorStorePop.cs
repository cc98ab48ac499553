using System;
using Game;
using TabTale;
using UnityEngine;

namespace ZenmeNia
{
    /// <summary>
    /// A store popup (main, mini, first-session). A "Buy..." button asks billing for the product of its store ID
    /// ("BuyWeekly" is Weekly; the mini store's "Buy" is TallenorMainStorePopManager.MiniStoreID); it closes only when
    /// a purchase went through. Restore asks billing to restore, Privacy and Terms open their pages, GetFullVersion
    /// opens the main store, Popup_StoreDetail shows the details and Popup_StoreClose closes. It also closes at once
    /// when the main store closed.
    /// </summary>
    public class TallenorStorePop : GameGenericPopupBase
    {
        [Inject]
        public IBillingService billingService { get; set; }

        [Inject]
        public TallenorStoreConfigData storeConfig { get; set; }

        [Inject]
        public IAPPurchaseDoneSignal purchaseDoneSignal { get; set; }

        /// <summary>
        /// Hidden until the detail button shows it; a store without details has none.
        /// </summary>
        [SerializeField]
        private GameObject m_DetailPanel;

        protected override void Start()
        {
            base.Start();
            GameDDNA.DeltaDNA_shopEntered();
        }

        protected override void AddListeners()
        {
            base.AddListeners();
            purchaseDoneSignal.AddListener(OnPurchaseDoneEvent);
            TallenorMainStorePopManager.closePopupDirectlySignal.AddListener(ClosePopup);
        }

        protected override void RemoveListeners()
        {
            purchaseDoneSignal.RemoveListener(OnPurchaseDoneEvent);
            TallenorMainStorePopManager.closePopupDirectlySignal.RemoveListener(ClosePopup);
            base.RemoveListeners();
        }

        protected override void OnButtonClickWithButtonId(TallenorUIButtonID buttonID)
        {
            base.OnButtonClickWithButtonId(buttonID);
            switch (buttonID)
            {
                case TallenorUIButtonID.Popup_StoreClose:
                    GameDDNA.DeltaDNA_shopClicks("Popup_StoreClose");
                    CloseBtnClick();
                    break;
                case TallenorUIButtonID.Popup_StoreDetail:
                    GameDDNA.DeltaDNA_shopClicks("Popup_StoreDetail");
                    if (m_DetailPanel != null)
                    {
                        m_DetailPanel.SetActive(true);
                    }
                    break;
            }
        }

        protected override void OnButtonClickWithButtonName(string buttonName)
        {
            TallenorStoreID tStoreId;
            switch (buttonName)
            {
                case "Restore":
                    billingService.RestorePurchases();
                    break;
                case "Privacy":
                    TallenorMainController.PluginManager.showPrivacyPolicy();
                    break;
                case "Terms":
                    TallenorMainController.PluginManager.showTermsOfUs();
                    break;
                case "GetFullVersion":
                    TallenorMainController.Instance.ShowMainStorePopup(Vector3.zero, TallenorStoreID.FullVersion);
                    break;
                case "Buy":
                    Buy(TallenorMainStorePopManager.MiniStoreID);
                    break;
                default:
                    if (!buttonName.StartsWith("Buy") || !Enum.TryParse(buttonName.Substring(3), out tStoreId))
                    {
                        base.OnButtonClickWithButtonName(buttonName);
                        return;
                    }
                    // The store opened for the special offer sells it in the weekly place (it is a weekly product).
                    Buy(tStoreId == TallenorStoreID.Weekly && TallenorMainStorePopManager.MiniStoreID == TallenorStoreID.SpecialOffer
                        ? TallenorStoreID.SpecialOffer : tStoreId);
                    break;
            }
            GameDDNA.DeltaDNA_shopClicks(buttonName);
        }

        /// <summary>
        /// An ID without a product (FullVersion) buys nothing.
        /// </summary>
        private void Buy(TallenorStoreID storeId)
        {
            string tProductId = storeConfig.GetProductId(storeId);
            if (!string.IsNullOrEmpty(tProductId))
            {
                billingService.PurchaseItem(tProductId);
            }
        }

        private void OnPurchaseDoneEvent(PurchaseIAPResult pRes)
        {
            if (pRes.result == PurchaseResult.Successful)
            {
                CloseBtnClick();
            }
        }
    }
}
