/*
 * Builds the map-select list as a vertical scroll view of category rows from the item holders in
 * childVoxelItems. Start sizes the grid to the screen width and the scroll view to the screen
 * height minus a reserved header. CreateChildVoxelUis clears old children and adds a banner cell.
 * It then sorts items into category lists by keyword and flags, adds one pack holder per
 * collection, and creates a MapSelectVoxelCategory for each key in a fixed display order. Scroll
 * changes and the remove methods then work on the stored categories, so childVoxelItems must be
 * filled before CreateChildVoxelUis is called.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using System.Collections.Generic;
using System;
using Game;
using TabTale;
using TabTale.IoC;

public class MapSelectVoxelGrid : GameView
{

#region params
    public MapSelectVoxelUiControl selectUiControl;
    public ScrollRect verScrollRect;

    /// <summary>
    /// Painted reserves a smaller header, AllPixel is the only type whose saved scroll offsets are
    /// restored, and the type's name prefixes the pack keys kept in paintStateModel.
    /// </summary>
    public VoxelGridType curGridType;
    [Header("给Banner预留的位置")]
    public Transform bannerCellTrans;

    [Inject]
    public GameGlobalData globalData { get; set; }

    [Inject]
    public GameRecordStateModel recordStateModel { get; set; }

    [Inject]
    public VoxelPaintStateModel paintStateModel { get; set; }

    /// <summary>
    /// Read once from selectUiControl in Start and stays zero until then.
    /// </summary>
    protected Vector2 screenSize = Vector2.zero;

    /// <summary>
    /// One-shot flag so the saved scroll position is applied only on the first UpdateUiLayout, not
    /// every relayout.
    /// </summary>
    protected bool haveSetPosBySeletedItem = false;

    /// <summary>
    /// Source data for the categories; RemoveAllItems clears it, RemoveChildUis keeps it.
    /// </summary>
    public List<VoxelItemHolder> childVoxelItems = new List<VoxelItemHolder>();

    /// <summary>
    /// Buttons held directly by the grid rather than inside a category; ForceUpdateChildIcon and
    /// SetDebugNameStatus walk them after the categories.
    /// </summary>
    public List<MapSelectVoxelButton> childVoxelBtns = new List<MapSelectVoxelButton>();

    public List<MapSelectVoxelCategory> childVoxelCates = new List<MapSelectVoxelCategory>();

#endregion

#region MonoBehaviour

    protected override void Start()
    {
        base.Start();
        screenSize = selectUiControl.getScreenSize;

        // Height reserved above the scroll view: 420 by default, 95 for Painted. A 2436-high
        // screen gives a 2016-high Painted-less view.
        var tHeight = 420f;
        if (curGridType == VoxelGridType.Painted) tHeight = 95f;
        GetComponent<RectTransform>().SetWidth(screenSize.x);
        verScrollRect.GetComponent<RectTransform>().SetSize(new Vector2(screenSize.x, screenSize.y - tHeight));
        // Every change of the scroll position re-runs CheckChildItemIcons.
        verScrollRect.onValueChanged.AddListener(OnVerScrollEvent);
        verScrollRect.decelerationRate = 0.1f;
        verScrollRect.scrollSensitivity = 1f;

        // The LayoutElement is optional; its minHeight is kept equal to the visible scroll height.
        if (this.GetComponent<LayoutElement>() != null)
        {
            this.GetComponent<LayoutElement>().minHeight = screenSize.y - tHeight;
        }
    }

#endregion

#region virtual funcs

    public virtual void CreateChildVoxelUis()
    {
        // Always takes child 0 and steps i back, so the loop runs until no child is left.
        // Detaching before the deferred Destroy is what makes childCount drop; without it the loop
        // would not end.
        for (int i = 0; i < transform.childCount; ++i)
        {
            var tChild = transform.GetChild(0).gameObject;
            tChild.transform.SetParent(null);
            GameObject.Destroy(tChild);
            i--;
        }

        // Created first so the banner cell is the first child, 1125 wide and 0 high.
        var tBanner = new GameObject("BannerCell");
        tBanner.transform.SetParent(transform);
        var tBannerRect = tBanner.AddComponent<RectTransform>();
        tBannerRect.sizeDelta = new Vector2(1125, 0);
        tBannerRect.localScale = Vector3.one;
        bannerCellTrans = tBanner.transform;

        this.childVoxelCates = new List<MapSelectVoxelCategory>();

        // 生成分类信息
        var tCategoryDic = new Dictionary<string, List<VoxelItemHolder>>();
        // Groups collection members by their title, which is the pack id looked up below.
        var tPackDic = new Dictionary<string, List<VoxelItemHolder>>();
        for (int i = 0; i < childVoxelItems.Count; i++)
        {
            var tItemHolder = childVoxelItems[i];
            // Items with no keyword go only to "other" and skip the new, animation, 3d and keyword
            // checks.
            if (string.IsNullOrEmpty(tItemHolder.keyWord))
            {
                if (!tCategoryDic.ContainsKey("other"))
                    tCategoryDic.Add("other", new List<VoxelItemHolder>());
                tCategoryDic["other"].Add(tItemHolder);
                continue;
            }

            // 合辑列表
            if (tItemHolder.keyWord.Contains("collection"))
            {
                // Collection members still fall through to the checks below, so they can also
                // appear in new, 3d or keyword categories.
                if (!tPackDic.ContainsKey(tItemHolder.title)) tPackDic.Add(tItemHolder.title, new List<VoxelItemHolder>());
                tPackDic[tItemHolder.title].Add(tItemHolder);
            }

            // The same holder is added to every category it qualifies for.
            if (tItemHolder.isNew || globalData.isPromotion200Image(tItemHolder))
            {
                // newest
                if (!tCategoryDic.ContainsKey("new"))
                    tCategoryDic.Add("new", new List<VoxelItemHolder>());
                tCategoryDic["new"].Add(tItemHolder);
            }
            // animation
            if (tItemHolder.animLocalPath.Count > 0 || tItemHolder.animServerPath.Count > 0)
            {
                if (!tCategoryDic.ContainsKey("animation"))
                    tCategoryDic.Add("animation", new List<VoxelItemHolder>());
                // The key is added before this filter, so "animation" can exist with an empty
                // list.
                if (!tItemHolder.keyWord.Contains("collection") && !tItemHolder.keyWord.Contains("Garfield") && !tItemHolder.keyWord.Contains("Ladybug"))
                    tCategoryDic["animation"].Add(tItemHolder);
            }
            if (tItemHolder.itemType == 0)
            {
                if (!tCategoryDic.ContainsKey("3d"))
                    tCategoryDic.Add("3d", new List<VoxelItemHolder>());
                tCategoryDic["3d"].Add(tItemHolder);
            }

            // Keywords are split on ';'. For "cute;;food" the empty piece is skipped, giving cute
            // and food, and a repeated piece adds the item twice to that category.
            var tCateStrings = tItemHolder.keyWord.Split(';');
            for (int j = 0; j < tCateStrings.Length; j++)
            {
                if (string.IsNullOrEmpty(tCateStrings[j])) continue;
                if (tCateStrings[j].Contains("collection")) continue;
                if (!tCategoryDic.ContainsKey(tCateStrings[j]))
                    tCategoryDic.Add(tCateStrings[j], new List<VoxelItemHolder>());
                tCategoryDic[tCateStrings[j]].Add(tItemHolder);
            }
        }

        // 自动生成合辑的分类列表
        var tPackIndex = 0;
        var tCurTime = DateTime.UtcNow;
        foreach (var tPackKey in tPackDic.Keys)
        {
            // Packs without collection data get no pack holder; their members keep their other
            // categories.
            var tPackData = globalData.GetCollectionData(tPackKey);
            if (tPackData == null) continue;

            // Keying by grid type and pack title lets each grid type track a pack's new state on
            // its own.
            var tCheckNewPackKey = this.curGridType.ToString() + tPackKey;
            // A pack already recorded has lost its new mark.
            var tCheckIsNew = !paintStateModel.paintedCollectionList.Contains(tCheckNewPackKey);
            if (tCheckIsNew)
            {
                // 以前没有出现过这个分类
                // 检测合辑内itemName是否出现过
                for (int i = 0; i < tPackDic[tPackKey].Count; i++)
                {
                    // Once any member has ever been painted, the pack key is stored in
                    // paintStateModel, so it stays not-new on later builds.
                    if (paintStateModel.paintedEverList.Contains(tPackDic[tPackKey][i].itemName))
                    {
                        paintStateModel.paintedCollectionList.Add(tCheckNewPackKey);
                        tCheckIsNew = false;
                        break;
                    }
                }
            }

            // A synthetic holder stands for the whole pack, with the pack id as both itemName and
            // title.
            var tPackHolder = new VoxelItemHolder();
            tPackHolder.isNew = tPackData.isNew && tCheckIsNew;
            tPackHolder.version = tPackData.version;
            tPackHolder.itemName = tPackData.id;
            tPackHolder.keyWord = "collection";
            tPackHolder.title = tPackData.id;
            tPackHolder.colorNum = -1;
            // Packs sort after ordinary items in enumeration order: the first gets 100000, the
            // second 100001.
            tPackHolder.cateOrder = 100000 + tPackIndex;
            tPackHolder.dateTime =tPackData.showDate;
            tPackHolder.iconLocalPath = tPackData.icon;
            tPackHolder.itemType = tPackData.cateType;
            tPackHolder.collectionHolders = tPackDic[tPackKey];
            var tIsFinished = true;
            // Each pack list has at least one member, so finished means every member is in
            // finishedItemList.
            for (int i = 0; i < tPackDic[tPackKey].Count; i++)
            {
                if (!paintStateModel.finishedItemList.Contains(tPackDic[tPackKey][i].itemName))
                {
                    tIsFinished = false;
                    break;
                }
            }
            tPackHolder.collectionFinished = tIsFinished;

            // The "new" category follows only the pack data's flag, while the holder's isNew also
            // needs tCheckIsNew.
            if (tPackData.isNew)
            {
                // newest
                if (!tCategoryDic.ContainsKey("new"))
                {
                    tCategoryDic.Add("new", new List<VoxelItemHolder>());
                }
                tCategoryDic["new"].Add(tPackHolder);
            }

            if (!tCategoryDic.ContainsKey("collection"))
            {
                tCategoryDic.Add("collection", new List<VoxelItemHolder>());
            }
            tCategoryDic["collection"].Add(tPackHolder);

            tPackIndex++;
        }

        // Fixed display order; keyword categories not named here are built but never shown.
        var tUsedFlagList = new List<string>
        {
            "new",
            "Beginners",
            "mystery",
            "cute",
            "3d",
            "animation",
            "funny",
            "food",
            "animals",
            "fashion",
            "games",
            "people",
            "mandalas",
            "objects",
            "places",
            "holidays",
            "Garfield",
            "Ladybug",
            "Carebears",

            "collection",
            "other",
        };

        // Keys with no items are dropped, and stepping i back re-checks the element shifted into
        // the removed slot.
        for (int i = 0; i < tUsedFlagList.Count; i++)
        {
            if (!tCategoryDic.ContainsKey(tUsedFlagList[i]))
            {
                tUsedFlagList.RemoveAt(i);
                i--;
            }
        }

        // 生成分类按钮
        foreach (var tKey in tUsedFlagList)
        {
            // One category row per remaining key, created in list order with this grid as owner.
            var tCateButton = MapSelectVoxelCategory.CreateVoxelCategory(this, tKey, tCategoryDic[tKey]);
            childVoxelCates.Add(tCateButton);
        }

        // Scrolls to the top, where a normalized value of 1 is the top.
        verScrollRect.verticalNormalizedPosition = 1f;
    }

    /// <summary>
    /// Optionally resets to the top, then on the first call only restores a saved position while a
    /// current voxel item is set.
    /// </summary>
    public virtual void UpdateUiLayout(bool pResetPos = true)
    {
        if (pResetPos)
            verScrollRect.verticalNormalizedPosition = 1f;

        if (!haveSetPosBySeletedItem)
        {
            haveSetPosBySeletedItem = true;
            if (globalData.curVoxelItem != null)
            {
                switch (this.curGridType)
                {
                    case VoxelGridType.AllPixel:
                        {
                            // AllPixel restores the vertical offset from pixelPosY and each
                            // category's horizontal offset from pixelCatePosDic, keyed by
                            // selfCate.
                            this.transform.SetLocal_Y(globalData.pixelPosY);
                            for (int i = 0; i < this.childVoxelCates.Count; i++)
                            {
                                if (globalData.pixelCatePosDic.ContainsKey(this.childVoxelCates[i].selfCate))
                                    this.childVoxelCates[i].contentGrid.transform.SetLocal_X(globalData.pixelCatePosDic[this.childVoxelCates[i].selfCate]);
                            }
                        }
                        break;
                }

                // Clearing velocity stops leftover inertia from moving the view off the restored
                // position.
                verScrollRect.velocity = Vector2.zero;
            }
        }
    }

    public void OnVerScrollEvent(Vector2 pValue)
    {
        CheckChildItemIcons();
    }

    /// <summary>
    /// Empty hook; the library grid uses it to start or skip its item recycler.
    /// </summary>
    public virtual void CheckChildCount()
    {
    }

    public virtual void CheckChildItemIcons()
    {
        for (int i = 0; i < childVoxelCates.Count; i++)
        {
            childVoxelCates[i].UpdateUiLayout();
        }
    }

    /// <summary>
    /// Within each category, stops at the first button that reports an update and moves to the next
    /// category. The grid's own buttons are then checked, stopping at the first true.
    /// </summary>
    public void ForceUpdateChildIcon(VoxelItemHolder pHolder)
    {
        for (int i = 0; i < childVoxelCates.Count; i++)
        {
            for (int j = 0; j < childVoxelCates[i].childVoxelBtns.Count; j++)
            {
                // Only category buttons are skipped on a null holder; the grid's own buttons are
                // not checked for it.
                if (childVoxelCates[i].childVoxelBtns[j].curItemHolder == null)
                    continue;

                if (childVoxelCates[i].childVoxelBtns[j].ForceUpdateIcon(pHolder.itemName))
                    break;
            }
        }

        for (int j = 0; j < childVoxelBtns.Count; j++)
        {
            if (childVoxelBtns[j].ForceUpdateIcon(pHolder.itemName))
                break;
        }
    }

    /// <summary>
    /// Unlike RemoveChildUis, this also clears the item data but does not destroy the grid's own
    /// buttons.
    /// </summary>
    public virtual void RemoveAllItems()
    {
        for (int i = 0; i < childVoxelCates.Count; i++)
        {
            // Each category's scroll helper is stopped before its object is detached and
            // destroyed.
            childVoxelCates[i].scrollRectHelper.StopWork();
            childVoxelCates[i].transform.SetParent(null);
            GameObject.Destroy(childVoxelCates[i].gameObject);
        }

        this.childVoxelCates = new List<MapSelectVoxelCategory>();
        this.childVoxelBtns = new List<MapSelectVoxelButton>();
        this.childVoxelItems = new List<VoxelItemHolder>();
    }

    public virtual void RemoveChildUis()
    {
        for (int i = 0; i < childVoxelCates.Count; i++)
        {
            childVoxelCates[i].scrollRectHelper.StopWork();
            childVoxelCates[i].transform.SetParent(null);
            GameObject.Destroy(childVoxelCates[i].gameObject);
        }
        for (int i = 0; i < childVoxelBtns.Count; i++)
        {
            GameObject.Destroy(childVoxelBtns[i].gameObject);
        }

        this.childVoxelCates = new List<MapSelectVoxelCategory>();
        this.childVoxelBtns = new List<MapSelectVoxelButton>();
    }


    /// <summary>
    /// Flips name-text visibility on every button that has one, so two calls restore the old state.
    /// </summary>
    public void SetDebugNameStatus()
    {
        for (int i = 0; i < childVoxelCates.Count; i++)
        {
            for (int j = 0; j < childVoxelCates[i].childVoxelBtns.Count; j++)
            {
                var tItem = childVoxelCates[i].childVoxelBtns[j];
                if (tItem.curUiHandle == null || tItem.curUiHandle.nameText == null) continue;
                tItem.curUiHandle.nameText.gameObject.SetActive(!tItem.curUiHandle.nameText.gameObject.activeSelf);
            }
        }

        for (int i = 0; i < childVoxelBtns.Count; i++)
        {
            if (childVoxelBtns[i].curUiHandle == null || childVoxelBtns[i].curUiHandle.nameText == null) continue;
            childVoxelBtns[i].curUiHandle.nameText.gameObject.SetActive(!childVoxelBtns[i].curUiHandle.nameText.gameObject.activeSelf);
        }
    }

#endregion

#region IPointerHandler

    public virtual void OnPointerDown(UnityEngine.EventSystems.PointerEventData eventData)
    {
        // Vertical scrolling is switched off on press; the library subclass turns it back on only
        // when a drag is judged vertical.
        verScrollRect.vertical = false;
    }

    public virtual void OnPointerUp(UnityEngine.EventSystems.PointerEventData eventData)
    {
    }
#endregion
}
