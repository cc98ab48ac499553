using System;
using UnityEngine;
using ZenmeNia;
using Game;
using PicaVoxel;

/// <summary>
/// Orbits the main camera around the model on a one-finger drag (it keeps turning a little after
/// the finger lifts) and zooms on a pinch. A finger held still for half a second before it moves
/// drag-paints instead: the drag paints the voxels under it and the render camera follows them.
/// The starting view is the item's camEulr (pitch, yaw) at a distance that holds the whole model;
/// the scene's reset button shows while the view is moved away from it.
/// </summary>
public class PaintingOperationControl : GameView
{
    [Inject]
    public DragGestureSignal dragGestureSignal { get; set; }

    [Inject]
    public PinchGestureSignal pinchGestureSignal { get; set; }

    [Inject]
    public GameGlobalData GlobalData { get; set; }

    [SerializeField]
    Camera m_RenderCamera;

    [SerializeField]
    float m_RotateSpeed = 0.3f;

    [SerializeField]
    float m_ZoomSpeed = 0.002f;

    [HideInInspector]
    public bool inited;
    [HideInInspector]
    public bool dragPainting;
    [HideInInspector]
    public Vector3 mRenderCameraTargetPos;
    [HideInInspector]
    public Vector3 mRenderCameraTargetLookAt;

    const float Deg2Rad = (float)(Math.PI / 180.0);

    Camera mCamera;
    PaintingPaletteControl mPaletteControl;
    PaintingSceneManager mSceneManager;
    Vector3 mCenter;
    Vector2 mLastDragPos;
    float mYaw, mPitch, mDistance, mStartYaw, mStartPitch, mStartDistance, mSpin;
    bool mDragging, mPinching, mResetting;

    protected override void AddListeners()
    {
        base.AddListeners();
        dragGestureSignal.AddListener(OnDrag);
        pinchGestureSignal.AddListener(OnPinch);
    }

    protected override void RemoveListeners()
    {
        dragGestureSignal.RemoveListener(OnDrag);
        pinchGestureSignal.RemoveListener(OnPinch);
        base.RemoveListeners();
    }

    public void Init(Volume pVolume)
    {
        if (m_RenderCamera != null)
        {
            m_RenderCamera.enabled = false;
        }
        mCamera = Camera.main;
        mPaletteControl = GetComponent<PaintingPaletteControl>();
        mSceneManager = GetComponent<PaintingSceneManager>();

        Vector3 tMin = pVolume.GetVoxelWorldPosition(0, 0, 0);
        Vector3 tMax = pVolume.GetVoxelWorldPosition(pVolume.XSize - 1, pVolume.YSize - 1, pVolume.ZSize - 1);
        mCenter = (tMin + tMax) * 0.5f;
        // A 60 degree view holds a ball at a distance of its diameter; a fifth more leaves a margin.
        mStartDistance = ((float)Math.Sqrt((tMax - tMin).sqrMagnitude) + pVolume.VoxelSize) * 1.2f;
        Vector3 tEuler = GlobalData.curVoxelItem.camEulr;
        mStartPitch = tEuler.x;
        mStartYaw = tEuler.y;
        Reset();
        inited = true;
    }

    /// <summary>
    /// True when a drag, a pinch or the turn after a drag owns the touch; it also stops that turn.
    /// </summary>
    public bool onTap()
    {
        bool tOwned = mDragging || mPinching || mSpin != 0f;
        mSpin = 0f;
        return tOwned;
    }

    /// <summary>
    /// Back to the starting view, at once or (pSmooth) over a few frames the short way round.
    /// </summary>
    public void Reset(bool pSmooth = false)
    {
        mSpin = 0f;
        dragPainting = false;
        mYaw = mStartYaw + ((mYaw - mStartYaw) % 360f + 540f) % 360f - 180f;
        mResetting = pSmooth;
        if (!pSmooth)
        {
            mYaw = mStartYaw;
            mPitch = mStartPitch;
            mDistance = mStartDistance;
            mSceneManager.EnableResetButton(false);
        }
    }

    void OnDrag(DragGesture pGesture)
    {
        if (!inited)
        {
            return;
        }
        switch (pGesture.Phase)
        {
            case ContinuousGesturePhase.Started:
                mDragging = true;
                mResetting = false;
                mSpin = 0f;
                dragPainting = pGesture.ElapsedTime >= 0.5f && !mSceneManager.isReplaying
                    && mPaletteControl.mCurButton != null && !mPaletteControl.mCurButton.m_IsBucketMode;
                break;
            case ContinuousGesturePhase.Ended:
                mDragging = false;
                dragPainting = false;
                return;
        }
        if (dragPainting)
        {
            mPaletteControl.ChangeColor(pGesture.Position);
        }
        else if (!mPinching && pGesture.Phase == ContinuousGesturePhase.Updated)
        {
            // Moving the finger right turns the model's front to the right, up turns it upward.
            Vector2 tMove = pGesture.Position - mLastDragPos;
            mSpin = tMove.x * m_RotateSpeed;
            mYaw += mSpin;
            mPitch = Mathf.Clamp(mPitch - tMove.y * m_RotateSpeed, -80f, 80f);
            mSceneManager.EnableResetButton(true);
        }
        mLastDragPos = pGesture.Position;
    }

    void OnPinch(PinchGesture pGesture)
    {
        if (!inited)
        {
            return;
        }
        mPinching = pGesture.Phase != ContinuousGesturePhase.Ended;
        mResetting = false;
        dragPainting = false;
        // Spreading the fingers brings the camera closer.
        mDistance = Mathf.Clamp(mDistance - pGesture.Delta * m_ZoomSpeed * mStartDistance,
            mStartDistance * 0.3f, mStartDistance * 2f);
        mSceneManager.EnableResetButton(true);
    }

    void LateUpdate()
    {
        if (!inited)
        {
            return;
        }
        if (mResetting)
        {
            float t = Mathf.Clamp01(Time.deltaTime * 6f);
            mYaw += (mStartYaw - mYaw) * t;
            mPitch += (mStartPitch - mPitch) * t;
            mDistance += (mStartDistance - mDistance) * t;
            if (Mathf.Abs(mYaw - mStartYaw) + Mathf.Abs(mPitch - mStartPitch) + Mathf.Abs(mDistance - mStartDistance) < 0.1f)
            {
                Reset();
            }
        }
        else if (!mDragging && mSpin != 0f)
        {
            mYaw += mSpin;
            mSpin = Mathf.Abs(mSpin) < 0.05f ? 0f : mSpin * 0.9f;
        }

        float tYaw = mYaw * Deg2Rad;
        float tPitch = mPitch * Deg2Rad;
        float tCos = MathF.Cos(tPitch);
        mCamera.transform.position = mCenter
            + new Vector3(-MathF.Sin(tYaw) * tCos, MathF.Sin(tPitch), -MathF.Cos(tYaw) * tCos) * mDistance;
        mCamera.transform.LookAt(mCenter);

        if (m_RenderCamera != null)
        {
            m_RenderCamera.enabled = dragPainting;
            if (dragPainting)
            {
                m_RenderCamera.transform.position = mRenderCameraTargetPos;
                m_RenderCamera.transform.LookAt(mRenderCameraTargetLookAt);
            }
        }
    }
}
