using System;
using System.Collections;
using System.Globalization;
using Game;
using UnityEngine;

namespace ZenmeNia
{
    /// <summary>
    /// The device plugins: language, permissions, legal pages and notifications. There is no device
    /// here, so pages and notifications are logged.
    /// </summary>
    public class TallenorPluginManager : MonoBehaviour
    {
        public bool NotificationsRegistered { get; private set; }

        /// <summary>
        /// The player's language, from the system's UI culture.
        /// </summary>
        public TallenorLanguage Language
        {
            get
            {
                string tName = CultureInfo.CurrentUICulture.Name;
                if (!tName.StartsWith("zh"))
                {
                    return TallenorLanguage.English;
                }
                return tName.Contains("Hant") || tName.EndsWith("TW") || tName.EndsWith("HK") || tName.EndsWith("MO")
                    ? TallenorLanguage.ChineseTraditional : TallenorLanguage.ChineseSimplified;
            }
        }

        /// <summary>
        /// Only Android asks for runtime permissions; anywhere else the permission is granted.
        /// </summary>
        public IEnumerator RequestPermission(string permission, string explanation, Action<bool> callback)
        {
            yield return null;
            bool tGranted = Application.platform != RuntimePlatform.Android;
            Debug.Log("TallenorPluginManager: " + permission + (tGranted ? " granted" : " not granted (cannot ask here)"));
            if (callback != null)
            {
                callback(tGranted);
            }
        }

        public void showPrivacyPolicy()
        {
            Debug.Log("TallenorPluginManager: privacy policy (no browser here)");
        }

        public void showTermsOfUs()
        {
            Debug.Log("TallenorPluginManager: terms of use (no browser here)");
        }

        public void RegisterNotifications()
        {
            NotificationsRegistered = true;
            Debug.Log("TallenorPluginManager: notifications registered");
        }
    }
}
