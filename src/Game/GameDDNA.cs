/*
 * Sends analytics events: each public method names one event and passes alternating key and value
 * arguments to Send, which pairs them into a dictionary and logs it through the PSDK analytics
 * service. The static cur* fields are set elsewhere and read only at send time, so the shop, store
 * and transaction events carry whatever those fields hold when called, or null if they were never
 * assigned.
 */
using System.Collections.Generic;
using TabTale;
using TabTale.Plugins.PSDK;

namespace Game
{
    /// <summary>
    /// Analytics: each call sends one event to the PSDK analytics service. The cur* fields describe
    /// the store the player is in and are sent with the shop events.
    /// </summary>
    public static class GameDDNA
    {
        public enum SubscriptionStatus
        {
            TRIAL,
            SUBSCRIBER,
            FREE,
        }

        public enum SubscriptionType
        {
            WEEKLY,
            MONTHLY,
            YEARLY,
            None,
        }

        /// <summary>
        /// None of these is reset here, so a later event repeats the last value assigned until
        /// someone overwrites it.
        /// </summary>
        public static string m_CurClickStoreItem;
        public static string curShopItemCategory;
        public static string curShopMissionType;
        public static string curStoreLocation;
        public static string curCategory;
        public static string curStoreName;

        public static void DeltaDNA_UiInteraction(string screen, string action)
        {
            Send("uiInteraction", "screenName", screen, "UIAction", action);
        }

        public static void DeltaDNA_shopEntered()
        {
            Send("shopEntered", "shopName", curStoreName, "storeLocation", curStoreLocation, "missionType", curShopMissionType,
                "itemCategory", curShopItemCategory, "clickedItem", m_CurClickStoreItem);
        }

        public static void DeltaDNA_shopClicks(string button)
        {
            Send("shopClicks", "shopName", curStoreName, "button", button);
        }

        /// <summary>
        /// The category comes from curCategory rather than from a parameter, and adReady goes into
        /// the dictionary as a boxed bool.
        /// </summary>
        public static void DeltaDNA_rvClicked(string item, bool adReady)
        {
            Send("rvClicked", "item", item, "adReady", adReady, "category", curCategory);
        }

        /// <summary>
        /// level goes into the dictionary as a StageDetailLevel value and is not converted to a
        /// string here.
        /// </summary>
        public static void DeltaDNA_MissionStarted(string name, int progress, int total, int colorCount, StageDetailLevel level, bool isNew, string category)
        {
            Send("missionStarted", "missionName", name, "progress", progress, "total", total, "colors", colorCount, "level", level,
                "isNew", isNew, "category", category);
        }

        public static void DeltaDNA_MissionAbandoned(string name, int progress, int total, int colorCount, StageDetailLevel level, bool isNew, bool guideSeen, int seconds)
        {
            Send("missionAbandoned", "missionName", name, "progress", progress, "total", total, "colors", colorCount, "level", level,
                "isNew", isNew, "guideSeen", guideSeen, "seconds", seconds);
        }

        public static void DeltaDNA_MissionCompleted(string name, int total, int colorCount, StageDetailLevel level, bool isNew, string category, int seconds)
        {
            Send("missionCompleted", "missionName", name, "total", total, "colors", colorCount, "level", level, "isNew", isNew,
                "category", category, "seconds", seconds);
        }

        public static void DeltaDNA_SubscriptionStatus(SubscriptionStatus status, SubscriptionType type)
        {
            Send("subscriptionStatus", "status", status, "type", type);
        }

        /// <summary>
        /// A purchase with no purchasedItem still sends the event, with productID set to null.
        /// </summary>
        public static void DeltaDNA_FreeTrailStarted(PurchaseIAPResult result)
        {
            Send("freeTrialStarted", "productID", result.purchasedItem == null ? null : result.purchasedItem.id, "storeName", curStoreName);
        }

        public static void DeltaDNA_Transaction(string price, string currency, string productId, bool valid, bool haveSubReceipt)
        {
            Send("transaction", "price", price, "currency", currency, "productID", productId, "valid", valid, "haveSubReceipt", haveSubReceipt,
                "storeName", curStoreName);
        }

        /// <summary>
        /// keyValues must alternate a string key and its value. The i + 1 bound drops an odd
        /// trailing argument, a non-string key throws on the cast, and a repeated key keeps the
        /// later value; for example ("a", 1, "b") logs only a = 1.
        /// </summary>
        private static void Send(string eventName, params object[] keyValues)
        {
            var tParams = new Dictionary<string, object>();
            for (int i = 0; i + 1 < keyValues.Length; i += 2)
            {
                tParams[(string)keyValues[i]] = keyValues[i + 1];
            }
            PSDKMgr.Instance.GetAnalyticsService().LogEvent(eventName, tParams);
        }
    }
}
