/*
 * Persists player settings as a flat string-to-string dictionary in one JSON file. Typed
 * properties convert through the Get and Set helpers, which store ints in invariant culture, bools
 * as 1 or 0, and dates in round-trip format. Each SetData rewrites the whole file, so changing
 * several fields costs one file write per field. Mute states are kept under keys prefixed "muted_"
 * and are pushed to the injected sound manager after injection.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;
using TabTale;
using UnityEngine;

namespace Game
{
    /// <summary>
    /// Key-value record of the player's counters, dates and switches. Every change is written at
    /// once to GameRecordState.json under persistentDataPath and read back on construction.
    /// </summary>
    public class GameRecordStateModel
    {
        private readonly string m_FilePath;
        /// <summary>
        /// Replaced wholesale by the deserialized dictionary when the file exists; otherwise it
        /// starts empty.
        /// </summary>
        private readonly Dictionary<string, string> m_Data = new Dictionary<string, string>();

        [Inject]
        public SoundManager soundManager { get; set; }

        public GameRecordStateModel()
        {
            m_FilePath = Path.Combine(Application.persistentDataPath, "GameRecordState.json");
            if (File.Exists(m_FilePath))
            {
                m_Data = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(m_FilePath));
            }
        }

        /// <summary>
        /// The saved mute states are handed to the sound manager once it has been injected.
        /// </summary>
        [PostConstruct]
        public void ApplySoundLayers()
        {
            // Only layers that have a saved key are touched, so a layer never muted or unmuted
            // keeps the sound manager's own state.
            foreach (SoundLayer pLayer in Enum.GetValues(typeof(SoundLayer)))
            {
                if (HasKey("muted_" + pLayer))
                {
                    // SetLayerMuted also writes the same value back to the file before applying
                    // it.
                    SetLayerMuted(pLayer, GetBool("muted_" + pLayer));
                }
            }
        }

        #region Key names

        public string appDayDataKey { get { return "appDayData"; } }
        public string appLastDayDataKey { get { return "appLastDayData"; } }
        public string ui2dUpdateData { get { return "ui2dUpdateData"; } }
        public string ui2dLastData { get { return "ui2dLastData"; } }
        public string dailyBonusKey { get { return "dailyBonus"; } }

        #endregion

        #region Generic data

        public bool HasKey(string pKey)
        {
            return m_Data.ContainsKey(pKey);
        }

        public int GetInt(string pKey)
        {
            int pValue;
            // A missing key and a value that is not an integer both read as 0, so "abc" gives the
            // same result as no entry.
            return HasKey(pKey) && int.TryParse(m_Data[pKey], NumberStyles.Integer, CultureInfo.InvariantCulture, out pValue) ? pValue : 0;
        }

        public void SetData(string pKey, int pValue)
        {
            SetData(pKey, pValue.ToString(CultureInfo.InvariantCulture));
        }

        public void SetData(string pKey, string pValue)
        {
            m_Data[pKey] = pValue;
            File.WriteAllText(m_FilePath, JsonSerializer.Serialize(m_Data));
        }

        private bool GetBool(string pKey)
        {
            // Any non-zero integer reads as true; a missing key reads as false.
            return GetInt(pKey) != 0;
        }

        private void SetBool(string pKey, bool pValue)
        {
            SetData(pKey, pValue ? 1 : 0);
        }

        private DateTime GetDate(string pKey)
        {
            // A missing key gives DateTime's default value, midnight of year 1. Stored values use
            // the "o" format, so the kind and full ticks survive the round trip.
            return HasKey(pKey) ? DateTime.Parse(m_Data[pKey], CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind) : new DateTime();
        }

        private void SetDate(string pKey, DateTime pValue)
        {
            SetData(pKey, pValue.ToString("o", CultureInfo.InvariantCulture));
        }

        #endregion

        #region Typed fields

        public string AppVersion
        {
            get { return HasKey("AppVersion") ? m_Data["AppVersion"] : "0.0.0"; }
            set { SetData("AppVersion", value); }
        }

        /// <summary>
        /// Starts on the all-pictures page; any other value opens the painted page.
        /// </summary>
        public VoxelGridType curGridType
        {
            // A stored value is cast as is, so a stored 0 yields None rather than the AllPixel
            // default.
            get { return HasKey("curGridType") ? (VoxelGridType)GetInt("curGridType") : VoxelGridType.AllPixel; }
            set { SetData("curGridType", (int)value); }
        }

        public DateTime appDateTime { get { return GetDate("appDateTime"); } set { SetDate("appDateTime", value); } }
        public DateTime app2dDataTime { get { return GetDate("app2dDataTime"); } set { SetDate("app2dDataTime", value); } }
        public DateTime promotionImagesTime { get { return GetDate("promotionImagesTime"); } set { SetDate("promotionImagesTime", value); } }
        public DateTime dailyBonusTime { get { return GetDate("dailyBonusTime"); } set { SetDate("dailyBonusTime", value); } }
        public DateTime specialLockClickStore { get { return GetDate("specialLockClickStore"); } set { SetDate("specialLockClickStore", value); } }
        public DateTime store3Time { get { return GetDate("store3Time"); } set { SetDate("store3Time", value); } }
        public DateTime ExpirationDate { get { return GetDate("ExpirationDate"); } set { SetDate("ExpirationDate", value); } }
        public DateTime PurchaseDate { get { return GetDate("PurchaseDate"); } set { SetDate("PurchaseDate", value); } }

        public bool rateusEnabled { get { return GetBool("rateusEnabled"); } set { SetBool("rateusEnabled", value); } }
        public bool shouldShowRateUs { get { return GetBool("shouldShowRateUs"); } set { SetBool("shouldShowRateUs", value); } }
        public bool enableAutoScroll { get { return GetBool("enableAutoScroll"); } set { SetBool("enableAutoScroll", value); } }
        public bool FlowCompleted { get { return GetBool("FlowCompleted"); } }

        /// <summary>
        /// God mode makes every subscription check pass. Nothing in the game turns it on, and it
        /// is not read from the saved file.
        /// </summary>
        public bool IsGod { get; private set; }

        public int NumberOfRemainingBucket
        {
            get { return GetInt("NumberOfRemainingBucket"); }
            set { SetData("NumberOfRemainingBucket", value); }
        }

        /// <summary>
        /// Tells a stored 0 apart from a count that was never set, since NumberOfRemainingBucket
        /// reads 0 in both cases.
        /// </summary>
        public bool numberOfRemainingBucketInited
        {
            get { return HasKey("NumberOfRemainingBucket"); }
        }

        /// <summary>
        /// Saves the layer's mute state and applies it to the sound manager.
        /// </summary>
        public void SetLayerMuted(SoundLayer pLayer, bool pMuted)
        {
            // The value is saved even when the sound manager is not yet injected; ApplySoundLayers
            // applies it once injection is done.
            SetBool("muted_" + pLayer, pMuted);
            // The call is skipped when the manager already has the requested state, so asking for
            // the current state does not mute or unmute a second time.
            if (soundManager == null || soundManager.IsLayerMuted(pLayer) == pMuted)
                return;
            if (pMuted)
                soundManager.MuteSoundLayer(pLayer);
            else
                soundManager.UnMuteSoundLayer(pLayer);
        }

        #endregion
    }
}
