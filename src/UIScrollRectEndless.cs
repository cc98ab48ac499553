/*
 * Turns the children of this object into an endless ring of cells that scrolls along one axis,
 * either by drag or on a timer. Children are laid out one cell apart, and a child that passes the
 * limit on one side is moved by the full ring length to the other side. A drag moves the children
 * directly. On release, or when the auto timer fires, a helper transform is thrown ahead, snapped
 * onto the nearest child and eased back to its origin in LateUpdate. It carries every child with
 * it, so that child settles at the centre.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[AddComponentMenu("ZenmeNia/Tools/UIHelper/Endless Scroll View")]
public class UIScrollRectEndless : MonoBehaviour , UnityEngine.EventSystems.IBeginDragHandler , UnityEngine.EventSystems.IDragHandler ,UnityEngine.EventSystems.IEndDragHandler
{
    private enum ScrollDir
    {
        horizontal,
        vertical,
    }

    public float autoScorllDuration = 5f;
    public Vector2 cellSize = Vector2.one;
    public bool autoLayout = true;
    [SerializeField]
    private ScrollDir scrollDir;
    /// <summary>
    /// Zero turns auto scrolling off; the sign picks the direction and the size scales the
    /// synthetic drag.
    /// </summary>
    public int autoScrollDir = 0;
    private float scrollTimeCount = 0f;
    private int curChildCount = 0;

    public float dragScrollSpeed = 15f;
    private Vector2 limitPosVec = Vector2.one * 1000f;
    private Vector2 totalLengthVec = Vector2.one * 1000f;
    public float limitRectFactor = 1f;
    public Transform dragRolerTrans;
    private bool dragToScrollitems = false;

    private Camera uiCamera;
    private Vector3 recrodPos = Vector2.zero;
    private Vector2 startDragPos = Vector3.zero;
    public int startIndex = 0;
    public float dragFactor = 10f;
    private float distance;

    private float dragEndSpeed = 0;
    private bool isDragging = false;

    void Start()
    {
        // The camera comes from the Canvas on the nearest parent CanvasScaler; OnDrag needs it to
        // turn screen points into world points.
        uiCamera = GetComponentInParent<CanvasScaler>().GetComponent<Canvas>().worldCamera;
        CheckChildUiLayout();

        // If no helper is assigned, one is created as a sibling at the parent's origin, so its
        // local zero is the point that children snap to.
        if (dragRolerTrans == null)
        {
            dragRolerTrans = new GameObject("DragRoler").transform;
            dragRolerTrans.SetParent(transform.parent);
            dragRolerTrans.localPosition = Vector3.zero;
            dragRolerTrans.localScale = Vector3.one;
        }

        if (transform.childCount < 1) return;
        startIndex = Mathf.Clamp(startIndex, 0, transform.childCount - 1);
        
        // Every child is shifted by the start child's offset, so the start child sits at the local
        // origin, which is the snap centre.
        Vector3 offestPos = transform.GetChild(startIndex).localPosition;
        for (int i = 0; i < transform.childCount; i++)
        {
            transform.GetChild(i).localPosition -= offestPos;
        }
        scrollTimeCount = Time.time + autoScorllDuration;
    }



    /// <summary>
    /// Places child i at i cells along the axis, rightward or downward for vertical, and resizes it
    /// to cellSize. The wrap limit is half of (count plus limitRectFactor) cells: with 4 children,
    /// 200-wide cells and factor 1, the limit is 500 and the ring length is 800, so a child at x
    /// -520 wraps to 280.
    /// </summary>
    public void CheckChildUiLayout()
    {
        float scrollFactor = scrollDir == ScrollDir.horizontal ? cellSize.x : cellSize.y;
        Vector3 dirVec = scrollDir == ScrollDir.horizontal ? Vector3.right : Vector3.down;
        for (int i = 0; i < transform.childCount; i++)
        {
            RectTransform childItem = transform.GetChild(i).GetComponent<RectTransform>();
            childItem.sizeDelta = cellSize;
            childItem.localScale = Vector3.one;
            childItem.localPosition = dirVec * scrollFactor * i;
        }

        curChildCount = transform.childCount;
        limitPosVec = (transform.childCount + limitRectFactor) * cellSize * 0.5f;
        totalLengthVec = transform.childCount * cellSize;
    }


    void LateUpdate()
    {
        // The layout is redone only when the child count has changed since the last layout, and
        // redoing it also resets every child's position.
        if (autoLayout && curChildCount != transform.childCount)
        {
            CheckChildUiLayout();
        }

        if (dragToScrollitems)
        {
            // The world position before the ease is kept, so the step the helper takes this frame
            // can be applied to every child.
            Vector3 prePosition = dragRolerTrans.position;
            dragRolerTrans.localPosition = Vector3.Lerp(dragRolerTrans.localPosition, Vector3.zero, Time.deltaTime * dragScrollSpeed);
            var scrollVecOffest = scrollDir == ScrollDir.horizontal ? Mathf.Abs(dragRolerTrans.localPosition.x) : Mathf.Abs(dragRolerTrans.localPosition.y);
            // Once the helper is within 0.05 of its origin on the scroll axis, it is snapped
            // there, the settle ends and the auto-scroll timer restarts.
            if (scrollVecOffest < 0.05f)
            {
                dragRolerTrans.localPosition = Vector3.zero;
                dragToScrollitems = false;
                scrollTimeCount = Time.time + autoScorllDuration;
            }

            float scrollDistance = 0;
            if (scrollDir == ScrollDir.horizontal)
            {
                scrollDistance = dragRolerTrans.position.x - prePosition.x;
            }
            else
            {
                scrollDistance = dragRolerTrans.position.y - prePosition.y;
            }

            Vector3 dirVec = scrollDir == ScrollDir.horizontal ? Vector3.right : Vector3.up;

            for (int i = 0; i < transform.childCount; i++)
            {
                Transform childItem = transform.GetChild(i);
                childItem.position += dirVec * scrollDistance;
                CheckoutItemPos(childItem);
            }
        }

        // Auto scroll waits until no drag or settle is running and the timer has passed, then
        // sends a synthetic release of 1000 units through the same path as a real drag end.
        if(autoScrollDir != 0 && !isDragging &&!dragToScrollitems && scrollTimeCount < Time.time && transform.childCount > 0)
        {
            scrollTimeCount = Time.time + autoScorllDuration;
            Vector2 autoDragVec = scrollDir == ScrollDir.horizontal ? (Vector2.right * 1000f) * autoScrollDir : (Vector2.down * 1000f) * autoScrollDir;
            ProcessDragEndScroll(autoDragVec);
        }
       

    }


    /// <summary>
    /// Wraps one child: a child past minus the limit moves forward by the full ring length, and one
    /// past plus the limit moves back, which keeps the ring continuous.
    /// </summary>
    private void CheckoutItemPos(Transform pItem)
    {
        switch (scrollDir)
        {
            case ScrollDir.horizontal:
                if (pItem.localPosition.x < (-limitPosVec.x))
                {
                    pItem.localPosition += Vector3.right * totalLengthVec.x;
                }
                else if (pItem.localPosition.x > limitPosVec.x)
                {
                    pItem.localPosition -= Vector3.right * totalLengthVec.x;
                }
                break;
            case ScrollDir.vertical:
                if (pItem.localPosition.y < (-limitPosVec.y))
                {
                    pItem.localPosition += Vector3.up * totalLengthVec.y;
                }
                else if (pItem.localPosition.y > limitPosVec.y)
                {
                    pItem.localPosition -= Vector3.up * totalLengthVec.y;
                }
                break;
        }
    }

    #region Implement Interface

    public void OnBeginDrag(PointerEventData eventData)
    {
        dragToScrollitems = false;
        recrodPos = eventData.position;
        startDragPos = eventData.position;
        isDragging = true;
    }

    public void OnDrag(PointerEventData eventData)
    {
        // The previous and current pointer positions both go through the UI camera, so the move is
        // in world units to match the children's world positions; only the scroll-axis part is
        // used.
        Vector2 preWordPose = uiCamera.ScreenToWorldPoint(recrodPos);
        Vector2 worldPosition = uiCamera.ScreenToWorldPoint(eventData.position);

        Vector3 dragMoveVec = Vector3.up * (worldPosition.y - preWordPose.y);
        
        if (scrollDir == ScrollDir.horizontal)
        {
            dragMoveVec = Vector3.right * (worldPosition.x - preWordPose.x);
        }

        for (int i = 0; i < transform.childCount; i++)
        {
            Transform childItem = transform.GetChild(i);
            childItem.position += dragMoveVec;
            CheckoutItemPos(childItem);
        }

        recrodPos = eventData.position;
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        ProcessDragEndScroll(eventData.delta);  
    }

    private void ProcessDragEndScroll(Vector2 pVec)
    {
        // Release speed is the pointer delta on the scroll axis times dragFactor, and the helper
        // is placed opposite to it, clamped to ±565 on x and ±1125 on y. In the horizontal auto
        // case with autoScrollDir 1 and dragFactor 10, pVec.x is 1000, so the offset is -10000 on
        // x and gets clamped to -565.
        dragEndSpeed = scrollDir == ScrollDir.horizontal ? pVec.x * dragFactor : pVec.y * dragFactor;
        Vector3 dragVec = scrollDir == ScrollDir.horizontal ? Vector3.left * dragEndSpeed : Vector3.down * dragEndSpeed;
        dragVec.x = Mathf.Clamp(dragVec.x, -565f, 565f);
        dragVec.y = Mathf.Clamp(dragVec.y, -1125f, 1125f);
        dragRolerTrans.localPosition = dragVec;

        float childDis = 100000f;
        float closestDis = float.MaxValue;
        Transform curTargetTrans = null;

        // Finds the child nearest the helper along the scroll axis and moves the helper onto it;
        // easing the helper back to its origin later brings that child to the centre.
        for (int i = 0; i < transform.childCount; i++)
        {
            Transform child_i = transform.GetChild(i);
            if (scrollDir == ScrollDir.horizontal)
            {
                childDis = Mathf.Abs(child_i.position.x - dragRolerTrans.position.x);
            }
            else
            {
                childDis = Mathf.Abs(child_i.position.y - dragRolerTrans.position.y);
            }
            if (childDis < closestDis)
            {
                closestDis = childDis;
                curTargetTrans = child_i.transform;
            }
        }

        dragRolerTrans.position = curTargetTrans.position;
        dragToScrollitems = true;
        isDragging = false;
    }
    #endregion
}
