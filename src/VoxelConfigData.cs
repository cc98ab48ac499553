/*
 * Defines the voxel item data. VoxelConfigData is a ScriptableObject loaded on demand from a
 * Resources asset. GlobalVoxelConfigHolder holds the same version and list in a plain class.
 * VoxelItemHolder is the serializable record for one item, with local and server asset paths, lock
 * type, counts, ordering and view settings.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using LitJson;
using ZenmeNia;

public class VoxelConfigData : ScriptableObject{
    
    private static VoxelConfigData configData;
    
    public int version = 1;
    public List<VoxelItemHolder> voxelItemsList = new List<VoxelItemHolder>();

    public static VoxelConfigData Instance {
        get {
            // Stays null, and the load is tried again on each access, until an asset named
            // VoxelConfigData of this type loads.
            if(configData == null)
                configData = Resources.Load<ScriptableObject>("VoxelConfigData") as VoxelConfigData;
            return configData;
        }
    }
}

/// <summary>
/// Holds the asset's two fields in a plain class that can be created with new.
/// </summary>
public class GlobalVoxelConfigHolder
{
    public int version = 1;
    public List<VoxelItemHolder> voxelItemsList = new List<VoxelItemHolder>();
}

[Serializable]
public class VoxelItemHolder
{
    public bool foldOut;
    public bool animLocalFold ;
    public bool animServerFold ;
    public bool isImport;
    public string itemName= "NewItem";
    public string dateTime = "2000-01-01T00:00:01";
    public int itemType = 0;

    public TallenorLockType lockType = TallenorLockType.Non;

    //Content
    public int chunkNum = 1;
    public int colorNum = 1;

    //Asset -- Local
    public string iconLocalPath = string.Empty;
    public string shadowLocalPath = string.Empty;
    public string fileLocalPath = string.Empty;
    public List<string> animLocalPath = new List<string>();

    //Asset -- Server
    public string iconServerPath = string.Empty;
    public string shadowServerPath = string.Empty;
    public string fileServerPath = string.Empty;
    public List<string> animServerPath = new List<string>();

    public int version = 0;
    public int orderIndex = 0;
    public int tempOrder;
    public int cateOrder;

    /// <summary>
    /// JsonIgnore keeps these vectors out of LitJson data, so after reading JSON they keep their
    /// default values.
    /// </summary>
    [JsonIgnore]
    public Vector3 offsetPos = Vector3.zero;
    [JsonIgnore]
    public Vector3 camEulr = new Vector3(15,-30,0);

    public bool hasAnim{
        get{
            // True when the local or the server animation list has at least one entry.
            bool flag = false;
            if(animLocalPath.Count > 0 || animServerPath.Count > 0 )
            {
                flag = true;
            }
            return flag;
        }
    }

    public string keyWord = string.Empty;
    public string title = string.Empty;

    /// <summary>
    /// hasPaintRecord and isNew are left out of JSON; collectionFinished and collectionHolders have
    /// no such mark.
    /// </summary>
    [JsonIgnore]
    public bool hasPaintRecord { get; set; }

    [JsonIgnore]
    public bool isNew { get; set; }

    public bool collectionFinished { get; set; }
    public List<VoxelItemHolder> collectionHolders { get; set; }

}   
