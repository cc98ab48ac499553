using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Game;

/// <summary>
/// Page of one collection pack, opened from its tile. Lists the pack's pictures as
/// MapSelectVoxelButtons made only while their cell is inside the scroll window. uiContentParent
/// is the scrolled content and colletionCateParent the panel that slides in at local x 0.
/// </summary>
public class MapCollectionPopup : MonoBehaviour
{
    public Text titleText;
    public RawImage coverImage;
    public GridLayoutGroup contentGrid;
    public GameObject uiContentParent;
    public GameObject colletionCateParent;
    public ScrollRectVerticalHelper scrollRectHelper;

    public MapSelectVoxelButton curVoxelBtn;
    public bool popupShowed = false;

    private VoxelGridType gridType = VoxelGridType.None;
    private MapSelectVoxelUiControl selectUiControl;
    private MapSelectVoxelGrid parentGrid;
    private List<VoxelItemHolder> childVoxelItems = new List<VoxelItemHolder>();
    private Dictionary<int, MapSelectVoxelButton> childItemDic = new Dictionary<int, MapSelectVoxelButton>();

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
        childVoxelItems = pHolder.collectionHolders ?? new List<VoxelItemHolder>();

        var pScreenSize = selectUiControl.getScreenSize;
        int pColumns = selectUiControl.isWidthScreen ? 5 : 3;
        contentGrid.constraintCount = pColumns;
        contentGrid.cellSize = Vector2.one * (pScreenSize.x / pColumns);
        int pRows = (childVoxelItems.Count + pColumns - 1) / pColumns;
        contentGrid.GetComponent<RectTransform>().SetSize(new Vector2(pScreenSize.x, pRows * contentGrid.cellSize.y + 50));
        uiContentParent.transform.SetLocal_Y(0);

        scrollRectHelper.addNewItemEvent = AddChildItemEvent;
        scrollRectHelper.rmNewItemEvent = RmChildItemEvent;
        // The helper finds the grid among active children only, so the page is active before it is filled.
        gameObject.SetActive(true);
        scrollRectHelper.InitData(childVoxelItems.Count);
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
    public void HidePopup()
    {
        popupShowed = false;
        ClearChildren();
        curVoxelBtn = null;
        gameObject.SetActive(false);
        if (!selectUiControl.categoryAllPopup.popupShowed && selectUiControl.curUiGrid != null)
            selectUiControl.curUiGrid.gameObject.SetActive(true);
    }

    public void SetStatusByGrid(VoxelGridType pGridType)
    {
        gameObject.SetActive(popupShowed && pGridType == gridType);
    }

    public void ForceUpdateChildIcon(VoxelItemHolder pHolder)
    {
        foreach (var pBtn in childItemDic.Values)
        {
            if (pBtn.ForceUpdateIcon(pHolder.itemName))
                break;
        }
    }

    void AddChildItemEvent(int pIndex, Vector3 pPos)
    {
        var pBtn = MapSelectVoxelButton.CreateItem(childVoxelItems[pIndex], parentGrid, contentGrid.transform);
        pBtn.transform.localPosition = pPos;
        childItemDic[pIndex] = pBtn;
    }

    void RmChildItemEvent(int pIndex)
    {
        MapSelectVoxelButton pBtn;
        if (!childItemDic.TryGetValue(pIndex, out pBtn))
            return;
        pBtn.RemoveUis();
        Destroy(pBtn.gameObject);
        childItemDic.Remove(pIndex);
    }

    void ClearChildren()
    {
        scrollRectHelper.CleanScrollRect();
        foreach (var pBtn in childItemDic.Values)
        {
            pBtn.RemoveUis();
            pBtn.transform.SetParent(null);
            Destroy(pBtn.gameObject);
        }
        childItemDic = new Dictionary<int, MapSelectVoxelButton>();
    }
}
