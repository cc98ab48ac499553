/*
 * Holds app-wide game state and services. It persists user-imported pixel items as JSON, works out
 * subscription status from store receipts and reports it to DeltaDNA analytics, and keeps the
 * store A/B test group. It also loads item files, textures and animations through coroutines that
 * try a server path before a local path. The constructor runs Init, which migrates stored records
 * when the build version changes, counts the session, subscribes the purchase and configuration
 * handlers, and loads bucket counts, collections and imported items. Init reads only
 * recordStateModel, which it fetches itself; the injected services are used later by the handlers
 * and public methods. Two flags keep receipt parsing to once each, until a valid purchase sets
 * them again.
 */
using ZenmeNia;
using DG.Tweening;
using System.Collections.Generic;
using System.IO;
using strange.extensions.mediation.impl;
using strange.extensions.promise.impl;
using strange.extensions.signal.impl;
using System.Collections;
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using UnityEngine.Purchasing;
using LitJson;
using TabTale;
using TabTale.Plugins.PSDK;

namespace Game
{
    public class GameGlobalData : TallenorGlobalData
    {
        /// <summary>
        /// When false, the weekly, monthly and receipt checks below ignore the stored A/B group and
        /// use the default store branch.
        /// </summary>
        public bool enableABTest;
        public bool showAllVoxelDebug;
        public bool clearCurSelectedVoxel;
        public float pixelPosY;
        public float voxelPosY;
        public float paintedPosY;
        public float allPagePosY;
        public VoxelGridType curCateGrid;
        public VoxelItemHolder selectStoreHolder;
        public bool inSpecialOffer;
        public bool beginPlayGame;
        public float collectionPosY;
        public VoxelItemHolder curVoxelItem;
        public bool showDebugName;
        public VoxelItemHolder storeHolder;
        public MapSelectVoxelButton DailyGidtVoxelButton;
        public GameRecordStateModel recordStateModel;
        public bool needCheckPromotionImages;
        public bool checkPromotionImagesPopShowed;
        public bool showInterstitial;
        public bool m_StoreClickColse;

        public Signal<int> checkPaleteBtnSignal = new Signal<int>();
        public Signal<bool> showBannerAdsSignal = new Signal<bool>();
        public bool shouldShowBannerAds = true;
        public Signal goToPaintSceneSignal = new Signal();
        public Signal specialOpenInBannerSignal = new Signal();
        /// <summary>
        /// Keyword substrings that exclude an item from the promotion test in isPromotion200Image.
        /// </summary>
        private string[] specialCateArray = new string[] { "collection", "Garfield", "Ladybug" };

        /// <summary>
        /// Init runs inside the constructor, before the container assigns the [Inject] properties,
        /// so nothing Init calls may touch StoreControl, billingService, refreshRvSignal or
        /// settingsStateModel.
        /// </summary>
        public GameGlobalData()
        {
            Init();
        }

        public Signal<VoxelItemHolder> importNewPixelSignal = new Signal<VoxelItemHolder>();

        public Signal<PhotoBgType, Texture2D> initImportBgImageSignal = new Signal<PhotoBgType, Texture2D>();

        /// <summary>
        /// In-memory copy of the imported items; SaveImportPixel writes the whole list back to
        /// importFilePath after every add or remove.
        /// </summary>
        public List<VoxelItemHolder> importItemList = new List<VoxelItemHolder>();

        /// <summary>
        /// A single JSON file under the persistent data folder holds every imported item's holder.
        /// </summary>
        private string importFilePath { get { return Application.persistentDataPath + "/importPixelConfig.json"; } }

        /// <summary>
        /// With no file on disk the list keeps its empty initial value, so a first run starts with
        /// no imports.
        /// </summary>
        private void InitImportPixels()
        {
            if (File.Exists(importFilePath))
            {
                var str = File.ReadAllText(importFilePath);
                importItemList = JsonMapper.ToObject<List<VoxelItemHolder>>(str,false);
            }
        }

        /// <summary>
        /// Replaces by name rather than appending a duplicate: every entry with the same itemName
        /// is removed, and the new holder then goes to the end of the list.
        /// </summary>
        public void AddNewImportPixel(VoxelItemHolder pHolder)
        {
            for (int i = 0; i < importItemList.Count; i++)
            {
                if (importItemList[i].itemName == pHolder.itemName)
                {
                    importItemList.RemoveAt(i);
                    // Steps back after RemoveAt so the element that shifted into slot i is also
                    // checked; without this, two adjacent matches would leave the second one
                    // behind.
                    i--;
                }
            }
            importItemList.Add(pHolder);
            SaveImportPixel();
        }

        /// <summary>
        /// Removes every entry whose itemName matches and deletes the icon and data files on disk,
        /// then saves the list even when nothing matched.
        /// </summary>
        public void RemoveImportPixel(VoxelItemHolder pHolder)
        {
            for (int i = 0; i < importItemList.Count; i++)
            {
                if (importItemList[i].itemName == pHolder.itemName)
                {
                    // The file paths come from the passed-in holder, not from the list entry, and
                    // are relative to the persistent data folder like the paths
                    // StartDownloadPixelData and StartDownloadPixelGrayTex read for imports.
                    var tPath = Application.persistentDataPath + pHolder.iconLocalPath;
                    // The existence checks keep repeated matches from failing, since the same
                    // paths are deleted on the first match.
                    if (File.Exists(tPath))
                    {
                        File.Delete(tPath);
                    }

                    tPath = Application.persistentDataPath + pHolder.fileLocalPath;
                    if (File.Exists(tPath))
                    {
                        File.Delete(tPath);
                    }

                    importItemList.RemoveAt(i);
                    i--;
                }
            }
            SaveImportPixel();
        }

        /// <summary>
        /// Overwrites the whole file with the current list; an empty list is written as an empty
        /// JSON array.
        /// </summary>
        public void SaveImportPixel()
        {
            var str = JsonMapper.ToJson(importItemList, false);
            File.WriteAllText(importFilePath,str);
        }

        [Inject]
        public TallenorStoreControl StoreControl { get; set; }

        [Inject]
        public IBillingService billingService { get; set; }

        [Inject]
        public UpdateRvStatusSignal refreshRvSignal { get; set; }

        [Inject]
        public SettingsStateModel settingsStateModel { get; set; }

        /// <summary>
        /// Scene-to-store lookup; InitStoreData creates it empty.
        /// </summary>
        private Dictionary<TallenorSceneID, TallenorStoreID> m_SceneStoreData;
        private Dictionary<TallenorSceneID, TallenorStoreID> m_SceneStoreData_A;
        bool _haveSubReceipt;
        /// <summary>
        /// While true, CheckSubscriptionIsActive_IOS parses the app receipt; after one parse it
        /// falls back to the stored expiration date until OnValidPurchaseResponseEvent sets it back
        /// to true.
        /// </summary>
        bool ShouldCheckSubscription = true;
        public Signal<bool> subscriptionStatusChangedSigal = new Signal<bool>();
        /// <summary>
        /// Same once-per-purchase guard for GetIOSHadWeeklySubReceipt.
        /// </summary>
        private bool ShowCheckHadWeeklySubReceipt = true;

        /// <summary>
        /// Subscribes the handlers below to the PSDK event system; they run later, after injection,
        /// which is why they may use billingService and settingsStateModel.
        /// </summary>
        private void InitStoreData()
        {
            m_SceneStoreData = new Dictionary<TallenorSceneID, TallenorStoreID>();

            PsdkSingleton<PsdkEventSystem>.Instance.onValidPurchaseResponseEvent += OnValidPurchaseResponseEvent;
            PsdkSingleton<PsdkEventSystem>.Instance.onBillingInit += OnBillerInitEvent;
            PsdkSingleton<PsdkEventSystem>.Instance.onConfigurationLoaded += OnConfigrationReady;
            PsdkSingleton<PsdkEventSystem>.Instance.OnRequestEngagementCompleteEvent += OnRequestEngagementEvent;
            PsdkSingleton<PsdkEventSystem>.Instance.onBillingPurchased += OnPurchaseDoneEvent;
            GameStoreStatusChecker.CreateStoreStatusChecker();
        }

        public void InitDeltaDNASubscriptionStatus()
        {
            DeltaDNASubscriptionStatus_GP();
        }

        /// <summary>
        /// Delegates to the injected store control, so it is only usable after injection.
        /// </summary>
        public bool IsPurchased(TallenorStoreID storeID)
        {
            return StoreControl.IsPurchased(storeID);
        }

        /// <summary>
        /// check is active
        /// </summary>
        /// <returns></returns>
        public bool IsSubscriptionActive()
        {
            // God mode counts as subscribed before billing is even checked.
            if (recordStateModel.IsGod) { return true; }

            // Before billing initialises there are no products to inspect, so the answer is false
            // rather than a guess.
            if(!billingService.IsInitialised) { return false; }

            return CheckSubscriptionIsActive_GooglePlay();
        }

        /// <summary>
        /// True when StoreControl reports any of the five subscription IDs as purchased.
        /// </summary>
        public bool CheckSubscriptionIsActive_EDITOR()
        {
            bool active=false;
            if (StoreControl.IsPurchased(TallenorStoreID.Weekly)
                || StoreControl.IsPurchased(TallenorStoreID.Monthly)
                || StoreControl.IsPurchased(TallenorStoreID.Yearly)
                || StoreControl.IsPurchased(TallenorStoreID.WeeklyBTest)
                || StoreControl.IsPurchased(TallenorStoreID.MonthlyBTest))
            {
                active = true;
            }
            return active;
        }

        /// <summary>
        /// Parses the app receipt the first time only; later calls compare the stored expiration
        /// date with the current unbiased UTC time until a valid purchase sets
        /// ShouldCheckSubscription again.
        /// </summary>
        public bool CheckSubscriptionIsActive_IOS()
        {
            // Reuses the dates saved by an earlier parse, so no receipt validation runs on this
            // path.
            if (!ShouldCheckSubscription)
                return recordStateModel.ExpirationDate > UnbiasedTime.Instance.UtcNow();
            bool active = false;
            var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
            var appleConfig = builder.Configure<IAppleConfiguration>();
            if (!string.IsNullOrEmpty(appleConfig.appReceipt))
            {
                byte[] receiptBytes = Convert.FromBase64String(appleConfig.appReceipt);
                var receipt = new UnityEngine.Purchasing.Security.AppleValidator(UnityEngine.Purchasing.Security.AppleTangle.Data()).Validate(receiptBytes);
                // Walks every in-app receipt so the stored purchase and expiration dates end up as
                // the latest seen; they only ever move forward.
                foreach (var purchase in receipt.inAppPurchaseReceipts)
                {
                    if (purchase.purchaseDate > recordStateModel.PurchaseDate)
                        recordStateModel.PurchaseDate = purchase.purchaseDate;
                    if (purchase.subscriptionExpirationDate > recordStateModel.ExpirationDate)
                        recordStateModel.ExpirationDate = purchase.subscriptionExpirationDate;
                    // One receipt expiring after now is enough; for example, a receipt expiring
                    // tomorrow makes the result true even if older ones have lapsed.
                    if (purchase.subscriptionExpirationDate > UnbiasedTime.Instance.UtcNow())
                        active = true;
                }
            }
            // Set even when the receipt string was empty, so later calls use the stored date
            // without parsing again.
            ShouldCheckSubscription = false;

            return active;
        }

        /// <summary>
        /// Treats any product in the store controller that has a receipt as proof of an active
        /// subscription; the first one found ends the loop.
        /// </summary>
        public bool CheckSubscriptionIsActive_GooglePlay()
        {
            if (!billingService.IsInitialised) {
                Debug.LogError("XXXXXX CheckSubscriptionIsActive_GooglePlay IsInitialised false");
                return false;
            }

            var pBillingService = PsdkBillingService.Instance;
            if (pBillingService == null) { Debug.LogError("XXXXXX CheckSubscriptionIsActive_GooglePlay PsdkBillingService Null"); return false; }

            var pStore = pBillingService.storeController;

            bool tActive = false;

            foreach (var product in pStore.products.all)
            {
                Debug.LogError("XXXXXX CheckSubscriptionIsActive_GooglePlay HH " + product.transactionID + " rece " + product.hasReceipt);
                Debug.LogError("XXXXXX CheckSubscriptionIsActive_GooglePlay JJ " + product.receipt);

                if (product.hasReceipt)
                {
                    tActive = true;
                    break;
                }
            }

            Debug.LogError("XXXXXX CheckSubscriptionIsActive_GooglePlay active " + tActive);

            return tActive;
        }

        /// <summary>
        /// Sends one subscription-status event worked out from the app receipt. Activity is judged
        /// only by the stored ExpirationDate, so it relies on CheckSubscriptionIsActive_IOS having
        /// filled that date in.
        /// </summary>
        public void DeltaDNASubscriptionStatus()
        {
            int tTrailWeeklyCount = 0;
            bool tActive;
            string tActiveId = string.Empty;
            int tTrailMonthlyCount = 0;
            // With no unexpired stored date the receipt is not read at all and the final else
            // reports FREE.
            tActive = recordStateModel.ExpirationDate > UnbiasedTime.Instance.UtcNow();
            if (tActive)
            {
                var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
                var appleConfig = builder.Configure<IAppleConfiguration>();
                if (!string.IsNullOrEmpty(appleConfig.appReceipt))
                {
                    byte[] receiptBytes = Convert.FromBase64String(appleConfig.appReceipt);
                    var receipt = new UnityEngine.Purchasing.Security.AppleValidator(UnityEngine.Purchasing.Security.AppleTangle.Data()).Validate(receiptBytes);
                    foreach (var purchase in receipt.inAppPurchaseReceipts)
                    {
                        // Counts are capped at 2 because only "exactly one purchase" matters: one
                        // weekly receipt reads as a trial, two or more as a paying subscriber.
                        if (tTrailWeeklyCount < 2 && purchase.productID.ToLower().Contains("weekly"))
                        {
                            tTrailWeeklyCount++;
                        }
                        if (tTrailMonthlyCount < 2 && purchase.productID.ToLower().Contains("monthlys"))
                        {
                            tTrailMonthlyCount++;
                        }

                        // The active product is the first receipt whose expiration equals the
                        // stored latest expiration, matching the date
                        // CheckSubscriptionIsActive_IOS saved.
                        if (string.IsNullOrEmpty(tActiveId) && recordStateModel.ExpirationDate == purchase.subscriptionExpirationDate)
                        {
                            tActiveId = purchase.productID;
                        }
                    }
                }
            }

            // When active but no receipt matched the stored date, or the ID contains none of the
            // keywords, no event is sent at all.
            if (tActive)
            {
                if (!string.IsNullOrEmpty(tActiveId))
                {
                    // "weekly" is tested before "monthlys" and "yearly", so an ID containing
                    // several keywords falls into the first matching branch.
                    if (tActiveId.ToLower().Contains("weekly"))
                    {
                        if (!enableABTest || GetABTestStoreType == 0)
                        {//low
                            if (tTrailWeeklyCount == 1)
                            {
                                GameDDNA.DeltaDNA_SubscriptionStatus(GameDDNA.SubscriptionStatus.TRIAL, GameDDNA.SubscriptionType.WEEKLY);
                            }
                            else
                            {
                                GameDDNA.DeltaDNA_SubscriptionStatus(GameDDNA.SubscriptionStatus.SUBSCRIBER, GameDDNA.SubscriptionType.WEEKLY);
                            }
                        }
                        else
                        {
                            GameDDNA.DeltaDNA_SubscriptionStatus(GameDDNA.SubscriptionStatus.SUBSCRIBER, GameDDNA.SubscriptionType.WEEKLY);
                        }
                    }
                    else if (tActiveId.ToLower().Contains("monthlys"))
                    {//middle
                        // A trial is reported for the monthly product only in A/B group 1, and
                        // only when exactly one such receipt was counted.
                        if (enableABTest && GetABTestStoreType == 1)
                        {
                            if (tTrailMonthlyCount == 1)
                            {
                                GameDDNA.DeltaDNA_SubscriptionStatus(GameDDNA.SubscriptionStatus.TRIAL, GameDDNA.SubscriptionType.MONTHLY);
                            }
                            else
                            {
                                GameDDNA.DeltaDNA_SubscriptionStatus(GameDDNA.SubscriptionStatus.SUBSCRIBER, GameDDNA.SubscriptionType.MONTHLY);
                            }
                        }
                        else
                        {
                            GameDDNA.DeltaDNA_SubscriptionStatus(GameDDNA.SubscriptionStatus.SUBSCRIBER, GameDDNA.SubscriptionType.MONTHLY);
                        }
                    }
                    else if (tActiveId.ToLower().Contains("yearly"))
                    {
                        GameDDNA.DeltaDNA_SubscriptionStatus(GameDDNA.SubscriptionStatus.SUBSCRIBER, GameDDNA.SubscriptionType.YEARLY);
                    }
                }
            }
            else
            {
                GameDDNA.DeltaDNA_SubscriptionStatus(GameDDNA.SubscriptionStatus.FREE, GameDDNA.SubscriptionType.None);
            }
        }

        /// <summary>
        /// Reports one subscription-status event from the store products: FREE when billing is not
        /// ready, the billing service is missing, or no product has a receipt.
        /// </summary>
        public void DeltaDNASubscriptionStatus_GP()
        {
            if (!billingService.IsInitialised) {
                GameDDNA.DeltaDNA_SubscriptionStatus(GameDDNA.SubscriptionStatus.FREE, GameDDNA.SubscriptionType.None);
                Debug.Log("no IsInitialised");
                return;
            }

            var pBillingService = PsdkBillingService.Instance;
            if (pBillingService == null) {
                Debug.Log("pBillingService == null");
                GameDDNA.DeltaDNA_SubscriptionStatus(GameDDNA.SubscriptionStatus.FREE, GameDDNA.SubscriptionType.None);
                return; 
            }

            var pStore = pBillingService.storeController;

            // Only the first product with a receipt decides the status; the method returns after
            // it even if its ID matches no keyword, in which case no event is sent.
            foreach (var product in pStore.products.all)
            {
                if (product.hasReceipt)
                {
                    string tID = product.definition.id.ToLower();
                    if (tID.Contains("weekly")) {
                        Debug.Log("DeltaDNASubscriptionStatus_GP weekly");
                        GameDDNA.DeltaDNA_SubscriptionStatus(GameDDNA.SubscriptionStatus.SUBSCRIBER, GameDDNA.SubscriptionType.WEEKLY); 
                    }
                    else if (tID.Contains("monthly")) {
                        Debug.Log("DeltaDNASubscriptionStatus_GP monthly");
                        GameDDNA.DeltaDNA_SubscriptionStatus(GameDDNA.SubscriptionStatus.SUBSCRIBER, GameDDNA.SubscriptionType.MONTHLY); 
                    }
                    else if (tID.Contains("yearly")) {
                        Debug.Log("DeltaDNASubscriptionStatus_GP yearly");
                        GameDDNA.DeltaDNA_SubscriptionStatus(GameDDNA.SubscriptionStatus.SUBSCRIBER, GameDDNA.SubscriptionType.YEARLY); }

                    
                    return;
                }
            }
            Debug.Log("DeltaDNASubscriptionStatus_GP none");
            GameDDNA.DeltaDNA_SubscriptionStatus(GameDDNA.SubscriptionStatus.FREE, GameDDNA.SubscriptionType.None);
            return;
        }

        /// <summary>
        /// Unlike the _haveSubReceipt field, this reads StoreControl for the Weekly product only,
        /// with god mode always counting as true.
        /// </summary>
        public bool haveSubReceipt
        {
            get
            {
                if (recordStateModel.IsGod) { return true; }

                return StoreControl.IsPurchased(TallenorStoreID.Weekly);
            }
        }

        /// <summary>
        /// Scans the app receipt once per valid purchase for the product keyword of the current A/B
        /// group and caches the answer in _haveSubReceipt.
        /// </summary>
        private bool GetIOSHadWeeklySubReceipt()
        {
            if (ShowCheckHadWeeklySubReceipt)
            {
                var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
                var appleConfig = builder.Configure<IAppleConfiguration>();
                if (!string.IsNullOrEmpty(appleConfig.appReceipt))
                {
                    byte[] receiptBytes = Convert.FromBase64String(appleConfig.appReceipt);
                    var receipt = new UnityEngine.Purchasing.Security.AppleValidator(UnityEngine.Purchasing.Security.AppleTangle.Data()).Validate(receiptBytes);

                    string tSectionProduct = "weekly";
                    // A/B group 1 looks for "monthlys" IDs instead of "weekly" ones.
                    if (enableABTest && GetABTestStoreType == 1)
                    {
                        tSectionProduct = "monthlys";
                    }
                    foreach (var purchase in receipt.inAppPurchaseReceipts)
                    {
                        if (purchase.productID.ToLower().Contains(tSectionProduct))
                        {
                            _haveSubReceipt = true;
                            break;
                        }
                    }
                }
            }
            // Cleared whether or not a receipt existed; _haveSubReceipt is never set back to false
            // here, so once true it stays true.
            ShowCheckHadWeeklySubReceipt = false;

            return _haveSubReceipt;
        }

        /// <summary>
        /// IDs unlocked for this run by a rewarded video; nothing here saves them, so they last
        /// until ClearRvRelease or the end of the session.
        /// </summary>
        List<string> tempRvReleaseList = new List<string>();

        /// <summary>
        /// Adds the ID once; repeated calls with the same ID leave a single entry.
        /// </summary>
        public void AddRvTempUnlocked(string pId)
        {
            if (tempRvReleaseList == null)
            {
                tempRvReleaseList = new List<string>();
            }

            if(!tempRvReleaseList.Contains(pId))
            {
                tempRvReleaseList.Add(pId);
            }
        }

        public void RemoveRvTempUnlocked(string pId)
        {
            if (tempRvReleaseList == null)
            {
                return;
            }

            if (tempRvReleaseList.Contains(pId))
            {
                tempRvReleaseList.Remove(pId);
            }
        }

        public bool IsRvTempUnlocked(string pId)
        {
            if (tempRvReleaseList == null)
            {
                return false;
            }

            return tempRvReleaseList.Contains(pId);
        }

        /// <summary>
        /// Drops every temporary unlock and dispatches refreshRvSignal before the base class does
        /// its own clearing.
        /// </summary>
        public override void ClearRvRelease()
        {
            tempRvReleaseList = new List<string>();
            refreshRvSignal.Dispatch();
            base.ClearRvRelease();
        }

        /// <summary>
        /// Logs a free-trial start at most once per install: skipped when billing is not ready or
        /// the weekly product is already owned, and the PlayerPrefs key marks it as done.
        /// </summary>
        private void OnPurchaseDoneEvent(PurchaseIAPResult pRes)
        {
            if (!billingService.IsInitialised) { return; }

            if (haveSubReceipt)
            {
                return;
            }

            // Only the existence of the key matters; the stored value 0 is never read.
            if (PlayerPrefs.HasKey("SaveFreeTrailStartedKey"))
            {
                return;
            }

            PlayerPrefs.SetInt("SaveFreeTrailStartedKey", 0);

            GameDDNA.DeltaDNA_FreeTrailStarted(pRes);
        }

        /// <summary>
        /// Fires on a validated purchase: it sets both receipt-check flags again, reports the
        /// transaction with the current weekly ownership, and tells listeners to refresh the bucket
        /// count.
        /// </summary>
        private void OnValidPurchaseResponseEvent(string pPrice, string pCurrency, string pId, bool pVa)
        {
            OnGUIDebug.NSLog("billingService.IsInitialised => " + billingService.IsInitialised 
                + " pPrice => " +pPrice 
                +"  pCurrency => "+pCurrency
                +"  pId => "+pId
                +"  pVa => "+pVa
                );

            if (!billingService.IsInitialised) { return; }

            // Without this the cached results in the iOS checks would still reflect the state
            // before the purchase.
            ShowCheckHadWeeklySubReceipt = true;//refresh status
            ShouldCheckSubscription = true;
            GameDDNA.DeltaDNA_Transaction(pPrice, pCurrency, pId, pVa,haveSubReceipt);
            TallenorSignals.BucketUpdateSingal.Dispatch();
        }

        /// <summary>
        /// Only a successful billing start changes the no-ads setting; on an error the previous
        /// setting stays.
        /// </summary>
        private void OnBillerInitEvent(BillerErrors pError)
        {
            if (pError == BillerErrors.None)
            {
                if (IsSubscriptionActive())
                {
                    settingsStateModel.SetNoAds(true);
                }
                else
                {
                    settingsStateModel.SetNoAds(false);
                }
            }
        }
        private void OnConfigrationReady()
        {
            OnGUIDebug.NSLog("TallenorDDNA OnConfigrationReady");
        }

        public bool haveEngagementResult { get; set; }

        /// <summary>
        /// Asks the analytics service for the store A/B decision; the answer arrives asynchronously
        /// in OnRequestEngagementEvent.
        /// </summary>
        public void RequestEngagementStoreABTest()
        {
            if (PSDKMgr.Instance.GetAnalyticsService() == null) { OnGUIDebug.NSLog("TallenorDDNA AnalyticsService is null "); return; }
            var tResult = PSDKMgr.Instance.GetAnalyticsService().RequestEngagement("Store A/B Testing Decision Point", new Dictionary<string, object>());
            OnGUIDebug.NSLog("TallenorDDNA send Store A/B test "+ tResult);
        }

        /// <summary>
        /// Stores the A/B group sent by the engagement response; any message that is not the
        /// expected nested dictionary is ignored apart from marking a result as received.
        /// </summary>
        void OnRequestEngagementEvent(string pEvent, object pMessage)
        {
            // Set first, so callers learn a response came back even when it carries no usable
            // parameters.
            haveEngagementResult = true;
            if (pMessage is Dictionary<string, object>)
            {
                var resultData = (Dictionary<string, object>)pMessage;

                if (resultData.ContainsKey("parameters") && resultData["parameters"] is Dictionary<string, object>)
                {
                    var parameters= (Dictionary<string, object>)resultData["parameters"];
                    if (parameters.ContainsKey("storeABTesting")) {
                        var testVal = (string)parameters["storeABTesting"];
                        switch (testVal)
                        {
                            case "DEFAULT":
                                recordStateModel.SetData(ABTestStoreTypeKey, 0);
                                break;
                            case "MIDDLE_WEEKLY":
                                recordStateModel.SetData(ABTestStoreTypeKey, 1);
                                break;
                            // Unknown values leave the stored group unchanged, so an earlier
                            // decision or the default 0 stays in force.
                            default:
                                break;
                        }
                        OnGUIDebug.NSLog("TallenorDDNA get Store type " + testVal+" "+GetABTestStoreType);
                    }
                }
            }
        }

        private readonly string ABTestStoreTypeKey = "ABTestStoreTypeKey";
        /// <summary>
        /// A/B group: 0 for the default store and 1 for the middle-weekly variant. The getter
        /// writes 0 when nothing has been stored yet.
        /// </summary>
        public int GetABTestStoreType
        {
            get {
                if (!recordStateModel.HasKey(ABTestStoreTypeKey))
                {
                    recordStateModel.SetData(ABTestStoreTypeKey, 0);
                }
                // In the macOS editor the stored value is bypassed, and each read returns 0 or 1
                // at random, so two reads in one flow can disagree.
                if (Application.platform == RuntimePlatform.OSXEditor)
                {
                    return UnityEngine.Random.value > 0.5f?0:1;
                }
                return recordStateModel.GetInt(ABTestStoreTypeKey); }
        }

        /// <summary>
        /// Constant false.
        /// </summary>
        public bool specialOfferCanOpen
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Coroutine that loads an item's file bytes, defaulting to curVoxelItem when no holder is
        /// passed. It tries the server path first and the bundled copy second. The callback always
        /// runs, with an empty array when both fail.
        /// </summary>
        public IEnumerator StartDownloadVoxelText(Action<byte[]> pAction = null,VoxelItemHolder pItemHolder = null)
        {
            if (pItemHolder == null)
            {
                pItemHolder = curVoxelItem;
            }

            var pFileArray = new string[2];
            byte[] pFileByte = new byte[0];

            string pHeaderString = Application.platform == RuntimePlatform.Android ? string.Empty : "file://";
            string pSysPath = pHeaderString + Application.streamingAssetsPath + "/";

            pFileArray[0] = pItemHolder.fileServerPath;
            pFileArray[1] = pSysPath + pItemHolder.fileLocalPath;
            WWW fileWWW = null;


            // Empty entries are skipped, so an item without a server path goes straight to the
            // local copy; the first request without an error ends the loop.
            for (int i = 0; i < pFileArray.Length; i++)
            {
                if (string.IsNullOrEmpty(pFileArray[i])) { continue; }
                // The previous failed request is disposed before its variable is reused.
                if (fileWWW != null) { fileWWW.Dispose(); }

                fileWWW = new WWW(pFileArray[i]);
                yield return fileWWW;

                if (string.IsNullOrEmpty(fileWWW.error)) { break; }
            }

            if (fileWWW != null && string.IsNullOrEmpty(fileWWW.error))
            {
                pFileByte = fileWWW.bytes;
            }
            if (fileWWW != null) { fileWWW.Dispose(); }

            if (pAction != null)
            {
                pAction(pFileByte);
            }
        }

        /// <summary>
        /// Same server-then-local fallback as StartDownloadVoxelText, parsed as JSON into
        /// PixelFileData; on failure the callback receives an empty PixelFileData.
        /// </summary>
        public IEnumerator StartDownloadPixelData(VoxelItemHolder pItemHolder,Action<PixelFileData> pAction = null)
        {
            // A null holder ends the coroutine without calling the callback, unlike the other
            // loaders here.
            if (pItemHolder == null)
            {
                yield break;
            }

            PixelFileData pPixelData = new PixelFileData();
            // Imported items live in the persistent data folder and are read synchronously,
            // without a web request.
            if (pItemHolder.isImport)
            {
                var tPath = Application.persistentDataPath + pItemHolder.fileLocalPath;
                var str = File.ReadAllText(tPath);
                pPixelData = JsonMapper.ToObject<PixelFileData>(str,false);
                if (pAction != null)
                {
                    pAction(pPixelData);
                }
                yield break;
            }

            var pFileArray = new string[2];

            string pHeaderString = Application.platform == RuntimePlatform.Android ? string.Empty : "file://";
            string pSysPath = pHeaderString + Application.streamingAssetsPath + "/";

            pFileArray[0] = pItemHolder.fileServerPath;
            pFileArray[1] = pSysPath + pItemHolder.fileLocalPath;
            WWW fileWWW = null;


            for (int i = 0; i < pFileArray.Length; i++)
            {
                if (string.IsNullOrEmpty(pFileArray[i])) { continue; }
                if (fileWWW != null) { fileWWW.Dispose(); }

                fileWWW = new WWW(pFileArray[i]);
                yield return fileWWW; 

                if (string.IsNullOrEmpty(fileWWW.error)) { break; }
            }

            if (fileWWW != null && string.IsNullOrEmpty(fileWWW.error))
            {
                pPixelData = JsonMapper.ToObject<PixelFileData>(fileWWW.text,false);
            }
            if (fileWWW != null) { fileWWW.Dispose(); }

            if (pAction != null)
            {
                pAction(pPixelData);
            }
        }

        /// <summary>
        /// Coroutine that loads an item's gray icon texture, handing Texture2D.whiteTexture to the
        /// callback when there is no holder or the load fails.
        /// </summary>
        public IEnumerator StartDownloadPixelGrayTex(VoxelItemHolder pItemHolder, Action<Texture2D> pAction = null)
        {
            Texture2D pGrayTex = null;
            if (pItemHolder == null)
            {
                if (pAction != null)
                {
                    pGrayTex = Texture2D.whiteTexture;
                    pAction(pGrayTex);
                }
                yield break;
            }

            if (pItemHolder.isImport)
            {
                var tPath = Application.persistentDataPath + pItemHolder.iconLocalPath;
                var bytes = File.ReadAllBytes(tPath);
                // The 2x2 size is a placeholder; LoadImage resizes the texture to the encoded
                // image.
                pGrayTex = new Texture2D(2, 2, TextureFormat.RGB24, false);
                pGrayTex.LoadImage(bytes);
                pGrayTex.wrapMode = TextureWrapMode.Clamp;
                pGrayTex.filterMode = FilterMode.Point;
                if (pAction != null)
                {
                    pAction(pGrayTex);
                }
                yield break;
            }

            WWW iconWWW = null;
            string pHeaderString = Application.platform == RuntimePlatform.Android ? string.Empty : "file://";
            var pUrlPathArray = new string[2];
            // Only one slot of the array is ever filled, so the loop below issues at most one
            // request and there is no fallback between server and local.
            if (string.IsNullOrEmpty(pItemHolder.iconServerPath))//little offline
            {
                pUrlPathArray[1] = pHeaderString + Application.streamingAssetsPath + "/" + pItemHolder.iconLocalPath;
            }
            else
            {
                pUrlPathArray[0] = pItemHolder.iconServerPath;
            }

            for (int i = 0; i < pUrlPathArray.Length; i++)
            {
                if (string.IsNullOrEmpty(pUrlPathArray[i])) { continue; }

                iconWWW = new WWW(pUrlPathArray[i]);
                yield return iconWWW;
            }

            // A null request means neither path was set; both that case and a request error fall
            // back to the white texture.
            if (iconWWW == null || !string.IsNullOrEmpty(iconWWW.error))
            {
                if (iconWWW != null) { iconWWW.Dispose(); }
                if (pAction != null)
                {
                    pGrayTex = Texture2D.whiteTexture;
                    pAction(pGrayTex);
                }
                yield break;
            }

            // Point filtering and clamping keep the pixel-art icon edges sharp and stop edge
            // colours from wrapping.
            pGrayTex = iconWWW.texture;
            pGrayTex.wrapMode = TextureWrapMode.Clamp;
            pGrayTex.filterMode = FilterMode.Point;
            iconWWW.Dispose();
            iconWWW = null;

            if (pAction != null)
            {
                pAction(pGrayTex);
            }
        }

        /// <summary>
        /// Coroutine that loads animation bytes and a frame interval. It tries a random server
        /// animation, then a random local animation, then the plain server file, then the plain
        /// local file.
        /// </summary>
        public IEnumerator StartDownloadVoxelAnimFile(Action<byte[], float> pAction = null,VoxelItemHolder pItemHolder=null)
        {
            if (pItemHolder == null)
            {
                pItemHolder = curVoxelItem;
            }

            var pFileArray = new string[4];
            byte[] pFileByte = new byte[0];

            string pHeaderString = Application.platform == RuntimePlatform.Android ? string.Empty : "file://";
            string pSysPath = pHeaderString+Application.streamingAssetsPath+"/";
            // Default interval in seconds, kept when the loaded path does not name an interval or
            // parsing fails.
            float pFrameRate = 0.15f;
            string pFileName = string.Empty;

            int pCount = pItemHolder.animServerPath.Count;
            // Random.Range with integer bounds excludes the upper bound, so the index is always
            // within the list.
            pFileArray[0] = pCount > 0 ? pItemHolder.animServerPath[UnityEngine.Random.Range(0, pCount)] : string.Empty;

            pCount = pItemHolder.animLocalPath.Count;
            pFileArray[1] = pCount > 0 ? pSysPath + pItemHolder.animLocalPath[UnityEngine.Random.Range(0, pCount)] : string.Empty;

            pFileArray[2] = pItemHolder.fileServerPath;
            pFileArray[3] = pSysPath + pItemHolder.fileLocalPath;
            WWW fileWWW = null;


            for (int i = 0; i < pFileArray.Length; i++)
            {
                if (string.IsNullOrEmpty(pFileArray[i])) { continue; }
                if (fileWWW != null) { fileWWW.Dispose(); }

                fileWWW = new WWW(pFileArray[i]);
                yield return fileWWW;

                if (string.IsNullOrEmpty(fileWWW.error))
                {
                    // Only a successful path is remembered; if every request fails the name stays
                    // empty and the default interval is used.
                    pFileName = pFileArray[i];
                    break;
                }
            }

            if (fileWWW != null &&  string.IsNullOrEmpty(fileWWW.error))
            {
                pFileByte = fileWWW.bytes;
            }
            if (fileWWW != null) { fileWWW.Dispose(); }

            // The interval is read from the digits after the last "l" in the path, minus a
            // four-character extension. For "anim_interval015.vox" the substring is "015",
            // inserting a dot gives "0.15", and it parses to 0.15. This relies on no "l" appearing
            // after "interval".
            if (pFileName.Contains("interval"))
            {
                int tLastL = pFileName.LastIndexOf("l")+1;
                pFileName=pFileName.Substring(tLastL, pFileName.Length - 4 - tLastL);
                pFileName = pFileName.Insert(1, ".");
                float.TryParse(pFileName, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out pFrameRate);
            }

            if (pAction != null)
            {
                pAction( pFileByte, pFrameRate);
            }
        }

        Dictionary<string, CollectionData> collectionDataDic = new Dictionary<string, CollectionData>();

        /// <summary>
        /// Fills the collection lookup with two fixed entries keyed by their id, the second one
        /// flagged as new.
        /// </summary>
        private void InitCollectionData()
        {
            collectionDataDic = new Dictionary<string, CollectionData>();
            CollectionData tData = new CollectionData();
            tData.id = "2d_royalwedding";
            tData.icon = "286_love_England_collection";
            tData.cover = "284_gold_crown_collection";
            tData.showDate = "2000-01-01";
            tData.version = 6;
            collectionDataDic.Add(tData.id, tData);

            tData = new CollectionData();
            tData.id = "2d_Fifa";
            tData.icon = "362_Fifa11_collection";
            tData.cover = "354_Fifa03_collection";
            tData.showDate = "2000-01-02";
            tData.version = 8;
            tData.isNew = true;
            collectionDataDic.Add(tData.id, tData);
        }

        public DateTime collectionNewDataTime
        {
            get
            {
                return collectionNewDate;
            }
        }

        DateTime collectionNewDate = new DateTime();

        /// <summary>
        /// Returns null for an unknown title.
        /// </summary>
        public CollectionData GetCollectionData(string pCollectTitle)
        {
            CollectionData tData = null;
            if (collectionDataDic.ContainsKey(pCollectTitle))
            {
                tData = collectionDataDic[pCollectTitle];
            }
            return tData;
        }

        public string collectionCompleteId = string.Empty;

        /// <summary>
        /// Lower bound of the promotion version range. The first read stores 9 when the key is
        /// missing, and the value is persisted through recordStateModel.
        /// </summary>
        public int pro200ImageFromVersion
        { get { 
            if(!recordStateModel.HasKey("pro200ImageFromVersion"))
                {
                    recordStateModel.SetData("pro200ImageFromVersion", 9);
                }
                return recordStateModel.GetInt("pro200ImageFromVersion"); }
            set
                {                   
                    recordStateModel.SetData("pro200ImageFromVersion", value);
                }
        }
        public int pro200ImageToVerion = 10;//inclued this value
        /// <summary>
        /// True only for an item outside the special categories, whose version lies in the range
        /// and whose date string is within one day of ignoreDate.
        /// </summary>
        public bool isPromotion200Image(VoxelItemHolder pHolder)
        {
            // Substring matching on keyWord, so any keyword containing one of the special names
            // excludes the item.
            for (int i = 0; i < specialCateArray.Length; i++)
            {
                if (pHolder.keyWord.Contains(specialCateArray[i]))
                {
                    return false;
                }
            }

            // The lower bound is exclusive and the upper inclusive: with from 9 and to 10, only
            // version 10 passes.
            if (pHolder.version <= pro200ImageFromVersion || pHolder.version>pro200ImageToVerion)
            {
                return false;
            }

            // DateTime.Parse throws when dateTime cannot be parsed, so every holder checked here
            // needs a valid date string.
            if (Mathf.Abs((float)(ignoreDate - DateTime.Parse(pHolder.dateTime)).TotalDays) > 1)
            {
                return false;
            }

            return true;
        }
        private readonly string defaultVoxelText = "voxel/3x3.vox";

        public Dictionary<string, float> pixelCatePosDic = new Dictionary<string, float>();

        public Dictionary<string, float> voxelCatePosDic = new Dictionary<string, float>();

        public string curCate = string.Empty;

        public string curCollection = string.Empty;

        /// <summary>
        /// Startup sequence: migrate stored data when the build version changes, record the new
        /// version, count the session, then run the Init helpers. recordStateModel has to be
        /// assigned first because every later step reads it.
        /// </summary>
        void Init()
        {
            beginPlayGame = true;
            recordStateModel = TallenorRoot.GetInstance<GameRecordStateModel>();

            // Everything in this block runs once per version change, because AppVersion is
            // overwritten with m_AppVersion further down.
            if (recordStateModel.AppVersion != m_AppVersion)
            {
                recordStateModel.rateusEnabled = true;
                // A stored version of "0.0.0" together with an existing day count moves
                // appDateTime back by count + 1 days, converts it to local time and writes the
                // count to both day keys.
                if (recordStateModel.AppVersion == "0.0.0" && recordStateModel.HasKey(recordStateModel.appDayDataKey))
                {
                    int tCount = recordStateModel.GetInt(recordStateModel.appDayDataKey);
                    recordStateModel.appDateTime = recordStateModel.appDateTime.AddDays(-(tCount + 1));
                    recordStateModel.appDateTime = recordStateModel.appDateTime.ToLocalTime();
                    recordStateModel.SetData(recordStateModel.appDayDataKey, tCount);
                    recordStateModel.SetData(recordStateModel.appLastDayDataKey, tCount);
                }

                // Copies every resource line that is already in paintedEverList into
                // free2lockPaintedList, skipping duplicates, then saves the paint state.
                if (m_AppVersion == "0.0.4")
                {
                    var paintState = TallenorRoot.GetInstance<VoxelPaintStateModel>();
                    var tSecret = Resources.Load<TextAsset>("free2lock");
                    if (tSecret == null) { Debug.LogError("free2lock TextAsset is null "); return; }

                    var tLine = tSecret.text;
                    var tListRaw = tLine.Split('\n');
                    Debug.LogError("free2lock TextAsset is ok " + tListRaw.Length);

                    for (int i = 0; i < tListRaw.Length; i++)
                    {
                        // Blank lines and lines containing "##" are skipped.
                        if (string.IsNullOrEmpty(tListRaw[i]) || tListRaw[i].Contains("##")) { continue; }

                        if (paintState.paintedEverList.Contains(tListRaw[i])
                            && !paintState.free2lockPaintedList.Contains(tListRaw[i])
                            )
                        {
                            paintState.free2lockPaintedList.Add(tListRaw[i]);
                        }
                    }

                    Debug.LogError("free2lock TextAsset is sync " + paintState.free2lockPaintedList.Count);

                    paintState.SaveState();
                }

                // Players with fewer than two sessions restart from 0; AddSessionCount below then
                // makes it 1.
                if (GetSessionCount < 2)
                {
                    recordStateModel.SetData("GameSessionCount", 0);
                }

                // The promotion start time and the lower version bound depend on the version being
                // upgraded from: one day ahead with bound 9, bound 9 with no time change, or two
                // days ahead with bound 8.
                if (recordStateModel.AppVersion == "0.0.9")
                {
                    recordStateModel.promotionImagesTime = DateTime.Now.AddDays(1);
                    pro200ImageFromVersion = 9;
                }
                else if (recordStateModel.AppVersion == "0.0.0")
                {
                    pro200ImageFromVersion = 9;
                }
                else
                {
                    recordStateModel.promotionImagesTime = DateTime.Now.AddDays(2);
                    pro200ImageFromVersion = 8;
                }

                PlayerPrefs.SetInt("ForceRequestPermission", 0);
            }

            // Records that have a day count but no ui2d update key open on the AllPixel grid.
            if (recordStateModel.HasKey(recordStateModel.appDayDataKey) && !recordStateModel.HasKey(recordStateModel.ui2dUpdateData))
            {
                recordStateModel.curGridType = VoxelGridType.AllPixel;
            }

            // Written after the migration checks so they compare against the previous version.
            recordStateModel.AppVersion = m_AppVersion;

            // Runs after the migration so a reset count from the block above becomes 1 for this
            // session.
            AddSessionCount();

            InitStoreData();
            InitBucket();
            InitCollectionData();
            InitImportPixels();
            InitSpecialOfferDisappearDate();
        }

        private void InitSpecialOfferDisappearDate()
        {
            if (!recordStateModel.HasKey("gameInitYa"))
            {
                // Set only on the first launch of an install, marked by the "gameInitYa" key. In
                // god mode the store time is 1/48 of a day (30 minutes) and the special lock 1/32
                // (45 minutes) instead of 9 and 14 days.
                recordStateModel.SetData("gameInitYa", "gameInitYa");
                //3 store
                recordStateModel.store3Time = TallenorDebugSettingsData.Instance.IsGodModeEnabled ? DateTime.Now.AddDays(1.0/48) : DateTime.Now.AddDays(9);
                //clothes
                recordStateModel.specialLockClickStore = TallenorDebugSettingsData.Instance.IsGodModeEnabled ? DateTime.Now.AddDays(1.0 / 32) : DateTime.Now.AddDays(14);
            }
        }

        /// <summary>
        /// Increments the stored session count, or starts it at 1 when the key does not exist yet.
        /// </summary>
        public void AddSessionCount()
        {
            if (recordStateModel.HasKey("GameSessionCount"))
            {
                recordStateModel.SetData("GameSessionCount", GetSessionCount + 1);
            }
            else
            {
                recordStateModel.SetData("GameSessionCount", 1);
            }
        }

        public int GetSessionCount
        {
            get { return recordStateModel.GetInt("GameSessionCount"); }
        }

        /// <summary>
        /// Every scene, including unknown ones, maps to the map music.
        /// </summary>
        public TallenorAudioID GetSceneBG(TallenorSceneID sceneID)
        {
            switch (sceneID)
            {
                case TallenorSceneID.Map:
                    return TallenorAudioID.Bgm_Map;
                case TallenorSceneID.Painting:
                    return TallenorAudioID.Bgm_Map;
                default:
                    return TallenorAudioID.Bgm_Map;
            }
        }

        public string curVideoJson { get; set; }

        public Texture2D curVideoScreenShot { get; set; }

        /// <summary>
        /// Crops the RawImage's uvRect so the texture fills its rect without distortion, centering
        /// the crop. A texture with no content is logged and left unchanged.
        /// </summary>
        public void SetRawImageAdjustUV(RawImage pRawImage)
        {
            if (pRawImage.texture == null) {
                Debug.LogError("SetRawImageAdjustUV Null "+pRawImage.name);
                return;
            }
            var tRect = pRawImage.GetComponent<RectTransform>();
            // Compares aspect ratios: true when the texture is relatively taller than the rect, so
            // it is cropped vertically.
            bool isHeightMid = (float)pRawImage.texture.height / pRawImage.texture.width > tRect.GetHeight() / tRect.GetWidth();
            var tUvRect = pRawImage.uvRect;
            if (isHeightMid)
            {
                // Example: a 100x200 texture in a 100x100 rect scales to a 200 high image, giving
                // a uv height of 0.5 and y = 0.25, the middle half.
                var tHeight = tRect.GetWidth() / pRawImage.texture.width * pRawImage.texture.height;
                tUvRect.height = tRect.GetHeight() / tHeight;
                tUvRect.y = Mathf.Abs(1 - tUvRect.height) / 2f;
            }
            else
            {
                // Same idea horizontally: the texture is scaled to the rect height, and the
                // visible width fraction is centered on x.
                var tWidth = tRect.GetHeight() / pRawImage.texture.height * pRawImage.texture.width;
                tUvRect.width = tRect.GetWidth() / tWidth;
                tUvRect.x = Mathf.Abs(1 - tUvRect.width) / 2f;
            }
            pRawImage.uvRect = tUvRect;
        }

        public bool FirstTimeFlowFinished
        {
            get
            {
                return recordStateModel.FlowCompleted;
            }
        }

        /// <summary>
        /// Keys are "enter" plus the scene enum name, so each scene keeps its own counter; for Map
        /// the key is "enterMap".
        /// </summary>
        public void SetEnterSceneCounts(TallenorSceneID sceneID)
        {
            string tKey = string.Format("enter{0}", sceneID.ToString());
            int tCount = recordStateModel.GetInt(tKey);
            recordStateModel.SetData(tKey, ++tCount);
        }

        public int GetEnterSceneCounts(TallenorSceneID sceneID)
        {
            string tKey = string.Format("enter{0}", sceneID.ToString());
            int tCount = recordStateModel.GetInt(tKey);
            return tCount;
        }

        /// <summary>
        /// Per-instance guard, so the popup opens at most once while this object lives, even when
        /// the other checks would allow it.
        /// </summary>
        bool rateusShowed = false;
        /// <summary>
        /// Returns whether the popup was shown. It is blocked by an earlier showing, by the
        /// service's NeverShow, or by rateusEnabled, which Init sets back to true on a version
        /// change.
        /// </summary>
        public bool ShowRateusPopup()
        {
            RateUsService tService = (RateUsService)TallenorRoot.GetInstance<IRateUsService>();
            if (rateusShowed || tService.NeverShow || !recordStateModel.rateusEnabled)
            {
                return false;
            }

            rateusShowed = true;
            TallenorMainController.ShowPopup("Panel_RateUSPop", IModalMaskType.NonMasked);
            return true;
        }

        public int ShowRVCount = 0;
        /// <summary>
        /// No interstitial when leaving the cover page or while showInterstitial is false.
        /// </summary>
        public override bool CanShowInterstitialBetweenScene(TallenorSceneID prevSceneId, TallenorSceneID nextSceneId)
        {
            if (prevSceneId == TallenorSceneID.CoverPage || !showInterstitial)
            {
                return false;
            }
            return true;
        }

        public bool CanShowSupportUs()
        {
            return false;
        }
        public Signal DressClothStateSignal = new Signal();

        /// <summary>
        /// Defaults used when the remote bucket data cannot be parsed.
        /// </summary>
        int _InitBucketNumber = 5;
        int _RVBucketNumber = 5;
        /// <summary>
        /// The remaining bucket count lives in recordStateModel, so it survives restarts.
        /// </summary>
        public int BucketNumber
        {
            get { return recordStateModel.NumberOfRemainingBucket; }
            set { recordStateModel.NumberOfRemainingBucket = value; }
        }

        public int RVBucketNumber
        {
            get { return _RVBucketNumber; }
        }

        /// <summary>
        /// Reads the start and rewarded-video bucket counts from a platform-specific level data
        /// file, keeping the defaults of 5 if anything fails.
        /// </summary>
        void InitBucket()
        {
            string tJsonText = null;

            string tLevelName = "RemoteBucketData";

            var tIOSname = "RemoteBucketData_IOS";
            var tGPname = "RemoteBucketData_GP";

            // Android and iPhone each have their own file name; every other platform, the editor
            // included, uses the generic one.
            switch (Application.platform)
            {
                case RuntimePlatform.Android:
                    tLevelName = tGPname;
                    break;
                case RuntimePlatform.IPhonePlayer:
                    tLevelName = tIOSname;
                    break;
                default:
                    break;
            }

            tJsonText=PSDKMgr.Instance.GetGameLevelDataService().GetDataFileContent(tLevelName, "json");
            // A missing file, missing keys or non-numeric values all land in the catch and leave
            // both numbers at their earlier values.
            try
            {
                var tJson = LitJson.JsonMapper.ToObject(tJsonText);
                _InitBucketNumber = int.Parse(tJson["InitBucketNumber"].ToString());
                _RVBucketNumber = int.Parse(tJson["RVBucketNumber"].ToString());
            }
            catch (Exception e)
            {
                OnGUIDebug.NSLog("解析失败");
                OnGUIDebug.NSLog(e);
            }

            // The start count is written only while the record says the bucket has not been
            // initialised, so later launches keep the player's remaining count.
            if (!recordStateModel.numberOfRemainingBucketInited)
            {
                recordStateModel.NumberOfRemainingBucket = _InitBucketNumber;
            }
        }

        /// <summary>
        /// Reference date for the one-day window in isPromotion200Image.
        /// </summary>
        DateTime ignoreDate = DateTime.Parse("2018-01-01");

        /// <summary>
        /// Compared with the stored AppVersion in Init to decide whether the migration block runs.
        /// </summary>
        string m_AppVersion = "0.1.0";
    }
}
