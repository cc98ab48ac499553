// Stands in for the game's modified PicaVoxel (Frame: one voxel grid of a volume).
using UnityEngine;

namespace PicaVoxel
{
    /// <summary>Holds the voxels of its Volume; chunk (mesh) updates draw nothing here.</summary>
    public class Frame : MonoBehaviour
    {
        public int XSize;
        public int YSize;
        public int ZSize;
        public Voxel[] Voxels;

        [SerializeField]
        private Volume m_Volume;

        /// <summary>Resizes to the volume and empties every cell (Inactive), filling in positions.</summary>
        internal void Init(Volume volume)
        {
            m_Volume = volume;
            XSize = volume.XSize;
            YSize = volume.YSize;
            ZSize = volume.ZSize;
            Voxels = new Voxel[XSize * YSize * ZSize];
            for (int z = 0; z < ZSize; z++)
            {
                for (int y = 0; y < YSize; y++)
                {
                    for (int x = 0; x < XSize; x++)
                    {
                        int i = x + XSize * (y + YSize * z);
                        Voxels[i].ArrayIndex = new PointI(x, y, z);
                        Voxels[i].Index = i;
                    }
                }
            }
        }

        /// <summary>Null outside the grid.</summary>
        public Voxel? GetVoxelAtArrayPosition(int x, int y, int z)
        {
            if (x < 0 || y < 0 || z < 0 || x >= XSize || y >= YSize || z >= ZSize)
            {
                return null;
            }
            return Voxels[x + XSize * (y + YSize * z)];
        }

        /// <summary>Stores vox at (x, y, z), with ArrayIndex and Index set to that cell.</summary>
        public void SetVoxelAtArrayPosition(int x, int y, int z, Voxel vox)
        {
            if (GetVoxelAtArrayPosition(x, y, z).HasValue)
            {
                vox.ArrayIndex = new PointI(x, y, z);
                vox.Index = x + XSize * (y + YSize * z);
                Voxels[vox.Index] = vox;
            }
        }

        /// <summary>The voxel whose cube holds the world point, or null (see Volume for the layout).</summary>
        public Voxel? GetVoxelAtWorldPosition(Vector3 pos)
        {
            Vector3 p = m_Volume.transform.InverseTransformPoint(pos) / m_Volume.VoxelSize + m_Volume.Pivot;
            // The negated test also rejects NaN.
            if (!(p.x >= 0f && p.y >= 0f && p.z >= 0f))
            {
                return null;
            }
            return GetVoxelAtArrayPosition((int)p.x, (int)p.y, (int)p.z);
        }

        public void SetChunkAtVoxelPositionDirty(int x, int y, int z)
        {
        }

        public void UpdateChunks(bool immediate = false)
        {
        }

        public void UpdateAllChunks()
        {
        }
    }
}
