using UnityEngine;

namespace ZenmeNia
{
    /// <summary>
    /// Native sharing. There is no share sheet here, so the share is logged.
    /// </summary>
    public class TallenorNativePlugins
    {
        public static void ShareFileByNative(string text, string filePath, string url, string subject, string mimeType, bool withChooser, string chooserTitle)
        {
            Debug.Log("TallenorNativePlugins: share \"" + subject + "\" " + text + " " + url + " " + filePath + " (" + mimeType + ")");
        }
    }
}
