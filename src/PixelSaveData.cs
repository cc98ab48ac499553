using System.Collections.Generic;
using System.IO;
using Game;
using LitJson;
using UnityEngine;
using ZenmeNia;

/// <summary>
/// Painting progress of the sprite scene, kept in the item's operation file
/// (VoxelPaintStateModel.GetOpeFilePath): one JSON object per painted cell and line,
/// {"id":dot,"earse":bool,"o_index":n,"c_index":n,"color":0xRRGGBBAA}. Save also runs on the bucket's
/// worker thread, so the dictionary is locked and the path is fixed at Load.
/// </summary>
public class PixelSaveData
{
    public string                               pictureId;
    public Dictionary<int, PixelHistoryData>    historyDict = new Dictionary<int, PixelHistoryData>();

    private string                              m_FilePath;

    public static PixelSaveData Load(string pictureId)
    {
        PixelSaveData tData = new PixelSaveData();
        tData.pictureId = pictureId;
        tData.m_FilePath = TallenorRoot.GetInstance<VoxelPaintStateModel>().GetOpeFilePath(pictureId);

        if (!File.Exists(tData.m_FilePath))
        {
            return tData;
        }

        foreach (string tLine in File.ReadAllLines(tData.m_FilePath))
        {
            // Lines of the chunk-quad scene ({id, ci, rm}) carry no expected index and are skipped.
            if (!tLine.Contains("c_index"))
            {
                continue;
            }
            JsonData tJson = JsonMapper.ToObject(tLine);
            int tRgba = (int)tJson["color"];
            Color tColor = new Color32((byte)(tRgba >> 24), (byte)(tRgba >> 16), (byte)(tRgba >> 8), (byte)tRgba);
            tData.SetPoint((int)tJson["id"], tColor, (int)tJson["o_index"], (int)tJson["c_index"]);
        }
        return tData;
    }

    public void SetPoint(int dot, Color color, int o_index, int c_index)
    {
        lock (historyDict)
        {
            PixelHistoryData tItem;
            if (!historyDict.TryGetValue(dot, out tItem))
            {
                tItem = new PixelHistoryData();
                historyDict.Add(dot, tItem);
            }
            tItem.color = color;
            tItem.o_index = o_index;
            tItem.c_index = c_index;
        }
    }

    public PixelHistoryData GetItemHistory(int dot)
    {
        lock (historyDict)
        {
            PixelHistoryData tItem;
            return historyDict.TryGetValue(dot, out tItem) ? tItem : null;
        }
    }

    public void Save()
    {
        lock (historyDict)
        {
            List<string> tLines = new List<string>(historyDict.Count);
            foreach (KeyValuePair<int, PixelHistoryData> kvp in historyDict)
            {
                Color32 c = kvp.Value.color;
                int tRgba = (c.r << 24) | (c.g << 16) | (c.b << 8) | c.a;
                tLines.Add(string.Format("{{\"id\":{0},\"earse\":{1},\"o_index\":{2},\"c_index\":{3},\"color\":{4}}}",
                    kvp.Key, kvp.Value.c_index == 0 ? "true" : "false", kvp.Value.o_index, kvp.Value.c_index, tRgba));
            }
            Directory.CreateDirectory(Path.GetDirectoryName(m_FilePath));
            File.WriteAllLines(m_FilePath, tLines);
        }
    }
}
