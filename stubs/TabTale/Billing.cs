// Stands in for the TabTale billing service: unpaid, nothing owned, no receipts; a purchase fails (no store here).
using System.Collections;
using System.Collections.Generic;
using strange.extensions.signal.impl;
using UnityEngine;
using UnityEngine.Purchasing;

namespace TabTale
{
    public enum BillerErrors
    {
        None
    }

    public enum PurchaseResult
    {
        Successful,
        Failed
    }

    public class InAppPurchasableItem
    {
        public string id;
        public string receipt;

        public InAppPurchasableItem(string id, string receipt)
        {
            this.id = id;
            this.receipt = receipt;
        }
    }

    public class PurchaseIAPResult
    {
        public PurchaseResult result;
        public InAppPurchasableItem purchasedItem;

        public PurchaseIAPResult(PurchaseResult result, InAppPurchasableItem purchasedItem)
        {
            this.result = result;
            this.purchasedItem = purchasedItem;
        }
    }

    public class IAPPurchaseDoneSignal : Signal<PurchaseIAPResult>
    {
    }

    public class StoreClickSignal : Signal
    {
    }

    public interface IBillingService
    {
        bool IsInitialised { get; }
        bool IsPurchased(string productId);
        void PurchaseItem(string productId);
        void RestorePurchases();
    }
}

namespace TabTale.Plugins.PSDK
{
    /// <summary>
    /// The one IBillingService. It initialises one frame after it is made (onBillingInit with None) with no
    /// product owned. A purchase request is answered one frame later with a failed result on IAPPurchaseDoneSignal.
    /// Only a test's own SetOwnedForTest call marks a product owned.
    /// </summary>
    public class PsdkBillingService : IBillingService
    {
        public static PsdkBillingService Instance { get; private set; }

        [Inject]
        public IAPPurchaseDoneSignal purchaseDoneSignal { get; set; }

        private readonly StoreController m_Store = new StoreController();

        public PsdkBillingService()
        {
            Instance = this;
            PsdkSingleton<PsdkEventSystem>.Instance.StartCoroutine(InitStore());
        }

        public bool IsInitialised { get; private set; }

        public IStoreController storeController
        {
            get { return m_Store; }
        }

        public bool IsPurchased(string productId)
        {
            Product tProduct = m_Store.Find(productId);
            return tProduct != null && tProduct.hasReceipt;
        }

        public void PurchaseItem(string productId)
        {
            PsdkSingleton<PsdkEventSystem>.Instance.StartCoroutine(AnswerPurchase(productId));
        }

        /// <summary>
        /// There is no store account here, so there is nothing to restore.
        /// </summary>
        public void RestorePurchases()
        {
            Debug.Log("Billing: restore found nothing (no store here)");
        }

        /// <summary>
        /// For tests only (no start path or setting calls it): the store reports productId bought, with a receipt,
        /// and raises the purchase events as a completed purchase would.
        /// </summary>
        public void SetOwnedForTest(string productId)
        {
            string tReceipt = "{\"Store\":\"test\",\"TransactionID\":\"test-" + productId + "\",\"Payload\":\"\"}";
            m_Store.SetReceipt(productId, tReceipt);
            PurchaseIAPResult tResult = new PurchaseIAPResult(PurchaseResult.Successful, new InAppPurchasableItem(productId, tReceipt));
            PsdkSingleton<PsdkEventSystem>.Instance.RaiseBillingPurchased(tResult);
            PsdkSingleton<PsdkEventSystem>.Instance.RaiseValidPurchaseResponse("0", "USD", productId, true);
            if (purchaseDoneSignal != null) { purchaseDoneSignal.Dispatch(tResult); }
        }

        private IEnumerator InitStore()
        {
            yield return null;
            IsInitialised = true;
            Debug.Log("Billing: initialised, nothing owned");
            PsdkSingleton<PsdkEventSystem>.Instance.RaiseBillingInit(BillerErrors.None);
        }

        private IEnumerator AnswerPurchase(string productId)
        {
            yield return null;
            Debug.Log("Billing: purchase of " + productId + " failed (no store here)");
            m_Store.SetReceipt(productId, null);
            if (purchaseDoneSignal != null)
            {
                purchaseDoneSignal.Dispatch(new PurchaseIAPResult(PurchaseResult.Failed, new InAppPurchasableItem(productId, string.Empty)));
            }
        }

        /// <summary>
        /// The products the store has been asked about; only those marked by SetOwnedForTest have a receipt.
        /// </summary>
        private class StoreController : IStoreController
        {
            private readonly List<Product> m_Products = new List<Product>();

            public ProductCollection products
            {
                get { return new ProductCollection(m_Products.ToArray()); }
            }

            public Product Find(string productId)
            {
                return m_Products.Find(p => p.definition.id == productId);
            }

            public void SetReceipt(string productId, string receipt)
            {
                Product tProduct = Find(productId);
                if (tProduct == null)
                {
                    m_Products.Add(new Product(productId, receipt));
                }
                else if (receipt != null)
                {
                    tProduct.receipt = receipt;
                }
            }
        }
    }
}
