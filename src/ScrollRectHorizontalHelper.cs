/*
 * Virtualizes a horizontally scrolling grid. It tracks which cell indexes fall inside a window
 * around the ScrollRect, and reports entering indexes through addNewItemEvent with the cell's
 * local center in the grid and leaving ones through rmNewItemEvent. Subscribers create and remove
 * the items. InitData must run first: it hooks the scroll event, caches the grid and its sizes,
 * works out the window corners and reports the cells visible at start. Scroll updates run only
 * after StartWork and while the object is active in the hierarchy. Cells fill column by column,
 * with constraintCount cells in each column.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using System;

[RequireComponent(typeof(ScrollRect))]
public class ScrollRectHorizontalHelper : UnityEngine.EventSystems.UIBehaviour
{
    [SerializeField]
    private bool startWork = false;

    private ScrollRect selfScrollRect;
    private GridLayoutGroup gridLayout;
    private RectTransform gridRectTrans;

    public Action<int, Vector3> addNewItemEvent = (int i, Vector3 v) => { };
    public Action<int> rmNewItemEvent = (int i) => { };

    private Vector2 topLeftVec = Vector2.zero;
    private Vector2 bottomRightVec = Vector2.zero;
    private Vector2 gridSize = Vector2.one;
    public Vector2 offVec = Vector2.zero;

    public int maxChildCount = 10;
    public List<int> curIndexQueue = new List<int>();

    public void InitData(int pDataCount)
    {
        maxChildCount = pDataCount;
        selfScrollRect = GetComponent<ScrollRect>();
        selfScrollRect.onValueChanged.AddListener(OnScrollEvent);

        gridLayout = selfScrollRect.content.GetComponent<GridLayoutGroup>();
        gridRectTrans = gridLayout.GetComponent<RectTransform>();

        gridSize = gridRectTrans.sizeDelta;

        Vector2 bgSize = selfScrollRect.GetComponent<RectTransform>().sizeDelta;
        // The corners are in the ScrollRect's local space and shifted by offVec. With bgSize
        // (1000, 400) and a zero offVec, top-left is (-200, 200) and bottom-right is (1300, 200 -
        // gridSize.y).
        topLeftVec = new Vector2(-200, bgSize.y * 0.5f) - offVec;
        bottomRightVec = new Vector2(bgSize.x * 1.3f, bgSize.y * 0.5f - gridSize.y) - offVec;

        UpdateBounds(true);
    }

    public void StartWork()
    {
        startWork = true;
    }

    public void StopWork()
    {
        startWork = false;
    }

    public void OnScrollEvent(Vector2 pVec)
    {
        if (!startWork) return;
        if (!gameObject.activeInHierarchy) return;
        UpdateBounds(false);
    }

    private void UpdateBounds(bool pInit = false)
    {
        // The corners go from ScrollRect space to world space and then into grid space, so they
        // follow the content as it scrolls.
        Vector2 tempTopLeftVec = selfScrollRect.transform.TransformPoint(topLeftVec);
        Vector2 tempBottomRightVec = selfScrollRect.transform.TransformPoint(bottomRightVec);
        tempTopLeftVec = gridLayout.transform.InverseTransformPoint(tempTopLeftVec);
        tempBottomRightVec = gridLayout.transform.InverseTransformPoint(tempBottomRightVec);

        if (pInit)
        {
            // A window edge left of the first column gives a negative index, which is clamped to
            // 0.
            int startIndex = Mathf.Clamp(getIndexByLocalPos(tempTopLeftVec), 0, int.MaxValue);
            for (int i = startIndex; i < maxChildCount; i++)
            {
                Vector3 pos = getLocalPosByIndex(i);
                // Indexes grow column by column to the right, so the first cell past the right
                // edge ends the scan.
                if (pos.x > tempBottomRightVec.x)
                {
                    break;
                }
                else
                {
                    // Contains stops a repeated InitData from reporting cells that are already
                    // tracked.
                    if (!curIndexQueue.Contains(i))
                    {
                        curIndexQueue.Add(i);
                        addNewItemEvent(i, pos);
                    }
                }

            }
        }

        else
        {
            int startIndex = Mathf.Clamp(getIndexByLocalPos(tempTopLeftVec), 0, int.MaxValue);
            List<int> newIndexQueue = new List<int>();
            for (int i = startIndex; i < maxChildCount; i++)
            {
                if (getLocalPosByIndex(i).x > tempBottomRightVec.x)
                {
                    break;
                }
                else
                {
                    if (!newIndexQueue.Contains(i))
                    {
                        newIndexQueue.Add(i);
                    }
                }
            }

            for (int i = 0; i < curIndexQueue.Count; i++)
            {
                // Cells no longer in the window are reported and dropped. The i-- makes up for
                // RemoveAt shifting the later entries down.
                if (!newIndexQueue.Contains(curIndexQueue[i]))
                {
                    rmNewItemEvent(curIndexQueue[i]);
                    curIndexQueue.RemoveAt(i);
                    i--;
                }
            }

            for (int i = 0; i < newIndexQueue.Count; i++)
            {
                // Only indexes not already tracked are reported as new. The list is then replaced
                // by the new window.
                if (!curIndexQueue.Contains(newIndexQueue[i]))
                {
                    addNewItemEvent(newIndexQueue[i], getLocalPosByIndex(newIndexQueue[i]));

                }
            }

            curIndexQueue = newIndexQueue;
        }
    }


    public void HideScrollRect()
    {
        startWork = false;
        // The tracked indexes are cleared without firing rmNewItemEvent for them.
        curIndexQueue = new List<int>();
    }


    private Vector3 getLocalPosByIndex(int pIndex)
    {

        Vector3 pos = Vector3.zero;
        // With constraintCount 2, index 5 is column 2, row 1.
        int xIndex = pIndex / gridLayout.constraintCount;
        int yIndex = pIndex % gridLayout.constraintCount;

        // This gives the cell's center in grid space. With gridSize.x 1000, pivot.x 0,
        // padding.left 10, cellSize.x 100 and spacing.x 20, column 2 gives x = 10 + 200 + 50 + 40
        // = 300.
        pos.x = -gridSize.x * gridRectTrans.pivot.x + gridLayout.padding.left + xIndex * gridLayout.cellSize.x + (gridLayout.cellSize.x * 0.5f) + xIndex * gridLayout.spacing.x;
        pos.y = gridSize.y * (1 - gridRectTrans.pivot.y) - gridLayout.padding.top - yIndex * gridLayout.cellSize.y - gridLayout.cellSize.y * 0.5f - yIndex * gridLayout.spacing.y;
        return pos;
    }

    private int getIndexByLocalPos(Vector3 pPos)
    {
        // This is the inverse of the x formula, and it returns the first index of a column. With
        // the same numbers, x = 300 gives (300 - 50 - 10) / 120 = 2, so index 4 when
        // constraintCount is 2. x = 301 rounds up to column 3, so a column drops out once the edge
        // passes its center.
        return Mathf.CeilToInt((pPos.x + gridSize.x * gridRectTrans.pivot.x - gridLayout.cellSize.x * 0.5f - gridLayout.padding.left) / (gridLayout.spacing.x + gridLayout.cellSize.x)) * gridLayout.constraintCount;
    }
}
