using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Game;

/// <summary>
/// Page of one collection pack, opened from its tile. Lists the pack's pictures as
/// MapSelectVoxelButtons made only while their cell is inside the scroll window. uiContentParent
/// is the scrolled content and colletionCateParent the panel that slides in at local x 0.
/// </summary>
public class MapCollectionPopup : MapGridPagePopup
{
    public RawImage coverImage;
    public GridLayoutGroup contentGrid;
    public GameObject uiContentParent;
    public GameObject colletionCateParent;

    public MapSelectVoxelButton curVoxelBtn;

    private VoxelGridType gridType = VoxelGridType.None;

    protected override VoxelGridType PageGridType { get { return gridType; } }

    public void InitPopupUis(MapSelectVoxelButton pVoxelBtn)
    {
        ClearChildren();
        curVoxelBtn = pVoxelBtn;
        selectUiControl = pVoxelBtn.selectUiControl;
        parentGrid = pVoxelBtn.ParentVoxelGrid;
        gridType = parentGrid.curGridType;

        var pHolder = pVoxelBtn.curItemHolder;
        var pData = pVoxelBtn.globalData.GetCollectionData(pHolder.title);
        titleText.text = pData == null ? pHolder.title : GameLocalization.Get(pData.title);
        coverImage.texture = pData == null ? null : Resources.Load<Texture2D>(pData.cover);
        InitGrid(contentGrid, uiContentParent.transform, pHolder.collectionHolders ?? new List<VoxelItemHolder>());
    }

    public void ShowPopup()
    {
        popupShowed = true;
        gameObject.SetActive(true);
        colletionCateParent.transform.SetLocal_X(0);
        scrollRectHelper.StartWork();
    }

    /// <summary>
    /// Drops the tiles and forgets the pack, then shows the current grid again unless the
    /// category page still covers it.
    /// </summary>
    public override void HidePopup()
    {
        base.HidePopup();
        curVoxelBtn = null;
    }
}
