/*
 * Cycles a UI Image through sprites loaded from Resources, which gives a frame-by-frame animation.
 * Start and every enable rebuild the frame list from a name prefix plus a three-digit number.
 * Update then moves to the next frame each time enough time has built up for the set rate.
 */
using UnityEngine;
using System.Collections;
using System;

public class SpriteChangeAnimation : MonoBehaviour
{
    public int initIndex;
    public int maxIndex;
    public int framesPerSecond;
    public string mPrefix = string.Empty;
    public bool mSnap = true;
	private System.Collections.ArrayList mList = new System.Collections.ArrayList();
    private int mIndex = 4;
    private Sprite mSprite;
    protected float mDelta = 0f;

	// Use this for initialization
	void Start () 
	{
        ResetList();
	}
	
	// Update is called once per frame
	void Update () 
	{
        if (mList.Count > 1 && Application.isPlaying && framesPerSecond > 0)
        {
            mDelta += Time.deltaTime;
            float rate = 1f / framesPerSecond;
            if (rate < mDelta)
            {
                // One frame period is subtracted rather than zeroed, so leftover time carries into
                // the next frame; even after a long stall, at most one frame advances per Update.
                mDelta = (rate > 0f) ? mDelta - rate : 0f;
                if (++mIndex >= mList.Count)
                {
                    mIndex = 0;
                }
                GetComponent<UnityEngine.UI.Image>().sprite = (UnityEngine.Sprite)mList[mIndex];
                if (mSnap)
                    GetComponent<UnityEngine.UI.Image>().SetNativeSize();
            }
        }
    }

    void OnEnable()
    {
        ResetList();
    }

    void ResetList()
    {
        if(mSprite == null)
        {
            mSprite = GetComponent<UnityEngine.UI.Image>().sprite;
        }
        mIndex = 0;
        mList.Clear();
        GetComponent<UnityEngine.UI.Image>().sprite = Resources.Load<Sprite>(mPrefix + string.Format("{0:D3}", (mIndex + 1)));
        for (int i = initIndex; i <= maxIndex; i++)
        {
            // Names are one-based and zero-padded: with prefix "fx_", initIndex 0 and maxIndex 2,
            // the list holds fx_001, fx_002 and fx_003.
            Sprite sprite = Resources.Load<Sprite>(mPrefix + string.Format("{0:D3}", (i + 1)));
            mList.Add(sprite);
        }
    }
}
