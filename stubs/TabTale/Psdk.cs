// Stands in for the TabTale PSDK: manager, banners, analytics, game level data and its event system.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace TabTale.Plugins.PSDK
{
    public interface IPsdkBanners
    {
        bool Show();
        void Hide();
        float GetAdHeight();
    }

    public interface IPsdkAnalytics
    {
        bool RequestEngagement(string decisionPoint, IDictionary<string, object> parameters);
        void LogEvent(string eventName, IDictionary<string, object> parameters);
    }

    public interface IPsdkGameLevelData
    {
        string GetDataFileContent(string fileName, string extension);
    }

    public class PSDKMgr
    {
        public static PSDKMgr Instance { get; } = new PSDKMgr();

        private readonly IPsdkBanners m_Banners = new PsdkBanners();
        private readonly IPsdkAnalytics m_Analytics = new PsdkAnalytics();
        private readonly IPsdkGameLevelData m_GameLevelData = new PsdkGameLevelData();

        public IPsdkBanners GetBannersService()
        {
            return m_Banners;
        }

        public IPsdkAnalytics GetAnalyticsService()
        {
            return m_Analytics;
        }

        public IPsdkGameLevelData GetGameLevelDataService()
        {
            return m_GameLevelData;
        }
    }

    /// <summary>
    /// No banner is drawn here; Show and Hide raise the shown and hidden events.
    /// </summary>
    internal class PsdkBanners : IPsdkBanners
    {
        public const float AdHeight = 150f;

        public bool Show()
        {
            PsdkSingleton<PsdkEventSystem>.Instance.RaiseBannerShown();
            return true;
        }

        public void Hide()
        {
            PsdkSingleton<PsdkEventSystem>.Instance.RaiseBannerHidden();
        }

        public float GetAdHeight()
        {
            return AdHeight;
        }
    }

    /// <summary>
    /// Logs each request and event as one line; there is no analytics server, so engagements are not sent.
    /// </summary>
    internal class PsdkAnalytics : IPsdkAnalytics
    {
        public bool RequestEngagement(string decisionPoint, IDictionary<string, object> parameters)
        {
            Debug.Log("Analytics: engagement " + decisionPoint + Describe(parameters) + " not sent (no server)");
            return false;
        }

        public void LogEvent(string eventName, IDictionary<string, object> parameters)
        {
            Debug.Log("Analytics: event " + eventName + Describe(parameters));
        }

        private static string Describe(IDictionary<string, object> parameters)
        {
            if (parameters == null || parameters.Count == 0) { return string.Empty; }
            return " {" + string.Join(", ", parameters.Select(p => p.Key + "=" + p.Value)) + "}";
        }
    }

    /// <summary>
    /// Serves level data files from Application.streamingAssetsPath; a missing file gives null.
    /// </summary>
    internal class PsdkGameLevelData : IPsdkGameLevelData
    {
        public string GetDataFileContent(string fileName, string extension)
        {
            string tPath = Path.Combine(Application.streamingAssetsPath, fileName + "." + extension);
            return File.Exists(tPath) ? File.ReadAllText(tPath) : null;
        }
    }

    /// <summary>
    /// One live component of T on a DontDestroyOnLoad object, made again if it was destroyed.
    /// </summary>
    public static class PsdkSingleton<T> where T : MonoBehaviour
    {
        private static T s_Instance;

        public static T Instance
        {
            get
            {
                if (s_Instance == null)
                {
                    GameObject tObject = new GameObject(typeof(T).Name);
                    UnityEngine.Object.DontDestroyOnLoad(tObject);
                    s_Instance = tObject.AddComponent<T>();
                }
                return s_Instance;
            }
        }
    }

    /// <summary>
    /// The PSDK's events; the stand-in services raise them. It also runs their coroutines.
    /// </summary>
    public class PsdkEventSystem : MonoBehaviour
    {
        public event Action onBannerShownEvent;
        public event Action onBannerHiddenEvent;
        public event Action onConfigurationLoaded;
        public event Action<BillerErrors> onBillingInit;
        public event Action<PurchaseIAPResult> onBillingPurchased;
        public event Action<string, string, string, bool> onValidPurchaseResponseEvent;
        public event Action<string, object> OnRequestEngagementCompleteEvent;

        private void Start()
        {
            onConfigurationLoaded?.Invoke();
        }

        internal void RaiseBannerShown() { onBannerShownEvent?.Invoke(); }
        internal void RaiseBannerHidden() { onBannerHiddenEvent?.Invoke(); }
        internal void RaiseBillingInit(BillerErrors error) { onBillingInit?.Invoke(error); }
        internal void RaiseBillingPurchased(PurchaseIAPResult result) { onBillingPurchased?.Invoke(result); }

        internal void RaiseValidPurchaseResponse(string price, string currency, string productId, bool valid)
        {
            onValidPurchaseResponseEvent?.Invoke(price, currency, productId, valid);
        }
    }
}
