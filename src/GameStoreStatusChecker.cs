using UnityEngine;
using ZenmeNia;
using Game;
using TabTale;
using TabTale.Plugins.PSDK;

/// <summary>
/// Listens to the billing events and sends GlobalData.subscriptionStatusChangedSigal with the new
/// IsSubscriptionActive() whenever the answer differs from the last one sent.
/// </summary>
public class GameStoreStatusChecker : MonoBehaviour
{
    private GameGlobalData globalData;
    private bool lastActive;

    /// <summary>
    /// Called while GameGlobalData is still being built, so the checker looks the data up only
    /// when it starts.
    /// </summary>
    public static void CreateStoreStatusChecker()
    {
        var pObj = new GameObject("GameStoreStatusChecker");
        DontDestroyOnLoad(pObj);
        pObj.AddComponent<GameStoreStatusChecker>();
    }

    void Start()
    {
        globalData = TallenorRoot.GetInstance<GameGlobalData>();
        lastActive = globalData.IsSubscriptionActive();
        PsdkSingleton<PsdkEventSystem>.Instance.onBillingInit += OnBillingInit;
        PsdkSingleton<PsdkEventSystem>.Instance.onBillingPurchased += OnBillingPurchased;
        PsdkSingleton<PsdkEventSystem>.Instance.onValidPurchaseResponseEvent += OnValidPurchaseResponse;
    }

    void OnDestroy()
    {
        PsdkSingleton<PsdkEventSystem>.Instance.onBillingInit -= OnBillingInit;
        PsdkSingleton<PsdkEventSystem>.Instance.onBillingPurchased -= OnBillingPurchased;
        PsdkSingleton<PsdkEventSystem>.Instance.onValidPurchaseResponseEvent -= OnValidPurchaseResponse;
    }

    void OnBillingInit(BillerErrors pError)
    {
        CheckStatus();
    }

    void OnBillingPurchased(PurchaseIAPResult pResult)
    {
        CheckStatus();
    }

    void OnValidPurchaseResponse(string pPrice, string pCurrency, string pId, bool pValid)
    {
        CheckStatus();
    }

    private void CheckStatus()
    {
        var pActive = globalData.IsSubscriptionActive();
        if (lastActive == pActive)
            return;
        lastActive = pActive;
        globalData.subscriptionStatusChangedSigal.Dispatch(pActive);
    }
}
