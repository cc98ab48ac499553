/*
 * Drives an orthographic camera over a picture grid. SetCameraArea must run first, because it
 * stores the grid size and the widest size that the other methods clamp and scale between. Drag
 * gestures arrive through a shared signal and pan the camera, pinches come in through OnZoom, and
 * tap zooms run a half-second tween that sets AutoZoomActive so manual pans, pinches and long
 * presses are ignored until it ends. A long press switches Update into reporting the held pointer
 * each frame until release. Each size or position change here ends in SetZoomStatus, which
 * recomputes ZoomInRatio and clamps the position.
 */
using System;
using UnityEngine;
using ZenmeNia;

/// <summary>
/// Camera of the sprite scene: frames the picture (cells are world units from (0,0) to
/// (columns,rows)), pans on one-finger drags, zooms on pinches and tap zooms. A long press starts
/// continuous drawing: the held finger is reported through onDraw and its drags through
/// OnLongPressDrag until it is lifted. ZoomInRatio is 0 fully zoomed in and 1 fully zoomed out.
/// </summary>
public class CameraControl2 : MonoBehaviour
{
    /// <summary>
    /// Static, so it is shared by all instances and readable without a reference; the last
    /// SetZoomStatus call on any instance sets it.
    /// </summary>
    public static float                 ZoomInRatio { get; private set; }

    [SerializeField]
    private Camera                      m_UICamera;
    /// <summary>
    /// Smallest orthographic size (most zoomed in). SetCameraArea keeps the widest size at least
    /// one above it, so the ratio's divisor is at least one after that call.
    /// </summary>
    [SerializeField]
    private float                       m_MinCamSize = 6f;
    /// <summary>
    /// Size that a tap zoom goes to; ShouldActivateAutoZoomIn is true only while the camera is
    /// wider than this by more than 0.01.
    /// </summary>
    [SerializeField]
    private float                       m_TapZoomSize = 12f;
    /// <summary>
    /// World units of empty space kept on each side of the picture when it is framed fully.
    /// </summary>
    [SerializeField]
    private float                       m_EdgeMargin = 1f;

    /// <summary>
    /// Raised instead of panning, for each drag gesture while a long press is held.
    /// </summary>
    public event Action<DragGesture>    OnLongPressDrag;
    /// <summary>
    /// Raised with true when a long press starts, and with false at the same stored position when
    /// the pointer is released.
    /// </summary>
    public event Action<Vector3, bool>  OnLongPressEvent;
    /// <summary>
    /// Raised every frame with the pointer's screen position while a long press is held and mouse
    /// button 0 is down.
    /// </summary>
    public event Action<Vector3>        onDraw;
    /// <summary>
    /// Raised after each pan step.
    /// </summary>
    public event Action                 onDrag;

    /// <summary>
    /// Set true on a long press and false on release; its setter is public, so other code can also
    /// change it.
    /// </summary>
    public bool                         isContinuousDrawing { get; set; }
    /// <summary>
    /// Widest orthographic size, computed in SetCameraArea; zoom ratios 0..1 map onto
    /// m_MinCamSize..this value.
    /// </summary>
    public float                        maxCamOriSize { get; private set; }
    /// <summary>
    /// True while a ZoomTo tween runs; manual pans, pinches and long presses are ignored then.
    /// </summary>
    public bool                         AutoZoomActive { get; private set; }

    private Camera                      m_Camera;
    private int                         m_Columns;
    private int                         m_Rows;
    private bool                        m_ZoomEnable = true;
    /// <summary>
    /// Set by OnLongPress and cleared in Update once the button is up; while it is set, drags go to
    /// OnLongPressDrag rather than panning.
    /// </summary>
    private bool                        m_LongPressDown;
    private Vector3                     m_LongPressPos;
    /// <summary>
    /// Screen position of the previous drag step; each step pans by the world distance from it to
    /// the new position.
    /// </summary>
    private Vector2                     m_LastDragPos;
    private DragGestureSignal           m_DragSignal;

    /// <summary>
    /// Looks up Camera.main on first use and caches it; Unity's null check also triggers a new
    /// lookup if the cached camera was destroyed.
    /// </summary>
    private Camera Cam
    {
        get
        {
            if (m_Camera == null)
            {
                m_Camera = Camera.main;
            }
            return m_Camera;
        }
    }

    /// <summary>
    /// Reuses or adds a LongPressRecognizer on this object and subscribes to the shared drag
    /// signal; OnDestroy removes that listener so the signal stops calling a destroyed component.
    /// </summary>
    private void Awake()
    {
        LongPressRecognizer tLongPress = GetComponent<LongPressRecognizer>();
        if (tLongPress == null)
        {
            tLongPress = gameObject.AddComponent<LongPressRecognizer>();
        }
        tLongPress.OnGesture += OnLongPress;

        m_DragSignal = TallenorRoot.GetInstance<DragGestureSignal>();
        m_DragSignal.AddListener(OnDragGesture);
    }

    private void OnDestroy()
    {
        m_DragSignal.RemoveListener(OnDragGesture);
    }

    private void Update()
    {
        if (!m_LongPressDown)
        {
            return;
        }

        // Polling the button, not a gesture end, decides when continuous drawing stops.
        if (Input.GetMouseButton(0))
        {
            onDraw?.Invoke(Input.mousePosition);
        }
        else
        {
            m_LongPressDown = false;
            isContinuousDrawing = false;
            OnLongPressEvent?.Invoke(m_LongPressPos, false);
        }
    }

    private void OnLongPress(LongPressGesture gesture)
    {
        if (!m_ZoomEnable || AutoZoomActive)
        {
            return;
        }
        m_LongPressDown = true;
        m_LongPressPos = gesture.Position;
        isContinuousDrawing = true;
        OnLongPressEvent?.Invoke(m_LongPressPos, true);
    }

    private void OnDragGesture(DragGesture gesture)
    {
        if (m_LongPressDown)
        {
            OnLongPressDrag?.Invoke(gesture);
            return;
        }

        if (!m_ZoomEnable || AutoZoomActive || Cam == null)
        {
            return;
        }

        if (gesture.Phase == ContinuousGesturePhase.Started)
        {
            m_LastDragPos = gesture.Position;
        }
        else if (gesture.Phase == ContinuousGesturePhase.Updated)
        {
            // Pans so the world point under the previous finger position ends up under the new
            // one: if the old point maps to world (5,5) and the new one to (6,5), the camera moves
            // by (-1,0).
            Vector3 tMove = Cam.ScreenToWorldPoint(m_LastDragPos) - Cam.ScreenToWorldPoint(gesture.Position);
            // Only x and y move; the camera keeps its depth.
            tMove.z = 0f;
            Cam.transform.position = Cam.transform.position + tMove;
            m_LastDragPos = gesture.Position;
            SetZoomStatus();
            onDrag?.Invoke();
        }
    }

    /// <summary>
    /// The widest size fits the picture plus margins, since height needs (rows + 2·margin)/2 and
    /// width needs (columns + 2·margin)/(2·aspect). For example, 40 columns and 60 rows with margin
    /// 1 on a 0.5 aspect screen give max(42, 31) = 42, which beats the floor of 7. The camera is
    /// then centred on the picture at z -10.
    /// </summary>
    public void SetCameraArea(int columns, int rows)
    {
        m_Columns = columns;
        m_Rows = rows;

        float tAspect = (float)Screen.width / Screen.height;
        maxCamOriSize = Math.Max((columns + 2f * m_EdgeMargin) / (2f * tAspect), (rows + 2f * m_EdgeMargin) * 0.5f);
        maxCamOriSize = Math.Max(maxCamOriSize, m_MinCamSize + 1f);

        Cam.orthographic = true;
        Cam.orthographicSize = maxCamOriSize;
        Cam.transform.position = new Vector3(columns * 0.5f, rows * 0.5f, -10f);
        SetZoomStatus();
    }

    /// <summary>
    /// Re-reads the camera size after it was changed from outside, and keeps the view on the picture.
    /// </summary>
    public void SetZoomStatus()
    {
        // With min 6 and max 42, a size of 24 gives (24-6)/36 = 0.5.
        ZoomInRatio = Mathf.Clamp01((Cam.orthographicSize - m_MinCamSize) / (maxCamOriSize - m_MinCamSize));

        // The camera may move off the picture centre by at most half the picture, less as it zooms out.
        Vector3 tPos = Cam.transform.position;
        // At ratio 0.5 on 40 columns the limit is 10, so x stays within 10..30 around the centre
        // 20; at ratio 1 the camera is pinned to the centre.
        float tLimitX = m_Columns * 0.5f * (1f - ZoomInRatio);
        float tLimitY = m_Rows * 0.5f * (1f - ZoomInRatio);
        tPos.x = Mathf.Clamp(tPos.x, m_Columns * 0.5f - tLimitX, m_Columns * 0.5f + tLimitX);
        tPos.y = Mathf.Clamp(tPos.y, m_Rows * 0.5f - tLimitY, m_Rows * 0.5f + tLimitY);
        Cam.transform.position = tPos;
    }

    public void SetZoomEnable(bool enable)
    {
        m_ZoomEnable = enable;
    }

    /// <summary>
    /// Sets the size at once and does not clamp the ratio; SetZoomStatus then clamps only the
    /// reported ZoomInRatio.
    /// </summary>
    public void SetRatio(float ratio)
    {
        Cam.orthographicSize = m_MinCamSize + (maxCamOriSize - m_MinCamSize) * ratio;
        SetZoomStatus();
    }

    /// <summary>
    /// Uses the same mapping as SetRatio but animates through ZoomTo, which clamps the size and
    /// keeps the current position.
    /// </summary>
    public void MoveTo(float ratio)
    {
        float tTarget = m_MinCamSize + (maxCamOriSize - m_MinCamSize) * ratio;
        ZoomTo(tTarget, Cam.transform.position, null);
    }

    /// <summary>
    /// Pinch zoom around the world point (x, y), which stays under the fingers.
    /// </summary>
    public void OnZoom(PinchGesture gesture, float x, float y)
    {
        if (!m_ZoomEnable || AutoZoomActive)
        {
            return;
        }

        float tOldSize = Cam.orthographicSize;
        // Delta is in screen pixels and a positive delta zooms in, before the result is clamped to
        // the zoom range. For example, size 20, height 1000 and delta 100 give 20 - 100·20·2/1000
        // = 16.
        float tNewSize = Mathf.Clamp(tOldSize - gesture.Delta * tOldSize * 2f / Screen.height, m_MinCamSize, maxCamOriSize);
        Vector3 tPos = Cam.transform.position;
        Vector3 tFocus = new Vector3(x, y, tPos.z);

        Cam.orthographicSize = tNewSize;
        // Scaling the camera's offset from the focus by the size ratio keeps the focus at the same
        // screen spot: focus (10,10), camera (14,10) and size 20 to 16 move the camera to
        // (13.2,10).
        Cam.transform.position = tFocus + (tPos - tFocus) * (tNewSize / tOldSize);
        SetZoomStatus();
    }

    /// <summary>
    /// A tap zoom is only worth starting while the camera is wider than the tap size by more than
    /// the small tolerance.
    /// </summary>
    public bool ShouldActivateAutoZoomIn()
    {
        return Cam.orthographicSize > m_TapZoomSize + 0.01f;
    }

    public void PlayTapZoomIn(int x, int y, Action onUpdate)
    {
        // Aims at the centre of cell (x, y), since cells span x..x+1.
        ZoomTo(m_TapZoomSize, new Vector3(x + 0.5f, y + 0.5f, Cam.transform.position.z), onUpdate);
    }

    public void PlayTapZoomInMax(Action onUpdate)
    {
        // Zooms fully in without moving.
        ZoomTo(m_MinCamSize, Cam.transform.position, onUpdate);
    }

    /// <summary>
    /// Whether a screen point is over the UI (layer 5).
    /// </summary>
    public bool TouchUI(Vector3 screenPosition)
    {
        // False when no UI camera is assigned.
        return m_UICamera != null && Physics.Raycast(m_UICamera.ScreenPointToRay(screenPosition), 50f, 1 << 5);
    }

    /// <summary>
    /// Start values are captured once, so the tween runs from where the camera was at this call.
    /// The target size is clamped but the target position is not; SetZoomStatus clamps the position
    /// at every step.
    /// </summary>
    private void ZoomTo(float size, Vector3 position, Action onUpdate)
    {
        float tStartSize = Cam.orthographicSize;
        float tEndSize = Mathf.Clamp(size, m_MinCamSize, maxCamOriSize);
        Vector3 tStartPos = Cam.transform.position;

        AutoZoomActive = true;
        // t is the eased 0..1 progress over half a second.
        LeanTween.value(gameObject, 0f, 1f, 0.5f).setEase(LeanTweenType.easeOutQuad).setOnUpdate((float t) =>
        {
            Cam.orthographicSize = tStartSize + (tEndSize - tStartSize) * t;
            Cam.transform.position = Vector3.Lerp(tStartPos, position, t);
            SetZoomStatus();
            onUpdate?.Invoke();
        }).setOnComplete(() =>
        {
            AutoZoomActive = false;
        });
    }
}
