/*
 * Library grid: shows the items as a flat GridLayoutGroup and creates buttons only for indices
 * that a ScrollRectVerticalHelper reports as needed, destroying them when it reports them gone.
 * Start must subscribe to the helper before CreateChildVoxelUis runs, because CheckChildCount
 * starts the helper, which then raises the add events. Drags are routed by hand: the first
 * movement picks a direction, and only vertical drags reach the ScrollRect.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using System.Collections.Generic;
using System;
using UnityEngine.EventSystems;
using TabTale;

public class MapSelectVoxelGridLibrary : MapSelectVoxelGrid, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerDownHandler, IPointerUpHandler
{

#region params
    public ScrollRectVerticalHelper scrollRectHelper;
    
    /// <summary>
    /// Maps an item index to its live button so the remove event can find it; Add throws if an
    /// index is added twice.
    /// </summary>
    private Dictionary<int, MapSelectVoxelButton> childItemDic = new Dictionary<int, MapSelectVoxelButton>();

    /// <summary>
    /// 0 means undecided, 1 vertical, -1 horizontal, and it is reset on each drag start.
    /// </summary>
    private int dragDir = 0;

    private Vector2 dragStartPos = Vector3.zero;

    /// <summary>
    /// Tells a tap from a drag in OnPointerUp.
    /// </summary>
    private bool isDragged = false;

    private GridLayoutGroup selfGridGroup;

#endregion

#region MonoBehaviour

    // Use this for initialization
    protected override void Start()
    {
        base.Start();
        // The helper sits on the scroll view's object, and its add and remove events drive button
        // creation.
        scrollRectHelper = this.verScrollRect.GetComponent<ScrollRectVerticalHelper>();
        scrollRectHelper.addNewItemEvent += AddChildItemEvent;
        scrollRectHelper.rmNewItemEvent += RmChildItemEvent;
    }

#endregion

#region virtual funcs

    public override void CreateChildVoxelUis()
    {
        for (int i = 0; i < transform.childCount; ++i)
        {
            var tChild = transform.GetChild(0).gameObject;
            tChild.transform.SetParent(null);
            GameObject.Destroy(tChild);
            i--;
        }

        this.childVoxelBtns = new List<MapSelectVoxelButton>();

        this.selfGridGroup = GetComponent<GridLayoutGroup>();

        // Two columns, or four on wide screens, with square cells one column wide.
        int tGridNum = 2;
        if (selectUiControl.isWidthScreen)
        {
            tGridNum = 4;
            this.selfGridGroup.cellSize = Vector2.one * screenSize.x * 0.25f;

            // With D the bracketed value and n columns, the padding comes to D/(n²(n+1)) and the x
            // spacing to twice that, negated. For example, D = 180 and n = 2 give 60 and 90, a
            // difference of 30, halved to 15: padding 15, spacing -30.
            var tInitX = (screenSize.x - this.selfGridGroup.cellSize.x / selectUiControl.gridScale * 510f * tGridNum) / (tGridNum + 1);
            var tNowX = (screenSize.x - this.selfGridGroup.cellSize.x / selectUiControl.gridScale * 510f * tGridNum) / tGridNum;
            var tValueXX = Mathf.Abs(tInitX - tNowX) / tGridNum;
            var tValueX = Mathf.RoundToInt(tValueXX);
            this.selfGridGroup.padding.left = tValueX;
            var tValueVec2 = this.selfGridGroup.spacing;
            tValueVec2.x = -tValueXX * 2;
            this.selfGridGroup.spacing = tValueVec2;
        }
        else
        {
            // The same formula with two columns and half-width cells.
            this.selfGridGroup.cellSize = Vector2.one * screenSize.x * 0.5f;

            var tInitX = (screenSize.x - this.selfGridGroup.cellSize.x / selectUiControl.gridScale * 510f * tGridNum) / (tGridNum + 1);
            var tNowX = (screenSize.x - this.selfGridGroup.cellSize.x / selectUiControl.gridScale * 510f * tGridNum) / tGridNum;
            var tValueXX = Mathf.Abs(tInitX - tNowX) / tGridNum;
            var tValueX = Mathf.RoundToInt(tValueXX);
            this.selfGridGroup.padding.left = tValueX;
            var tValueVec2 = this.selfGridGroup.spacing;
            tValueVec2.x = -tValueXX * 2;
            this.selfGridGroup.spacing = tValueVec2;
        }
        this.selfGridGroup.constraintCount = tGridNum;
        // Integer division happens before CeilToInt, so rows = (count-1)/n + 1, with at least 1
        // row. Five items in 2 columns give 4/2+1 = 3 rows.
        var tHeight = this.selfGridGroup.cellSize.y * Mathf.CeilToInt((Mathf.Clamp(this.childVoxelItems.Count - 1, 0, int.MaxValue) / tGridNum) + 1);
        // A 15-unit margin is added, and the content is never shorter than the scroll view.
        tHeight = Mathf.Clamp(tHeight + 15f, this.verScrollRect.GetComponent<RectTransform>().GetHeight(), float.MaxValue);
        this.GetComponent<RectTransform>().SetSize(new Vector2(screenSize.x, tHeight));

        this.CheckChildCount();
    }

    private MapSelectVoxelButton CreateVoxelItem(VoxelItemHolder pItemHolder)
    {
        var tBtn = MapSelectVoxelButton.CreateItem(pItemHolder, this, null);
        this.childVoxelBtns.Add(tBtn);
        return tBtn;
    }

    public override void CheckChildCount()
    {
        // With no items, a placeholder button with a null holder is centred at the top slot and
        // the recycler stays stopped.
        if (this.childVoxelItems.Count < 1)
        {
            this.scrollRectHelper.StopWork();
            var tBtn = CreateVoxelItem(null);
            tBtn.transform.localPosition = new Vector3(0, this.selfGridGroup.GetComponent<RectTransform>().sizeDelta.y * 0.5f - this.selfGridGroup.cellSize.y * 0.5f, 0);
            this.selfGridGroup.childAlignment = TextAnchor.UpperCenter;
            this.selfGridGroup.padding.left = 0;
        }
        else
        {
            this.selfGridGroup.childAlignment = TextAnchor.UpperLeft;
            // The helper is sized to the item count before it starts.
            this.scrollRectHelper.InitData(childVoxelItems.Count);
            this.scrollRectHelper.StartWork();
        }
    }

    public override void RemoveChildUis()
    {
        // Also clears the helper and the index map so stale indices from old data do not remain.
        base.RemoveChildUis();
        this.scrollRectHelper.CleanScrollRect();
        this.childItemDic = new Dictionary<int, MapSelectVoxelButton>();
    }

    private void AddChildItemEvent(int pIndex, Vector3 pPos)
    {
        // The item at pIndex gets a button parented to the grid at the position the helper
        // supplies.
        var tItem = MapSelectVoxelButton.CreateItem(this.childVoxelItems[pIndex], this, this.transform);
        this.childVoxelBtns.Add(tItem);
        tItem.transform.localPosition = pPos;
        this.childItemDic.Add(pIndex, tItem);
    }

    private void RmChildItemEvent(int pIndex)
    {
        // Indices without a live button are ignored.
        if (childItemDic.ContainsKey(pIndex))
        {
            this.childItemDic[pIndex].RemoveUis();
            if (this.childVoxelBtns.Contains(this.childItemDic[pIndex]))
            {
                this.childVoxelBtns.Remove(this.childItemDic[pIndex]);
            }
            GameObject.Destroy(this.childItemDic[pIndex].gameObject);
            this.childItemDic.Remove(pIndex);
        }
    }

    public override void UpdateUiLayout(bool pResetPos = true)
    {
        // Recomputes the content height with the current column count, using the same formula as
        // CreateChildVoxelUis.
        var tGridNum = selfGridGroup.constraintCount;
        this.selfGridGroup.constraintCount = tGridNum;
        var tHeight = this.selfGridGroup.cellSize.y * Mathf.CeilToInt((Mathf.Clamp(this.childVoxelItems.Count - 1, 0, int.MaxValue) / tGridNum) + 1);
        tHeight = Mathf.Clamp(tHeight + 15f, this.verScrollRect.GetComponent<RectTransform>().GetHeight(), float.MaxValue);
        this.GetComponent<RectTransform>().SetSize(new Vector2(screenSize.x, tHeight));

        if (pResetPos)
            verScrollRect.verticalNormalizedPosition = 1f;

        if (!haveSetPosBySeletedItem)
        {
            haveSetPosBySeletedItem = true;
            if (globalData.curVoxelItem != null)
            {
                // Restores the saved painted offset once, instead of the per-category offsets used
                // for AllPixel.
                this.transform.SetLocal_Y(globalData.paintedPosY);
                verScrollRect.velocity = Vector2.zero;
            }
        }
    }

#endregion

#region IPointerHandler

    public override void OnPointerDown(UnityEngine.EventSystems.PointerEventData eventData)
    {
        verScrollRect.vertical = false;
    }

    public override void OnPointerUp(UnityEngine.EventSystems.PointerEventData eventData)
    {
        // A release without a drag sets isAdaptingUi on the controller.
        if (!isDragged)
        {
            selectUiControl.isAdaptingUi = true;
        }
    }

#endregion

#region IDragHandler

    public void OnBeginDrag(PointerEventData eventData)
    {
        dragDir = 0;
        dragStartPos = eventData.position;
        isDragged = true;
        // The scroll view gets the begin event for every drag, whatever its direction.
        verScrollRect.OnBeginDrag(eventData);
    }

    public void OnDrag(PointerEventData eventData)
    {
        switch (dragDir)
        {
            case 0:
                // The direction is judged from the movement since the last event: a delta of
                // (3,10) locks vertical and re-enables scrolling. Equal axes stay undecided, and
                // the start point moves so the next event measures afresh.
                var t = eventData.position - dragStartPos;
                if (Mathf.Abs(t.y) > Mathf.Abs(t.x))
                {
                    dragDir = 1;
                    verScrollRect.vertical = true;
                }
                else if (Mathf.Abs(t.y) < Mathf.Abs(t.x))
                {
                    dragDir = -1;
                }
                dragStartPos = eventData.position;
                break;
            // A horizontal drag is ignored for the rest of the gesture.
            case -1:
                break;
            case 1:
                verScrollRect.OnDrag(eventData);
                break;
        }
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        // Unity's input module sends pointer-up before end-drag, so OnPointerUp for a drag still
        // sees true here.
        isDragged = false;
        // The scroll view got the begin-drag whatever the direction, so it gets the end too.
        verScrollRect.OnEndDrag(eventData);
    }

#endregion
}
