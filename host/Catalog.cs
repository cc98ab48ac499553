using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using ZenmeNia;

namespace Host
{
    /// <summary>
    /// What the scene and prefab files would hold: each scene's root objects and each prefab's root
    /// component types, by the names the game loads them with. Templates are built once and kept.
    /// </summary>
    public static class Catalog
    {
        static readonly Dictionary<string, GameObject> s_Templates = new Dictionary<string, GameObject>();

        static readonly Dictionary<string, Type[]> s_Prefabs = new Dictionary<string, Type[]>
        {
            { "VoxBtnParUiHandleCommon", new[] { typeof(VoxBtnPartUiHandle) } },
            { "VoxBtnParUiHandleCommonCollection", new[] { typeof(VoxBtnPartUiHandle) } },
            { "VoxBtnEmptyText", new[] { typeof(Text) } },
            { "MapBannerPoint", new[] { typeof(Image) } },
            { "VodeoGuidePopup", new[] { typeof(VideoGuidePopup) } },
            { "VodeoGuidePopup_2D", new[] { typeof(VideoGuidePopup) } },
            { "SelectRVOrStoreModel", new[] { typeof(RVOrStorePop) } },
            { "Panel_RateUSPop", new[] { typeof(RateUsPop) } },
            { "SpecialOffer", new[] { typeof(GameStoreSpecialOfferPop) } },
            { "prefabs/BoxParticle", new[] { typeof(ParticleSystem) } },
            { "prefabs/PicaVoxelVolume", new[] { typeof(PicaVoxel.Volume) } },
            { "Store_Main", new[] { typeof(TallenorStorePop), typeof(StoreMainScreenSize) } },
            { "Store_Mini", new[] { typeof(TallenorStorePop) } },
            { "MapSelectVoxelCategory", new[] { typeof(MapSelectVoxelCategory), typeof(ScrollRectHorizontalHelper) } },
            { "SpriteChangeAnimation", new[] { typeof(Image), typeof(SpriteChangeAnimation) } },
        };

        /// <summary>The key a popup prefab closes with, where it is not the name it is opened by.</summary>
        static readonly Dictionary<string, string> s_PopupKeys = new Dictionary<string, string>
        {
            { "Store_Main", "MainStore" },
        };

        /// <summary>The buttons a popup prefab holds in its panel (an id of TallenorUIButtonID, else a key), where they
        /// are not the default close button alone; a field name first puts the button on that object.</summary>
        static readonly Dictionary<string, string[]> s_PopupButtons = new Dictionary<string, string[]>
        {
            { "MapSettingPopup", new[] { "Popup_Close", "SettingBtnSounds", "SettingBtnMusic", "SettingBtnScroll", "SettingBtnRateus", "SettingBtnGP",
                "SettingBtnMoreapps", "SettingBtnPrivacy", "SettingBtnTerms", "debugBtn:DebugToggle", "debugPanel/MapDebugBtnAll", "debugPanel/SettingBtnChange2d" } },
            { "MapSelectTutorialVideoPopup", new[] { "Popup_Close", "Select2dVideo", "Select3dVideo" } },
            { "MapSelectPaintTypePopup", new[] { "SelectType2D", "SelectType3D" } },
            { "SelectRVOrStoreModel", new[] { "Popup_Close", "m_RvButton:PaintAfterRV", "ToMainStore" } },
            { "BucketAdPopup", new[] { "Popup_StoreClose", "Popup_StoreDetail", "m_RvButton:GetBuckets", "GetFullVersion" } },
            { "SpecialOffer", new[] { "Popup_Close", "SpecialOfferBuy" } },
            { "Panel_RateUSPop", new[] { "Popup_Close", "RateusBtnRate" } },
            { "MapImportTexturePopup", new[] { "Popup_Close", "ImportAlbum" } },
            { "Store_Main", new[] { "buyWeeklyBtn:BuyWeekly", "buyMonthlyBtn:BuyMonthly", "buyYearlyBtn:BuyYearly", "restoreBtn:Restore", "privacyBtn:Privacy",
                "TermsBtn:Terms", "Popup_StoreClose", "Popup_StoreDetail" } },
            { "Store_Mini", new[] { "Buy", "Restore", "Popup_StoreClose" } },
            // The welcome offer's buy button (the B test's weekly in its variants), restore, the full store, close.
            { "Store_FirstSession", new[] { "buyBtn:BuyWeekly", "restoreBtn:Restore", "fullStorePopBtn:GetFullVersion", "closeImg:Popup_StoreClose" } },
            { "Store_FirstSession_BTest", new[] { "buyBtn:BuyWeeklyBTest", "restoreBtn:Restore", "fullStorePopBtn:GetFullVersion", "closeImg:Popup_StoreClose" } },
        };

        static Catalog()
        {
            // The map sets these when it makes its rows, tiles and banners, or opens a page.
            SceneBuilder.LeftEmpty.UnionWith(new[]
            {
                "MapSelectVoxelCategory.selectUiControl", "MapSelectVoxelCategory.parentVoxelGrid", "MapSelectVoxelButton.curUiHandle",
                "MapSelectVoxelButton.selectUiControl", "MapSelectVoxelButton.ParentVoxelGrid", "MapSelectVoxelButton.parentCategory",
                "MapBannerItem.selectVoxelUiControl", "MapCategoryAllPopup.curCategory", "MapCollectionPopup.curVoxelBtn",
                "UIScrollRectEndless.dragRolerTrans",
            });
            // The chunk-quad scene hands its cells to the replay when it opens it.
            SceneBuilder.LeftEmpty.Add("PixelReplayPopup.cellGenerator");
        }

        public static GameObject Scene(string name)
        {
            GameObject tScene = BuildScene(name);
            if (tScene != null)
            {
                Wire(name, tScene);
            }
            return tScene;
        }

        /// <summary>The components and links a scene file holds on objects that filling made blank.</summary>
        static void Wire(string name, GameObject scene)
        {
            switch (name)
            {
                case "Map":
                    MapSelectVoxelUiControl tUi = scene.GetComponentInChildren<MapSelectVoxelUiControl>(true);
                    // The icon queue takes every tile that starts in one frame: at start each row fills its window (up to 28
                    // tiles on 1080x1920, 10 on 1536x2048), and the painted grid its own.
                    tUi.maxRequestCount = 200;
                    SceneBuilder.Add<UIScrollRectEndless>(scene, tUi.bannerUiGrid);
                    SceneBuilder.Add<Image>(scene, tUi.fontBarRectTrans);
                    SceneBuilder.Add<Image>(scene, tUi.bgBarRectTrans);
                    // The anchors and the icon band's limits sit at the canvas's top-left and bottom-right corners.
                    foreach (GameObject tCorner in new[] { tUi.topLeftAnchor, tUi.limitUi1, tUi.bottomRightAnchor, tUi.limitUi2 })
                    {
                        RectTransform tRect = tCorner.AddComponent<RectTransform>();
                        tRect.SetParent(scene.transform.Find("Canvas"), false);
                        tRect.anchorMin = tRect.anchorMax = tCorner == tUi.topLeftAnchor || tCorner == tUi.limitUi1 ? new Vector2(0, 1) : new Vector2(1, 0);
                    }
                    // The painted grid is a library grid of its own (a grid layout, a vertical helper on its scroll view);
                    // each grid is the content of its own vertical scroll view, hanging from its top.
                    tUi.paintVoxelGrid = Own<MapSelectVoxelGridLibrary>(scene, tUi.transform, "paintVoxelGrid");
                    SceneBuilder.Add<GridLayoutGroup>(scene, tUi.paintVoxelGrid);
                    foreach (MapSelectVoxelGrid tGrid in new[] { tUi.itemPixelGrid, tUi.paintVoxelGrid })
                    {
                        tGrid.verScrollRect = Own<ScrollRect>(scene, tUi.transform, tGrid.name + "Scroll");
                        tGrid.verScrollRect.horizontal = false;
                        tGrid.transform.SetParent(tGrid.verScrollRect.transform, false);
                        tGrid.verScrollRect.content = (RectTransform)tGrid.transform;
                        tGrid.verScrollRect.content.pivot = new Vector2(0.5f, 1);
                    }
                    SceneBuilder.Add<ScrollRectVerticalHelper>(scene, tUi.paintVoxelGrid.verScrollRect);
                    // The page title and the level bar sit in holders of their own; the level text is in the level bar.
                    tUi.pageUiTitle.transform.SetParent(Own<Image>(scene, tUi.transform, "TitleBar").transform, false);
                    tUi.levelText.transform.SetParent(tUi.levelUiPanel.transform, false);
                    tUi.fontBarRectTrans.SetParent(Own<RectTransform>(scene, tUi.levelUiPanel.transform, "Bar"), false);
                    tUi.bgBarRectTrans.SetParent(tUi.levelUiPanel.transform, false);
                    // The page tabs, the title and level bars and the 3D countdown stay on screen while the UI slides between
                    // pages: they sit in its holder.
                    foreach (Component tStill in new Component[] { tUi.bgImage0, tUi.bgImage1, tUi.bgImage2, tUi.pageUiTitle.transform.parent, tUi.levelUiPanel.transform, tUi.timecountTitle })
                    {
                        tStill.transform.SetParent(tUi.transform.parent, false);
                    }
                    // The category page and the collection page each have a title and a grid in the content of their own
                    // screen-sized scroll view, over the 2D grid (a screen width left); the view and the grid start at their bottom centre.
                    Canvas tMapCanvas = scene.transform.Find("Canvas").GetComponent<Canvas>();
                    MapCategoryAllPopup tAll = tUi.categoryAllPopup;
                    tAll.titleText.transform.SetParent(tAll.transform, false);
                    tAll.cateGrideGroup.transform.SetParent(tAll.scrollRectHelper.transform, false);
                    tAll.scrollRectHelper.GetComponent<ScrollRect>().content = (RectTransform)tAll.cateGrideGroup.transform;
                    MapCollectionPopup tPack = tUi.collectionPopup;
                    tPack.titleText.transform.SetParent(tPack.colletionCateParent.transform, false);
                    tPack.scrollRectHelper = Own<ScrollRectVerticalHelper>(scene, tPack.colletionCateParent.transform, "scrollRectHelper");
                    tPack.scrollRectHelper.GetComponent<ScrollRect>().content = tPack.uiContentParent.AddComponent<RectTransform>();
                    tPack.uiContentParent.transform.SetParent(tPack.scrollRectHelper.transform, false);
                    tPack.contentGrid = Own<GridLayoutGroup>(scene, tPack.uiContentParent.transform, "contentGrid");
                    foreach (GridLayoutGroup tPageGrid in new[] { tAll.cateGrideGroup, tPack.contentGrid })
                    {
                        ((RectTransform)tPageGrid.transform).pivot = new Vector2(0.5f, 0);
                        RectTransform tView = (RectTransform)tPageGrid.GetComponentInParent<ScrollRect>(true).transform;
                        tView.pivot = new Vector2(0.5f, 0);
                        tView.sizeDelta = new Vector2(Screen.width, Screen.height);
                        tPageGrid.GetComponentInParent<MapGridPagePopup>(true).transform.localPosition = new Vector3(-Screen.width / tMapCanvas.scaleFactor, 0, 0);
                    }
                    // The canvas is seen by the main camera, orthographic and fitting it. The banner strip holds the
                    // endless banner grid (banners a canvas wide, stepping to the next every few seconds) and its dots.
                    Camera tMapCamera = scene.transform.Find("Main Camera").GetComponent<Camera>();
                    tMapCanvas.renderMode = RenderMode.ScreenSpaceCamera;
                    tMapCanvas.worldCamera = tMapCamera;
                    tMapCamera.orthographic = true;
                    tMapCamera.orthographicSize = Screen.height / 2f / tMapCanvas.scaleFactor;
                    tUi.bannerUiGrid.SetParent(tUi.bannerUiParent.transform, false);
                    tUi.bannerPointParent.SetParent(tUi.bannerUiParent.transform, false);
                    UIScrollRectEndless tBanners = tUi.bannerUiGrid.GetComponent<UIScrollRectEndless>();
                    tBanners.cellSize = new Vector2(1125, 540);
                    tBanners.autoScrollDir = -1;
                    // The 2D grid stacks its banner cell and rows from its top, below the banner's slot (twice the strip's
                    // offset); the icon band reaches just past the screen's sides, so rows flush with them count as on screen.
                    VerticalLayoutGroup tStack = SceneBuilder.Add<VerticalLayoutGroup>(scene, tUi.itemPixelGrid.transform);
                    tStack.childAlignment = TextAnchor.UpperCenter;
                    SceneBuilder.Add<LayoutElement>(scene, tStack);
                    SceneBuilder.Add<ContentSizeFitter>(scene, tStack).verticalFit = ContentSizeFitter.FitMode.PreferredSize;
                    tStack.padding.top = (int)(tUi.bannerOffsetVec.y * 2);
                    // The banner's limit is where its cell rests, at the top of the 2D grid's view below the banner's slot.
                    RectTransform tBannerLimit = Own<RectTransform>(scene, tUi.itemPixelGrid.verScrollRect.transform, "BannerLimit");
                    tBannerLimit.anchorMin = tBannerLimit.anchorMax = new Vector2(0.5f, 1);
                    tBannerLimit.anchoredPosition = new Vector2(-Screen.width / tMapCanvas.scaleFactor, -tStack.padding.top);
                    tUi.bannerLimitTrans = tBannerLimit;
                    ((RectTransform)tUi.limitUi1.transform).anchoredPosition = new Vector2(-10, 0);
                    ((RectTransform)tUi.limitUi2.transform).anchoredPosition = new Vector2(10, 0);
                    // The painted grid's view stands on the canvas bottom, below the header (its helper's window is measured
                    // from the view's bottom).
                    RectTransform tPaintView = (RectTransform)tUi.paintVoxelGrid.verScrollRect.transform;
                    tPaintView.pivot = new Vector2(0.5f, 0);
                    tPaintView.localPosition = new Vector3(0, -Screen.height / 2f / tMapCanvas.scaleFactor, 0);
                    // On a wide screen the map's UI is shown at 90%, by its holder, which stays in place while the UI slides between pages.
                    tUi.GetComponentInParent<MapScreenUiAdjustor>().wideScale = new Vector3(0.9f, 0.9f, 1);
                    // The grids' scroll views sit in the items holder that the video guide hides.
                    RectTransform tItems = ((GameObject)Field(scene.GetComponentInChildren<MapSceneManager>(true), "_VoxelItemsParent")).AddComponent<RectTransform>();
                    tItems.SetParent(tUi.transform, false);
                    tUi.itemPixelGrid.verScrollRect.transform.SetParent(tItems, false);
                    tUi.paintVoxelGrid.verScrollRect.transform.SetParent(tItems, false);
                    // The page tabs are the tab backgrounds; the top bar, which the video guide hides, holds the settings, page,
                    // import and special-offer buttons and the debug buttons; the name debug button is the scene's own.
                    MapSceneManager tMap = scene.GetComponentInChildren<MapSceneManager>(true);
                    Buttons(tUi.gameObject, null, "bgImage0:MapPageBtn0", "bgImage1:MapPageBtn1", "bgImage2:MapPageBtn2");
                    Buttons(tMap.gameObject, null, "nameDebugBtn:MapDebugBtnName");
                    Buttons(tMap.gameObject, (GameObject)Field(tMap, "_topUICanvas"), "MapSettingBtn", "MapSelectPixel", "MapSelectVoxel", "MapSelectImport", "MapSelectLibrary", "SpecialOffer",
                        "MapDebugBtn", "HideMapUi", "SettingBtnShare", "SettingBtnShare2", "TestDDNABtn", "TestGetCrossBtn");
                    break;
                case "Painting":
                    // The canvas sits under the UI camera (UI layer, so the model is not under the UI); the
                    // palette strip is a grid in it beside the bucket and eraser buttons; the back, finish and
                    // reset buttons; the particle fields are the box particle prefab; the default model; the progress
                    // bar and the finish image sit in the canvas.
                    PaintingPaletteControl tPalette = scene.GetComponentInChildren<PaintingPaletteControl>(true);
                    Camera tPaintUiCamera = (Camera)Field(tPalette, "m_UICamera");
                    tPaintUiCamera.gameObject.layer = 5;
                    Transform tPaintCanvas = scene.transform.Find("Canvas");
                    tPaintCanvas.SetParent(tPaintUiCamera.transform, false);
                    tPaintUiCamera.orthographic = true;
                    tPaintUiCamera.orthographicSize = Screen.height / 2f / tPaintCanvas.GetComponent<Canvas>().scaleFactor;
                    // The banners manager measures the canvas and pushes down the top bar in it.
                    BannersManager tBannerAds = tPalette.GetComponent<BannersManager>();
                    tBannerAds.uiCanvasRT = (RectTransform)tPaintCanvas;
                    tBannerAds.topTrans.SetParent(tPaintCanvas, false);
                    GameObject tStrip = new GameObject("Palette", typeof(RectTransform), typeof(GridLayoutGroup));
                    tStrip.transform.SetParent(tPaintCanvas, false);
                    Field(tPalette, "m_Palette", tStrip.transform);
                    foreach (string tMode in new[] { "BucketButton", "EraseButton" })
                    {
                        GameObject tModeButton = new GameObject(tMode, typeof(RectTransform));
                        tModeButton.transform.SetParent(tPaintCanvas, false);
                        PaletteButton tButton = SceneBuilder.Add<PaletteButton>(scene, tModeButton.transform);
                        tButton.m_IsBucketMode = tMode == "BucketButton";
                        tButton.m_IsEarseMode = tMode == "EraseButton";
                    }
                    PaintingSceneManager tPainting = tPalette.GetComponent<PaintingSceneManager>();
                    Buttons(tPainting.gameObject, null, "m_BackButton:Common_Back", "m_FinishButton:Common_Ok", "m_ResetButton:PaintReset");
                    // The god-mode panel holds the debug text and the button that completes the model.
                    DebugInfoView tPaintDebug = Own<DebugInfoView>(scene, tPaintCanvas, "DebugView");
                    ((Component)Field(tPainting, "m_DebugNumText")).transform.SetParent(tPaintDebug.transform, false);
                    ButtonCall.Add(Own<RectTransform>(scene, tPaintDebug.transform, "God").gameObject, tPainting, "ChangeAllColor");
                    Field(tPalette, "boxParicle", Prefab("prefabs/BoxParticle"));
                    Field(tPainting, "boxParicle", Prefab("prefabs/BoxParticle"));
                    Field(tPainting, "m_DefaultPath", "voxel/3x3.vox");
                    foreach (string tImage in new[] { "m_ProcressImage", "finish_ok_image" })
                    {
                        ((Image)Field(tPainting, tImage)).transform.SetParent(tPaintCanvas, false);
                    }
                    break;
                case "Vox":
                    // The picture layers are sprites; the main camera field is the scene's camera; the
                    // canvas sits under the UI camera, its top bar holding the finish and back buttons; the guide particle is
                    // not the area particle template.
                    Painting2dSceneManager tVox = scene.GetComponentInChildren<Painting2dSceneManager>(true);
                    foreach (GameObject tLayer in new[] { tVox.paintLayer, tVox.grayscaleLayer, tVox.recordPaintLayer })
                    {
                        SceneBuilder.Add<SpriteRenderer>(scene, tLayer.transform);
                    }
                    Camera tUiCamera = (Camera)Field(tVox, "uiCamera");
                    Field(tVox, "mainCamera", scene.transform.Find("Main Camera").GetComponent<Camera>());
                    Field(tVox.cameraControl, "m_UICamera", tUiCamera);
                    // The UI camera is orthographic, fitting the canvas (the banner band is measured through it).
                    tUiCamera.orthographic = true;
                    tUiCamera.orthographicSize = Screen.height / 2f / scene.transform.Find("Canvas").GetComponent<Canvas>().scaleFactor;
                    scene.transform.Find("Canvas").SetParent(tUiCamera.transform, false);
                    tVox.pallete.transform.SetParent(tVox.PaintingUICanvas.transform, false);
                    tVox.m_UITopRoot.transform.SetParent(tVox.PaintingUICanvas.transform, false);
                    tVox.m_FinishButtonState.transform.SetParent(tVox.m_UITopRoot.transform, false);
                    Buttons(tVox.gameObject, tVox.m_UITopRoot, "Common_Back");
                    GameObject tGuide = new GameObject("GuideParticle");
                    tGuide.transform.SetParent(tUiCamera.transform, false);
                    Field(tVox, "m_GuideParticle", SceneBuilder.Add<ParticleSystem>(scene, tGuide.transform));
                    // The mystery cover is clear fully zoomed in and opaque fully zoomed out.
                    tVox.surpriseAlphaCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
                    // The god-mode panel holds the debug buttons: God and the scene's debug keys.
                    ButtonCall.Add(Own<RectTransform>(scene, tVox.DebugView.transform, "God").gameObject, tVox, "God");
                    foreach (string tKey in new[] { "hidemesh", "drawarea", "drawarea_random" })
                    {
                        ButtonCall.Add(Own<RectTransform>(scene, tVox.DebugView.transform, tKey).gameObject, tVox.DebugView, "OnDebugButtonClick", tKey);
                    }
                    break;
                case "Storebook":
                    // The main camera is orthographic; the canvas sits under the UI camera and holds the palette, the
                    // finish and back buttons and the drag tip; the mystery cover is a sprite of its own, the rights notice a
                    // sprite, the tip quad a blinking quad, and a few particles sit under the paint particle parent.
                    scene.transform.Find("Main Camera").GetComponent<Camera>().orthographic = true;
                    PixelSceneManager tPixel = scene.GetComponentInChildren<PixelSceneManager>(true);
                    Transform tPixelCanvas = scene.transform.Find("Canvas");
                    tPixelCanvas.SetParent(tPixel.uiCam.transform, false);
                    tPixel.uiCam.orthographic = true;
                    tPixel.uiCam.orthographicSize = Screen.height / 2f / tPixelCanvas.GetComponent<Canvas>().scaleFactor;
                    foreach (Component tUiPart in new Component[] { tPixel.paletteUiControl, tPixel.finishBtnState, tPixel.dragPaintTipUi.transform, tPixel.DebugView })
                    {
                        tUiPart.transform.SetParent(tPixelCanvas, false);
                    }
                    Buttons(tPixel.gameObject, tPixelCanvas.gameObject, "Common_Back");
                    tPixel.surpriseSprite = Own<SpriteRenderer>(scene, tPixel.transform, "surpriseSprite");
                    SceneBuilder.Add<SpriteRenderer>(scene, tPixel.allrightsTrans);
                    SceneBuilder.Add<MeshRenderer>(scene, tPixel.completeTipQuad.transform);
                    SceneBuilder.Add<ColorZPixel.PixelTipQuadEffect>(scene, tPixel.completeTipQuad.transform);
                    for (int i = 0; i < 3; i++)
                    {
                        Own<ParticleSystem>(scene, tPixel.paintParticleParent.transform, "PaintParticle" + i).loop = false;
                    }
                    // The god-mode panel's button completes the picture.
                    ButtonCall.Add(Own<RectTransform>(scene, tPixel.DebugView.transform, "God").gameObject, tPixel, "ProcessGodBtn");
                    break;
            }
        }

        /// <summary>The same for a prefab template.</summary>
        static void WirePrefab(string name, GameObject prefab)
        {
            switch (name)
            {
                case "VodeoGuidePopup_2D":
                case "VodeoGuidePopup":
                    // A guide: its key, an image behind it, a player and an image for each of its videos (the scroll snap's pages;
                    // three in 2D, four in 3D), a close button.
                    VideoGuidePopup tGuide = prefab.GetComponent<VideoGuidePopup>();
                    bool tGuide2d = name == "VodeoGuidePopup_2D";
                    tGuide.m_GuideKey = tGuide2d ? VideoGuidePopup.GUIDEKEY_2D : VideoGuidePopup.GUIDEKEY_3D;
                    SceneBuilder.Add<Image>(prefab, tGuide.greyBg.transform);
                    Transform tGuidePages = ((ScrollSnap)Field(tGuide, "_scrollSnap")).transform;
                    tGuidePages.SetParent(tGuide.m_ScaleParent.transform, false);
                    tGuide._VideoPlayers = new UnityEngine.Video.VideoPlayer[tGuide2d ? 3 : 4];
                    tGuide._RawImages = new RawImage[tGuide._VideoPlayers.Length];
                    for (int i = 0; i < tGuide._VideoPlayers.Length; i++)
                    {
                        GameObject tVideo = new GameObject("Video" + i, typeof(RectTransform));
                        tVideo.transform.SetParent(tGuidePages, false);
                        tGuide._VideoPlayers[i] = tVideo.AddComponent<UnityEngine.Video.VideoPlayer>();
                        tGuide._RawImages[i] = tVideo.AddComponent<RawImage>();
                    }
                    Buttons(prefab, tGuide.m_ScaleParent, "TurtorialBtnClose");
                    break;
                case "MapSelectVoxelCategory":
                    // The row scrolls its tile grid sideways, from its top-left corner.
                    MapSelectVoxelCategory tRow = prefab.GetComponent<MapSelectVoxelCategory>();
                    ((RectTransform)prefab.transform).pivot = new Vector2(0, 1);
                    tRow.selfScrollRect.content = (RectTransform)tRow.contentGrid.transform;
                    tRow.selfScrollRect.vertical = false;
                    ButtonCall.Add(tRow.allPageBtn, tRow, "ClickAllBtn");
                    break;
                case "VoxBtnParUiHandleCommon":
                case "VoxBtnParUiHandleCommonCollection":
                    // The picture sits in a clipper (image and mask) over its shadow, beside the title; the delete button and the panel's OK and Cancel call the handle by name.
                    VoxBtnPartUiHandle tHandle = prefab.GetComponent<VoxBtnPartUiHandle>();
                    tHandle.shadowImage.transform.SetParent(tHandle.contentParent, false);
                    tHandle.contentImage.transform.SetParent(Own<Mask>(prefab, tHandle.contentParent, "Clipper").transform, false);
                    SceneBuilder.Add<Image>(prefab, tHandle.contentImage.transform.parent);
                    tHandle.titelText.transform.SetParent(tHandle.contentParent, false);
                    tHandle.deleteUiBtn.name = "DeleteBtn";
                    ButtonCall.Add(tHandle.deleteUiBtn, tHandle, "OnChildBtnClicked", "DeleteBtn");
                    foreach (string tName in new[] { "DeletePanelBtnOK", "DeletePanelBtnCancel" })
                    {
                        ButtonCall.Add(Own<RectTransform>(prefab, tHandle.deleteUiPanel.transform, tName).gameObject, tHandle, "OnChildBtnClicked", tName);
                    }
                    break;
                case "VoxelReplayPopup":
                    Buttons(prefab, prefab, "Popup_Close");
                    break;
                case "PixelReplayPopup":
                    // The replay's camera is orthographic and rendered by hand only.
                    Camera tReplayCamera = prefab.GetComponent<ColorZPixel.PixelReplayPopup>().modelCamera;
                    tReplayCamera.orthographic = true;
                    tReplayCamera.enabled = false;
                    break;
                case "MapSettingPopup":
                    // The debug button has a label; each toggle's thumb holds its knob; the debug clocks are in the debug panel.
                    MapSettingPopup tSetting = prefab.GetComponent<MapSettingPopup>();
                    Own<Text>(prefab, tSetting.debugBtn.transform, "Text");
                    foreach (Text tClock in new[] { tSetting.testTimeText1, tSetting.testTimeText2, tSetting.testTimeText3, tSetting.testTimeText4 })
                    {
                        tClock.transform.SetParent(tSetting.debugPanel.transform, false);
                    }
                    foreach (GameObject tThumb in new[] { tSetting.soundsUiThumb, tSetting.musicUiThumb, tSetting.scrollThumb })
                    {
                        Own<Image>(prefab, tThumb.transform, "Knob");
                    }
                    break;
                case "ShmupBulletManager":
                case "InvadersBulletManager":
                    // The pool's bullet prefab.
                    if (name == "ShmupBulletManager")
                    {
                        prefab.GetComponent<ShmupBulletManager>().BulletPrefab = Prefab("ShmupBullet");
                    }
                    else
                    {
                        prefab.GetComponent<InvadersBulletManager>().BulletPrefab = Prefab("InvadersBullet");
                    }
                    break;
                case "SpriteChangeAnimation":
                    // A three-frame loading animation at ten frames a second.
                    SpriteChangeAnimation tFrames = prefab.GetComponent<SpriteChangeAnimation>();
                    tFrames.mPrefix = "map_loading_";
                    tFrames.maxIndex = 2;
                    tFrames.framesPerSecond = 10;
                    break;
                case "Store_Main":
                    // The detail window is hidden until the detail button shows it.
                    StoreMainScreenSize tMain = prefab.GetComponent<StoreMainScreenSize>();
                    Field(prefab.GetComponent<TallenorStorePop>(), "m_DetailPanel", tMain.detailContentParentParent.gameObject);
                    tMain.detailContentParentParent.gameObject.SetActive(false);
                    break;
                case "prefabs/BoxParticle":
                    // A burst: the hint's particle sets looping itself.
                    prefab.GetComponent<ParticleSystem>().loop = false;
                    break;
                case "prefabs/PicaVoxelVolume":
                    // The volume's material.
                    prefab.GetComponent<PicaVoxel.Volume>().Material = new Material((Shader)null);
                    break;
                default:
                    break;
            }
        }

        /// <summary>Buttons on new children of parent: each name an id of TallenorUIButtonID, else a key. "field:Name" puts
        /// the button on the object of that field of a script on holder, "field/Name" on a new child of it.</summary>
        static void Buttons(GameObject holder, GameObject parent, params string[] names)
        {
            foreach (string tEntry in names)
            {
                string[] tParts = tEntry.Split(':', '/');
                string tName = tParts[tParts.Length - 1];
                object tField = tParts.Length > 1 ? holder.GetComponents<MonoBehaviour>().Select(m => Field(m, tParts[0])).FirstOrDefault(v => v != null) : null;
                GameObject tObject = tField as GameObject ?? (tField as Component)?.gameObject;
                if (tObject == null || tEntry.Contains('/'))
                {
                    GameObject tChild = new GameObject(tName, typeof(RectTransform));
                    tChild.transform.SetParent((tObject ?? parent).transform, false);
                    tObject = tChild;
                }
                TallenorUINormalButton tButton = tObject.AddComponent<TallenorUINormalButton>();
                Game.TallenorUIButtonID tId;
                if (Enum.TryParse(tName, out tId))
                {
                    tButton.ButtonID = tId;
                }
                else
                {
                    tButton.ButtonKey = tName;
                }
            }
        }

        /// <summary>A component of its own on a new child of parent, where filling would share one.</summary>
        static T Own<T>(GameObject root, Transform parent, string name) where T : Component
        {
            GameObject tObject = new GameObject(name, typeof(RectTransform));
            tObject.transform.SetParent(parent, false);
            return SceneBuilder.Add<T>(root, tObject.transform);
        }

        /// <summary>Reads a serialized field (a private one too; null where target has none), or links it to value.</summary>
        static object Field(object target, string field, object value = null)
        {
            System.Reflection.FieldInfo tField = target.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
            if (tField == null)
            {
                return null;
            }
            if (value != null)
            {
                tField.SetValue(target, value);
            }
            return tField.GetValue(target);
        }

        static GameObject BuildScene(string name)
        {
            switch (name)
            {
                case "Map":
                    return SceneBuilder.BuildScene(name, ("Main Camera", new[] { typeof(Camera) }),
                        ("Canvas", new[] { typeof(Canvas), typeof(CanvasScaler), typeof(GameCanvasBounds) }),
                        ("Canvas/MapScreen", new[] { typeof(MapScreenUiAdjustor) }),
                        ("Canvas/MapScreen/MapUi", new[] { typeof(MapSelectVoxelUiControl) }),
                        ("MapScene", new[] { typeof(MapSceneManager), typeof(MapSceneModule), typeof(ZenmeNia.VCSInfo.TallenorVCSInfoDisplayer) }));
                case "Painting":
                    return SceneBuilder.BuildScene(name, ("Main Camera", new[] { typeof(Camera) }),
                        ("PaintingScene", new[] { typeof(PaintingSceneManager) }),
                        ("Canvas", new[] { typeof(Canvas), typeof(CanvasScaler), typeof(BannerAdsUiLayoutAdjustor) }));
                case "Vox":
                    return SceneBuilder.BuildScene(name, ("Main Camera", new[] { typeof(Camera), typeof(CameraControl2) }),
                        ("Painting2dScene", new[] { typeof(Painting2dSceneManager) }),
                        ("Canvas", new[] { typeof(Canvas), typeof(CanvasScaler), typeof(BannerAdsUiLayoutAdjustor) }));
                case "Storebook":
                    return SceneBuilder.BuildScene(name, ("Main Camera", new[] { typeof(Camera) }),
                        ("PixelScene", new[] { typeof(PixelSceneManager), typeof(LongPressRecognizer) }),
                        ("Canvas", new[] { typeof(Canvas), typeof(CanvasScaler), typeof(BannerAdsUiLayoutAdjustor) }));
            }
            return null;
        }

        /// <summary>The prefab template for a name: a listed one, a component type of that name, or a plain popup.</summary>
        public static GameObject Prefab(string name)
        {
            GameObject tTemplate;
            if (s_Templates.TryGetValue(name, out tTemplate))
            {
                return tTemplate;
            }
            Type[] tTypes;
            if (!s_Prefabs.TryGetValue(name, out tTypes))
            {
                Type tType = FindType(name);
                if (tType != null)
                {
                    tTypes = new[] { tType };
                }
                else if (name.StartsWith("Store_FirstSession"))
                {
                    tTypes = new[] { typeof(TallenorStorePop), typeof(StoreFirstSessionScreen) };
                }
                else if (name.Contains("Pop") || name.StartsWith("Store_"))
                {
                    tTypes = new[] { typeof(GameGenericPopupBase) };
                }
                else
                {
                    return null;
                }
            }
            tTemplate = SceneBuilder.BuildTemplate(name.Substring(name.LastIndexOf('/') + 1), tTypes);
            string tKey;
            if (s_PopupKeys.TryGetValue(name, out tKey))
            {
                tTemplate.GetComponent<GameGenericPopupBase>().SetDefaultKey(tKey);
            }
            WirePrefab(name, tTemplate);
            GameGenericPopupBase tPopup = tTemplate.GetComponent<GameGenericPopupBase>();
            if (tPopup != null)
            {
                string[] tButtons;
                Buttons(tTemplate, (GameObject)Field(tPopup, "m_ScaleParent"), s_PopupButtons.TryGetValue(name.Replace("_hightScreen", ""), out tButtons) ? tButtons : new[] { "Popup_Close" });
            }
            s_Templates[name] = tTemplate;
            return tTemplate;
        }

        static Type FindType(string name)
        {
            return AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).SelectMany(a => a.GetExportedTypes())
                .FirstOrDefault(t => t.Name == name && typeof(Component).IsAssignableFrom(t));
        }

        public static void Clear()
        {
            s_Templates.Clear();
        }
    }
}
