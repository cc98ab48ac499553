// Stands in for the game's modified PicaVoxel (Volume: the voxel model object).
using System.Collections.Generic;
using UnityEngine;

namespace PicaVoxel
{
    /// <summary>
    /// Layout: array cell (x, y, z) is a cube of side VoxelSize in the volume's local space, with
    /// its centre at ((x, y, z) + 0.5 - Pivot) * VoxelSize, and Pivot is the grid's centre
    /// (XSize, YSize, ZSize) / 2; so the model is centred on the transform, y is up, and the
    /// transform's position, rotation and scale (parents included) carry it into the world.
    /// A BoxCollider covers the grid so Physics.Raycast can hit the model.
    /// </summary>
    public class Volume : MonoBehaviour
    {
        public int XSize = 16;
        public int YSize = 16;
        public int ZSize = 16;
        public float VoxelSize = 0.1f;
        public Material Material;
        public List<Frame> Frames = new List<Frame>();

        public Vector3 Pivot
        {
            get { return new Vector3(XSize, YSize, ZSize) * 0.5f; }
        }

        /// <summary>Makes one new empty frame of the current size (None is the only fill used).</summary>
        public void GenerateBasic(FillMode fillMode)
        {
            Frames.Clear();
            GameObject go = new GameObject("Frame");
            go.transform.SetParent(transform, false);
            Frames.Add(go.AddComponent<Frame>());
            Resize();
        }

        /// <summary>Empties Frames[0] at the current size and fits the collider to it.</summary>
        internal void Resize()
        {
            Frames[0].Init(this);
            BoxCollider box = GetComponent<BoxCollider>();
            if (box == null)
            {
                box = gameObject.AddComponent<BoxCollider>();
            }
            box.center = Vector3.zero;
            box.size = new Vector3(XSize, YSize, ZSize) * VoxelSize;
        }

        public Vector3 GetVoxelWorldPosition(int x, int y, int z)
        {
            return transform.TransformPoint((new Vector3(x, y, z) + Vector3.one * 0.5f - Pivot) * VoxelSize);
        }
    }
}
