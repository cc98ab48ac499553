using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Game;

/// <summary>
/// Full page of one category row ("all" button). Tiles are MapSelectVoxelButtons made only while
/// their cell is inside the scroll window, as the rows do. The page belongs to the grid type it
/// was opened from and is only visible while that grid's page is shown.
/// </summary>
public class MapCategoryAllPopup : MonoBehaviour
{
    public Text titleText;
    public GridLayoutGroup cateGrideGroup;
    public ScrollRectVerticalHelper scrollRectHelper;

    public MapSelectVoxelCategory curCategory;
    public VoxelGridType cateGridType = VoxelGridType.None;
    public bool popupShowed = false;

    private MapSelectVoxelUiControl selectUiControl;
    private MapSelectVoxelGrid parentGrid;
    private List<VoxelItemHolder> childVoxelItems = new List<VoxelItemHolder>();
    private Dictionary<int, MapSelectVoxelButton> childItemDic = new Dictionary<int, MapSelectVoxelButton>();

    public void InitPopupUis(MapSelectVoxelCategory pCategory)
    {
        ClearChildren();
        curCategory = pCategory;
        selectUiControl = pCategory.selectUiControl;
        parentGrid = pCategory.parentVoxelGrid;
        cateGridType = parentGrid.curGridType;
        pCategory.globalData.curCateGrid = cateGridType;
        titleText.text = GameLocalization.Get("txt_cate_" + pCategory.selfCate);
        childVoxelItems = pCategory.childVoxelItems;

        // Three columns, five on wide screens, filling the screen width.
        var pScreenSize = selectUiControl.getScreenSize;
        int pColumns = selectUiControl.isWidthScreen ? 5 : 3;
        cateGrideGroup.constraintCount = pColumns;
        cateGrideGroup.cellSize = Vector2.one * (pScreenSize.x / pColumns);
        int pRows = (childVoxelItems.Count + pColumns - 1) / pColumns;
        cateGrideGroup.GetComponent<RectTransform>().SetSize(new Vector2(pScreenSize.x, pRows * cateGrideGroup.cellSize.y + 50));
        cateGrideGroup.transform.SetLocal_Y(0);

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
        scrollRectHelper.StartWork();
    }

    /// <summary>
    /// Drops the tiles and forgets the category, then shows the current grid again unless the
    /// collection page still covers it.
    /// </summary>
    public void HidePopup()
    {
        popupShowed = false;
        ClearChildren();
        curCategory = null;
        gameObject.SetActive(false);
        if (!selectUiControl.collectionPopup.popupShowed && selectUiControl.curUiGrid != null)
            selectUiControl.curUiGrid.gameObject.SetActive(true);
    }

    public void SetStatusByGrid(VoxelGridType pGridType)
    {
        gameObject.SetActive(popupShowed && pGridType == cateGridType);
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
        var pBtn = MapSelectVoxelButton.CreateItem(childVoxelItems[pIndex], parentGrid, cateGrideGroup.transform);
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
