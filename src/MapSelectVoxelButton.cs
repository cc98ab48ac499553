/// <summary>
/// Map select voxel button.
/// InitInfo 最先初始化 在unity工程中无需赋值
/// </summary>
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using ZenmeNia;
using Game;
using TabTale;
using System;

/// <summary>
/// Grid cell for one VoxelItemHolder on the map selection screen. Its visuals live in a
/// VoxBtnPartUiHandle borrowed from selectUiControl by InitUis and handed back by RemoveUis. A
/// click is routed by curLockType, which UpdateLockStatus computes. Pointer down and up are passed
/// to the parent grid so that scrolling still works when it starts on a button.
/// </summary>
public class MapSelectVoxelButton : GameView, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler
{
    #region inner
    [Header("UI内容")]
    public VoxBtnPartUiHandle curUiHandle;
    public MapSelectVoxelUiControl selectUiControl;
    public MapSelectVoxelGrid ParentVoxelGrid;
    public MapSelectVoxelCategory parentCategory;
    Coroutine downloadCoro = null;

    #endregion
    /// <summary>
    /// Effective lock state used by clicks. It can differ from the holder's own lockType, and it
    /// stays Non until UpdateLockStatus first runs.
    /// </summary>
    private TallenorLockType curLockType = TallenorLockType.Non;

    /// <summary>
    /// Instantiates the prefab under pParentTrans, or under the grid's transform when that is null.
    /// It copies the grid and its selectUiControl onto the button and stores the holder through
    /// InitInfo. The UI is not built here; Start builds it.
    /// </summary>
    public static MapSelectVoxelButton CreateItem(VoxelItemHolder pHolder, MapSelectVoxelGrid pParentGrid, Transform pParentTrans = null)
    {
        if (pParentTrans == null)
        {
            pParentTrans = pParentGrid.transform;
        }
        MapSelectVoxelButton newBtn = TallenorLoad.Instantiate<MapSelectVoxelButton>("MapSelectVoxelButton", pParentTrans);
        newBtn.ParentVoxelGrid = pParentGrid;
        newBtn.selectUiControl = pParentGrid.selectUiControl;
        newBtn.InitInfo(pHolder);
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

    [Inject]
    public GameRecordStateModel recordStateModel
    {
        get; set;
    }



   

    /// <summary>
    /// Order matters. InitUis needs the holder that InitInfo stored, the lock state is read from
    /// the same holder, and the listeners added last are removed again in OnUnRegister.
    /// </summary>
    void Start()
    {
        InitUis();
        InitLockStatus();
        AddStateListener();
    }

    protected override void OnUnRegister()
    {
        // Only textures of items with a paint record are released here. Unfinished mystery items
        // only lose the reference; every other texture is destroyed.
        if (curItemHolder != null && curItemHolder.hasPaintRecord && curUiHandle != null && curUiHandle.contentImage.texture != null)
        {
            if (curItemHolder.keyWord.Contains("mystery") && !paintStateModel.finishedItemList.Contains(curItemHolder.itemName))
            {
                curUiHandle.contentImage.texture = null;
            }
            else
            {
                Destroy(curUiHandle.contentImage.texture);
            }
        }
        // Listeners are removed before the base teardown, so no signal reaches this button after
        // it is unregistered.
        RmStateListener();
        base.OnUnRegister();
    }

    public bool isDownloading = false;
    public VoxelItemHolder curItemHolder
    {
        get; set;
    }

    /// <summary>
    /// A null holder leaves curItemHolder null, and InitUis then shows the empty placeholder. The
    /// object name gets a sibling index prefix: index 4 with item "cat" gives "4_cat".
    /// parentCategory is cached for the shop category that OnPointerClick sets.
    /// </summary>
    public void InitInfo(VoxelItemHolder pHolder)
    {
        if (pHolder == null) { return; }
        parentCategory = GetComponentInParent<MapSelectVoxelCategory>();
        transform.name = transform.GetSiblingIndex().ToString() + "_" + pHolder.itemName;
        curItemHolder = pHolder;
    }

    /// <summary>
    /// Sets up the borrowed handle for the current holder and grid type. The handle is scaled by
    /// the cell width divided by selectUiControl.gridScale; a 300 cell with gridScale 200 gives a
    /// scale of 1.5. Returns early when no handle is held.
    /// </summary>
    void InitUiStatus()
    {
        if (curUiHandle == null) { return; }
        GridLayoutGroup gridLayoutGroup = GetComponentInParent<GridLayoutGroup>();
        GetComponent<RectTransform>().sizeDelta = GetComponentInParent<GridLayoutGroup>().cellSize;

        var cszie = gridLayoutGroup.cellSize.x;
        curUiHandle.transform.localScale = cszie / selectUiControl.gridScale * Vector3.one;

        curUiHandle.onChildBtnClicked = OnChildBtnClicked;
        curUiHandle.contentParent.gameObject.SetActive(true);
        // A title is shown only for collection holders with a negative colorNum, and it falls back
        // to the raw title when no CollectionData exists.
        if (curItemHolder.keyWord.ToLower() == "collection" && curItemHolder.colorNum < 0)
        {
            CollectionData cdata = globalData.GetCollectionData(curItemHolder.title);
            curUiHandle.titelText.text = cdata == null ? curItemHolder.title : GameLocalization.Get(cdata.title);
        }
        else
        {
            curUiHandle.titelText.gameObject.SetActive(false);
        }
        // The debug name appears only in god mode, and only while showDebugName is set.
        if (TallenorDebugSettingsData.Instance.IsGodModeEnabled)
        {
            curUiHandle.nameText.text = curItemHolder.itemName;
            curUiHandle.nameText.gameObject.SetActive(globalData.showDebugName);
        }
        else
        {
            curUiHandle.nameText.gameObject.SetActive(false);
        }



        curUiHandle.newUI.SetActive(curItemHolder.isNew);
        curUiHandle.modelTagUI.SetActive(curItemHolder.itemType == 0);
        curUiHandle.animUI.SetActive(false);
        // The diamond marker appears only for IAP items that are not in free2lockPaintedList.
        if (curItemHolder.lockType == TallenorLockType.IAP)
        {
            if(paintStateModel.free2lockPaintedList.Contains(curItemHolder.itemName))
                curUiHandle.diamondUI.SetActive(false);
            else
                curUiHandle.diamondUI.SetActive(true);
        }
        else
        {
            curUiHandle.diamondUI.SetActive(false);
        }

        //图片是否伸展
        if (curItemHolder.itemType == 1 || (curItemHolder.keyWord.ToLower() == "collection" && curItemHolder.colorNum <= 0))
        {
            // Type-1 items and collection holders with colorNum <= 0 get the fixed 2D image size.
            // Names listed in fullGrid2dImages are enlarged to 507 and clipped by the parent's
            // Image and Mask.
            curUiHandle.contentImage.GetComponent<RectTransform>().SetSize(Vector2.one * selectUiControl.content2DImageSize);
            if (selectUiControl.fullGrid2dImages.Contains(curItemHolder.itemName))
            {
                curUiHandle.contentImage.GetComponent<RectTransform>().SetSize(Vector2.one * 507);
                var clipper = curUiHandle.contentImage.transform.parent;
                clipper.GetComponent<Image>().enabled = true;
                clipper.GetComponent<Mask>().enabled = true;
            }
        }
        else
        {
            // All other items take the size of the shadow image.
            curUiHandle.contentImage.GetComponent<RectTransform>().SetSize(curUiHandle.shadowImage.GetComponent<RectTransform>().sizeDelta);
        }
        // The delete button exists only in the Painted grid. Grid types other than AllPixel and
        // Painted leave the delete UI unchanged.
        switch (ParentVoxelGrid.curGridType)
        {
            case VoxelGridType.AllPixel:
                curUiHandle.deleteUiBtn.SetActive(false);
                curUiHandle.deleteUiPanel.SetActive(false);
                break;
            case VoxelGridType.Painted:
                curUiHandle.deleteUiBtn.SetActive(true);
                curUiHandle.deleteUiPanel.SetActive(false);
                if (curUiHandle.animUI != null)
                {
                    curUiHandle.animUI.SetActive(false);
                }
                if (curUiHandle.modelTagUI != null)
                {
                    curUiHandle.modelTagUI.SetActive(false);
                }
                break;
        }
    }
    /// <summary>
    /// With no holder, VoxBtnEmptyText is instantiated once; the childCount guard stops repeat
    /// calls from adding more. Otherwise a handle is borrowed only if none is held, so InitUiStatus
    /// runs once per borrow, and an icon is queued whenever the texture is empty.
    /// </summary>
    public void InitUis()
    {
        if (curItemHolder == null)
        {
            if (transform.childCount > 0) { return; }
            TallenorLoad.Instantiate("VoxBtnEmptyText", transform);
            return;
        }
        if (curUiHandle == null)
        {
            curUiHandle = selectUiControl.getFreeUiHandle(getUiHandleName, transform);
            InitUiStatus();
        }
        if (curUiHandle.contentImage.texture == null)
        {
            selectUiControl.AddRequestIconBtn(this);
        }
    }
    /// <summary>
    /// Reverses InitUis. The pending icon request is taken out of the queue first and the textures
    /// are cleaned. The handle then goes back to the pool under the same name it was borrowed with.
    /// Clearing curUiHandle stops a second return.
    /// </summary>
    public void RemoveUis()
    {
        selectUiControl.RemoveRequestIconBtn(this);
        BandonIcon();
        if (curUiHandle != null)
        {
            selectUiControl.SetUiHandleFree(getUiHandleName, curUiHandle);
            curUiHandle = null;
        }
    }

    /// <summary>
    /// Pool key. A "collection" keyword (any case) with a negative colorNum selects the collection
    /// prefab. The key must not change between getFreeUiHandle and SetUiHandleFree, or the handle
    /// goes back to the wrong pool.
    /// </summary>
    string getUiHandleName
    {
        get
        {
            if (curItemHolder.keyWord.ToLower() == "collection" && curItemHolder.colorNum < 0)
            {
                return "VoxBtnParUiHandleCommonCollection";
            }
            //Picture and vedio
            return "VoxBtnParUiHandleCommon";
        }
    }
    /// <summary>
    /// Returns true only when this button shows pName and has a content image. It then drops the
    /// current textures, because RequestIcon queues only while the texture is null.
    /// </summary>
    public bool ForceUpdateIcon(string pName)
    {
        if (curItemHolder == null || pName != curItemHolder.itemName)
        {
            return false;
        }
        if (curUiHandle == null || curUiHandle.contentImage == null)
        {
            return false;

        }
        BandonIcon();
        RequestIcon();
        return true;
    }
    void CleanTexture(RawImage pImage)
    {
        if (pImage == null || pImage.texture == null) { return; }

        // The texture is destroyed only when the keyword is not exactly "collection"
        // (case-sensitive here) and colorNum is positive, except for unfinished mystery items.
        // Every other case only clears the reference.
        if (curItemHolder.keyWord != "collection" && curItemHolder.colorNum > 0)
        {
            if (curItemHolder.keyWord.Contains("mystery") && !paintStateModel.finishedItemList.Contains(curItemHolder.itemName))
            {
                pImage.texture = null;
                return;
            }
            Destroy(pImage.texture);
        }
        pImage.texture = null;
    }

    public void RequestIcon()
    {
        // Queues only while a handle exists and has no texture, so calls after the icon has loaded
        // do nothing.
        if (curUiHandle != null && curUiHandle.contentImage.texture == null)
        {
            selectUiControl.AddRequestIconBtn(this);
        }
    }
    public void BandonIcon()
    {
        if (curUiHandle != null)
        {
            CleanTexture(curUiHandle.contentImage);
            CleanTexture(curUiHandle.shadowImage);
        }
    }
    /// <summary>
    /// Names come from the handle's child buttons through onChildBtnClicked. DeleteBtn opens the
    /// confirmation panel, Cancel brings the button back, and OK hides both and asks
    /// selectUiControl to remove the record for this object and holder.
    /// </summary>
    public void OnChildBtnClicked(string pName)
    {
        switch (pName)
        {
            case "DeleteBtn":
                curUiHandle.deleteUiBtn.SetActive(false);
                curUiHandle.deleteUiPanel.SetActive(true);
                break;
            case "DeletePanelBtnCancel":
                curUiHandle.deleteUiPanel.SetActive(false);
                curUiHandle.deleteUiBtn.SetActive(true);
                break;
            case "DeletePanelBtnOK":
                GameDDNA.DeltaDNA_UiInteraction(curItemHolder.itemName, "Earsing");
                Debug.LogError("Delete Item [" + curItemHolder.itemName + "]");
                curUiHandle.deleteUiPanel.SetActive(false);
                curUiHandle.deleteUiBtn.SetActive(false);
                selectUiControl.RemoveOperationRecord(gameObject, curItemHolder);
                break;
        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        ParentVoxelGrid.OnPointerDown(eventData);
    }
    public void OnPointerUp(PointerEventData eventData)
    {
        ParentVoxelGrid.OnPointerUp(eventData);
    }



    [Inject] public NetworkCheck m_Network { get; set; }

    public void OnPointerClick(PointerEventData eventData)
    {
        // A click during a fast vertical scroll (|velocity.y| above 750) only stops the scroll.
        // Otherwise the click is ignored while clipping, with no holder, or while the delete panel
        // is open.
        if (Mathf.Abs(ParentVoxelGrid.verScrollRect.velocity.y) > 750)
        {
            ParentVoxelGrid.verScrollRect.velocity = Vector2.zero;
            return;
        }
        if (selectUiControl.uiIsClipping || curItemHolder == null) { return; }
        if (curUiHandle.deleteUiPanel != null && curUiHandle.deleteUiPanel.activeSelf)
        {
            return;
        }
        TallenorAudio.PlaySound(TallenorAudioID.Button_Click_01);
        // Collection group cells open the collection UI and skip all lock handling.
        if (curItemHolder.keyWord.ToLower() == "collection" && curItemHolder.colorNum < 0)
        {
            GameDDNA.DeltaDNA_UiInteraction("MapScene", $"Collection_{curItemHolder.title}");
            selectUiControl.ShowCollectionUis(this);
            return;
        }
        // The lock state is refreshed at click time, so changes made since the last signal take
        // effect.
        UpdateLockStatus();
        if (curItemHolder.keyWord.Contains("mystery"))
        {
            GameDDNA.m_CurClickStoreItem = curItemHolder.itemName + "_Mystery";
        }
        else
        {
            GameDDNA.m_CurClickStoreItem = curItemHolder.itemName;
        }
        
        var category = curItemHolder.keyWord;
        // Analytics category: "animal;mystery" becomes "animal". A "collection" keyword becomes
        // "collection_" plus the title, and inside a category row that row's selfCate is used
        // instead.
        if (category.Contains(";mystery")) { category = category.Replace(";mystery", string.Empty); }
        GameDDNA.curShopItemCategory = curItemHolder.keyWord.ToLower() == "collection" ?
            $"collection_{curItemHolder.title}" : (parentCategory == null ? category : parentCategory.selfCate);
        GameDDNA.curShopMissionType = curItemHolder.itemType == 0 ? "3D" : "2D";
        GameDDNA.curStoreLocation = "MapScene";
        GameDDNA.curCategory = GameDDNA.curShopItemCategory;

        // RV asks for a rewarded ad. IAP shows the no-internet popup when offline. Without a
        // subscription it stores the holder for the store and then offers RV or the store. With a
        // subscription it opens the item directly. Non opens it directly.
        switch (curLockType)
        {
            case TallenorLockType.RV:

                TryShowRv();

                break;
            case TallenorLockType.IAP:

                if (!m_Network.HasInternetConnection())
                {
                    TallenorMainController.ShowNoInternetPopup();
                }
                else if (!globalData.IsSubscriptionActive())
                {
                    globalData.storeHolder = curItemHolder;
                    globalData.selectStoreHolder = curItemHolder;
                    SelctRVOrStore();
                }
                else
                {
                    selectUiControl.GoPaintSceneByHolder(curItemHolder);
                }
                break;
            case TallenorLockType.Non:

                selectUiControl.GoPaintSceneByHolder(curItemHolder);
                break;
        }

    }

    /// <summary>
    /// Compares the current local time with recordStateModel.specialLockClickStore. At or after
    /// that time it shows RVOrStorePop; before it, it shows the FullVersion main store.
    /// </summary>
    void SelctRVOrStore()
    {
        System.DateTime nowD = System.DateTime.Now;

        specialClickStoreAppearDate = recordStateModel.specialLockClickStore;

        if (nowD.CompareTo(specialClickStoreAppearDate) >= 0)
        {
            TallenorMainController.ShowPopup<RVOrStorePop>("SelectRVOrStoreModel", IModalMaskType.NonMasked, TallenorAudioID.None);
        }
        else
        {
            TallenorMainController.Instance.ShowMainStorePopup(Vector3.zero, TallenorStoreID.FullVersion);
        }
    }
    System.DateTime specialClickStoreAppearDate = new DateTime();
    /// <summary>
    /// True for IAP items that are neither finished nor free-to-lock painted. Unlike IsUnlocked, it
    /// ignores god mode, subscription and temporary unlocks.
    /// </summary>
    bool isLocked
    {
        get
        {
            var isFree2LockPaint = paintStateModel.free2lockPaintedList.Contains(curItemHolder.itemName);
            return curItemHolder.lockType == TallenorLockType.IAP
                    && !paintStateModel.finishedItemList.Contains(curItemHolder.itemName)
                    && !isFree2LockPaint;
        }
    }
    [Inject]
    public UpdateRvStatusSignal refreshRvSignal { get; set; }

    [Inject]
    public TallenorStoreUpdateStateSignal updateStateSignal { get; set; }

    [Inject]
    public RequestRewardedAdsSignal requestRewardAdsSignal { get; set; }

    [Inject]
    public RewardedAdResultSignal rewardAdResultSignal { get; set; }

    void AddStateListener()
    {
        // Either signal makes this button recompute its lock state.
        refreshRvSignal.AddListener(UpdateLockStatus);
        updateStateSignal.AddListener(UpdateLockStatus);
    }

    void RmStateListener()
    {
        refreshRvSignal.RemoveListener(UpdateLockStatus);
        updateStateSignal.RemoveListener(UpdateLockStatus);
        // The result listener is added only in TryShowRv. It is removed here as well, in case no
        // result arrives before teardown.
        rewardAdResultSignal.RemoveListener(RewardResultEvent);
    }

    void SetLockUis()
    {
    }

    void InitLockStatus()
    {
        UpdateLockStatus();
    }

    /// <summary>
    /// An RV item becomes Non when unlocked. Otherwise it becomes IAP when no rewarded ad is ready,
    /// so the click takes the store path, and it stays RV when an ad is ready. An IAP item becomes
    /// Non only when unlocked. Other lock types are copied unchanged.
    /// </summary>
    void UpdateLockStatus()
    {
        if (curItemHolder == null)
        {
            return;
        }
        curLockType = curItemHolder.lockType;
        if (curLockType == TallenorLockType.RV)
        {
            if (IsUnlocked)
            {
                curLockType = TallenorLockType.Non;
            }
            else if (!TallenorMainController.AdsControl.RVReady)
            {
                curLockType = TallenorLockType.IAP;
            }
        }
        else if (curLockType == TallenorLockType.IAP)
        {
            curLockType = IsUnlocked ? TallenorLockType.Non : TallenorLockType.IAP;
        }
    }

    bool IsUnlocked
    {
        get
        {
            // Any one of these is enough: god flag, active subscription, temporary RV unlock, a
            // finished item or a free-to-lock painted item.
            if (recordStateModel.IsGod ||
                globalData.IsSubscriptionActive() ||
                globalData.IsRvTempUnlocked(curItemHolder.itemName))
            {
                return true;
            }

            var isFree2LockPaint = paintStateModel.free2lockPaintedList.Contains(curItemHolder.itemName);
            if (paintStateModel.finishedItemList.Contains(curItemHolder.itemName) || isFree2LockPaint)
            {
                return true;
            }
            return false;
        }
    }

    void TryShowRv()
    {
        // When no ad is ready, the click does nothing.
        if (!TallenorMainController.AdsControl.RVReady)
        {
            return;
        }   
        // 为了应对假关
        rewardAdResultSignal.AddListener(RewardResultEvent);
        // The request is keyed by itemName, and RewardResultEvent compares the result against that
        // key.
        GameElementData data = new GameElementData(GameElementType.State, curItemHolder.itemName);
        requestRewardAdsSignal.Dispatch(data);
    }

    void RewardResultEvent(bool result, GameElementData pData)
    {
        // require移除，否则观看再一次视频将不再回调 
        rewardAdResultSignal.RemoveListener(RewardResultEvent);
        // Only a successful result for this item's name unlocks it. The unlock is temporary, the
        // paint scene opens, and the refresh signal makes listening buttons recompute their lock
        // state.
        if (!result || pData.key != curItemHolder.itemName)
        {
            return;
        }
        globalData.AddRvTempUnlocked(curItemHolder.itemName);
        selectUiControl.GoPaintSceneByHolder(curItemHolder);
        refreshRvSignal.Dispatch();
    }
}
