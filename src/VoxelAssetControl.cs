/*
 * Keeps one lasting VoxelAssetControl that exposes the voxel and pixel item lists from the two
 * config assets. Instance creates a host object on first use. Awake keeps the first copy alive
 * across scene loads and, one frame later, loads both configs and sets IsReady.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using ZenmeNia;
using LitJson;

public class VoxelAssetControl : MonoBehaviour {

    bool isAssetReady = false;
    static VoxelAssetControl assetControl = null;
    public static VoxelAssetControl Instance{
        get {
            // AddComponent runs Awake at once, and Awake already sets assetControl, so the
            // assignment below stores the same object.
            if(assetControl == null){
                GameObject gameObj = new GameObject("VoxelAssetControl");
                assetControl = gameObj.AddComponent<VoxelAssetControl>();
            }
            return assetControl;
        }
    }
    
    public List<VoxelItemHolder> voxelItemsList{
        get { return VoxelConfigData.Instance.voxelItemsList; }
    }
    public List<VoxelItemHolder> pixelItemsList{
        get { return PixelConfigData.Instance.pixelItemsList; }
    }

    void Awake()
    {
		if (assetControl != null)
        {
			// A second copy removes only this component, not its GameObject.
			Destroy (this);
			return;
		}
		assetControl = this;
		DontDestroyOnLoad(this.gameObject);

        StartCoroutine( StartInitConfigFile());
    }

    public bool IsReady{
        get { return isAssetReady;}
    }

    IEnumerator StartInitConfigFile()
    {
        yield return new WaitForEndOfFrame();
        if(VoxelConfigData.Instance == null){
            Debug.LogError("VoxelAssetControl -> StartInitConfigFile -> VoxelConfigData.Instance is null ");
        }
        if(PixelConfigData.Instance == null){
            Debug.LogError("VoxelAssetControl -> StartInitConfigFile -> PixelConfigData.Instance is null " );
        }
        // This is set even when an asset failed to load, so IsReady means the check ran, not that
        // the lists exist.
        isAssetReady = true;
    }
}
