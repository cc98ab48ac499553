using Game;
using TabTale;

namespace ZenmeNia
{
    /// <summary>
    /// Answers whether a store item is owned, from the billing service, and tells the lock icons
    /// when a purchase went through.
    /// </summary>
    public class TallenorStoreControl
    {
        [Inject]
        public IBillingService billingService { get; set; }

        [Inject]
        public TallenorStoreConfigData storeConfig { get; set; }

        [Inject]
        public IAPPurchaseDoneSignal purchaseDoneSignal { get; set; }

        [Inject]
        public TallenorStoreUpdateStateSignal updateStateSignal { get; set; }

        [PostConstruct]
        public void ListenToPurchases()
        {
            purchaseDoneSignal.AddListener(OnPurchaseDone);
        }

        /// <summary>
        /// False until billing is up, and for an item without a product or without a receipt.
        /// </summary>
        public bool IsPurchased(TallenorStoreID storeId)
        {
            string tProductId = storeConfig.GetProductId(storeId);
            return billingService.IsInitialised && !string.IsNullOrEmpty(tProductId) && billingService.IsPurchased(tProductId);
        }

        private void OnPurchaseDone(PurchaseIAPResult pResult)
        {
            if (PurchaseResult.Successful == pResult.result)
            {
                updateStateSignal.Dispatch();
            }
        }
    }
}
