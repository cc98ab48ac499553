using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Game;

/// <summary>
/// What the category page and the collection page share: a screen-wide grid of MapSelectVoxelButtons
/// made only while their cell is inside the scroll window, visible only while the grid type the page
/// was opened from is shown.
/// </summary>
public abstract class MapGridPagePopup : MonoBehaviour
{
    public Text titleText;
    public ScrollRectVerticalHelper scrollRectHelper;
    public bool popupShowed = false;

    protected MapSelectVoxelUiControl selectUiControl;
    protected MapSelectVoxelGrid parentGrid;
    private GridLayoutGroup pageGrid;
    private List<VoxelItemHolder> childVoxelItems = new List<VoxelItemHolder>();
    private Dictionary<int, MapSelectVoxelButton> childItemDic = new Dictionary<int, MapSelectVoxelButton>();

    protected abstract VoxelGridType PageGridType { get; }

    /// <summary>
    /// Three columns, five on wide screens, filling the screen width; pContent starts at local y 0.
    /// </summary>
    protected void InitGrid(GridLayoutGroup pGrid, Transform pContent, List<VoxelItemHolder> pItems)
    {
        pageGrid = pGrid;
        childVoxelItems = pItems;
        var pScreenSize = selectUiControl.getScreenSize;
        int pColumns = selectUiControl.isWidthScreen ? 5 : 3;
        pGrid.constraintCount = pColumns;
        pGrid.cellSize = Vector2.one * (pScreenSize.x / pColumns);
        int pRows = (pItems.Count + pColumns - 1) / pColumns;
        pGrid.GetComponent<RectTransform>().SetSize(new Vector2(pScreenSize.x, pRows * pGrid.cellSize.y + 50));
        pContent.SetLocal_Y(0);

        scrollRectHelper.addNewItemEvent = AddChildItemEvent;
        scrollRectHelper.rmNewItemEvent = RmChildItemEvent;
        // The helper finds the grid among active children only, so the page is active before it is filled.
        gameObject.SetActive(true);
        scrollRectHelper.InitData(pItems.Count);
    }

    /// <summary>
    /// Drops the tiles, then shows the current grid again unless the other page still covers it, and
    /// switches on its rows that are on screen, as SetPage does.
    /// </summary>
    public virtual void HidePopup()
    {
        popupShowed = false;
        ClearChildren();
        gameObject.SetActive(false);
        if (!selectUiControl.categoryAllPopup.popupShowed && !selectUiControl.collectionPopup.popupShowed && selectUiControl.curUiGrid != null)
        {
            selectUiControl.curUiGrid.gameObject.SetActive(true);
            selectUiControl.curUiGrid.CheckChildItemIcons();
        }
    }

    public void SetStatusByGrid(VoxelGridType pGridType)
    {
        gameObject.SetActive(popupShowed && pGridType == PageGridType);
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
        var pBtn = MapSelectVoxelButton.CreateItem(childVoxelItems[pIndex], parentGrid, pageGrid.transform);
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

    protected void ClearChildren()
    {
        scrollRectHelper.CleanScrollRect();
        foreach (var pBtn in childItemDic.Values)
        {
            pBtn.RemoveUis();
            // Hidden first, so a tile that has not started yet does not start at the top level.
            pBtn.gameObject.SetActive(false);
            pBtn.transform.SetParent(null);
            Destroy(pBtn.gameObject);
        }
        childItemDic = new Dictionary<int, MapSelectVoxelButton>();
    }
}
