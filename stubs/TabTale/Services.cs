// Stands in for the TabTale framework services: state data, settings, sound, network, back button, rate-us, popups.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using strange.extensions.signal.impl;
using UnityEngine;

namespace TabTale
{
    public enum IModalMaskType
    {
        NonMasked,
        Masked
    }

    public interface IStateData
    {
        string GetStateName();
        string ToLogString();
        IStateData Clone();
    }

    public class PsdkSessionStartSignal : Signal
    {
    }

    /// <summary>
    /// Keeps the no-ads flag, saved under Application.persistentDataPath.
    /// </summary>
    public class SettingsStateModel
    {
        private bool m_NoAds;

        private static string FilePath
        {
            get { return Path.Combine(Application.persistentDataPath, "SettingsState.json"); }
        }

        public SettingsStateModel()
        {
            if (File.Exists(FilePath))
            {
                using (JsonDocument tDoc = JsonDocument.Parse(File.ReadAllText(FilePath)))
                {
                    m_NoAds = tDoc.RootElement.GetProperty("noAds").GetBoolean();
                }
            }
        }

        public bool NoAds
        {
            get { return m_NoAds; }
        }

        public void SetNoAds(bool noAds)
        {
            m_NoAds = noAds;
            File.WriteAllText(FilePath, JsonSerializer.Serialize(new Dictionary<string, bool> { { "noAds", noAds } }));
        }
    }

    public enum SoundLayer
    {
        Main,
        Music
    }

    /// <summary>
    /// Keeps each sound layer's mute state (nothing is played here).
    /// </summary>
    public class SoundManager
    {
        private readonly HashSet<SoundLayer> m_MutedLayers = new HashSet<SoundLayer>();

        public bool IsLayerMuted(SoundLayer layer)
        {
            return m_MutedLayers.Contains(layer);
        }

        public void MuteSoundLayer(SoundLayer layer)
        {
            m_MutedLayers.Add(layer);
        }

        public void UnMuteSoundLayer(SoundLayer layer)
        {
            m_MutedLayers.Remove(layer);
        }
    }

    public class NetworkCheck
    {
        /// <summary>
        /// There is no network here; a test or the host may set this to true.
        /// </summary>
        public static bool Available;

        public bool HasInternetConnection()
        {
            return Available;
        }
    }

    public interface IBackButtonListener
    {
        bool HandleBackButtonPress();
    }

    public interface IBackButtonService
    {
        void AddListener(IBackButtonListener listener);
        void RemoveListener(IBackButtonListener listener);
        bool HandleBackButton();
    }

    public class BackButtonService : IBackButtonService
    {
        private readonly List<IBackButtonListener> m_Listeners = new List<IBackButtonListener>();

        public void AddListener(IBackButtonListener listener)
        {
            m_Listeners.Remove(listener);
            m_Listeners.Add(listener);
        }

        public void RemoveListener(IBackButtonListener listener)
        {
            m_Listeners.Remove(listener);
        }

        /// <summary>
        /// The host calls this for a back press: the newest listener is asked first, until one returns true.
        /// </summary>
        public bool HandleBackButton()
        {
            IBackButtonListener[] tListeners = m_Listeners.ToArray();
            for (int i = tListeners.Length - 1; i >= 0; i--)
            {
                if (m_Listeners.Contains(tListeners[i]) && tListeners[i].HandleBackButtonPress())
                {
                    return true;
                }
            }
            return false;
        }
    }

    public enum RateUsDialogResult
    {
        Rate,
        Later
    }

    public interface IRateUsService
    {
    }

    /// <summary>
    /// Keeps NeverShow (in PlayerPrefs): set once the player rates or asks never to be asked again.
    /// </summary>
    public class RateUsService : IRateUsService
    {
        private const string NeverShowKey = "RateUsNeverShow";

        public bool NeverShow
        {
            get { return PlayerPrefs.GetInt(NeverShowKey) == 1; }
        }

        public void DialogResultEvent(RateUsDialogResult result, bool neverAskAgain)
        {
            Debug.Log("RateUs: " + result + (result == RateUsDialogResult.Rate ? " (no store page to open here)" : string.Empty));
            if (result == RateUsDialogResult.Rate || neverAskAgain)
            {
                PlayerPrefs.SetInt(NeverShowKey, 1);
            }
        }
    }
}
