using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ZenmeNia;
using Game;
using PicaVoxel;

/// <summary>
/// Replays the painting on the volume: every voxel is hidden, then they come back as painted from
/// the bottom layer up over about m_ReplayFrames frames. The close button (Popup_Close) puts the
/// volume back as it was, calls OnClose and removes the popup.
/// </summary>
public class VoxelReplayPopup : GameView
{
    [Inject]
    public TallenorUIButtonClickSignal UIButtonClickSignal { get; set; }

    [SerializeField]
    int m_ReplayFrames = 90;

    [HideInInspector]
    public Volume curPaintingVolume;

    public Action OnClose;

    Voxel[] mSavedVoxels;

    protected override void AddListeners()
    {
        base.AddListeners();
        UIButtonClickSignal.AddListener(OnUIButtonClick);
    }

    protected override void RemoveListeners()
    {
        UIButtonClickSignal.RemoveListener(OnUIButtonClick);
        base.RemoveListeners();
    }

    protected override void Start()
    {
        base.Start();
        StartCoroutine(Replay());
    }

    IEnumerator Replay()
    {
        Frame tFrame = curPaintingVolume.Frames[0];
        Voxel[] tVoxels = tFrame.Voxels;
        mSavedVoxels = (Voxel[])tVoxels.Clone();
        List<int> tOrder = new List<int>();
        for (int i = 0; i < tVoxels.Length; i++)
        {
            if (tVoxels[i].Active)
            {
                tOrder.Add(i);
                tVoxels[i].State = VoxelState.Hidden;
            }
        }
        // Layer y of a flat index first; inside a layer the flat order is kept.
        tOrder.Sort((a, b) => (a / tFrame.XSize % tFrame.YSize * (long)tVoxels.Length + a)
            .CompareTo(b / tFrame.XSize % tFrame.YSize * (long)tVoxels.Length + b));
        curPaintingVolume.gameObject.SetActive(true);
        tFrame.UpdateAllChunks();

        int tStep = Math.Max(1, (tOrder.Count + m_ReplayFrames - 1) / m_ReplayFrames);
        for (int i = 0; i < tOrder.Count; i++)
        {
            tVoxels[tOrder[i]] = mSavedVoxels[tOrder[i]];
            if ((i + 1) % tStep == 0 || i == tOrder.Count - 1)
            {
                tFrame.UpdateAllChunks();
                yield return null;
            }
        }
    }

    void OnUIButtonClick(TallenorUINormalButton pButton)
    {
        if (pButton.ButtonID != TallenorUIButtonID.Popup_Close)
        {
            return;
        }
        StopAllCoroutines();
        if (mSavedVoxels != null)
        {
            Frame tFrame = curPaintingVolume.Frames[0];
            Array.Copy(mSavedVoxels, tFrame.Voxels, mSavedVoxels.Length);
            tFrame.UpdateAllChunks();
        }
        if (OnClose != null)
        {
            OnClose();
        }
        Destroy(gameObject);
    }
}
