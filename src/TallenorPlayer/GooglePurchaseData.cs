/*
 * Reads purchase fields out of a receipt nested three JSON levels deep: the Payload string is
 * itself JSON, and its json string holds the fields. Each field keeps its empty or zero default
 * unless the innermost object has it.
 */
using System;
using System.Text.Json;
using UnityEngine;

namespace TallenorPlayer
{
    /// <summary>
    /// The Google Play purchase inside a store receipt
    /// ({"Store", "TransactionID", "Payload": "{\"json\": \"{orderId, productId, ...}\", ...}"}), read
    /// for the log. A receipt that is empty or not in that form leaves every field empty.
    /// </summary>
    public class GooglePurchaseData
    {
        public string orderId = string.Empty;
        public string packageName = string.Empty;
        public string productId = string.Empty;
        public long purchaseTime;
        public int purchaseState;
        public string purchaseToken = string.Empty;

        public GooglePurchaseData(string receipt)
        {
            if (string.IsNullOrEmpty(receipt))
                return;
            try
            {
                // GetProperty throws when a level lacks its key, and GetString throws when the
                // value is not a string; the catch below turns either into a log line.
                var pPayload = JsonDocument.Parse(receipt).RootElement.GetProperty("Payload").GetString();
                var pJson = JsonDocument.Parse(pPayload).RootElement.GetProperty("json").GetString();
                var pData = JsonDocument.Parse(pJson).RootElement;
                JsonElement pValue;
                if (pData.TryGetProperty("orderId", out pValue)) orderId = pValue.GetString();
                if (pData.TryGetProperty("packageName", out pValue)) packageName = pValue.GetString();
                if (pData.TryGetProperty("productId", out pValue)) productId = pValue.GetString();
                // A wrongly typed value throws here, so the fields read above it stay set and the
                // ones after it keep their defaults.
                if (pData.TryGetProperty("purchaseTime", out pValue)) purchaseTime = pValue.GetInt64();
                if (pData.TryGetProperty("purchaseState", out pValue)) purchaseState = pValue.GetInt32();
                if (pData.TryGetProperty("purchaseToken", out pValue)) purchaseToken = pValue.GetString();
            }
            catch (Exception e)
            {
                Debug.Log("GooglePurchaseData: not a Google Play receipt: " + e.Message);
            }
        }

        public void LogInfo()
        {
            // purchaseTime is in milliseconds since the Unix epoch; when it is absent it stays 0,
            // and the log shows the epoch itself.
            Debug.Log(string.Format("GooglePurchaseData orderId={0} package={1} product={2} time={3} state={4} token={5}",
                orderId, packageName, productId, DateTimeOffset.FromUnixTimeMilliseconds(purchaseTime).UtcDateTime.ToString("o"), purchaseState, purchaseToken));
        }
    }
}
