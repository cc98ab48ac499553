using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using UnityEngine;
using ZenmeNia;

namespace Game
{
    /// <summary>
    /// Painting progress over VoxelPaintStateData, saved as VoxelPaintState.json under
    /// persistentDataPath. It also keeps the 3D scene's operation record of the current item: a
    /// dictionary keyed by the voxel's flat index, filled from the main thread and the bucket
    /// worker alike, so it is only touched under its lock.
    /// </summary>
    public class VoxelPaintStateModel
    {
        private static readonly JsonSerializerOptions m_JsonOptions = new JsonSerializerOptions { IncludeFields = true };
        private static readonly Color32[] m_LevelColors =
        {
            new Color32(17, 207, 255, 255), new Color32(255, 201, 84, 255), new Color32(126, 91, 255, 255),
            new Color32(85, 201, 255, 255), new Color32(255, 0, 92, 255),
        };

        private readonly string m_DataPath;
        private readonly string m_StatePath;
        private VoxelPaintStateData m_Data = new VoxelPaintStateData();

        private readonly object m_OpeLock = new object();
        private Dictionary<string, VoxelCubeData> m_OpeDic = new Dictionary<string, VoxelCubeData>();
        private string m_OpeFilePath;

        public VoxelPaintStateModel()
        {
            m_DataPath = Application.persistentDataPath;
            m_StatePath = Path.Combine(m_DataPath, m_Data.GetStateName() + ".json");
            if (File.Exists(m_StatePath))
            {
                m_Data = JsonSerializer.Deserialize<VoxelPaintStateData>(File.ReadAllText(m_StatePath), m_JsonOptions);
            }
        }

        public void SaveState()
        {
            File.WriteAllText(m_StatePath, JsonSerializer.Serialize(m_Data, m_JsonOptions));
        }

        #region State lists

        /// <summary>
        /// Pictures finished since the map last checked for a level up; the map clears it there.
        /// </summary>
        public int curFinishedCount { get { return m_Data.curFinishedCount; } set { m_Data.curFinishedCount = value; SaveState(); } }
        public int curPaintLevel { get { return m_Data.curPaintLevel; } }
        public List<string> haveOperationFileList { get { return m_Data.haveOperationFileList; } }
        public List<string> paintedEverList { get { return m_Data.paintedEverList; } }
        public List<string> finishedItemList { get { return m_Data.finishedItemList; } }
        public List<string> free2lockPaintedList { get { return m_Data.free2lockPaintedList; } }
        public List<string> paintedCollectionList { get { return m_Data.paintedCollectionList; } }
        public List<string> finishedCollectionList { get { return m_Data.finishedCollectionList; } }
        public List<string> rvUnlockList { get { return m_Data.rvUnlockList; } }
        /// <summary>
        /// Item name to recency rank; the map sorts higher first and treats a missing item as 100.
        /// </summary>
        public Dictionary<string, int> operationTimeDic { get { return m_Data.operationTimeDic; } }

        /// <summary>
        /// The first finish of an item counts once and may raise the level; finishing it again
        /// changes nothing. Finishing the last unfinished picture of a pack (items whose keyword
        /// names a collection and whose title is the pack's id) has the map celebrate the pack.
        /// </summary>
        public void AddFinishedItem(string pItemName)
        {
            if (finishedItemList.Contains(pItemName))
                return;
            finishedItemList.Add(pItemName);
            m_Data.curFinishedCount++;
            m_Data.curPaintLevel = Math.Max(m_Data.curPaintLevel, getLevelByCount(finishedItemList.Count));
            SaveState();

            var pPackItems = VoxelAssetControl.Instance.pixelItemsList.Concat(VoxelAssetControl.Instance.voxelItemsList)
                .Where(f => f.keyWord.Contains("collection")).ToList();
            var pItem = pPackItems.Find(f => f.itemName == pItemName);
            if (pItem != null && pPackItems.Where(f => f.title == pItem.title).All(f => finishedItemList.Contains(f.itemName)))
                TallenorRoot.GetInstance<GameGlobalData>().collectionCompleteId = pItem.title;
        }

        public void AddFinishedCollection(string pCollectionId)
        {
            if (finishedCollectionList.Contains(pCollectionId))
                return;
            finishedCollectionList.Add(pCollectionId);
            SaveState();
        }

        public void RemoveFinishedCollection(string pCollectionId)
        {
            if (finishedCollectionList.Remove(pCollectionId))
                SaveState();
        }

        #endregion

        #region Level

        /// <summary>
        /// Total finished pictures that complete level pLevel. Level n needs levelMaxCount * n
        /// more, so with levelMaxCount 2 the totals are 2, 6, 12, 20, 30 ...
        /// </summary>
        public int getMaxCountByLevel(int pLevel)
        {
            return pLevel < 1 ? 0 : m_Data.levelMaxCount * pLevel * (pLevel + 1) / 2;
        }

        public int levelUpNeedCount(int pLevel)
        {
            return getMaxCountByLevel(pLevel) - getMaxCountByLevel(pLevel - 1);
        }

        public int getLevelByCount(int pCount)
        {
            var pLevel = 1;
            while (pCount >= getMaxCountByLevel(pLevel))
                pLevel++;
            return pLevel;
        }

        public Color levelFontColor(int pLevel)
        {
            return m_LevelColors[(Math.Max(pLevel, 1) - 1) % m_LevelColors.Length];
        }

        /// <summary>
        /// The font colour faded 60% towards white.
        /// </summary>
        public Color levelBgColor(int pLevel)
        {
            Color pColor = levelFontColor(pLevel);
            return new Color(pColor.r + (1 - pColor.r) * 0.6f, pColor.g + (1 - pColor.g) * 0.6f, pColor.b + (1 - pColor.b) * 0.6f, 1f);
        }

        #endregion

        #region Operation files

        public string GetOpeFilePath(string pItemName)
        {
            return Path.Combine(m_DataPath, pItemName + "_ope.txt");
        }

        public string GetScreenShotPath(string pItemName)
        {
            return Path.Combine(m_DataPath, pItemName + "_shot.png");
        }

        /// <summary>
        /// Deletes the item's record and thumbnail and forgets that it was painted or finished.
        /// </summary>
        public void RemoveOperationFile(string pItemName)
        {
            File.Delete(GetOpeFilePath(pItemName));
            File.Delete(GetScreenShotPath(pItemName));
            haveOperationFileList.Remove(pItemName);
            finishedItemList.Remove(pItemName);
            operationTimeDic.Remove(pItemName);
            SaveState();
        }

        /// <summary>
        /// Picks the current item's 3D record file and starts a session with no paint operation
        /// yet. The path is built here, on the main thread, because LoadOperationData runs on a
        /// worker.
        /// </summary>
        public void SetpFilePath(string pItemName)
        {
            m_OpeFilePath = GetOpeFilePath(pItemName);
            havePaintOperation = false;
        }

        /// <summary>
        /// Reads the current item's 3D record; each entry is [o, ok, r, g, b, a]. No file means an
        /// empty record, which still counts as loaded.
        /// </summary>
        public bool LoadOperationData()
        {
            var pDic = new Dictionary<string, VoxelCubeData>();
            if (File.Exists(m_OpeFilePath))
            {
                foreach (var pItem in JsonSerializer.Deserialize<List<int[]>>(File.ReadAllText(m_OpeFilePath)))
                {
                    var pData = new VoxelCubeData();
                    pData.o = pItem[0];
                    pData.ok = pItem[1] != 0;
                    pData.mColor = new Color32((byte)pItem[2], (byte)pItem[3], (byte)pItem[4], (byte)pItem[5]);
                    pDic[pData.o.ToString()] = pData;
                }
            }
            lock (m_OpeLock)
            {
                m_OpeDic = pDic;
            }
            return true;
        }

        /// <summary>
        /// A copy of the current record, keyed by flat index.
        /// </summary>
        public Dictionary<string, VoxelCubeData> GetOperationDatas
        {
            get
            {
                lock (m_OpeLock)
                {
                    return new Dictionary<string, VoxelCubeData>(m_OpeDic);
                }
            }
        }

        public bool havePaintOperation { get; set; }

        public void AddOperationData(VoxelCubeData pData)
        {
            lock (m_OpeLock)
            {
                m_OpeDic[pData.o.ToString()] = pData;
                havePaintOperation = true;
            }
        }

        /// <summary>
        /// Drops the entry of an erased voxel; an erase is a paint operation too.
        /// </summary>
        public void RemoveOperationData(string pKey, bool pErase)
        {
            lock (m_OpeLock)
            {
                m_OpeDic.Remove(pKey);
                havePaintOperation = true;
            }
        }

        public void ClearOperationsData()
        {
            lock (m_OpeLock)
            {
                m_OpeDic.Clear();
            }
        }

        /// <summary>
        /// Does nothing when the visit has no paint operation. Else marks the item as painted and most recent, writes the 3D record when it is not empty or is
        /// the item SetpFilePath picked (all erased), as the 2D scenes keep their own records (and
        /// PixelSceneManager writes to GetOpeFilePath just before calling this), writes the
        /// thumbnail when one is given and saves the state.
        /// </summary>
        public void SaveOperationData(string pItemName, Texture2D pPreview)
        {
            if (!havePaintOperation)
                return;
            var pRecord = new List<int[]>();
            lock (m_OpeLock)
            {
                foreach (var pData in m_OpeDic.Values)
                {
                    pRecord.Add(new int[] { pData.o, pData.ok ? 1 : 0, pData.mColor.r, pData.mColor.g, pData.mColor.b, pData.mColor.a });
                }
            }
            if (pRecord.Count > 0 || GetOpeFilePath(pItemName) == m_OpeFilePath)
            {
                File.WriteAllText(GetOpeFilePath(pItemName), JsonSerializer.Serialize(pRecord));
            }
            if (pPreview != null)
            {
                File.WriteAllBytes(GetScreenShotPath(pItemName), pPreview.EncodeToPNG());
            }

            if (!haveOperationFileList.Contains(pItemName))
                haveOperationFileList.Add(pItemName);
            if (!paintedEverList.Contains(pItemName))
                paintedEverList.Add(pItemName);

            var pRank = 100;
            foreach (var pValue in operationTimeDic.Values)
                pRank = Math.Max(pRank, pValue);
            if (!operationTimeDic.ContainsKey(pItemName) || operationTimeDic[pItemName] < pRank)
                operationTimeDic[pItemName] = pRank + 1;

            SaveState();
        }

        #endregion
    }
}
