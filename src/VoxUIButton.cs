/*
 * VoxelUIData holds a voxel path and an image path. VoxUIButton shows that image and, on click,
 * stores the data as current and enters the painting scene.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.Sprites;
using TabTale.Services.FullVersion.Unlocks;
using ZenmeNia;
using Game;

public class VoxelUIData
{
    public string voxPath;
    public string voxImgPath;
    public string recordKey;

    public VoxelUIData(string vox, string image)
    {
        this.voxPath = vox;
        this.voxImgPath = image;
    }
}

public class VoxUIButton : MonoBehaviour, UnityEngine.EventSystems.IPointerClickHandler
{
    [SerializeField]
    private UnityEngine.UI.Image m_VoxImage;
    private VoxelUIData mVoxUIData;

    void Start()
    {
    }

    public void Init(VoxelUIData pData)
    {
        mVoxUIData = pData;
        // If no Sprite exists at that Resources path, the "as" cast yields null and overrideSprite
        // is cleared.
        this.m_VoxImage.overrideSprite = Resources.Load(pData.voxImgPath, typeof(Sprite)) as Sprite;
    }

    public void OnPointerClick(UnityEngine.EventSystems.PointerEventData eventData)
    {
        // The data set by Init becomes the current voxel for the painting scene.
        GameData.instance.curVoxelData = mVoxUIData;
        TallenorMainController.EnterScene(TallenorSceneID.Painting);
    }
}
