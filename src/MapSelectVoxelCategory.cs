/*
 * Builds one horizontally scrolling row of item buttons for a category inside the vertical map
 * grid. CreateVoxelCategory fills the fields and calls InitCategory, which sizes the grid and
 * hands the item count to ScrollRectHorizontalHelper. The helper then calls AddChildItemEvent and
 * RmChildItemEvent to create and destroy buttons by index as they scroll in and out of view.
 * UpdateUiLayout hides the row's content while its position is outside limitYVec and frees icons
 * when it hides. Drags are sent either to this row or to the parent grid's vertical scroll,
 * depending on the first direction moved.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using ZenmeNia;
using Game;
using System.Linq;

/// <summary>
/// Map select voxel category. 
/// </summary>
public class MapSelectVoxelCategory : GameView, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerDownHandler, IPointerUpHandler
{
    #region Uis
    public MapSelectVoxelUiControl selectUiControl;
    public MapSelectVoxelGrid parentVoxelGrid;
    public string selfCate;
    public List<VoxelItemHolder> childVoxelItems = new List<VoxelItemHolder>();
    public Text titleText;
    public Image iconImage;
    public GameObject allPageBtn;

    public ScrollRect selfScrollRect;
    public GridLayoutGroup contentGrid;
    public List<MapSelectVoxelButton> childVoxelBtns = new List<MapSelectVoxelButton>();
    #endregion
    /// <summary>
    /// Bounds checked in UpdateUiLayout: x is min x, y is max y, z is max x, w is min y. Set to the
    /// control's limits plus an offset that depends on screen width.
    /// </summary>
    private Vector4 limitYVec = Vector4.one;
    Vector2 screenSize;
    /// <summary>
    /// Maps an item index to its live button. The helper events fill and empty it, and Add throws
    /// if an index arrives twice.
    /// </summary>
    Dictionary<int, MapSelectVoxelButton> childItemDic = new Dictionary<int, MapSelectVoxelButton>();
    public ScrollRectHorizontalHelper scrollRectHelper;

    public Dictionary<string, List<VoxelItemHolder>> collectionHolderDic;
    public Dictionary<string, List<MapSelectVoxelButton>> collectionBtnDic;

    public List<VoxelItemHolder> collectionHolderList;
    public static MapSelectVoxelCategory CreateVoxelCategory(MapSelectVoxelGrid pGrid, string pCate, List<VoxelItemHolder> pHolders)
    {
        MapSelectVoxelCategory newBtn = TallenorLoad.Instantiate<MapSelectVoxelCategory>("MapSelectVoxelCategory", pGrid.transform);
        newBtn.parentVoxelGrid = pGrid;
        newBtn.selectUiControl = pGrid.selectUiControl;
        newBtn.selfCate = pCate;
        newBtn.childVoxelItems = pHolders;
        newBtn.InitCategory();
        return newBtn;
    }

    
    [Inject]
    public GameGlobalData globalData
    {
        get; set;
    }

    [Inject]
    public VoxelPaintStateModel paintStateModel
    {
        get; set;
    }

    #region Init Uis
    /// <summary>
    /// Title key is "txt_cate_" plus selfCate and the icon is Resources "icon_" plus the lowercase
    /// name; a missing sprite is made transparent. The helper events are hooked before
    /// CreateChildVoxelBtns because that method starts the helper.
    /// </summary>
    public void InitCategory()
    {
        gameObject.name = "VoxelCategory_" + selfCate;
        var catename_txt = GameLocalization.Get("txt_cate_" + selfCate);
        titleText.text = catename_txt;
        var sprite_Icon = Resources.Load<Sprite>("icon_" + selfCate.ToLower());
        iconImage.sprite = sprite_Icon;
        iconImage.SetNativeSize();
        
        if (iconImage.sprite == null)
        {
            iconImage.color = Color.clear;
        }

        screenSize = selectUiControl.getScreenSize;
        selfScrollRect.decelerationRate = 0.1f;

        Vector4 limitOffsetVec = selectUiControl.isWidthScreen ? new Vector4(0, 2.5f, 0, 2) : new Vector4(0, 3.5f, 0, 1);

        limitYVec = selectUiControl.limitYVec + limitOffsetVec;

        scrollRectHelper = GetComponent<ScrollRectHorizontalHelper>();
        scrollRectHelper.addNewItemEvent += AddChildItemEvent;
        scrollRectHelper.rmNewItemEvent += RmChildItemEvent;
        CreateChildVoxelBtns();
        UpdateUiLayout();
    }
    #region frame
    /// <summary>
    ///  only coloringbook content
    /// </summary>
    public bool hasNewCollection
    {
        // Counts collections whose showDate is at or before the current UTC time. Returns true
        // when there are more of these than child buttons.
        get
        {
            int childCount = childVoxelBtns.Count;
            int collectionCount = 0;
            foreach (string key in collectionHolderDic.Keys)
            {
                var colletionData = globalData.GetCollectionData(key);
                if (colletionData == null) continue;
                double totalSec = (DateTime.Parse(colletionData.showDate) - DateTime.UtcNow).TotalSeconds;
                if (totalSec > 0) continue;
                collectionCount++;
            }
            Debug.LogError("hasNewCollection " + childCount + " " + collectionCount);
            return collectionCount > childCount;
        }
    }
    #endregion
    #endregion

    /// <summary>
    /// Two rows by default. Width is ((count-1)/2 + 1) cells + 50, using integer division: 7 items
    /// with 200 cells gives 4*200+50 = 850, and it is never less than the screen width. Height is
    /// two cells + 50, and the row is 140 taller.
    /// </summary>
    public void CreateChildVoxelBtns()
    {
        ClearChilden();
        int defaultColumns = 3;
        if (selectUiControl.isWidthScreen)
        {
            // On wide screens a cell is the screen width / 3.5, and five columns become the
            // single-row threshold.
            var gridSize = screenSize.x / 3.5f;
            contentGrid.cellSize = Vector2.one * gridSize;
            defaultColumns = 5;
        }

        contentGrid.constraintCount = 2; // initial

        int itemsCount = childVoxelItems.Count;

        float gridHeight = (Mathf.Clamp(itemsCount, 0, 2)) * contentGrid.cellSize.y + 50;
        float gridWidtn = (Mathf.Clamp(itemsCount - 1, 0, int.MaxValue) / 2 + 1) * contentGrid.cellSize.x + 50;

        gridWidtn = Mathf.Clamp(gridWidtn, screenSize.x, float.MaxValue);
        contentGrid.GetComponent<RectTransform>().SetSize(new Vector2(gridWidtn, gridHeight));
        GetComponent<RectTransform>().SetSize(new Vector2(screenSize.x, gridHeight + 140));
        // Sorted by version, dateTime and cateOrder, all descending, before the helper starts, so
        // helper index i means the i-th sorted holder.
        childVoxelItems = childVoxelItems.OrderByDescending(f => f.version).ThenByDescending(f => f.dateTime).ThenByDescending(f => f.cateOrder).ToList();

        // Fewer items than defaultColumns (3, or 5 on wide screens) gives one row of count cells.
        // Zero items still gets one cell of height.
        if (itemsCount < defaultColumns) // initial
        {
            gridHeight = contentGrid.cellSize.y + 50;
            gridWidtn = itemsCount * contentGrid.cellSize.x + 50;
            gridWidtn = Mathf.Clamp(gridWidtn, screenSize.x, float.MaxValue);

            contentGrid.GetComponent<RectTransform>().SetSize(new Vector2(gridWidtn, gridHeight));
            GetComponent<RectTransform>().SetSize(new Vector2(screenSize.x, gridHeight + 140));

            contentGrid.constraintCount = 1; // initial
        }

        childVoxelBtns = new List<MapSelectVoxelButton>();
        selfScrollRect.horizontalNormalizedPosition = 0;
        // The "All" button is shown only for more than six items.
        allPageBtn.SetActive(childVoxelItems.Count > 6);
        contentGrid.CalculateLayoutInputHorizontal();
        scrollRectHelper.InitData(itemsCount);
        scrollRectHelper.StartWork();
    }

    /// <summary>
    /// Called by the helper when index pIndex comes into view. The button is placed at the position
    /// the helper supplies.
    /// </summary>
    void AddChildItemEvent(int pIndex, Vector3 pPos)
    {
        MapSelectVoxelButton createBtn = null;
        {
            createBtn = MapSelectVoxelButton.CreateItem(childVoxelItems[pIndex], parentVoxelGrid, contentGrid.transform);
            childVoxelBtns.Add(createBtn);
        }
        createBtn.transform.localPosition = pPos;
        childItemDic.Add(pIndex, createBtn);
    }

    /// <summary>
    /// Returns the button's pooled handle through RemoveUis before destroying it. Unknown indices
    /// are ignored.
    /// </summary>
    void RmChildItemEvent(int pIndex)
    {
        if (childItemDic.ContainsKey(pIndex))
        {
            childItemDic[pIndex].RemoveUis();
            if (childVoxelBtns.Contains(childItemDic[pIndex]))
            {
                childVoxelBtns.Remove(childItemDic[pIndex]);
            }
            Destroy(childItemDic[pIndex].gameObject);
            childItemDic.Remove(pIndex);
        }
    }

    void ClearChilden()
    {
        for (int childIndex = 0; childIndex < childVoxelBtns.Count; childIndex++)
        {
            childVoxelBtns[childIndex].RemoveUis();
            // Detaching takes the button out of contentGrid at once, because Destroy only takes
            // effect at the end of the frame.
            childVoxelBtns[childIndex].transform.SetParent(null);
            Destroy(childVoxelBtns[childIndex].gameObject);
        }
        childVoxelBtns = new List<MapSelectVoxelButton>();
        childItemDic = new Dictionary<int, MapSelectVoxelButton>();
    }

    /// <summary>
    /// Creates the voxel item.(used interval)
    /// </summary>
    /// <returns>The voxel item.</returns>
    /// <param name="itemHolder">Item holder.</param>
    private MapSelectVoxelButton CreateVoxelItem(VoxelItemHolder pItemHolder)
    {
        MapSelectVoxelButton createBtn = MapSelectVoxelButton.CreateItem(pItemHolder, parentVoxelGrid, contentGrid.transform);
        childVoxelBtns.Add(createBtn);
        return createBtn;
    }

    /// <summary>
    /// An empty category gets one button with a null holder, which shows the placeholder text.
    /// </summary>
    public void CheckChildCount()
    {
        if (childVoxelBtns.Count < 1)
        {
            CreateVoxelItem(null);
        }
    }

    public void UpdateUiLayout()
    {

        // The icon's active state records whether the row was visible last time. Becoming visible
        // restarts the helper, refreshes it at zero offset and requests icons again. Becoming
        // hidden stops the helper, frees textures and removes pending requests.
        Vector2 screenPoint = (Vector2)transform.position;
        isActive = screenPoint.x > limitYVec.x && screenPoint.x < limitYVec.z && screenPoint.y < limitYVec.y && screenPoint.y > limitYVec.w && gameObject.activeInHierarchy;
        if (!iconImage.gameObject.activeInHierarchy && isActive)
        {
            scrollRectHelper.StartWork();
            scrollRectHelper.OnScrollEvent(Vector2.zero);
            for (int tempIndex = 0; tempIndex < childVoxelBtns.Count; tempIndex++)
            {
                childVoxelBtns[tempIndex].RequestIcon();
            }
        }
        else if (iconImage.gameObject.activeInHierarchy && !isActive)
        {
            scrollRectHelper.StopWork();
            for (int tempIndex = 0; tempIndex < childVoxelBtns.Count; tempIndex++)
            {
                childVoxelBtns[tempIndex].BandonIcon();
                selectUiControl.RemoveRequestIconBtn(childVoxelBtns[tempIndex]);
            }
        }
        iconImage.gameObject.SetActive(isActive);
        titleText.gameObject.SetActive(isActive);
        contentGrid.gameObject.SetActive(isActive);
    }
    bool isActive = false;

    public void OnPointerDown(PointerEventData eventData)
    {
        // Both scrolls stay locked from the press until OnDrag picks a direction.
        parentVoxelGrid.verScrollRect.vertical = false;
        selfScrollRect.horizontal = false;
    }
    public void OnPointerUp(PointerEventData eventData)
    {
        
    }
    public void OnBeginDrag(PointerEventData eventData)
    {
        parentVoxelGrid.verScrollRect.vertical = false;
        selfScrollRect.horizontal = false;
        dragDir = 0;
        dragStartPos = eventData.position;
        isDragged = true;

        // Both scroll rects get the begin-drag, because the direction is not known yet.
        parentVoxelGrid.verScrollRect.OnBeginDrag(eventData);
        selfScrollRect.OnBeginDrag(eventData);
    }


    private int dragDir = 0;
    Vector2 dragStartPos = Vector3.zero;
    bool isDragged = false;
    /// <summary>
    /// Raises the drag event to judge drag type.
    /// </summary>
    /// <param name="eventData">Event data.</param>
    public void OnDrag(PointerEventData eventData)
    {
        // The first move with different |x| and |y| fixes the direction: a move of (3,10) is
        // vertical. Equal moves keep it unknown and measure again from the new position. After
        // that, only the chosen rect is enabled and gets the drags.
        switch (dragDir)
        {
            case 0:// unknown
                Vector2 dragDistance = eventData.position - dragStartPos;
                if (Mathf.Abs(dragDistance.y) > Mathf.Abs(dragDistance.x))// vertical
                {
                    dragDir = 1;
                    parentVoxelGrid.verScrollRect.vertical = true;
                }
                else if (Mathf.Abs(dragDistance.y) < Mathf.Abs(dragDistance.x))// horizontal
                {
                    dragDir = -1;
                    selfScrollRect.horizontal = true;
                }
                dragStartPos = eventData.position;
                break;
            case -1:// horizontal
                selfScrollRect.OnDrag(eventData);
                break;
            case 1:// vertical
                parentVoxelGrid.verScrollRect.OnDrag(eventData);
                break;
        }
    }
    public void OnEndDrag(PointerEventData eventData)
    {
        isDragged = false;
        // Both rects got the begin-drag call, so both get the end.
        parentVoxelGrid.verScrollRect.OnEndDrag(eventData);
        selfScrollRect.OnEndDrag(eventData);
    }
    /// <summary>
    /// Handler for the "All" button: opens the full category view for this row.
    /// </summary>
    public void ClickAllBtn()
    {
        selectUiControl.ShowCateAllUis(this);
    }
}
