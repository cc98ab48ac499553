using System;
using System.Collections.Generic;
using PicaVoxel;
using UnityEngine;

namespace Voxaria.Painting
{
    /// <summary>
    /// The cubes of the model being painted: one entry per active voxel, the voxels per colour value
    /// and how many are still left. The rest counts change on the bucket worker thread too, so they
    /// are guarded by a lock.
    /// </summary>
    public class VolumeVoxelCubesData
    {
        public readonly int XSize;
        public readonly int YSize;
        public readonly int ZSize;

        public List<VoxelCubeData> VoxelCubeDatas = new List<VoxelCubeData>();
        public Dictionary<byte, int> mColorAllCount = new Dictionary<byte, int>();
        public List<byte> mColorIndex = new List<byte>();
        public List<Color32> mColor = new List<Color32>();

        private Dictionary<byte, int> mColorRestCount = new Dictionary<byte, int>();
        private int mRestCount;
        private readonly object mLock = new object();

        public VolumeVoxelCubesData(int x, int y, int z)
        {
            XSize = x;
            YSize = y;
            ZSize = z;
        }

        public int RestCount
        {
            get { lock (mLock) { return mRestCount; } }
        }

        /// <summary>
        /// The ray-march length: the diagonal of the volume in voxels plus one. It covers the whole
        /// volume from any surface hit while a voxel is at most one unit wide.
        /// </summary>
        public float getMaxSiz
        {
            get { return (float)Math.Sqrt(XSize * XSize + YSize * YSize + ZSize * ZSize) + 1f; }
        }

        public void AddCubeData(Voxel pVoxel)
        {
            VoxelCubeData tData = new VoxelCubeData(pVoxel.ArrayIndex.X, pVoxel.ArrayIndex.Y, pVoxel.ArrayIndex.Z);
            tData.mColor = pVoxel.Color;
            VoxelCubeDatas.Add(tData);
            if (!mColorAllCount.ContainsKey(pVoxel.Value))
            {
                mColorAllCount[pVoxel.Value] = 0;
                mColorRestCount[pVoxel.Value] = 0;
                mColorIndex.Add(pVoxel.Value);
                mColor.Add(pVoxel.OriginColor);
            }
            mColorAllCount[pVoxel.Value]++;
            lock (mLock)
            {
                mColorRestCount[pVoxel.Value]++;
                mRestCount++;
            }
        }

        public int GetPaletteIndex(byte pValue)
        {
            return mColorIndex.IndexOf(pValue);
        }

        public int GetRestCount(byte pValue)
        {
            lock (mLock)
            {
                int tCount;
                return mColorRestCount.TryGetValue(pValue, out tCount) ? tCount : 0;
            }
        }

        public bool ColorFinished(byte pValue)
        {
            return GetRestCount(pValue) == 0;
        }

        public void ReduceRestData(byte pValue)
        {
            lock (mLock)
            {
                int tCount;
                if (mColorRestCount.TryGetValue(pValue, out tCount) && tCount > 0)
                {
                    mColorRestCount[pValue] = tCount - 1;
                    mRestCount--;
                }
            }
        }

        public void AddRestData(byte pValue)
        {
            lock (mLock)
            {
                int tCount;
                if (mColorRestCount.TryGetValue(pValue, out tCount) && tCount < mColorAllCount[pValue])
                {
                    mColorRestCount[pValue] = tCount + 1;
                    mRestCount++;
                }
            }
        }

        public string DebugString()
        {
            string tText = "Size :" + XSize + "x" + YSize + "x" + ZSize + "\n";
            tText += "Cubes :" + VoxelCubeDatas.Count + " Rest :" + RestCount + "\n";
            tText += "Colors :" + mColorIndex.Count + "\n";
            foreach (byte tValue in mColorIndex)
            {
                tText += tValue + " : " + GetRestCount(tValue) + "/" + mColorAllCount[tValue] + "\n";
            }
            return tText;
        }
    }
}
