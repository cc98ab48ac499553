/*
 * Gives the pixel item list through a ScriptableObject loaded on demand from a Resources asset
 * named PixelConfigData. It stays null, and the load is tried again on each access, until such an
 * asset loads.
 */
using UnityEngine;
using System.Collections.Generic;

public class PixelConfigData : ScriptableObject
{
	private static PixelConfigData configData;

	public int version = 1;
	public List<VoxelItemHolder> pixelItemsList = new List<VoxelItemHolder>();

	public static PixelConfigData Instance {
        get {
            if(configData == null)
				configData = Resources.Load<ScriptableObject>("PixelConfigData") as PixelConfigData;
            return configData;
        }
    }
}
