using UnityEngine.UI;
using Game;

/// <summary>
/// Full page of one category row ("all" button). Tiles are MapSelectVoxelButtons made only while
/// their cell is inside the scroll window, as the rows do. The page belongs to the grid type it
/// was opened from and is only visible while that grid's page is shown.
/// </summary>
public class MapCategoryAllPopup : MapGridPagePopup
{
    public GridLayoutGroup cateGrideGroup;

    public MapSelectVoxelCategory curCategory;
    public VoxelGridType cateGridType = VoxelGridType.None;

    protected override VoxelGridType PageGridType { get { return cateGridType; } }

    public void InitPopupUis(MapSelectVoxelCategory pCategory)
    {
        ClearChildren();
        curCategory = pCategory;
        selectUiControl = pCategory.selectUiControl;
        parentGrid = pCategory.parentVoxelGrid;
        cateGridType = parentGrid.curGridType;
        pCategory.globalData.curCateGrid = cateGridType;
        titleText.text = GameLocalization.Get("txt_cate_" + pCategory.selfCate);
        InitGrid(cateGrideGroup, cateGrideGroup.transform, pCategory.childVoxelItems);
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
    public override void HidePopup()
    {
        base.HidePopup();
        curCategory = null;
    }
}
