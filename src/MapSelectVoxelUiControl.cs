/*
 * Drives the map selection screen. It fills two grids with item holders: the all-items grid gets
 * the 2D and 3D catalogue items, and the painted grid gets items that have a paint record plus
 * imported ones. It also switches between pages, builds the banner row and loads item icons in the
 * background. Start parks the two grids one screen width left and right. StartInitControl
 * refreshes the day counters before filling the holder lists and then picks the starting page, and
 * InitVoxelGrid builds the grid UIs and restores the category or collection state that
 * GoPaintSceneByHolder saved before leaving for a paint scene. Each frame, Update moves the banner
 * and, once isReady is set, polls the promotion window and starts at most one icon coroutine,
 * while processBtnList caps how many run at the same time.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using TabTale;
using ZenmeNia;
using Game;
using UnityEngine;
using UnityEngine.UI;
using strange.extensions.context.api;

public class MapSelectVoxelUiControl : GameView
{
    /// <summary>
    /// Besides signals, globalData carries the scroll positions and the open category or collection
    /// that GoPaintSceneByHolder writes and InitVoxelGrid reads back after the scene returns.
    /// </summary>
    [Inject] public GameGlobalData globalData { get; set; }
	[Inject] public VoxelPaintStateModel paintStateModel { get; set; }
	[Inject] public GameRecordStateModel recordStateModel { get; set; }

	#region VoxelUi

	[Header("所有Item列表")]
	public MapSelectVoxelGrid itemPixelGrid = null;
	public MapSelectVoxelGrid paintVoxelGrid = null;

	/// <summary>
	/// The grid of the current page, set only by SetPage; while it is null, GoPaintSceneByHolder
	/// records VoxelGridType.None as the grid type.
	/// </summary>
	public MapSelectVoxelGrid curUiGrid = null;
	private List<VoxelItemHolder> curVoxItemsList = null;
	private List<VoxelItemHolder> curPixItemsList = null;

	public Image bgImage0 = null;
	public Image bgImage1 = null;
	public Image bgImage2 = null;

    /// <summary>
    /// Tinted by SetUiStatusByPage: the set for the selected page gets showColor and the other two
    /// sets get hideColor.
    /// </summary>
    public Graphic[] selectPage2D;
	public Graphic[] selectPage3D;
	public Graphic[] selectPagePainted;
	public Text pageUiTitle = null;

	[Header("是否加载icon的边界")]
	public GameObject limitUi1;
	public GameObject limitUi2;
	public GameObject topLeftAnchor = null;
	public GameObject bottomRightAnchor = null;

	[Header("等级UI")]
	public GameObject levelUiPanel = null;
	public Text levelText = null;
	public RectTransform fontBarRectTrans = null;
	public RectTransform bgBarRectTrans = null;

	public bool isReady = false;
	public bool debugShowAllVoxel = false;

	/// <summary>
	/// Cached by getScreenSize, which recomputes it while x is below 1; the width drives grid
	/// offsets, page sliding and the level bar.
	/// </summary>
	private Vector2 screenSize = Vector2.zero;
	/// <summary>
	/// These two colours differ only in alpha, so the unselected background images become fully
	/// transparent instead of being deactivated.
	/// </summary>
	private Color enableColor = new Color32(255, 255, 255, 255);
	private Color disableColor = new Color32(255, 255, 255, 0);
	private readonly Color showColor = Color.white;
	private readonly Color hideColor = new Color32(0, 105, 166, 255);

	/// <summary>
	/// Start packs the world x and y of limitUi1 into x,y and those of limitUi2 into z,w.
	/// </summary>
	public Vector4 limitYVec = Vector4.zero;
	/// <summary>
	/// The Time.time at which CheckPromotionTime next checks, which limits that check to about once
	/// per second.
	/// </summary>
	private float proTimeCounter = 0f;

	public int denbugDay = 10000;

	#endregion

	#region BannerUi

	public GameObject bannerUiParent = null;
	public Transform bannerUiGrid = null;
	public Transform bannerPointParent = null;
	/// <summary>
	/// Maps each banner item's GameObject to its page-dot Image, and is rebuilt by every
	/// InitBannerUis call.
	/// </summary>
	private Dictionary<GameObject, Image> bannerPointDic = new Dictionary<GameObject, Image>();
	private Color32 bannerActiveColor = new Color32(17, 207, 255, 255);
	private Color32 bannerDeactiveColor = new Color32(204, 204, 204, 255);

	/// <summary>
	/// The transform the banner row tracks vertically; it is set to itemPixelGrid.bannerCellTrans,
	/// and while it is null UpdateBannerPoint leaves the banner in place.
	/// </summary>
	private Transform bannerFollowTrans = null;
	public Transform bannerLimitTrans = null;
	/// <summary>
	/// Added in local space after the banner has been moved onto its followed transform.
	/// </summary>
	public Vector3 bannerOffsetVec = Vector3.up * 298; 

	#endregion

	public Text timecountTitle = null;
	public bool isAdaptingUi = false;

    /// <summary>
    /// Starts at -1, so the first SetPage call goes ahead even for index 0; SetPage moves the view
    /// only for 0 (all items) and 2 (painted).
    /// </summary>
    private int curPage = -1;
	public int CurPage { get { return curPage; } }

	[Header("处理同时加载UI")]
    public int processCountSameTime = 3;
    public int frameCount = 2;
    public List<MapSelectVoxelButton> processBtnList = new List<MapSelectVoxelButton>();

	public float dragEndPosX = 0f;
    public readonly float gridScale = 562.5f;
    public readonly float content2DImageSize = 400f;

    /// <summary>
    /// AddRequestIconBtn refuses a button only once the list already holds more than this, so with
    /// 10 the list can reach 11 entries.
    /// </summary>
    public int maxRequestCount = 10;
    /// <summary>
    /// Exposed through fullGrid2dImages, which returns this same list instance, so callers can
    /// change it.
    /// </summary>
    private List<string> _fullGrid2dImages = new List<string> {
		"29_sheep", "46_Sabras", "116_summer_beach_girl", "153_red_leaf_tree", "157_mandala12",
		"159_Fujiyama", "180_cute_dog", "229_Ladybug_mask", "273_desert", "274_summer_mountain",
		"275_house", "287_pan_egg", "299_fashion_girl", "347_airship", "359_Fifa08",
		"361_Fifa10", "363_nightscene", "364_alpaca", "375_grassland", "385_surfinggirl",
		"391_lady_bighat", "403_dog_swimmingcircle", "408_tiger", "446_monster_greenface", "481_moonbear",
		"502_sleeping_lady", "573_beach_surfboard", "574_beach_girl", "575_Japan_Fuji", "586_ghost_halloween",
		"627_glamorous_girl", "650_selfiephoto_beach", "652_summer_beach", "655_sailing_yacht", "666_shopping_woman",
		"669_spaceman_planet", "672_short_hair_girl", "685_swimming_sloth", "702_space_planets"
	};

    /// <summary>
    /// A pool of inactive icon UI handles, with one queue per prefab name; SetUiHandleFree fills it
    /// and getFreeUiHandle drains it.
    /// </summary>
    private Dictionary<string, Queue<VoxBtnPartUiHandle>> uiHandleQueue = new Dictionary<string, Queue<VoxBtnPartUiHandle>>();

	/// <summary>
	/// Buttons waiting for or receiving an icon. Entries leave through RemoveBtnFormProcessList,
	/// through RemoveRequestIconBtn when they are not downloading, or through the pruning in
	/// SetPage.
	/// </summary>
	public List<MapSelectVoxelButton> downloadIconBtnList = new List<MapSelectVoxelButton>();

    public Transform uiHandleParent;

    /// <summary>
    /// Compares width over height with 0.625. For example, 1080x1920 gives 0.5625 (false) and
    /// 1536x2048 gives 0.75 (true).
    /// </summary>
    public bool isWidthScreen
    {
           get { return Screen.width / (float)Screen.height > 0.625f; }
    }

    protected override void  Start ()
    {
		base.Start ();

		globalData.importNewPixelSignal.AddListener (OnImportPixelEvent);
        // The size has to be known before the grids are offset, because both offsets are one
        // screen width.
        screenSize = getScreenSize;
        limitYVec = new Vector4(limitUi1.transform.position.x, limitUi1.transform.position.y, limitUi2.transform.position.x, limitUi2.transform.position.y);
        // With the grids at -width and +width, SetPage slides this transform to +width or -width,
        // which brings the chosen grid to x = 0.
        itemPixelGrid.transform.localPosition = new Vector3(-screenSize.x, 0, 0);
        paintVoxelGrid.transform.localPosition = new Vector3(screenSize.x, 0, 0);
		// Centres this transform vertically between the two corner anchors.
		transform.Set_Y ((bottomRightAnchor.transform.position.y + topLeftAnchor.transform.position.y) * 0.5f);

		itemPixelGrid.curGridType = VoxelGridType.AllPixel;
		paintVoxelGrid.curGridType = VoxelGridType.Painted;
    }

    public void StartInitControl()
    {
		// Records whether promotion images are hidden at start-up; CheckPromotionTime polls only
		// while this flag stays true.
		globalData.needCheckPromotionImages = hidePromotionItems;

		var pSameTime = UnbiasedTime.Instance.UtcNow ().AddSeconds (2) - UnbiasedTime.Instance.UtcNow ().TimeOfDay;

		Update2dInstallTime ();
		Init2DItemHolders ();

		Update3dInstallTime ();
		Init3DItemHolders ();

		// This runs after both holder lists are filled, because it scans
		// itemPixelGrid.childVoxelItems.
		CheckHasNewItems ();
        // Imported items go only into the painted grid.
        InitImportHolders();

        #region 初始化bannerUi

        InitBannerUis();

        #endregion

        // A saved AllPixel grid type reopens page 0 and any other value opens page 2; the level
        // panel is placed directly at the offset that SetPage later tweens to.
        var pStartType = recordStateModel.curGridType == VoxelGridType.AllPixel ? 0 : 2;
        levelUiPanel.transform.localPosition = pStartType == 2 ? Vector3.down * 200 : Vector3.down * 80;

        UpdateLevelText();
        // This only sets titles, colours and visibility. It neither changes curPage nor slides the
        // grids.
        SetUiStatusByPage(pStartType);
		bannerUiParent.SetActive (false);

        // Subscribed here rather than in AddListeners, but RemoveListeners detaches it together
        // with the other three signals.
        globalData.subscriptionStatusChangedSigal.AddListener(OnSubscriptionStatusChanged);
    }

    /// <summary>
    /// Only these two signals are attached here; importNewPixelSignal is attached in Start.
    /// </summary>
    protected override void AddListeners()
    {
		globalData.goToPaintSceneSignal.AddListener(GoPaintScene);
		globalData.specialOpenInBannerSignal.AddListener(IsSpecialOfferOpenDate);

        base.AddListeners();
    }

    protected override void RemoveListeners()
    {
		globalData.importNewPixelSignal.RemoveListener (OnImportPixelEvent);
        globalData.subscriptionStatusChangedSigal.RemoveListener(OnSubscriptionStatusChanged);

        globalData.goToPaintSceneSignal.RemoveListener(GoPaintScene);
		globalData.specialOpenInBannerSignal.RemoveListener(IsSpecialOfferOpenDate);

        base.RemoveListeners();
    }

    /// <summary>
    /// The width comes from the CanvasScaler's RectTransform. The height is replaced by the
    /// vertical distance between the two anchors in this transform's space; for example, anchors at
    /// local y 900 and -900 give 1800.
    /// </summary>
    public Vector2 getScreenSize
    {
        get
        {
            if (screenSize.x < 1)
            {
				// The canvas bounds component has to lay out the anchors first, otherwise the
				// measured height would come from unadjusted positions.
				if (!topLeftAnchor.GetComponentInParent<GameCanvasBounds> ().haveInit) {
					topLeftAnchor.GetComponentInParent<GameCanvasBounds> ().AdjustUi ();
				}
                screenSize = GetComponentInParent<CanvasScaler>().GetComponent<RectTransform>().GetSize();
                Vector3 screenPos = this.gameObject.transform.InverseTransformPoint(topLeftAnchor.transform.position);
                screenPos -= gameObject.transform.InverseTransformPoint(bottomRightAnchor.transform.position);
                screenSize.y = Mathf.Abs(screenPos.y);
            }
            return screenSize;
        }
    }

    /// <summary>
    /// On the first run it stores 0 for both counters and saves the start time. Later it takes
    /// whole days since that time, truncated, and moves the counter only forward, keeping the
    /// previous value in the "last" key. Example: a start 3.7 days ago with a stored 2 gives day
    /// key 3 and last key 2, while a stored 3 leaves both keys unchanged.
    /// </summary>
    private void Update3dInstallTime()
    {
        // app update
		if (!recordStateModel.HasKey(recordStateModel.appDayDataKey)) {
			recordStateModel.SetData(recordStateModel.appDayDataKey, 0);
			recordStateModel.SetData(recordStateModel.appLastDayDataKey, 0);
			recordStateModel.appDateTime = UnbiasedTime.Instance.Now();
		} else {
			TimeSpan pDiffTime= UnbiasedTime.Instance.Now () - recordStateModel.appDateTime;

			var pDifferDay = (int)pDiffTime.TotalDays;
			var pToday = recordStateModel.GetInt (recordStateModel.appDayDataKey);

			if (pToday < pDifferDay) {
				recordStateModel.SetData (recordStateModel.appDayDataKey, pDifferDay);
				recordStateModel.SetData (recordStateModel.appLastDayDataKey, pToday);
			}
		}
    }

	/// <summary>
	/// Follows the same counter rules as Update3dInstallTime, but on the 2D keys, and with the
	/// debug god mode enabled it uses the device clock DateTime.Now for both storing and measuring.
	/// </summary>
	private void Update2dInstallTime()
    {
		if (!recordStateModel.HasKey (recordStateModel.ui2dUpdateData)) {
			recordStateModel.SetData (recordStateModel.ui2dUpdateData, 0);
			recordStateModel.SetData (recordStateModel.ui2dLastData, 0);
			if (ZenmeNia.TallenorDebugSettingsData.Instance.IsGodModeEnabled) {
                recordStateModel.app2dDataTime = DateTime.Now;
            } else {
                recordStateModel.app2dDataTime = UnbiasedTime.Instance.Now();
            }
		} else {
			TimeSpan pDiffTime;
			if (ZenmeNia.TallenorDebugSettingsData.Instance.IsGodModeEnabled) {
                pDiffTime = DateTime.Now - recordStateModel.app2dDataTime;
            } else {
                pDiffTime = UnbiasedTime.Instance.Now() - recordStateModel.app2dDataTime;
            }

			var pDifferDay = (int)pDiffTime.TotalDays;
			var pToday = recordStateModel.GetInt (recordStateModel.ui2dUpdateData);

			if (pToday < pDifferDay) {
				recordStateModel.SetData (recordStateModel.ui2dUpdateData, pDifferDay);
				recordStateModel.SetData (recordStateModel.ui2dLastData, pToday);
			}
		}
	}

    #region Subscription

	/// <summary>
	/// The store and special-offer banners depend on the subscription state, so the banner row is
	/// rebuilt and the grid cell is followed again.
	/// </summary>
	private void OnSubscriptionStatusChanged(bool pActive)
    {
        Debug.LogError("sig");
		InitBannerUis ();
        bannerFollowTrans = itemPixelGrid.bannerCellTrans;
    }

	/// <summary>
	/// Rebuilds the banners, then opens the special-offer popup only on page 0 when there is no
	/// subscription, the offer can open and it is not already running.
	/// </summary>
	private void IsSpecialOfferOpenDate()
    {
        InitBannerUis();

        if (!globalData.IsSubscriptionActive() && globalData.specialOfferCanOpen && !globalData.inSpecialOffer && curPage == 0)
        {
            TallenorMainController.ShowPopup<GameStoreSpecialOfferPop>("SpecialOffer", IModalMaskType.NonMasked, Game.TallenorAudioID.None);
        }
    }

    /// <summary>
    /// Rebuilds the all-items grid from scratch and drops both download lists so no removed button
    /// keeps a slot. The painted grid is not cleared; the Contains checks in the holder init
    /// methods stop it from getting duplicates.
    /// </summary>
    private void UpdateUiItems()
    {
		InitBannerUis ();

		processBtnList = new List<MapSelectVoxelButton>();
        downloadIconBtnList = new List<MapSelectVoxelButton>();
        itemPixelGrid.RemoveAllItems();
		Update2dInstallTime ();
		Init2DItemHolders ();
		Update3dInstallTime ();
		Init3DItemHolders ();
		itemPixelGrid.CreateChildVoxelUis ();
		itemPixelGrid.UpdateUiLayout(true);
		itemPixelGrid.CheckChildItemIcons();

        bannerFollowTrans = itemPixelGrid.bannerCellTrans;
    }

    #endregion

    #region Promotion

	/// <summary>
	/// Update calls this about once per second while the start-up flag holds. When the promotion
	/// time has passed or a subscription has become active, it rebuilds the items so the promotion
	/// images appear, then stops polling.
	/// </summary>
	private void CheckPromotionTime()
    {
		if (!globalData.needCheckPromotionImages) return;

        if (proTimeCounter < Time.time)
        {
            var pRecordTime = recordStateModel.promotionImagesTime;
            // Uses local DateTime.Now, as hidePromotionItems does; for example, a recorded time 30
            // seconds ahead keeps the images hidden.
            var pTimeSpan = pRecordTime - DateTime.Now;
            var pNeedContinue = pTimeSpan.TotalSeconds > 0 && !globalData.IsSubscriptionActive();

            proTimeCounter = Time.time + 1;

            if (!pNeedContinue)
            {
				UpdateUiItems ();
				globalData.needCheckPromotionImages = false;
            }
        }
    }

	/// <summary>
	/// If any non-collection item is already new, nothing changes. Otherwise every non-collection
	/// item whose version equals 8 is marked new unless it was ever painted.
	/// </summary>
	private void CheckHasNewItems()
	{
		var pNewList = itemPixelGrid.childVoxelItems.Where (f => f.isNew && !f.keyWord.Contains("collection")).ToList ();
		if (pNewList.Count > 0)
			return;
		
		foreach (var item in itemPixelGrid.childVoxelItems) {
			if (item.version != 8) 
				continue;

			if (item.keyWord.Contains ("collection"))
				continue;
			
			item.isNew = !paintStateModel.paintedEverList.Contains (item.itemName);
		}
	}

	/// <summary>
	/// True while the recorded promotion time is still ahead of the local clock and no subscription
	/// is active.
	/// </summary>
	private bool hidePromotionItems {
		get {
			var pRecordTime = recordStateModel.promotionImagesTime;
			var pTimeSpan = pRecordTime - DateTime.Now;
			return pTimeSpan.TotalSeconds > 0 && !globalData.IsSubscriptionActive();
		}
    }

    #endregion

    #region Item BtnHolder

	/// <summary>
	/// Items whose dateTime lies after the current UTC time are skipped entirely. The others lose
	/// isNew, and rewarded-unlock items become unlocked. Example: an item dated 10 hours ago has
	/// TotalDays 0.42 and is new unless painted, while one dated 30 hours ago (1.25 days) goes to
	/// the promotion branch.
	/// </summary>
	private void Init2DItemHolders()
	{
		curPixItemsList = VoxelAssetControl.Instance.pixelItemsList;

        var pToday = recordStateModel.GetInt(recordStateModel.ui2dUpdateData);
        var pYesterday = recordStateModel.GetInt(recordStateModel.ui2dLastData);
        var pNow = DateTime.UtcNow;

        for (int pIndex = 0; pIndex < curPixItemsList.Count; pIndex++) {
			var pNewHolder = curPixItemsList [pIndex];
			var pTimeSpan = pNow - DateTime.Parse (pNewHolder.dateTime);

			if (pTimeSpan.TotalSeconds < 0) {
                continue;
			} else {
				pNewHolder.isNew = false;
			}

            // Unlocking is written into the shared holder, so it persists for any other reader of
            // the asset list.
            if (pNewHolder.lockType != TallenorLockType.Non && paintStateModel.rvUnlockList.Contains(pNewHolder.itemName))
                pNewHolder.lockType = TallenorLockType.Non;

			if (pTimeSpan.TotalSeconds >= 0 && pTimeSpan.TotalDays < 1) {
				pNewHolder.isNew = !paintStateModel.paintedEverList.Contains (pNewHolder.itemName);
			} else {
				// 判断是否是推广图片
				var pIsPromotionImg = globalData.isPromotion200Image (pNewHolder);
				var pNeedHide = hidePromotionItems;

				// 默认没有显示推广图
				if (pNeedHide && pIsPromotionImg)
					continue;

				// 试玩第二天消去icon new
				if (!pNeedHide && pIsPromotionImg) {
					pNewHolder.isNew = !paintStateModel.paintedEverList.Contains (pNewHolder.itemName);
				}
            }

			// Every kept item joins the all-items grid. Those with an operation file also join the
			// painted grid with tempOrder taken from operationTimeDic, or 100 when there is no
			// entry, and InitVoxelGrid sorts that grid largest tempOrder first.
			pNewHolder.hasPaintRecord = paintStateModel.haveOperationFileList.Contains (pNewHolder.itemName);
			itemPixelGrid.childVoxelItems.Add(pNewHolder);

			if (pNewHolder.hasPaintRecord)
			{
				var pTempO = 100;
				if (paintStateModel.operationTimeDic.ContainsKey(pNewHolder.itemName))
					pTempO = paintStateModel.operationTimeDic[pNewHolder.itemName];
				pNewHolder.tempOrder = pTempO;

				// Needed because UpdateUiItems runs these init methods again without clearing the
				// painted grid.
				if (!paintVoxelGrid.childVoxelItems.Contains (pNewHolder))
					paintVoxelGrid.childVoxelItems.Add (pNewHolder);
			}
		}
	}

	/// <summary>
	/// Applies the same date, unlock, new-flag and promotion rules as Init2DItemHolders to the
	/// voxel list, and adds those holders to the same all-items grid.
	/// </summary>
	private void Init3DItemHolders()
	{
		curVoxItemsList = VoxelAssetControl.Instance.voxelItemsList;

        var pToday = recordStateModel.GetInt(recordStateModel.appDayDataKey);
        var pYesterday = recordStateModel.GetInt(recordStateModel.appLastDayDataKey);
        var pNow = DateTime.UtcNow;

        for (int pIndex = 0; pIndex < curVoxItemsList.Count; pIndex++)
		{
			var pNewHolder = curVoxItemsList[pIndex];
			var pTimeSpan = pNow - DateTime.Parse (pNewHolder.dateTime);

			if (pTimeSpan.TotalSeconds < 0) {
				continue;
			} else {
				pNewHolder.isNew = false;
			}

			if (pNewHolder.lockType != TallenorLockType.Non && paintStateModel.rvUnlockList.Contains(pNewHolder.itemName))
				pNewHolder.lockType = TallenorLockType.Non;

			if (pTimeSpan.TotalSeconds >= 0 && pTimeSpan.TotalDays < 1) {
				pNewHolder.isNew = !paintStateModel.paintedEverList.Contains (pNewHolder.itemName);
			} else {
				// 判断是否是推广图片
				var pIsPromotionImg = globalData.isPromotion200Image (pNewHolder);
				var pNeedHide= hidePromotionItems;

				// 默认没有显示推广图
				if (pNeedHide && pIsPromotionImg)
					continue;
					
				// 试玩第二天消去icon new
				if (!pNeedHide && pIsPromotionImg) {
					pNewHolder.isNew = !paintStateModel.paintedEverList.Contains (pNewHolder.itemName);
				}
			}

			pNewHolder.hasPaintRecord = paintStateModel.haveOperationFileList.Contains (pNewHolder.itemName);
            itemPixelGrid.childVoxelItems.Add(pNewHolder);

            if (pNewHolder.hasPaintRecord)
            {
				var pTempO = 100;
				if (paintStateModel.operationTimeDic.ContainsKey(pNewHolder.itemName))
					pTempO = paintStateModel.operationTimeDic[pNewHolder.itemName];
				pNewHolder.tempOrder = pTempO;

				if(!paintVoxelGrid.childVoxelItems.Contains(pNewHolder))
					paintVoxelGrid.childVoxelItems.Add(pNewHolder);
            }
        }
    }

    #endregion

    #region Import

    /// <summary>
    /// Every import joins the painted grid whether or not it has a record; tempOrder is only set
    /// when a record exists.
    /// </summary>
    private void InitImportHolders()
    {
		for (int pIndex = 0; pIndex < globalData.importItemList.Count; pIndex++) {
            var pCurHolder = globalData.importItemList [pIndex];
			pCurHolder.hasPaintRecord = paintStateModel.haveOperationFileList.Contains (pCurHolder.itemName);

			if (pCurHolder.hasPaintRecord)
			{
				var pTempO = 100;
				if (paintStateModel.operationTimeDic.ContainsKey(pCurHolder.itemName))
					pTempO = paintStateModel.operationTimeDic[pCurHolder.itemName];
				pCurHolder.tempOrder = pTempO;
			}

			paintVoxelGrid.childVoxelItems.Add (pCurHolder);
		}
    }

	/// <summary>
	/// A freshly imported pixel image opens straight into its paint scene.
	/// </summary>
	private void OnImportPixelEvent(VoxelItemHolder pNewHolder)
    {
        GoPaintSceneByHolder(pNewHolder);
    }

	#endregion

    /// <summary>
    /// Saves the grid type, both grid scroll positions, each category's horizontal offset and the
    /// open category or collection into globalData for InitVoxelGrid, then enters a scene chosen by
    /// itemType.
    /// </summary>
    public void GoPaintSceneByHolder(VoxelItemHolder pNewHolder)
    {
		recordStateModel.curGridType = curUiGrid == null ? VoxelGridType.None : curUiGrid.curGridType;
		globalData.pixelPosY = itemPixelGrid.transform.localPosition.y;
		globalData.paintedPosY = paintVoxelGrid.transform.localPosition.y;

        globalData.curVoxelItem = pNewHolder;

        // A new dictionary is built on each call; because Dictionary.Add throws on a repeated key,
        // two categories with the same selfCate would make this throw.
        globalData.pixelCatePosDic = new Dictionary<string, float>();

        for(int pIndex = 0; pIndex < itemPixelGrid.childVoxelCates.Count; pIndex++)
		{
			var pCurGrid = itemPixelGrid.childVoxelCates [pIndex];
			globalData.pixelCatePosDic.Add (pCurGrid.selfCate, pCurGrid.contentGrid.transform.localPosition.x);
        }

        if (categoryAllPopup.curCategory != null)
        {
            globalData.curCate = categoryAllPopup.curCategory.selfCate;
            globalData.allPagePosY = categoryAllPopup.cateGrideGroup.transform.localPosition.y;
        }
		else
        {
            globalData.curCate = string.Empty;
        }

        if (collectionPopup.curVoxelBtn != null)
        {
            globalData.curCollection = collectionPopup.curVoxelBtn.curItemHolder.title;
            globalData.collectionPosY = collectionPopup.uiContentParent.transform.localPosition.y;
        }
        else
        {
            globalData.curCollection = string.Empty;
        }

        var pSceneId = Game.TallenorSceneID.Painting;
        // Type 0 opens Painting and type 1 opens Vox, or Storebook in debug store mode; any other
        // value keeps the Painting default.
        switch (pNewHolder.itemType)
        {
            case 0:
                pSceneId = Game.TallenorSceneID.Painting;
                break;
            case 1:
                pSceneId = TallenorDebugSettingsData.Instance.IsDebugStoreMode ? Game.TallenorSceneID.Storebook : Game.TallenorSceneID.Vox;
                break;
        }
        TallenorMainController.EnterScene(pSceneId);
    }

	private void GoPaintScene()
    {
        // The holder comes from the store selection kept in globalData.
        var pNewHolder = globalData.selectStoreHolder;
        GoPaintSceneByHolder(pNewHolder);
    }

    #region Icon uis

    /// <summary>
    /// Progress within the level is the finished count minus the previous level's maximum, divided
    /// by levelUpNeedCount. Example: level 3, a previous maximum of 20, 26 finished and 10 needed
    /// give 0.6; with a width of 1000 the split point is 600, the bar parent moves to 100, the
    /// front bar gets 610 and the back bar 410, so the two overlap by 20.
    /// </summary>
    public void UpdateLevelText()
    {
        var pCurL = paintStateModel.curPaintLevel;
		var pNewCount = paintStateModel.finishedItemList.Count;
		var pMaxCount = paintStateModel.getMaxCountByLevel (pCurL);
		var pPreCount = pCurL > 1 ? paintStateModel.getMaxCountByLevel (pCurL - 1) : 0;

		// The clamp keeps progress at 0 when the finished count is below the previous level's
		// maximum.
		var pCount = Mathf.Clamp (pNewCount - pPreCount, 0, int.MaxValue);
		var pPercent = pCount / (float)paintStateModel.levelUpNeedCount (pCurL);

		var pMovePos = screenSize.x * pPercent;

		fontBarRectTrans.transform.parent.SetLocal_X (pMovePos - screenSize.x * 0.5f);
		fontBarRectTrans.GetComponent<Image> ().color = paintStateModel.levelFontColor (pCurL);
		bgBarRectTrans.GetComponent<Image> ().color = paintStateModel.levelBgColor (pCurL); 

		fontBarRectTrans.SetWidth (pMovePos + 10);
		bgBarRectTrans.SetWidth (screenSize.x - pMovePos + 10);

		levelText.text = string.Format("LV.{0} - {1}/{2}",pCurL, pNewCount, pMaxCount);
    }

	/// <summary>
	/// Deletes the item's paint record and its finished-collection entry, then refreshes flags, the
	/// level bar, the layouts and the icons in both grids and both popups.
	/// </summary>
	public void RemoveOperationRecord(GameObject pUiBtn, VoxelItemHolder pHolder)
    {
		paintStateModel.RemoveOperationFile(pHolder.itemName);
		paintStateModel.RemoveFinishedCollection(pHolder.title);

		// An imported item is dropped from the painted grid and from globalData, and that grid's
		// child UIs are rebuilt.
		if (pHolder.isImport) {
			paintVoxelGrid.childVoxelBtns.Remove (pUiBtn.GetComponent<MapSelectVoxelButton> ());
			paintVoxelGrid.childVoxelItems.Remove (pHolder);
			globalData.RemoveImportPixel (pHolder);
			paintVoxelGrid.RemoveChildUis ();
			paintVoxelGrid.CreateChildVoxelUis ();
		}

		// Recomputes every collection's finished flag across all categories whose name contains
		// "collection", since removing a record can un-finish one.
		if (pHolder.keyWord.Contains ("collection")) {

			var collectionGridList = itemPixelGrid.childVoxelCates.Where (f => f.selfCate.Contains ("collection")).ToList ();
			foreach (var pCategory in collectionGridList) {
				foreach (var pChild in pCategory.childVoxelItems) {
					// A collection counts as finished only if every member is in finishedItemList;
					// an empty member list stays finished.
					var pIsFinished = true;
					foreach (var pVoxelHolder in pChild.collectionHolders) {
						if (!paintStateModel.finishedItemList.Contains (pVoxelHolder.itemName)) {
							pIsFinished = false;
							break;
						}
					}
					pChild.collectionFinished = pIsFinished;
					itemPixelGrid.ForceUpdateChildIcon (pChild);
				}
			}
		}

		pHolder.hasPaintRecord = paintStateModel.haveOperationFileList.Contains (pHolder.itemName);
        UpdateLevelText();
		itemPixelGrid.UpdateUiLayout(false);
		paintVoxelGrid.UpdateUiLayout(false);

		// 2d
		itemPixelGrid.ForceUpdateChildIcon (pHolder);
		paintVoxelGrid.ForceUpdateChildIcon (pHolder);

		// cate
		categoryAllPopup.ForceUpdateChildIcon(pHolder);
		collectionPopup.ForceUpdateChildIcon(pHolder);
	}

	/// <summary>
	/// Sorts the painted grid by tempOrder, largest first, builds both grids, and then restores the
	/// category and collection that GoPaintSceneByHolder saved.
	/// </summary>
	public void InitVoxelGrid()
    {
		paintVoxelGrid.childVoxelItems = paintVoxelGrid.childVoxelItems.OrderByDescending (f => f.tempOrder).ToList();
		paintVoxelGrid.CreateChildVoxelUis ();
		paintVoxelGrid.UpdateUiLayout(true);

        itemPixelGrid.CreateChildVoxelUis();
        itemPixelGrid.UpdateUiLayout(true);

        MapSelectVoxelCategory pCollectionCate = null;
        var pCurGrid = globalData.curCateGrid;
		foreach (var pCategory in itemPixelGrid.childVoxelCates)
		{
			// The saved category is reopened only when the saved grid was AllPixel, together with
			// its vertical scroll position.
			if (pCategory.selfCate == globalData.curCate && pCurGrid == VoxelGridType.AllPixel)
			{
				pCategory.ClickAllBtn();
				categoryAllPopup.cateGrideGroup.transform.SetLocal_Y(globalData.allPagePosY);
				categoryAllPopup.scrollRectHelper.OnScrollEvent(Vector2.zero);
			}

			// This match uses the exact name "collection", unlike the Contains tests elsewhere.
			if (!string.IsNullOrEmpty(globalData.curCollection) && pCategory.selfCate == "collection")
            {
                pCollectionCate = pCategory;
            }
        }

		if (pCollectionCate != null)
        {
			foreach (var pVoxelBtn in pCollectionCate.childVoxelBtns)
			{
				// Reopens the first collection button whose title matches the saved one, then
				// restores its scroll position.
				if (pVoxelBtn.curItemHolder.title == globalData.curCollection)
				{
					collectionPopup.colletionCateParent.transform.SetLocal_X(0);
                    ShowCollectionUis(pVoxelBtn);
                    collectionPopup.uiContentParent.transform.SetLocal_Y(globalData.collectionPosY);
					collectionPopup.scrollRectHelper.OnScrollEvent(Vector2.zero);
					break;
                }
            }
        }

        categoryAllPopup.cateGridType = pCurGrid;
    }

	/// <summary>
	/// Clears the old banners and dots, then builds three fixed banners plus conditional ones. A
	/// store banner is added when there is no subscription and no offer, a promotion banner while
	/// promotion images are hidden, and an offer banner when there is no subscription but the offer
	/// can open. The store and offer banners share order 3 and never appear together.
	/// </summary>
	private void InitBannerUis()
	{
		bannerUiGrid.RemoveAllChildren ();
		bannerPointParent.RemoveAllChildren ();
		bannerPointDic = new Dictionary<GameObject, Image> ();

		BannerItemData pNewItem;
		MapBannerItem pNewBannerItem;
		GameObject pNewPoint;

		List<BannerItemData> pItemList = new List<BannerItemData> ();

        pNewItem = new BannerItemData ();
        pNewItem.id = "map_banner_1";
        pNewItem.actionType = BannerClickType.OpenCategory;
        pNewItem.openCate = "Garfield";
        pNewItem.order = 2;
        pNewItem.icon = "map_banner_1_bg";
        pNewItem.titleColor = new Color32(146, 34, 124, 255);
        pNewItem.topBgColor = new Color32(251, 193, 240, 255);
        pNewItem.titleSize = 80;
		pItemList.Add (pNewItem);

        pNewItem = new BannerItemData ();
        pNewItem.id = "map_banner_3";
        pNewItem.actionType = BannerClickType.OpenCategory;
        pNewItem.openCate = "3d";
        pNewItem.order = 4;
        pNewItem.icon = "map_banner_3_bg";
        pNewItem.topBgColor = new Color32(126, 91, 255, 255);
        pItemList.Add (pNewItem);

        pNewItem = new BannerItemData ();
        pNewItem.id = "map_banner_6";
        pNewItem.actionType = BannerClickType.OpenCategory;
        pNewItem.openCate = "Ladybug";
        pNewItem.order = 1;
        pNewItem.icon = "map_banner_6_bg";
        pNewItem.topBgColor = new Color32(85, 201, 255, 255);
        pItemList.Add (pNewItem);

		if (!globalData.IsSubscriptionActive () && !globalData.specialOfferCanOpen)
        {
            pNewItem = new BannerItemData ();
            pNewItem.id = "map_banner_4";
            pNewItem.actionType = BannerClickType.OpenStore;
            pNewItem.order = 3;
            pNewItem.icon = "map_banner_4_bg";
            pNewItem.titleColor = Color.black;
            pNewItem.topBgColor = new Color32(255, 201, 84, 255);
            pNewItem.titleSize = 70;
            pItemList.Add (pNewItem);
        }

		if (hidePromotionItems)
        {
            pNewItem = new BannerItemData ();
            pNewItem.id = "map_banner_5";
            pNewItem.actionType = BannerClickType.OpenPromotionImages;
            pNewItem.order = 5;
            pNewItem.icon = "map_banner_5_bg";
            pNewItem.topBgColor = new Color32(201, 72, 255, 255);
            pItemList.Add (pNewItem);
        }

		if (!globalData.IsSubscriptionActive () && globalData.specialOfferCanOpen)
        {
            pNewItem = new BannerItemData ();
            pNewItem.id = "map_banner_7";
            pNewItem.actionType = BannerClickType.OpenSpecialOffer;
            pNewItem.order = 3;
            pNewItem.icon = "map_banner_7_bg";
            pNewItem.titleColor = new Color32(237, 239, 185, 255);
            pNewItem.topBgColor = new Color32(255, 0, 92, 255);
            pNewItem.titleSize = 70;
            pItemList.Add (pNewItem);
        }


        // Sorted by ascending order. For example, with no subscription, no offer and no promotion
        // the result is banner 6 (1), 1 (2), 4 (3), 3 (4).
        pItemList = pItemList.OrderBy(f => f.order).ToList();
        for (int pIndex = 0; pIndex < pItemList.Count; pIndex++)
        {
			pNewBannerItem = MapBannerItem.CreateItem (pItemList [pIndex],bannerUiGrid);
			pNewPoint = TallenorLoad.Instantiate ("MapBannerPoint",bannerPointParent);
            pNewBannerItem.selectVoxelUiControl = this;
			// Each banner gets its own dot, keyed by the banner GameObject so UpdateBannerPoint
			// can tint it.
			bannerPointDic.Add (pNewBannerItem.gameObject, pNewPoint.GetComponentInChildren<Image> ());
        }

		// The endless scroll is laid out only after all children exist.
		bannerUiGrid.GetComponent<UIScrollRectEndless> ().CheckChildUiLayout ();

		UpdateBannerPoint ();
	}

	/// <summary>
	/// A dot is active when its banner lies within 200 units horizontally of the banner parent's
	/// origin.
	/// </summary>
	public void UpdateBannerPoint()
	{
		foreach (var pBannerItem in bannerPointDic.Keys) {
			var pPos = bannerUiParent.transform.InverseTransformPoint (pBannerItem.transform.position).x; 
			bannerPointDic [pBannerItem].color = Mathf.Abs(pPos) < 200 ? bannerActiveColor : bannerDeactiveColor;
		}

		if (bannerFollowTrans != null) {
			// The row follows the grid cell while that cell is below the limit, otherwise it uses
			// the limit, so the banner never rises above bannerLimitTrans.
			var pTrans = bannerFollowTrans.position.y < bannerLimitTrans.position.y ? bannerFollowTrans : bannerLimitTrans;
			bannerUiParent.transform.position = pTrans.position;
			bannerUiParent.transform.localPosition = bannerUiParent.transform.localPosition + bannerOffsetVec;
		}
	}

	/// <summary>
	/// Opens the first category whose name equals openCate; an empty openCate or no matching
	/// category does nothing.
	/// </summary>
	public void BannerItemOpenCate(BannerItemData pItem)
	{
		if (string.IsNullOrEmpty (pItem.openCate))
			return;
		
		foreach (var pGrid in itemPixelGrid.childVoxelCates) {
			if (pGrid.selfCate == pItem.openCate) {
				pGrid.ClickAllBtn ();
				break;
			}
		}
	}

    public void SetPage(int pIndex = 0)
    {
        // Selecting the page that is already current does nothing, so none of the resets below run
        // again.
        if (curPage == pIndex)
            return;
        curPage = pIndex;

        // Removes queued buttons that are not downloading, so icons of the page being left are not
        // fetched. Decrementing the index after RemoveAt keeps the next entry from being skipped.
        for (int pIndex2 = 0; pIndex2 < downloadIconBtnList.Count; pIndex2++)
		{
            if (!downloadIconBtnList[pIndex2].isDownloading)
            {
                downloadIconBtnList.RemoveAt(pIndex2);
                pIndex2--;
            }
        }

		itemPixelGrid.gameObject.SetActive (pIndex == 0);
		paintVoxelGrid.gameObject.SetActive (pIndex == 2);

        // While either popup is open, the all-items grid stays hidden even on page 0.
        if (categoryAllPopup.popupShowed || collectionPopup.popupShowed)
        {
			itemPixelGrid.gameObject.SetActive(false);
        }

        switch(pIndex)
        {
            case 0:
                if (isReady)
                    Game.GameDDNA.DeltaDNA_UiInteraction("MapScene", "2dSelectionTab");
				dragEndPosX = screenSize.x;
				transform.SetLocal_X (dragEndPosX);
				curUiGrid = itemPixelGrid;
				recordStateModel.curGridType = VoxelGridType.AllPixel;
                LeanTween.moveLocalY(levelUiPanel, -80f, 0.2f);
				itemPixelGrid.CheckChildItemIcons ();

				bannerFollowTrans = itemPixelGrid.bannerCellTrans;
                UpdateBannerPoint();
                break;
            case 2:
                if (isReady)
                    Game.GameDDNA.DeltaDNA_UiInteraction("MapScene", "previousSelectionTab");
				dragEndPosX = -screenSize.x;
				transform.SetLocal_X (dragEndPosX);
				curUiGrid = paintVoxelGrid;
				recordStateModel.curGridType = VoxelGridType.Painted;
                LeanTween.moveLocalY(levelUiPanel, -200f, 0.2f);
                paintVoxelGrid.CheckChildItemIcons();
                break;
        }

        categoryAllPopup.SetStatusByGrid(curUiGrid.curGridType);
        collectionPopup.SetStatusByGrid(curUiGrid.curGridType);

        SetUiStatusByPage(pIndex);
        isAdaptingUi = true;

        // Every page switch unloads unused assets and forces a garbage collection.
        Resources.UnloadUnusedAssets();
        GC.Collect();
    }

    private void SetUiStatusByPage(int pIndex)
    {
        // Page 2 gets the localised art title, page 0 gets "2D" and any other index gets "3D".
        pageUiTitle.text = pIndex == 2 ? GameLocalization.Get("txt_tab_art") : pIndex == 0 ? "2D" : "3D";
        levelUiPanel.SetActive(pIndex == 2);
		pageUiTitle.transform.parent.gameObject.SetActive (pIndex == 2);

		// This reads curPage rather than pIndex; when called from StartInitControl, curPage is
		// still -1.
		bannerUiParent.SetActive (curPage != 2);

        bgImage0.color = pIndex == 0 ? enableColor : disableColor;
        bgImage1.color = pIndex == 1 ? enableColor : disableColor;
        bgImage2.color = pIndex == 2 ? enableColor : disableColor;

        var pShowColor = pIndex == 0 ? showColor : hideColor;
		for (int pIndex2 = 0; pIndex2 < selectPage2D.Length; pIndex2++) {
			selectPage2D [pIndex2].color = pShowColor;
		}

        pShowColor = pIndex == 1 ? showColor : hideColor;
		for (int pIndex2 = 0; pIndex2 < selectPage3D.Length; pIndex2++) {
			selectPage3D[pIndex2].color = pShowColor;
		}

        pShowColor = pIndex == 2 ? showColor : hideColor;
		for (int pIndex2 = 0; pIndex2 < selectPagePainted.Length; pIndex2++)
		{
			selectPagePainted [pIndex2].color = pShowColor;
		}
    }

    /// <summary>
    /// True while this transform is more than 1 unit from the drag target, which means the page
    /// slide has not settled.
    /// </summary>
    public bool uiIsClipping
    {
        get { return Mathf.Abs(transform.localPosition.x - dragEndPosX) > 1f; }
    }

    #endregion

    #region Cate All Popup

    [Header("展示分类UI")]
    public MapCategoryAllPopup categoryAllPopup = null;

    public void ShowCateAllUis(MapSelectVoxelCategory pCategory)
    {
		categoryAllPopup.InitPopupUis (pCategory);
        categoryAllPopup.ShowPopup();
    }

    public void HideCateAllUis()
    {
        // Clearing the saved category stops InitVoxelGrid from reopening it after a later return.
        globalData.curCateGrid = VoxelGridType.None;
        globalData.curCate = string.Empty;
        categoryAllPopup.HidePopup();
    }

    #endregion  

	#region Collection Popup

	[Header("展示Collection分类")]
	public MapCollectionPopup collectionPopup = null;

	public void ShowCollectionUis(MapSelectVoxelButton pVoxelBtn)
    {
        collectionPopup.InitPopupUis(pVoxelBtn);
        collectionPopup.ShowPopup();
    }

    public void HideCollectionUis()
    {
        collectionPopup.HidePopup();
    }

    #endregion  


    public List<string> fullGrid2dImages
    {
		get { return this._fullGrid2dImages; }
    }

    private void Update()
    {
		// The banner is repositioned every frame, even before isReady, because it follows a
		// scrolling grid cell.
		UpdateBannerPoint ();

        if (!isReady)
            return;

        CheckPromotionTime();

		ProcessDownloadAssetsByWWW();
	}

    #region Icon download

    public void AddRequestIconBtn(MapSelectVoxelButton pAddBtn)
    {
		if (downloadIconBtnList.Count > maxRequestCount || downloadIconBtnList.Contains (pAddBtn)) {
			return;
		}
		downloadIconBtnList.Add(pAddBtn);
    }

    /// <summary>
    /// A button that is downloading stays listed until its coroutine finishes and removes it.
    /// </summary>
    public void RemoveRequestIconBtn(MapSelectVoxelButton pAddBtn)
    {
		if (downloadIconBtnList.Contains (pAddBtn) && !pAddBtn.isDownloading) {
			downloadIconBtnList.Remove(pAddBtn);
		}
    }

    private int curFrame = 0;
    private bool needCleanAssets = false;
    /// <summary>
    /// Works in batches. On a zero frame count it starts up to processCountSameTime loads and
    /// advances the counter; when the counter reaches frameCount it drops that batch, and any other
    /// count resets it to 0. With frameCount 2 the cycle is: start batch (1), drop batch (2), reset
    /// (3), next batch.
    /// </summary>
    private void ProcessDownloadAssetsByResource()
    {
        if (downloadIconBtnList.Count < 1)
        {
            if (needCleanAssets)
            {
                Resources.UnloadUnusedAssets();
                needCleanAssets = false;
            }
            return;
        }
            

        if (curFrame == 0)
        {
            processBtnList = new List<MapSelectVoxelButton>();
			for (int pIndex = 0; pIndex < processCountSameTime; pIndex++)
			{
                if (downloadIconBtnList.Count <= pIndex)
                    break;
                processBtnList.Add(downloadIconBtnList[pIndex]);
                StartDownloadIcon(downloadIconBtnList[pIndex]);
            }
            curFrame++;
        }
        else
        {
            curFrame++;
            if (curFrame == frameCount)
            {
				for (int pIndex = 0; pIndex < processBtnList.Count; pIndex++) {
					if (downloadIconBtnList.Contains (processBtnList [pIndex])) {
						downloadIconBtnList.Remove (processBtnList [pIndex]);
					}
				}
                needCleanAssets = true;
            }
            else
            {
                curFrame = 0;
            }
        }
    }

    /// <summary>
    /// Starts at most one new icon coroutine per frame, skipping buttons already in processBtnList,
    /// and unloads unused assets once nothing is in progress.
    /// </summary>
    private void ProcessDownloadAssetsByWWW()
    {
        if (processBtnList.Count >= processCountSameTime)
        {
            return;
        }

        if (processBtnList.Count < 1 && needCleanAssets)
        {
            Resources.UnloadUnusedAssets();
            needCleanAssets = false;
        }

        for (int pIndex = 0; pIndex < downloadIconBtnList.Count; pIndex++)
        {
            if (processBtnList.Contains(downloadIconBtnList[pIndex]))
                continue;

            processBtnList.Add(downloadIconBtnList[pIndex]);
            StartCoroutine(StartDownloadIconWWW(downloadIconBtnList[pIndex]));
            needCleanAssets = true;
            break;
        }
    }

	/// <summary>
	/// Works synchronously in this order: keep an existing texture, use a colourless collection
	/// cover, use a saved screenshot when there is a record, read an imported file, or else load
	/// from Resources. Type 0 items also get their shadow.
	/// </summary>
	private void StartDownloadIcon(MapSelectVoxelButton curVoxelBtn)
    {
		VoxBtnPartUiHandle pCurUiHandle = curVoxelBtn.curUiHandle;
		VoxelItemHolder pHolder = curVoxelBtn.curItemHolder;

		if (pCurUiHandle.contentImage.texture != null)
        {
            return;
        }

		pCurUiHandle.shadowImage.gameObject.SetActive (false);

		if (pHolder.keyWord == "collection" && pHolder.colorNum < 0) {
			pCurUiHandle.contentImage.texture = Resources.Load<Texture2D> (pHolder.iconLocalPath);
			return;
		}

		if (pHolder.hasPaintRecord)
        {
			var pSavedIconPath = paintStateModel.GetScreenShotPath(pHolder.itemName);
			if (File.Exists(pSavedIconPath))
            {
                var pBytes = File.ReadAllBytes(pSavedIconPath);
                // A 2x2 placeholder that LoadImage resizes to the decoded image; point filtering
                // keeps type 1 pixel art sharp.
                var pNewTex = new Texture2D(2, 2, TextureFormat.RGB24, false);
                pNewTex.wrapMode = TextureWrapMode.Clamp;
				if (pHolder.itemType == 1) {
					pNewTex.filterMode = FilterMode.Point;
				}

                pNewTex.LoadImage(pBytes);
				pCurUiHandle.contentImage.texture = pNewTex;

				if (pHolder.itemType == 0) {
					// shadow
					var pShadowPath = pHolder.shadowLocalPath.Substring(0, pHolder.shadowLocalPath.Length - 4);
					pCurUiHandle.shadowImage.texture = Resources.Load<Texture2D> (pShadowPath);
					pCurUiHandle.shadowImage.gameObject.SetActive (true);
				}
                return;
            }
        }

		if (pHolder.isImport)
        {
			var pIconPath = Application.persistentDataPath + pHolder.iconLocalPath;
            var pBytes = File.ReadAllBytes(pIconPath);
            var pNewTex = new Texture2D(2, 2, TextureFormat.RGB24, false);
            pNewTex.wrapMode = TextureWrapMode.Clamp;
			if (pHolder.itemType == 1) {
				pNewTex.filterMode = FilterMode.Point;
			}
            pNewTex.LoadImage(pBytes);
			pCurUiHandle.contentImage.texture = pNewTex;
        }
		else
		{
			// Drops the last four characters, such as ".png", because Resources.Load takes the
			// path without its extension.
			var pPngName = pHolder.iconLocalPath.Substring(0, pHolder.iconLocalPath.Length - 4);
			pCurUiHandle.contentImage.texture = Resources.Load<Texture2D> (pPngName);
		}

		if (pHolder.itemType == 0) {
			// shadow
			var pPath = pHolder.shadowLocalPath.Substring(0, pHolder.shadowLocalPath.Length - 4);
			pCurUiHandle.shadowImage.texture = Resources.Load<Texture2D> (pPath);
			pCurUiHandle.shadowImage.gameObject.SetActive (true);
		}
	}

    /// <summary>
    /// Uses the same priority as StartDownloadIcon, with two extra covers: a gray version for
    /// unfinished collections and a surprise cover for unfinished mystery items. Every exit path
    /// calls RemoveBtnFormProcessList, which frees the slot in processBtnList and clears
    /// isDownloading.
    /// </summary>
    private IEnumerator StartDownloadIconWWW(MapSelectVoxelButton curVoxelBtn)
    {
		VoxBtnPartUiHandle pCurUiHandle = curVoxelBtn.curUiHandle;
		VoxelItemHolder selfItemHolder = curVoxelBtn.curItemHolder;

		if (pCurUiHandle.contentImage != null && pCurUiHandle.contentImage.texture != null)
        {
			RemoveBtnFormProcessList (curVoxelBtn);
            yield break;
        }

		string pHeaderString = Application.platform == RuntimePlatform.Android ? string.Empty : "file://";

		if (pCurUiHandle.shadowImage != null)
            pCurUiHandle.shadowImage.gameObject.SetActive(false);

		curVoxelBtn.isDownloading = true;
        WWW pShadowWww = null;
		// The shadow request starts early so it can load while the icon itself is found.
		if (selfItemHolder.itemType == 0) {
			// shadow
			var pCurPath = pHeaderString + Application.streamingAssetsPath + "/" + selfItemHolder.shadowLocalPath;
            pShadowWww = new WWW(pCurPath);
        }

		// Only one slot is filled: slot 1 holds the local streaming path when there is no server
		// path, and slot 2 holds the server path otherwise.
		string[] pUrlPathArray = new string[3];

		if (selfItemHolder.keyWord == "collection" && selfItemHolder.colorNum < 0) {
			var pCutString = selfItemHolder.collectionFinished ? selfItemHolder.iconLocalPath : selfItemHolder.iconLocalPath + "_gray";
			pCurUiHandle.contentImage.texture = Resources.Load<Texture2D> (pCutString);
			if (pShadowWww != null) pShadowWww.Dispose ();

			RemoveBtnFormProcessList (curVoxelBtn);
			yield break;
		}

		// has mystery
        if (selfItemHolder.keyWord.Contains ("mystery") && !paintStateModel.finishedItemList.Contains(selfItemHolder.itemName)) {
            pCurUiHandle.contentImage.texture = Resources.Load<Texture2D> ("map_cover_surprise");
			if (pShadowWww != null) pShadowWww.Dispose ();
			RemoveBtnFormProcessList (curVoxelBtn);
			yield break;
		}

		if (selfItemHolder.hasPaintRecord)
        {
			var pSavedIconPath = paintStateModel.GetScreenShotPath(selfItemHolder.itemName);

			if (File.Exists(pSavedIconPath))
            {
                var pBytes = File.ReadAllBytes(pSavedIconPath);
                var pNewTex = new Texture2D(2, 2, TextureFormat.RGB24, false);
                pNewTex.wrapMode = TextureWrapMode.Clamp;

				if (selfItemHolder.itemType == 1) {
					pNewTex.filterMode = FilterMode.Point;
				}

                pNewTex.LoadImage(pBytes);
				pCurUiHandle.contentImage.texture = pNewTex;
				pCurUiHandle.contentImage.gameObject.SetActive(true);

				if (selfItemHolder.itemType == 0) {
					// Yielding a WWW suspends the coroutine until that request completes.
					yield return pShadowWww;

					if (string.IsNullOrEmpty(pShadowWww.error) && pCurUiHandle.shadowImage != null)
					{
						pCurUiHandle.shadowImage.texture = pShadowWww.texture;
						pCurUiHandle.shadowImage.gameObject.SetActive(true);
					}

					pShadowWww.Dispose();
					pShadowWww = null;
				}

                RemoveBtnFormProcessList(curVoxelBtn);
                yield break;
            }
        }

		if (selfItemHolder.isImport)
        {
			var pIconPath = Application.persistentDataPath + selfItemHolder.iconLocalPath;

            var pBytes = File.ReadAllBytes(pIconPath);
            var pNewTex = new Texture2D(2, 2, TextureFormat.RGB24, false);
            pNewTex.wrapMode = TextureWrapMode.Clamp;

			if (selfItemHolder.itemType == 1) {
				pNewTex.filterMode = FilterMode.Point;
			}

            pNewTex.LoadImage(pBytes);
			pCurUiHandle.contentImage.texture = pNewTex;
			if (pShadowWww != null) pShadowWww.Dispose ();
			RemoveBtnFormProcessList (curVoxelBtn);
			yield break;
		}

		if (string.IsNullOrEmpty (selfItemHolder.iconServerPath)) {
			pUrlPathArray [1] = pHeaderString + Application.streamingAssetsPath + "/" + selfItemHolder.iconLocalPath;
		} else {
			pUrlPathArray [2] = selfItemHolder.iconServerPath;
		}

		WWW iconWWW = null;
		for (int i = 0; i < pUrlPathArray.Length; i++) {
			if (string.IsNullOrEmpty (pUrlPathArray [i]))
				continue;

			iconWWW = new WWW (pUrlPathArray [i]);
			yield return iconWWW;
		}

		// Without a request or after an error, the icon stays empty and the button leaves both
		// lists, so it can be requested again.
		if (iconWWW == null || !string.IsNullOrEmpty (iconWWW.error)) {
			if (iconWWW != null) iconWWW.Dispose ();
			if (pShadowWww != null) pShadowWww.Dispose ();
			RemoveBtnFormProcessList (curVoxelBtn);
			yield break;
		}

		if (selfItemHolder.itemType == 0) {
			yield return pShadowWww;

			if (pCurUiHandle != null && pCurUiHandle.shadowImage != null && string.IsNullOrEmpty(pShadowWww.error))
			{
				pCurUiHandle.shadowImage.texture = pShadowWww.texture;
				pCurUiHandle.shadowImage.gameObject.SetActive(true);
			}

			pShadowWww.Dispose();
			pShadowWww = null;
		}

		TextureFormat pFormat = TextureFormat.RGB24;
		switch(Application.platform)
		{
		case RuntimePlatform.Android:
			pFormat = TextureFormat.ETC_RGB4;
			break;
		case RuntimePlatform.IPhonePlayer:
			pFormat = TextureFormat.PVRTC_RGB2;
			break;
		}

		if (pCurUiHandle.contentImage != null) {
			var pNewTex = new Texture2D(2, 2, pFormat, false);
			// Passing true makes the texture non-readable, which lets the engine drop the CPU-side
			// copy after upload.
			pNewTex.LoadImage(iconWWW.bytes, true);
			pNewTex.wrapMode = TextureWrapMode.Clamp;
			// Bilinear filtering for 2D items and point filtering for voxel items, matching the
			// synchronous loader.
			pNewTex.filterMode = selfItemHolder.itemType == 0 ? FilterMode.Bilinear : FilterMode.Point;
			pCurUiHandle.contentImage.texture = pNewTex;
			pCurUiHandle.contentImage.gameObject.SetActive(true);
		}

		iconWWW.Dispose();
		iconWWW = null;
		RemoveBtnFormProcessList (curVoxelBtn);
    }

	/// <summary>
	/// Clears the download flag and removes the button from both lists.
	/// </summary>
	private void RemoveBtnFormProcessList(MapSelectVoxelButton curVoxelBtn)
    {
		curVoxelBtn.isDownloading = false;
		if (processBtnList.Contains(curVoxelBtn))
		{
			processBtnList.Remove(curVoxelBtn);
		}
		if (downloadIconBtnList.Contains(curVoxelBtn))
		{
			downloadIconBtnList.Remove(curVoxelBtn);
		}
    }

    #endregion

	#region UI Handle 释放机制

    /// <summary>
    /// Reuses a pooled handle for the prefab name, or instantiates a new one under uiHandleParent,
    /// then reparents it to pParent at local zero.
    /// </summary>
    public VoxBtnPartUiHandle getFreeUiHandle(string pPrefabName, Transform pParent)
    {
        VoxBtnPartUiHandle curUiHandle = null;
        if (!uiHandleQueue.ContainsKey(pPrefabName))
        {
            uiHandleQueue.Add(pPrefabName, new Queue<VoxBtnPartUiHandle>());
        }
        if (uiHandleQueue[pPrefabName].Count < 1)
        {
			curUiHandle = TallenorLoad.Instantiate<VoxBtnPartUiHandle> (pPrefabName,uiHandleParent);
        }
        else
        {
            curUiHandle = uiHandleQueue[pPrefabName].Peek();
            curUiHandle.gameObject.SetActive(true);
            uiHandleQueue[pPrefabName].Dequeue();
        }
        curUiHandle.transform.SetParent(pParent);
        curUiHandle.transform.localPosition = Vector3.zero;
        return curUiHandle;
	}

	/// <summary>
	/// The caller has to pass the same prefab name used to obtain the handle, otherwise it goes
	/// into another prefab's queue.
	/// </summary>
	public void SetUiHandleFree(string pPrefabName, VoxBtnPartUiHandle pUiHandle)
    {
        if (!uiHandleQueue.ContainsKey(pPrefabName))
        {
            uiHandleQueue.Add(pPrefabName, new Queue<VoxBtnPartUiHandle>());
        }
        var pContentParent = pUiHandle.contentImage.transform.parent;
        // The content parent's Image and Mask are switched off before the handle goes back to the
        // pool.
        pContentParent.GetComponent<Image>().enabled = false;
        pContentParent.GetComponent<Mask>().enabled = false;

        pUiHandle.transform.SetParent(uiHandleParent);
        pUiHandle.transform.localPosition = Vector3.zero;
        pUiHandle.gameObject.SetActive(false);
        uiHandleQueue[pPrefabName].Enqueue(pUiHandle);
	}

	#endregion
}
