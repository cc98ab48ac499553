using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game's texts, read once from Resources/Localization.txt: one "key=value" a line, "\n" in a
/// value is a line break, lines starting with # are comments. A missing key gives the key.
/// </summary>
public static class GameLocalization
{
    private static Dictionary<string, string> s_Texts;

    public static string Get(string key)
    {
        if (s_Texts == null)
        {
            s_Texts = new Dictionary<string, string>();
            TextAsset tFile = Resources.Load<TextAsset>("Localization");
            if (tFile == null)
            {
                Debug.LogError("GameLocalization: no Localization text in Resources");
            }
            else
            {
                foreach (string tLine in tFile.text.Split('\n'))
                {
                    int tSplit = tLine.IndexOf('=');
                    if (tSplit > 0 && !tLine.StartsWith("#"))
                    {
                        s_Texts[tLine.Substring(0, tSplit).Trim()] = tLine.Substring(tSplit + 1).TrimEnd('\r').Replace("\\n", "\n");
                    }
                }
            }
        }

        string tText;
        return key != null && s_Texts.TryGetValue(key, out tText) ? tText : key;
    }
}
