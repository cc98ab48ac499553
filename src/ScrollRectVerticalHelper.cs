/*
 * Virtualizes a vertically scrolling grid. It tracks which cell indexes fall inside a window
 * around the ScrollRect, and reports entering indexes through addNewItemEvent with the cell's
 * local center and leaving ones through rmNewItemEvent. InitData must run first: it hooks the
 * scroll event, finds the GridLayoutGroup under the content, caches sizes, works out the window
 * corners and reports the cells visible at start. Scroll updates run only between StartWork and
 * StopWork, HideScrollRect or CleanScrollRect, and while the object is active. Cells fill row by
 * row, with constraintCount cells in each row.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using System;

[RequireComponent(typeof(ScrollRect))]
public class ScrollRectVerticalHelper : UnityEngine.EventSystems.UIBehaviour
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

        gridLayout = selfScrollRect.content.GetComponentInChildren<GridLayoutGroup>();
        gridRectTrans = gridLayout.GetComponent<RectTransform>();

        gridSize = gridRectTrans.sizeDelta;

        Vector2 bgSize = selfScrollRect.GetComponent<RectTransform>().sizeDelta;
        // The window reaches 200 units past the ScrollRect at the top and bottom, offset by
        // offVec. With bgSize (800, 1200), top-left is (-400, 1400) and bottom-right is (400,
        // -200).
        topLeftVec = new Vector2(-bgSize.x * 0.5f, bgSize.y + 200) - offVec;
        bottomRightVec = new Vector2(bgSize.x * 0.5f, -200) - offVec;

        // The tracked list is reset first, so each InitData reports every cell in the window
        // again.
        curIndexQueue = new List<int>();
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
        // The corners go through world space into grid space, so they track the content's scroll
        // offset.
        Vector2 tempTopLeftVec = selfScrollRect.transform.TransformPoint(topLeftVec);
        Vector2 tempBottomRightVec = selfScrollRect.transform.TransformPoint(bottomRightVec);
        tempTopLeftVec = gridLayout.transform.InverseTransformPoint(tempTopLeftVec);
        tempBottomRightVec = gridLayout.transform.InverseTransformPoint(tempBottomRightVec);

        if (pInit)
        {
            int startIndex = Mathf.Clamp(getIndexByLocalPos(tempTopLeftVec), 0, int.MaxValue);
            for (int i = startIndex; i < maxChildCount; i++)
            {
                Vector3 pos = getLocalPosByIndex(i);
                // Rows go downward as indexes grow, so the first cell whose center is below the
                // bottom edge ends the scan.
                if (pos.y < tempBottomRightVec.y)
                {
                    break;
                }
                else
                {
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
                if (getLocalPosByIndex(i).y < tempBottomRightVec.y)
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
                // Cells that left the window are reported and removed. The i-- makes up for
                // RemoveAt shifting the rest down.
                if (!newIndexQueue.Contains(curIndexQueue[i]))
                {
                    rmNewItemEvent(curIndexQueue[i]);
                    curIndexQueue.RemoveAt(i);
                    i--;
                }
            }

            for (int i = 0; i < newIndexQueue.Count; i++)
            {
                // Only indexes that are not tracked yet are reported, and then the tracked list
                // becomes the new window.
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
        // The tracked indexes are kept here, so after StartWork only changes are reported.
        // CleanScrollRect clears them as well.
        startWork = false;
    }

    public void CleanScrollRect()
    {
        startWork = false;
        curIndexQueue = new List<int>();
    }

    private Vector3 getLocalPosByIndex(int pIndex)
    {

        Vector3 pos = Vector3.zero;
        // With constraintCount 3, index 7 is column 1, row 2.
        int xIndex = pIndex % gridLayout.constraintCount;
        int yIndex = pIndex / gridLayout.constraintCount;
        
        pos.x = -gridSize.x * gridRectTrans.pivot.x + gridLayout.padding.left + xIndex * gridLayout.cellSize.x + (gridLayout.cellSize.x * 0.5f) + xIndex * gridLayout.spacing.x;
        // This gives the cell's center in grid space. With gridSize.y 1000, pivot.y 1, padding.top
        // 10, cellSize.y 100 and spacing.y 20, row 3 gives y = -10 - 300 - 50 - 60 = -420.
        pos.y = gridSize.y * (1 - gridRectTrans.pivot.y) - gridLayout.padding.top - yIndex * gridLayout.cellSize.y - gridLayout.cellSize.y * 0.5f - yIndex * gridLayout.spacing.y;
        return pos;
    }

    private int getIndexByLocalPos(Vector3 pPos)
    {
        // This is the inverse of the y formula. With the same numbers, y = -430 gives (0 - 50 - 10
        // + 430) / 120 ≈ 3.08.
        float yIndex =(gridSize.y * (1 - gridRectTrans.pivot.y) - gridLayout.cellSize.y * 0.5f - gridLayout.padding.top - pPos.y) / (gridLayout.spacing.y+ gridLayout.cellSize.y) ;
        // The value is clamped to 0..maxChildCount and floored, so the example above returns row 3
        // times constraintCount. A row stays included until the edge is a full row past its
        // center.
        return Mathf.FloorToInt(Mathf.Clamp(yIndex, 0, maxChildCount)) * gridLayout.constraintCount;
    }
}
