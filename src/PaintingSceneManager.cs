using System;
using TabTale;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ZenmeNia;
using UnityEngine.UI;
using Game;

[RequireComponent(typeof(PaintingPaletteControl))]
[RequireComponent(typeof(PaintingOperationControl))]
[RequireComponent(typeof(BannersManager))]
public class PaintingSceneManager : GameGenericSceneBase
{
    [SerializeField]
    private Transform m_VoxelTrans;

    [SerializeField]
    private Text m_DebugNumText;

    [SerializeField]
    private GameObject m_BackButton;

    [SerializeField]
    private GameObject m_ResetButton;

    [SerializeField]
    private GameObject m_FinishButton;

    [SerializeField]
    private GameObject m_FinishZoomImage;

    [SerializeField]
    private GameObject boxParicle;

    private Vector3 eptBackPos;

    private Vector3 eptFnishPos;

    private Vector3 eptResetPos;

    private Vector3 eptGodPos;

    [SerializeField]
    private string m_DefaultPath;

    [SerializeField]
    private Image m_BackButtonImage;

    [HideInInspector]
    public PicaVoxel.Volume volume;

    public PaintingOperationControl mOperationControl;

    public PaintingPaletteControl mPaletteControl;

    public BannersManager BannersManager;

    private bool _HadLoadOperationData;

    private bool _HadLoadVoxel;

    [Inject]
    public PaintingPaletteAllColorSiglal PaintingPaletteAllColorSiglal { get; set; }

    [Inject]
    public VideoGuidePopupHideSingle GuidePopupHideSingle { get; set; }

    [Inject]
    public PaintingPaletteColorSiglal PaintingPaletteColorSiglal { get; set; }

    private float timeCounter;

    private VoxelReplayPopup _VoxelReplayPopup;

    public Image m_ProcressImage;

    [SerializeField]
    private Animation finish_anim;

    [SerializeField]
    private Image finish_ok_image;

    private bool tFinished;

    protected override void OnButtonClickWithButtonName(TallenorUINormalButton button, string pButtonName)
    {
        switch (pButtonName)
        {
            case "PaintReset":
                mOperationControl.Reset();
                break;
            default:
                base.OnButtonClickWithButtonName(button, pButtonName);
                break;
        }
    }

    [SerializeField]
    private Image m_BGImage;

    protected override void AddListeners()
    {
        GuidePopupHideSingle.AddListener(GuidePopupHide);
        mPaletteControl.BucketOption += OnBucketOption;
        base.AddListeners();
    }

    protected override void RemoveListeners()
    {
        GuidePopupHideSingle.RemoveListener(GuidePopupHide);
        mPaletteControl.BucketOption -= OnBucketOption;
        base.RemoveListeners();
    }

    protected override void PlayStart()
    {
        base.PlayStart();
        this.timeCounter = Time.time;
    }

    protected override void initScene()
    {
        base.initScene();
        this.m_BackButton.gameObject.SetActive(true);
        this.m_ResetButton.gameObject.SetActive(false);
        this.m_FinishButton.gameObject.SetActive(false);
        base.StartCoroutine(this.InitVoxel());
    }

    public IEnumerator InitVoxel()
    {
        TallenorSceneInitFinishSignal pInitFinishSignal = TallenorRoot.GetInstance<TallenorSceneInitFinishSignal>();
        pInitFinishSignal.Dispatch(false);
        if (GlobalData.curVoxelItem == null)
        {
            VoxelItemHolder holder = new VoxelItemHolder();
            holder.fileLocalPath = m_DefaultPath;
            GlobalData.curVoxelItem = holder;
        }else{
            Debug.LogError("path : " + GlobalData.curVoxelItem.fileLocalPath);
        }

        paintStateModel.SetpFilePath(GlobalData.curVoxelItem.itemName);
        
        Loom.RunAsync(() =>
        {
            _HadLoadOperationData = paintStateModel.LoadOperationData();
        });
        
        StartCoroutine(GlobalData.StartDownloadVoxelText(LoadVoxel));
        
        yield return InitVoxelUI();
        StartCoroutine(ShowContunuesColoring());
        pInitFinishSignal.Dispatch(true);
        StartCoroutine(ShowVidePopup());
        GlobalData.showBannerAdsSignal.Dispatch(true);
    }

    private void LoadVoxel(byte[] tVoxByte)
    {
        volume = TallenorLoad.InstantiateOrCreate<PicaVoxel.Volume>(
            "prefabs/PicaVoxelVolume",
            m_VoxelTrans,
            TallenorLoad.TransStayOption.Non);
        volume.GenerateBasic(PicaVoxel.FillMode.None);
        volume.Material = Instantiate(volume.Material);

        PicaVoxel.MagicaVoxelImporter.MagicaVoxelLoadData(tVoxByte, volume.gameObject);
        PicaVoxel.Voxel[] tVoxels = volume.Frames[0].Voxels;
        int tLength = tVoxels.Length;

        GameData.instance.InitVoxelData(volume.XSize, volume.YSize, volume.ZSize);

        for (int i = 0; i < tLength; i++)
        {
            if (!tVoxels[i].Active)
                continue;
            GameData.instance.getVoxelCubesData.AddCubeData(tVoxels[i]);
        }

        for (int i = 0; i < tLength; i++)
        {
            if (!tVoxels[i].Active)
                continue;
            PicaVoxel.Voxel tVoxel = tVoxels[i];
            tVoxel.PaletteIndex = GameData.instance.getVoxelCubesData.GetPaletteIndex(tVoxel.Value);
            volume.Frames[0].Voxels[i] = tVoxel;
        }

        volume.transform.localScale = Vector3.zero;
        _HadLoadVoxel = true;
    }

    private IEnumerator InitVoxelUI()
    {
        yield return new WaitUntil(() =>
        {
            return _HadLoadOperationData && _HadLoadVoxel;
        });

        volume.transform.localScale = Vector3.one;

        PicaVoxel.Voxel[] tVoxels = volume.Frames[0].Voxels;
        var pRecordDic = paintStateModel.GetOperationDatas;
        foreach (var info in pRecordDic)
        {
            PicaVoxel.Voxel tVoxel = volume.Frames[0].Voxels[info.Value.o];
            tVoxel.Color = info.Value.mColor;

            if (info.Value.ok)
            {
                tVoxel.ColorState = PicaVoxel.VoxelColorState.Normal;
                GameData.instance.getVoxelCubesData.ReduceRestData(tVoxel.Value);
            }

            volume.Frames[0].Voxels[info.Value.o] = tVoxel;
            volume.Frames[0].SetChunkAtVoxelPositionDirty(tVoxel.ArrayIndex.X, tVoxel.ArrayIndex.Y,
                tVoxel.ArrayIndex.Z);
        }


        mPaletteControl.Init(volume);
        mOperationControl.Init(volume);
        SetInfo();
        EnableFinishButton(true);

        string tName = GlobalData.curVoxelItem.itemName;
        var count = GameData.instance.getVoxelCubesData.VoxelCubeDatas.Count;
        int tRestCount = GameData.instance.getVoxelCubesData.RestCount;
        int tFinishCount = count - tRestCount;
        int tColorCount = GameData.instance.getVoxelCubesData.mColorAllCount.Count;
        
        if(GlobalData.curVoxelItem.isImport)
            GameDDNA.DeltaDNA_MissionStarted(tName, tFinishCount, count, tColorCount, StageDetailLevel.IMAGE_LEVEL, GlobalData.curVoxelItem.isNew, "ImportImage");
        else
            GameDDNA.DeltaDNA_MissionStarted(tName, tFinishCount, count, tColorCount, StageDetailLevel.IMAGE_LEVEL, GlobalData.curVoxelItem.isNew, GlobalData.curVoxelItem.keyWord);
    }

    public void ChangeAllColor()
    {
        PicaVoxel.Voxel[] tVoxels = volume.Frames[0].Voxels;
        int tLength = tVoxels.Length;
        for (int i = 0; i < tLength; i++)
        {
            PicaVoxel.Voxel tVoxel = tVoxels[i];
            if (!tVoxel.Active || tVoxel.ColorState != PicaVoxel.VoxelColorState.Gray)
                continue;

            tVoxel.Color = tVoxel.OriginColor;
            tVoxel.Color.a = 0;
            tVoxel.ColorState = PicaVoxel.VoxelColorState.Normal;
            volume.Frames[0].Voxels[i] = tVoxel;

            GameData.instance.getVoxelCubesData.ReduceRestData(tVoxel.Value);

            var tX = tVoxel.ArrayIndex.X;
            var tY = tVoxel.ArrayIndex.Y;
            var tZ = tVoxel.ArrayIndex.Z;
            VoxelCubeData pData = new VoxelCubeData(tX, tY, tZ);
            pData.mColor = tVoxel.Color;
            pData.o = tX + volume.Frames[0].XSize * (tY + volume.Frames[0].YSize * tZ);
            pData.ok = true;
            paintStateModel.AddOperationData(pData);
        }

        SaveData(false);
        EnableFinishButton(false);
        var frame = volume.Frames[0];
        frame.UpdateAllChunks();
        PaintingPaletteAllColorSiglal.Dispatch();
    }

    protected override void PlayEnd()
    {
        GlobalData.showBannerAdsSignal.Dispatch(false);
        if (paintStateModel.havePaintOperation)
        {
            recordStateModel.curGridType = VoxelGridType.Painted;
        }

        string tName = GlobalData.curVoxelItem.itemName;
        int tAllCount = GameData.instance.getVoxelCubesData.VoxelCubeDatas.Count;
        int tRestCount = GameData.instance.getVoxelCubesData.RestCount;
        int tFinishCount = tAllCount - tRestCount;
        int tColorCount = GameData.instance.getVoxelCubesData.mColorAllCount.Count;
        
        Debug.LogError(tFinishCount);
        if (tRestCount > 0)
        {
            var totalTime = Mathf.FloorToInt(Mathf.Abs(this.timeCounter - Time.time));
            Debug.LogError("total time " + totalTime);
            GameDDNA.DeltaDNA_MissionAbandoned(tName, tFinishCount, tAllCount, tColorCount, StageDetailLevel.IMAGE_LEVEL, GlobalData.curVoxelItem.isNew, PlayerPrefs.HasKey(VideoGuidePopup.GUIDEKEY_3D), totalTime);
        }

        SaveData(true);
        GameData.instance.ClearVoxelCubesData();
        paintStateModel.ClearOperationsData();
        base.PlayEnd();
    }

    public void SaveData(bool pHadTex)
    {
        Texture2D tTex = null;
        if (pHadTex)
        {
            volume.gameObject.SetActive(true);
            mPaletteControl.ChangeChunkColor(true);
            mOperationControl.inited = false;
            volume.Material.SetFloat("_ContrastRatio", 1.0f);
            volume.Material.SetFloat("_NumAlpha", 0.0f);
            volume.Material.SetFloat("_DownLight", 0.05f);
            tTex = VoxelPreviewGenerator.CreatePreviewTexture(volume, GlobalData.curVoxelItem, false);
        }
        paintStateModel.SaveOperationData(GlobalData.curVoxelItem.itemName, tTex);
        if (tTex != null)
        {
            Destroy(tTex);
        }
    }

    public void SetInfo()
    {
        string tDebugText = "Name :" + GlobalData.curVoxelItem.itemName + "\n";
        tDebugText += GameData.instance.getVoxelCubesData.DebugString();
        m_DebugNumText.text = tDebugText;

        var tDebugRectTrans = m_DebugNumText.GetComponent<RectTransform>();
        tDebugRectTrans.SetHeight(m_DebugNumText.preferredHeight);
    }

    public bool isReplaying
    {
        get { return _VoxelReplayPopup != null; }
    }

    protected override void OnButtonClickWithButtonId(TallenorUINormalButton button, TallenorUIButtonID buttonID)
    {
        if (isUsingBucketOption)
            return;
        switch (buttonID)
        {
            case TallenorUIButtonID.Common_Ok:
                volume.gameObject.SetActive(false);
                GlobalData.showBannerAdsSignal.Dispatch(false);

                GlobalData.shouldShowBannerAds = false;
                this.BannersManager.HideBanners();
                
                _VoxelReplayPopup = TallenorLoad.Instantiate<VoxelReplayPopup>("VoxelReplayPopup");
                _VoxelReplayPopup.curPaintingVolume = volume;
                _VoxelReplayPopup.OnClose = delegate
                {
                    volume.gameObject.SetActive(true);
                    _VoxelReplayPopup = null;

                    this.BannersManager.ShowBanners();
                    GlobalData.shouldShowBannerAds = true;
                    GlobalData.showBannerAdsSignal.Dispatch(true);
                };

                mOperationControl.Reset();
                this.EnableBackButton(1.0f);
                this.EnableResetButton(false);
                break;
            default:
                base.OnButtonClickWithButtonId(button, buttonID);
                break;
        }
    }

    protected override void OnBackButtonClick()
    {
        base.OnBackButtonClick();
    }

    public void EnableBackButton(float tAlpha)
    {
        m_BackButton.SetActive(tAlpha > 0.2f);
        var tColor = m_BackButtonImage.color;
        tColor.a = tAlpha;
        m_BackButtonImage.color = tColor;
    }

    public void EnableResetButton(bool pEnable)
    {
        m_ResetButton.SetActive(pEnable);
    }

    public void EnableFinishButton(bool mInit = false)
    {
        try
        {
            int tAllCount = GameData.instance.getVoxelCubesData.VoxelCubeDatas.Count;
            int tRestCount = GameData.instance.getVoxelCubesData.RestCount;
            int tFinishCount = tAllCount - tRestCount;

            var tRate = (float)tFinishCount / tAllCount;
            m_ProcressImage.fillAmount = tRate == 1 ? tRate : tRate * 0.95f;
            bool tFinish = tFinishCount >= 15;
            string tName = GlobalData.curVoxelItem.itemName;
            int tColorCount = GameData.instance.getVoxelCubesData.mColorAllCount.Count;

            if (tRestCount == 0 && !tFinished)
            {
                var totalTime = Mathf.FloorToInt(Mathf.Abs(this.timeCounter - Time.time));
                GameDDNA.DeltaDNA_MissionCompleted(tName, tAllCount, tColorCount, StageDetailLevel.IMAGE_LEVEL, GlobalData.curVoxelItem.isNew, GlobalData.curVoxelItem.keyWord, totalTime);
            }

            if (mFinalCubesCoroutine != null)
            {
                StopCoroutine(mFinalCubesCoroutine);
                mFinalCubesCoroutine = null;
                if (_lastVoxel.Active)
                {
                    var tX = _lastVoxel.ArrayIndex.X;
                    var tY = _lastVoxel.ArrayIndex.Y;
                    var tZ = _lastVoxel.ArrayIndex.Z;
                    PicaVoxel.Voxel? tVoxel = volume.Frames[0].GetVoxelAtArrayPosition(tX, tY, tZ);
                    if (tVoxel.HasValue)
                    {
                        var t = tVoxel.Value;

                        if (t.Color.a != 0)
                        {
                            volume.Frames[0].SetVoxelAtArrayPosition(tX, tY, tZ, _lastVoxel);
                            volume.Frames[0].SetChunkAtVoxelPositionDirty(tX, tY, tZ);
                        }
                    }
                    _lastVoxel = new PicaVoxel.Voxel();
                }
            }

            if (mParticle != null)
            {
                mParticle.Stop();
            }

            var tLeftCount = tAllCount - tFinishCount;
            if (tLeftCount <= 5 && tLeftCount > 0)
            {
                mFinalCubesCoroutine = StartCoroutine(FindFinalCubes());
            }


            m_FinishButton.SetActive(tFinish);
            if (tRate == 1 && !tFinished)
            {
#if !UNITY_EDITOR
                Handheld.Vibrate();
#endif
                if (!mInit)
                {
                    mOperationControl.Reset(true);
                    LeanTween.delayedCall( 0.5f, () => OnButtonClickWithButtonId (null, TallenorUIButtonID.Common_Ok));                                                                                                          
                }
                tFinished = true;
                ZenmeNia.TallenorAudio.PlaySound(TallenorAudioID.Success, false);

                paintStateModel.AddFinishedItem(GlobalData.curVoxelItem.itemName);
                LeanTween.color(finish_ok_image.gameObject, Color.white, 0.5f).setOnUpdateColor((Color color) => { finish_ok_image.color = color; }).onComplete = () =>
                {
                    finish_anim.Play();
                };
            }

            if(tFinished && tRate < 1){
                tFinished = false;
                finish_anim.Stop();
                LeanTween.cancel(finish_ok_image.gameObject);
                finish_ok_image.color = Color.black;
                m_FinishZoomImage.SetActive(false);
            }
        }
        catch (Exception error)
        {
            Debug.LogError(error);
        }
    }

    public void SetBGTopColor(Color pColor)
    {
        m_BGImage.material.SetColor("_TopColor", pColor);
    }

    public void SetBGBottomColor(Color pColor)
    {
        m_BGImage.material.SetColor("_BottomColor", pColor);
    }

    private Coroutine mFinalCubesCoroutine;

    private ParticleSystem mParticle;
    private Material mParticleMat;

    [SerializeField]
    public Canvas _Canvas;

    public bool isUsingBucketOption = false;

    private IEnumerator FindFinalCubes()
    {
        yield return new WaitForSeconds(5);
        int tAllCount = GameData.instance.getVoxelCubesData.VoxelCubeDatas.Count;
        int tRestCount = GameData.instance.getVoxelCubesData.RestCount;
        int tFinishCount = tAllCount - tRestCount;
        if (tAllCount == tFinishCount)
        {
            yield break;
        }

        PicaVoxel.Voxel[] tVoxels = volume.Frames[0].Voxels;
        int tLength = tVoxels.Length;
        PicaVoxel.Voxel tVoxel = new PicaVoxel.Voxel();
        int index = -1;
        for (int i = 0; i < tLength; i++)
        {
            if (!tVoxels[i].Active)
                continue;

            if (tVoxels[i].ColorState != PicaVoxel.VoxelColorState.Gray)
                continue;

            tVoxel = tVoxels[i];
            index = i;
            break;
        }

        if (index == -1)
            yield break;

        ShowBoxParicle(tVoxel);

        _lastVoxel = tVoxel;
        tVoxel.Color.a = (byte)Voxaria.Painting.TransPacity.Trans179;
        var tX = tVoxel.ArrayIndex.X;
        var tY = tVoxel.ArrayIndex.Y;
        var tZ = tVoxel.ArrayIndex.Z;
        volume.Frames[0].SetVoxelAtArrayPosition(tX, tY, tZ, tVoxel);
        volume.Frames[0].SetChunkAtVoxelPositionDirty(tX, tY, tZ);
    }

    private void ShowBoxParicle(PicaVoxel.Voxel pVoxel)
    {
        if (mParticle == null)
        {
            mParticle = TallenorLoad.Instantiate<ParticleSystem>(boxParicle, volume.transform.parent);
            var tRenderer = mParticle.GetComponent<Renderer>();
            mParticleMat = Instantiate(tRenderer.material);
            tRenderer.material = mParticleMat;
            mParticle.loop = true;
        }

        var tX = pVoxel.ArrayIndex.X;
        var tY = pVoxel.ArrayIndex.Y;
        var tZ = pVoxel.ArrayIndex.Z;
        mParticle.transform.position = volume.GetVoxelWorldPosition(tX, tY, tZ);

        mParticle.Play();
    }

    public IEnumerator ShowVidePopup()
    {
        if (PlayerPrefs.HasKey(VideoGuidePopup.GUIDEKEY_3D))
        {
            yield break;
        }

        yield return new WaitForEndOfFrame();
        TallenorLoad.Instantiate("VodeoGuidePopup");
    }

    private IEnumerator ShowContunuesColoring()
    {
        int tRestCount = GameData.instance.getVoxelCubesData.RestCount;
        if (tRestCount == 0)
        {
            yield break;
        }

        yield return new WaitForSeconds(_ShowContunuesColoringTipDelateTime);
        tRestCount = GameData.instance.getVoxelCubesData.RestCount;
        if (tRestCount == 0)
        {
            yield break;
        }

        ShowContunuesColoringTip();
    }

    private void ShowContunuesColoringTip()
    {
        TallenorLoad.Instantiate("Panel_ContinueColoringPop", _Canvas.transform);
    }

    private void GuidePopupHide()
    {
        BannersManager.ShowBanners();
    }

    private void OnBucketOption(PicaVoxel.Voxel pVoxel)
    {
        bool tShouldShowBucketPopup = TallenorMainController.Instance.BucketControl
            .ShouldShowBucketPopup();
        if (tShouldShowBucketPopup)
        {
            TallenorMainController.Instance.BucketControl.ShowBucketPopup();
            return;
        }

        TallenorMainController.Instance.BucketControl.UseBucket();
        paintStateModel.havePaintOperation = true;
        
        isUsingBucketOption = true;
        List<int> _FoundIndex = new List<int>();
        var tTargetColor = pVoxel.Value;
        
        List<PicaVoxel.Voxel> tCurrentVoxels = new List<PicaVoxel.Voxel>();

        Loom.RunAsync(() =>
        {
            tCurrentVoxels.Add(pVoxel);
            var tFoundVoxels = new List<PicaVoxel.Voxel>();
            
            while (tCurrentVoxels.Count != 0)
            {
                tFoundVoxels = new List<PicaVoxel.Voxel>();
                List<VoxelCubeData> records = new List<VoxelCubeData>();
                foreach (var tV in tCurrentVoxels)
                {
                    FindAroundVoxel(tV, tFoundVoxels, _FoundIndex, tTargetColor, records);
                }

                foreach (var record in records) 
                    paintStateModel.AddOperationData(record);
                tCurrentVoxels = tFoundVoxels;
                System.Threading.Thread.Sleep(50);
            }
            
            Loom.QueueOnMainThread((p) =>
            {
                var frame = volume.Frames[0];
                frame.UpdateChunks();
                PaintingPaletteColorSiglal.Dispatch(pVoxel.Value);
                EnableFinishButton();
            }, null);
            
            _FoundIndex = null;
            isUsingBucketOption = false;
        });
    }

    private void FindAroundVoxel(PicaVoxel.Voxel pVoxel, List<PicaVoxel.Voxel> pVoxels, List<int> _FindIndex, byte tColor, List<VoxelCubeData> _VoxelData)
    {
        var tX = pVoxel.ArrayIndex.X;
        var tY = pVoxel.ArrayIndex.Y;
        var tZ = pVoxel.ArrayIndex.Z;
        var tIndex = tX + volume.Frames[0].XSize * (tY + volume.Frames[0].YSize * tZ);
        if (pVoxel.ColorState == PicaVoxel.VoxelColorState.Gray)
        {
            pVoxel.Color = pVoxel.OriginColor;
            pVoxel.Color.a = 0;
            pVoxel.ColorState = PicaVoxel.VoxelColorState.Normal;
            
            GameData.instance.getVoxelCubesData.ReduceRestData(pVoxel.Value);
            
            var data = new VoxelCubeData(tX, tY, tZ);
            data.o = tIndex;
            data.ok = true;
            data.mColor = pVoxel.Color;
            _VoxelData.Add(data);
            
            volume.Frames[0].Voxels[pVoxel.Index] = pVoxel;
            volume.Frames[0].SetChunkAtVoxelPositionDirty(tX, tY, tZ);
            Loom.QueueOnMainThread((p) =>
            {
                mPaletteControl.ShowBoxParicle(volume.GetVoxelWorldPosition(tX, tY, tZ), pVoxel.OriginColor);
            }, null);
        }

        if (_FindIndex.Count == 0)
            _FindIndex.Add(tIndex);
        
        PicaVoxel.Voxel? tFV = null;

        for (int i = 0; i < _AdjacentVoxelArray.Length; i++)
        {
            tFV = volume.Frames[0].GetVoxelAtArrayPosition(
                tX + (int)_AdjacentVoxelArray[i].x,
                tY + (int)_AdjacentVoxelArray[i].y,
                tZ + (int)_AdjacentVoxelArray[i].z);
            if (tFV.HasValue)
            {
                if (tFV.Value.State == PicaVoxel.VoxelState.Active)
                {
                    var fX = tFV.Value.ArrayIndex.X;
                    var fY = tFV.Value.ArrayIndex.Y;
                    var fZ = tFV.Value.ArrayIndex.Z;
                    var fI = fX + volume.Frames[0].XSize * (fY + volume.Frames[0].YSize * fZ);
                    if (_FindIndex.Contains(fI))
                    {
                        continue;
                    }
                    else
                    {
                        _FindIndex.Add(fI);
                    }

                    if (tFV.Value.ColorState == PicaVoxel.VoxelColorState.Error)
                    {
                        continue;
                    }

                    if (tFV.Value.Value != tColor)
                    {
                        continue;
                    }

                    var t = tFV.Value;
                    pVoxels.Add(t);

                    if (tFV.Value.ColorState == PicaVoxel.VoxelColorState.Gray)
                    {
                        t.Color = t.OriginColor;
                        t.Color.a = 0;
                        volume.Frames[0].Voxels[t.Index] = t;
                    }
                }
            }
        }
    }

    private readonly float _ShowContunuesColoringTipDelateTime = 40f;
    private Vector3[] _AdjacentVoxelArray = new Vector3[]
    {
        Vector3.up,
        Vector3.down,
        Vector3.left,
        Vector3.right,
        Vector3.forward,
        Vector3.back,
    };
    private PicaVoxel.Voxel _lastVoxel = new PicaVoxel.Voxel();
}
