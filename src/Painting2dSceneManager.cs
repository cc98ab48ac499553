/*
 * Runs a paint-by-number scene for one pixel picture. Start chooses the current item, and the
 * PreparePicture coroutine downloads its cell data and grayscale texture, builds a hint sprite for
 * each colour, the paint and record canvases and the grid mesh, and then replays the saved history
 * onto the canvas. Taps, long presses and drags from the camera control all go through OnDraw,
 * which turns a screen point into a cell and either paints that one cell with DrawPixel or
 * bucket-fills a region with the DrawArea coroutine. The remaining-pixel counters, the list of
 * unfinished dots and the saved history are updated together by these paths, and they drive the
 * palette counts, the finish button and the guide particle. When the picture is finished, or OK is
 * pressed, InitReplayIEnumerator redraws the history step by step while the video generator
 * records frames.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ZenmeNia;
using Game;
using TabTale;
using UnityEngine;

/// <summary>
/// Takes its scene lifecycle (listener hooks, Start, PlayStart/PlayEnd, button and back handling)
/// from GameGenericSceneBase. OnDraw, the particles and the guide all treat world x and y on the z
/// = 0 plane as cell coordinates, with cell (x, y) covering x to x + 1 and y to y + 1.
/// </summary>
public class Painting2dSceneManager : GameGenericSceneBase
{
    #region public fields
    /// <summary>
    /// Filled by injection; AddListeners subscribes onTap and OnScenePinch to these two signals.
    /// </summary>
    [Inject]
    public TapGestureSignal     tapGestureSignal    {get;set;}
    [Inject]
    public PinchGestureSignal   pinchGestureSignal  {get;set;}

    // Picture parts
    [Header("Picture parts")]
    public GameObject                   board;
    public GameObject                   grayscaleLayer;
    public GameObject                   hintsLayer;
    public GameObject                   paintLayer;
    public GameObject                   paintBoardRoot;
    public GameObject                   recordPaintLayer;
    /// <summary>
    /// Receives one button per picture colour, numbered from 1 in pictureColors order, and the
    /// remaining-pixel count for each number.
    /// </summary>
    public PixelPaletteUiControl        pallete;

    /// <summary>
    /// Raises the long-press, drag and draw events and holds the zoom state; the auto zoom-in and
    /// the zoom-out at completion also go through it.
    /// </summary>
    public CameraControl2               cameraControl;
    public Paintint2dReplayManager      replayManager;

    public GameObject                   PaintingUICanvas;
    public Animation                    m_ContinuousDrawingTip;
    public DebugInfoView                DebugView;

    /// <summary>
    /// Stays active from Start until PreparePicture has finished building the picture.
    /// </summary>
    public GameObject                   m_loading;

    #endregion
    
    #region private fields

    // Sprites
    [Header("Sprite")]
    private SpriteRenderer              paintSR;
    [Header("Sprite")]
    private SpriteRenderer              grayScaleSR;
    private Sprite                      paintSprite;
    private Sprite                      grayscaleSprite;
    private SpriteRenderer              recordPaintSR;
    private Sprite                      recordPaintSprite;


    private Texture2D                   grayscaleTexture;
    private Texture2D                   paintTexture;
    private Texture2D                   recordPaintTexture;

    //RemaingDots
    private List<int>                   m_RemaingDotsList = null;

    #region Color2DState
    /// <summary>
    /// Per-cell state: the expected colour number and the number currently painted. It also
    /// supplies colours and the neighbour search that DrawArea walks.
    /// </summary>
    private Color2DStateData            m_StateData;
    private BucketControl               m_BucketControl;
    #endregion

    #region Voxel Item Holder
    private VoxelItemHolder             m_VoxelItemHolder;
    #endregion      // Voxel Item Holder

    #region surpriseSprite
    public SpriteRenderer               surpriseSprite;
    /// <summary>
    /// Set when the item's keyWord contains "mystery". A cover sprite then sits over the picture,
    /// and while the camera is zoomed out past size 12 a tap only zooms in.
    /// </summary>
    private bool                        isSurpriseImage = false;
    #endregion

    #region Test Data
    public bool                         useRandomHolder;
    public int                          debuHolderIndex;

    #endregion      // Test Data

    #endregion

    #region private fields

    private PalettePixelButtonData          m_SelectedButtonData;
    /// <summary>
    /// Number of the selected palette colour. It is 0 in bucket mode and before any selection,
    /// which never matches a cell, because PreparePicture numbers colours from 1.
    /// </summary>
    private int                             currentColorIndex;
    /// <summary>
    /// True while the bucket button is selected. OnDraw then runs a fill instead of painting a
    /// single cell, and both long-press handlers return at once.
    /// </summary>
    private bool                            m_InPaintPotMode;
    private bool                            m_InLongDragMode = false;

    // Colors
    private Color                           currentColor = Color.white;

    /// <summary>
    /// Transparent fill used to blank the canvases and hint textures and to erase a cell in Clear
    /// mode.
    /// </summary>
    private Color                           emptyColor = new Color(1f, 1f, 1f, 0f);
    private Color                           halfEmptyColor = new Color(1f, 1f, 1f, 0.5f);
    /// <summary>
    /// Pixel colour written into every hint texture; its alpha is also the starting point of the
    /// selected hint's zoom lerp in UpdataLayerAlpha.
    /// </summary>
    private Color                           hintColor = new Color(0.82f, 0.82f, 0.82f, 1f);

    // grids
    private Color                           coloredGridColor = new Color(1f, 1f, 1f, 0f);
    /// <summary>
    /// emptyGridColor and wrongGridColor start with zero alpha, as coloredGridColor does.
    /// UpdataLayerAlpha rewrites these alphas from the zoom ratio before passing the colours to the
    /// mesh, so only their RGB values here persist.
    /// </summary>
    private Color                           emptyGridColor = new Color(0.5f, 0.5f, 0.5f, 0f);
    private Color                           wrongGridColor = new Color(1f, 0.0f, 0.0f, 0f);

    // Drawing
    private Dictionary<int, ColorData>      colors = new Dictionary<int, ColorData>();
    /// <summary>
    /// Holds the hint textures made for each colour in PreparePicture; ClearAsset is the only place
    /// that uses this list, to destroy them.
    /// </summary>
    private List<Texture>                   m_ClearTextureList = new List<Texture>();
    private ColorData                       m_SelectedColorData;
    /// <summary>
    /// Grid size from the picture data. A dot index maps to x = dot % columns and y = dot /
    /// columns, so dot 23 on a 10-column grid is cell (3, 2).
    /// </summary>
    private int                             columns;
    private int                             rows;
    private string                          pictureId = string.Empty;

    // Picture Data
    private PixelFileData                   m_PixelFileData;
    /// <summary>
    /// Maps a colour number to the grayscale texture pixel at that colour's first dot; SelectColor
    /// darkens this value to tint the selected hint.
    /// </summary>
    private Dictionary<int, Color>          grayScalColorDict;

    // Grayscale
    [Header("Drawing")]
    private FloatRange                      grayscaleRange = new FloatRange(0.4f, 1.0f);
    /// <summary>
    /// Together with grayscaleRange, turns the camera zoom ratio into the grayscale layer's alpha
    /// inside CalcGrayscaleAlpha.
    /// </summary>
    private FloatRange                      grayscaleAlphaRange = new FloatRange(0f, 1f);
    private Color                           m_SelectedGrayColor;

    // Empty grids
    private FloatRange                      emptyFrameRange = new FloatRange(0f, 0.9f);
    /// <summary>
    /// Turns the zoom ratio into the alpha of the empty-cell grid lines (CalcEmptyFrameAlpha).
    /// </summary>
    private FloatRange                      emptyFrameAlphaRange = new FloatRange(0f, 0.9f);

    // Grids and its numbers
    private FloatRange                      textAndFrameRange = new FloatRange(0.2f, 0.9f);
    /// <summary>
    /// Turns the zoom ratio into the alpha of the numbers and of wrong-cell frames
    /// (CalcTextAndFrameAlpha).
    /// </summary>
    private FloatRange                      textAndFrameAlphaRange = new FloatRange(0f, 1f);

    // Hints
    private FloatRange                      hintRange = new FloatRange(0f, 0.5f);
    private FloatRange                      hintAlphaRange = new FloatRange(0f, 0.5f);

    // TopPanel
    private FloatRange                      topPanelRange = new FloatRange(0.5f, 1f);
    private FloatRange                      topPanelAlphaRange = new FloatRange(0f, 1f);
    private float                           topPanelAlpha = 1f;

    // Mesh generator
    private Painting2DMeshGenerator         m_MeshGenerator;

    /// <summary>
    /// Makes sure the two 300x300 canvases are created only once per component. Sprites are cut
    /// from them with a columns-by-rows rect, so the grid must fit within 300 by 300 cells.
    /// </summary>
    private bool                            firstTimeCreateTextures = true;


    // camera
    [Header("Camera")]
    public float                            xEdgeMargin = 3f;

    /// <summary>
    /// Time.time at PlayStart; the abandoned and completed events report the whole seconds elapsed
    /// since then.
    /// </summary>
    private float                           timeCounter = 0;

    public AnimationCurve               surpriseAlphaCurve;

    private bool                        m_InZoom = false;
    /// <summary>
    /// Blocks OnDraw while a pinch is in progress and for 0.1 s after it ends.
    /// </summary>
    private bool                        m_InPinch = false;
    /// <summary>
    /// Once true, the one-time auto zoom-in no longer runs. It is set by an outward pinch, by the
    /// auto zoom itself, or by loading any saved history.
    /// </summary>
    private bool                        m_PinchPlayed = false;
    /// <summary>
    /// True while a DrawArea fill is running. It blocks drawing, the back button and scene button
    /// handling until the fill's background saving has finished.
    /// </summary>
    private bool                        m_InDrawArea = false;

    #region 完成按钮
    [Header("完成按钮")]
    public GameObject                   m_UITopRoot = null;
    public FinishButtonStateControl     m_FinishButtonState = null;
    #endregion          // 完成按钮

    /// <summary>
    /// Total cell count across all colours, fixed once PreparePicture is done. Comparing it with
    /// totalRemainingPixels tells whether the picture is still untouched and gives the progress
    /// fraction.
    /// </summary>
    private int                         totalPixels;
    private int                         totalRemainingPixels;
    //Total Pixels
    private float                       _CurrentFinishButtonProcress;

    /// <summary>
    /// Saved paint history for this picture, loaded in UpdateFromHistory. Single-cell paints, fills
    /// and the debug fill all write to it.
    /// </summary>
    private PixelSaveData               m_PixelData;
    private string                      historyFileName;

    /// <summary>
    /// While true, LateUpdate hands one frame per update to the video generator.
    /// </summary>
    private bool                        needTakeScreenShot = false;

    /// <summary>
    /// Overwritten in PreparePicture to 2% of all cells, clamped to 5..200: 1000 cells give 20, 100
    /// cells give 5, 20000 cells give 200. The guide only appears once this many cells or fewer
    /// remain.
    /// </summary>
    private int                         guidePixels = 5;

    #endregion          // private fields

    #region Particle
    [SerializeField]
    private Transform                   particleRoot;
    [SerializeField]
    private ParticleSystem              m_PrefabsParticle = null;
    [SerializeField]
    private ParticleSystem              m_GuideParticle = null;
    [SerializeField]
    private MeshRenderer                m_GuideQuad = null;
    /// <summary>
    /// Per-instance copy of the guide particle's material, created the first time ShowGuideParicle
    /// runs.
    /// </summary>
    private Material                    m_GuideParticleMat = null;

    /// <summary>
    /// Pool of burst particles for correct single-cell paints; a stopped entry is reused before a
    /// new one is loaded.
    /// </summary>
    private List<ParticleSystem>        mBoxParticles = new List<ParticleSystem>();

    /// <summary>
    /// Guide state: m_InGuideParticle is true from the moment the guide is scheduled, m_GuideDot is
    /// the cell being pointed at, and m_GuideLTDescr is the pending delayed call.
    /// </summary>
    private bool                        m_InGuideParticle = false;
    private int                         m_GuideDot = 0;
    private LTDescr                     m_GuideLTDescr = null;
    #endregion

    #region Import Image
    [SerializeField]
    private Camera                      mainCamera;
    [SerializeField]
    private Camera                      uiCamera;

    /// <summary>
    /// World centre of the guided cell; UpdateGudieParticlePos converts it into UI-camera space
    /// each time the camera moves.
    /// </summary>
    private Vector3                     m_GuidePos;
    #endregion

    #region overrides

    /// <summary>
    /// Every subscription made here has a matching removal in RemoveListeners; keep the two lists
    /// in step when adding a handler.
    /// </summary>
    protected override void AddListeners ()
    {
        base.AddListeners();

        tapGestureSignal.AddListener(onTap);
        pinchGestureSignal.AddListener(OnScenePinch);
        TallenorSignals.OnSelectColor.AddListener(OnPalletteButtonClick);

        cameraControl.OnLongPressDrag   += OnLongPressDrag;
        cameraControl.OnLongPressEvent  += OnLongPressDownUp;
        cameraControl.onDraw            += OnDraw;
        cameraControl.onDrag            += UpdateGudieParticlePos;
        replayManager.OnClose           += OnReplayModeClose;

        DebugSignals.ButtonSingal.AddListener(OnDebugButtonClick);

        GlobalData.checkPaleteBtnSignal.AddListener(CheckPaleteBtn);
    }

    /// <summary>
    /// Removes the handlers before calling the base, the reverse of the order used in AddListeners.
    /// </summary>
    protected override void RemoveListeners ()
    {
        tapGestureSignal.RemoveListener(onTap);
        pinchGestureSignal.RemoveListener(OnScenePinch);
        TallenorSignals.OnSelectColor.RemoveListener(OnPalletteButtonClick);

        cameraControl.OnLongPressDrag   -= OnLongPressDrag;
        cameraControl.OnLongPressEvent  -= OnLongPressDownUp;
        cameraControl.onDraw            -= OnDraw;
        cameraControl.onDrag            -= UpdateGudieParticlePos;
        replayManager.OnClose           -= OnReplayModeClose;

        DebugSignals.ButtonSingal.RemoveListener(OnDebugButtonClick);
        GlobalData.checkPaleteBtnSignal.RemoveListener(CheckPaleteBtn);

        base.RemoveListeners();
    }


    #region public overrides

    public override void Clear()
    {
        base.Clear();

        paintStateModel.ClearOperationsData();
    }

    #endregion

    #region protected overrides

    /// <summary>
    /// Raises the button click with buttonId event.
    /// </summary>
    /// <param name="button">Button.</param>
    /// <param name="buttonID">Button I.</param>
    protected override void OnButtonClickWithButtonId(TallenorUINormalButton button, TallenorUIButtonID buttonID)
    {
        // Scene buttons are ignored while a bucket fill is still running or saving.
        if (m_InDrawArea)
        {
            return;
        }


        switch (buttonID)
        {
            // OK starts the replay recording; InitReplay does nothing further if a replay is
            // already running.
            case TallenorUIButtonID.Common_Ok:
            {
                InitReplay();
            }
            break;

            default:
            {
                base.OnButtonClickWithButtonId(button, buttonID);
            }
            break;
        }
    }

            /// <summary>
            /// The back button is clicked.
            /// </summary>
    protected override void OnBackButtonClick()
    {
        // Same guard as for button clicks, so the scene cannot be left partway through a fill.
        if (m_InDrawArea)
        {
            return;
        }

        base.OnBackButtonClick();
    }

    #endregion

    #endregion 

    #region private methods
    #region Event Handlers

    /// <summary>
    /// Ignored during continuous drawing. While a Draw-mode colour is selected, picking any mode
    /// other than Clear may trigger the one-time auto zoom-in toward the grid centre. The new
    /// colour is then selected, long-drag mode is left and the guide timer is restarted.
    /// </summary>
    private void OnPalletteButtonClick(PalettePixelButtonData pData)
    {
        if (cameraControl.isContinuousDrawing)
        {
            return;
        }

        if (m_SelectedColorData != null && pData.mode != PixelDrawMode.Clear)
        {
            PlayZoomIn();
        }

        SelectColor(pData);

        cameraControl.isContinuousDrawing = false;
        StopLongDragMode();
        // Stopping first matters: PlayGuideParicle returns at once while a guide is pending, so
        // clearing it here lets the next call schedule a fresh 5 s delay.
        StopGuideParticle();
        PlayGuideParicle();
    }

    #endregion

    #region Monobehavior callbacks
    /// <summary>
    /// Shows the loading object and hides the finish button until PreparePicture has finished; the
    /// bucket control is taken from the main controller.
    /// </summary>
    protected override void Start()
    {
        base.Start();

        m_loading.SetActive(true);

        // 本地开发测试使用
        if(GlobalData.curVoxelItem == null)
        {
            if (useRandomHolder)
            {
                GlobalData.curVoxelItem = PixelConfigData.Instance.pixelItemsList[UnityEngine.Random.Range(0, PixelConfigData.Instance.pixelItemsList.Count)];
            }
            else
            {
                // Clamped to the list bounds: with 10 items and debuHolderIndex 50, index 9 is
                // used.
                GlobalData.curVoxelItem = PixelConfigData.Instance.pixelItemsList[Mathf.Clamp(debuHolderIndex, 0, PixelConfigData.Instance.pixelItemsList.Count - 1)];
            }
        }

        m_VoxelItemHolder = GlobalData.curVoxelItem;
        m_FinishButtonState.gameObject.SetActive(false);
        paintSR = paintLayer.GetComponent<SpriteRenderer>();

        grayScaleSR = grayscaleLayer.GetComponent<SpriteRenderer>();
        
        m_BucketControl = TallenorMainController.Instance.BucketControl;
        StartCoroutine(PreparePicture());
    }

    /// <summary>
    /// Must complete before any drawing can happen. It resets counters, waits for the picture data
    /// and the grayscale texture, then builds state in a fixed order: cells and colours, grayscale
    /// and record sprites, saved history, palette counts, finish state and layer alphas, and
    /// finally the guide, analytics and the optional opening zoom.
    /// </summary>
    private IEnumerator PreparePicture()
    {
        // clear
        currentColor = Color.white;
        currentColorIndex = 0;
        hintColor.a = 1f;
        totalRemainingPixels = 0;
        m_RemaingDotsList = new List<int>();

        // The callback stores the downloaded data; the lines that follow assume it has been set by
        // the time this yield returns.
        yield return GlobalData.StartDownloadPixelData(m_VoxelItemHolder,
            data =>
            {
                m_PixelFileData = data;
            });

        columns = m_PixelFileData.columns;
        rows = m_PixelFileData.rows;

        pictureId = m_VoxelItemHolder.itemName;

        cameraControl.SetCameraArea(columns, rows);

        if (TallenorDebugSettingsData.Instance.IsGodModeEnabled)
        {
            this.DebugView.SetInfo(m_PixelFileData);
        }

        // Cell state sized to the grid; the colour loop below registers every dot in it.
        m_StateData = new Color2DStateData(rows, columns);

        if (firstTimeCreateTextures)
        {
            paintTexture = new Texture2D(300, 300, TextureFormat.ARGB32, false);
            paintTexture.filterMode = FilterMode.Point;

            recordPaintTexture = new Texture2D(300, 300, TextureFormat.ARGB32, false);
            recordPaintTexture.filterMode = FilterMode.Point;

            firstTimeCreateTextures = false;
        }
        yield return GlobalData.StartDownloadPixelGrayTex(m_VoxelItemHolder,
            f => {
                this.grayscaleTexture = f;
            });

        // Grid lines and numbers come from this mesh; its colours are set later through
        // UpdataLayerAlpha.
        m_MeshGenerator = Painting2DMeshGenerator.CreateGenerator (m_PixelFileData, true, true);

		// draw empty canvases
        for (int x = 0; x < columns; x++)
        {
            for (int y = 0; y < rows; y++)
            {
                // Only the columns-by-rows corner is cleared, because the sprites never show any
                // other part of the 300x300 canvases.
                paintTexture.SetPixel(x, y, emptyColor);
                recordPaintTexture.SetPixel(x, y, emptyColor);
            }
        }

        grayScalColorDict = new Dictionary<int, Color> ();

        // Colour numbers start at 1 and follow the order of pictureColors. Palette buttons, hint
        // objects, the keys of colors and the indices stored in each cell all share this
        // numbering.
        int colorIndex = 0;

        foreach (var pictureColorData in m_PixelFileData.pictureColors)
        {
            colorIndex++;

            // Every dot starts out as remaining; UpdateFromHistory later removes the dots that are
            // already correct.
            m_RemaingDotsList.AddRange(pictureColorData.dots.ToArray ());

            // create color data
            var colorData = new ColorData();

            Color paintColor = pictureColorData.color.ToColor();
            Color grayColor = paintColor.ToGrayscale ();

            pallete.AddPaletteButton (colorIndex, paintColor, 0);

            // Each colour must have at least one dot, since its first dot supplies that colour's
            // grayscale sample.
            int idx = pictureColorData.dots [0];
            int gridX = idx % m_PixelFileData.columns;
            int gridY = (idx - gridX) / m_PixelFileData.columns;
               
            grayScalColorDict.Add (colorIndex, this.grayscaleTexture.GetPixel (gridX, gridY));

            // COLOR
            colorData.color = paintColor;

            // NUMBER
            colorData.number = colorIndex;
            colorData.totalPixels = pictureColorData.dots.Count;
            colorData.remainingPixels = colorData.totalPixels;
            totalRemainingPixels += colorData.remainingPixels;

            // One hint texture per colour, marking only that colour's cells; it is shown while the
            // colour is selected.
            Texture2D tempHintTexture = new Texture2D(columns, rows, TextureFormat.ARGB32, false);
            tempHintTexture.filterMode = FilterMode.Point;

            // draw empty hint canvases
            for (int x = 0; x < columns; x++)
            {
                for (int y = 0; y < rows; y++)
                {
                    tempHintTexture.SetPixel(x, y, emptyColor);
                }
            }

            // Draw dots at hint layers
            foreach (int dot in pictureColorData.dots)
            {
                int tempX = dot % m_PixelFileData.columns;
                int tempY = (dot - tempX) / m_PixelFileData.columns;

                tempHintTexture.SetPixel(tempX, tempY, hintColor);
                // Registers each cell with its expected colour number and a current index of 0,
                // meaning unpainted.
                m_StateData.AddItemData(new PixelItemData(dot, tempX, tempY, colorIndex, 0));
            }

            // Apply uploads the SetPixel changes to the GPU; without it the hint sprite would show
            // the old pixels.
            tempHintTexture.Apply(false, false);

            colorData.hintSR = CreateHint(tempHintTexture, colorIndex);

            colors.Add(colorIndex, colorData);

            m_StateData.AddColor(colorIndex, paintColor);
            
            m_ClearTextureList.Add(tempHintTexture);
        }

        // Taken before history is applied, so totalPixels counts every cell, including cells
        // painted in earlier sessions.
        totalPixels = totalRemainingPixels;

        guidePixels = Mathf.Clamp ((int)(totalRemainingPixels * 0.02f), 5, 200);

        #region Create Grayscale Layer

        // Old sprites are destroyed before new ones are created, so running this again does not
        // leave sprite objects behind.
        if (grayscaleSprite != null)
        {
            DestroyImmediate(grayscaleSprite, true);
        }

        grayscaleSprite = Sprite.Create (grayscaleTexture,
            new Rect (0, 0, columns, rows), Vector2.zero);
        grayScaleSR.color = Color.white;
        if (grayScaleSR.sprite != null)
        {
            DestroyImmediate (grayScaleSR.sprite, true);
        }
        grayScaleSR.sprite = grayscaleSprite;

        isSurpriseImage = m_VoxelItemHolder.keyWord.Contains("mystery");
        if (isSurpriseImage)
        {
            surpriseSprite.sprite = Resources.Load<Sprite>("map_cover_surprise_1");
            // The cover is sized to the grid width and centred on the grid.
            surpriseSprite.size = Vector2.one * columns;
            surpriseSprite.transform.localPosition = new Vector3 (
                columns*0.5f,
                rows*0.5f, 
                0);
        }
        surpriseSprite.gameObject.SetActive(isSurpriseImage);
        surpriseSprite.color = Color.white;
        #endregion

        #region Create RecordLayer
        // The record layer gets an empty sprite and stays hidden until a replay starts.
        recordPaintTexture.Apply(false, false);
        recordPaintSR = recordPaintLayer.GetComponent<SpriteRenderer>();

        if (recordPaintSprite != null)
        {
            DestroyImmediate(recordPaintSprite, true);
        }
        recordPaintSprite = Sprite.Create(recordPaintTexture, new Rect(0f, 0f, columns, rows),
            Vector2.zero);

        #endregion

        #region Initialize Record Layer
        if (recordPaintSR.sprite != null)
        {
            DestroyImmediate(recordPaintSR.sprite, true);
        }
        recordPaintSR.sprite = recordPaintSprite;
        recordPaintLayer.SetActive(false);
        #endregion

        // Must run after cells and counters exist, because it decrements remaining counts and
        // overwrites the current index of each cell from the save.
        UpdateFromHistory();

        foreach (ColorData colorData in colors.Values)
        {
            pallete.SetRemainingPixels(colorData.number, colorData.remainingPixels);
        }

        pallete.SetCurrentButton();

        // pInit is true here, so a picture that is already finished when loaded shows its finished
        // state without starting the replay.
        UpdateFinishButtonState(true);

        UpdataLayerAlpha();

        m_loading.SetActive(false);

        StartCoroutine(ShowVidePopup());

        PlayGuideParicle();

        var picName = m_VoxelItemHolder.itemName;
        int pictureChunkNum = m_VoxelItemHolder.chunkNum;
        // Progress reported to analytics is chunkNum minus the cells still unpainted.
        var progress = pictureChunkNum - this.totalRemainingPixels;
        var picColorNum = m_VoxelItemHolder.colorNum;

        // Imported pictures report the fixed "importImage" tag in place of the item keyword.
        if(GlobalData.curVoxelItem.isImport)
        {
            GameDDNA.DeltaDNA_MissionStarted(picName,
                                    			 progress,
                                    			 pictureChunkNum,
                                    			 picColorNum,
                                    			 StageDetailLevel.IMAGE_LEVEL,
                                    			 GlobalData.curVoxelItem.isNew,
                                    			 "importImage");
        }
        else
        {
            GameDDNA.DeltaDNA_MissionStarted(picName,
                                             progress,
                                             pictureChunkNum,
                                             picColorNum,
                                             StageDetailLevel.IMAGE_LEVEL,
                                             GlobalData.curVoxelItem.isNew,
                                             GlobalData.curVoxelItem.keyWord);
        }
        // For a surprise picture, touch is disabled while the camera eases over 2 s from the
        // widest size down to 12, refreshing zoom status and layer alphas at each step.
        if(isSurpriseImage && surpriseSprite.gameObject.activeInHierarchy)
        {

            TallenorMainController.Instance.TouchEnable = false;
            LeanTween.value(gameObject, this.cameraControl.maxCamOriSize, 12, 2).
            setEase(LeanTweenType.easeOutQuad).
            setOnUpdate ((float f) => {
                mainCamera.orthographicSize = f;
                this.cameraControl.SetZoomStatus();
                UpdataLayerAlpha ();
            }).setOnComplete(()=>{
                    TallenorMainController.Instance.TouchEnable = true;
            });
        }
        GlobalData.showBannerAdsSignal.Dispatch(true);
    }
    #endregion

#region Overrides

    protected override void PlayStart()
    {
        base.PlayStart();   
        timeCounter = Time.time;
    }

    /// <summary>
    /// Marks the record as painted if any paint happened this visit, reports an abandonment while
    /// cells remain, writes the thumbnail PNG, then hands over to the base and clears the paint
    /// flag.
    /// </summary>
    protected override void PlayEnd()
    {
        if (paintStateModel.havePaintOperation)
        {
            recordStateModel.curGridType = VoxelGridType.Painted;
        }

        var picName = m_VoxelItemHolder.itemName;
        var pictureChunkNum = m_VoxelItemHolder.chunkNum;
        var progress = pictureChunkNum - this.totalRemainingPixels;
        var picColorNum = m_VoxelItemHolder.colorNum;

        if (totalRemainingPixels > 0)
        {
			var timePlayed = Mathf.FloorToInt(Mathf.Abs(timeCounter - Time.time));
			GameDDNA.DeltaDNA_MissionAbandoned (
                                                picName,
                                                progress,
                                                pictureChunkNum, 
                                                picColorNum, 
                                                StageDetailLevel.IMAGE_LEVEL,
				                                GlobalData.curVoxelItem.isNew,
				                                PlayerPrefs.HasKey (VideoGuidePopup.GUIDEKEY_2D),
                                                timePlayed);
		}
        GlobalData.showBannerAdsSignal.Dispatch(false);

        SaveRecordTex ();
        base.PlayEnd();

        StopGuideParticle();
        paintStateModel.havePaintOperation = false;
    }

    /// <summary>
    /// Builds the thumbnail from the saved history rather than the live canvas: it copies the
    /// grayscale picture, overlays every history cell and writes a PNG to the path given by
    /// paintStateModel. The grayscale texture must be exactly columns by rows, or SetPixels32
    /// rejects its pixel array.
    /// </summary>
    private void SaveRecordTex()
    {
        int columns = m_PixelFileData.columns;
        int rows = m_PixelFileData.rows;

        Texture2D curTexture = new Texture2D(m_PixelFileData.columns, m_PixelFileData.rows, TextureFormat.RGB24,
            false);
        curTexture.filterMode = FilterMode.Point;
        curTexture.SetPixels32(grayscaleTexture.GetPixels32());

        // Reloads the history from storage instead of using m_PixelData.
        PixelSaveData pixelData = PixelSaveData.Load(m_VoxelItemHolder.itemName);

        foreach (KeyValuePair<int, PixelHistoryData> kvp in pixelData.historyDict)
        {
            bool isCorrect = kvp.Value.ok;
            Color paintColor = kvp.Value.color;

            // Wrong cells get half alpha and entries that are exactly white get zero alpha, the
            // same rules UpdateFromHistory applies.
            if (!isCorrect)
            {
                paintColor.a = 0.5f;
            }

            if (kvp.Value.color == Color.white)
            {
                paintColor.a = 0;
            }

            int dot = kvp.Key;
            int x = dot % columns;
            int y = (dot - x) / columns;

            curTexture.SetPixel(x, y, paintColor);
        }

        curTexture.Apply();

        var path = paintStateModel.GetScreenShotPath(m_VoxelItemHolder.itemName);

        var bytes = curTexture.EncodeToPNG();
        System.IO.File.WriteAllBytes(path, bytes);
        // The temporary texture is destroyed once it has been encoded.
        Destroy(curTexture);
    }

    /// <summary>
    /// Opens the 2D video guide popup after the current frame, unless the popup's key already
    /// exists in PlayerPrefs.
    /// </summary>
    public IEnumerator ShowVidePopup()
    {
        if(PlayerPrefs.HasKey(VideoGuidePopup.GUIDEKEY_2D))
        {
            yield break;
        }

        yield return new WaitForEndOfFrame();
        TallenorLoad.Instantiate("VodeoGuidePopup_2D",null);
    }
    #endregion

    private void CalcHintAlpha()
    {
        float ratio = hintRange.Ratio(CameraControl2.ZoomInRatio);
        hintColor.a = hintAlphaRange.EvaluateReversed(ratio);
    }

    /// <summary>
    /// Grayscale layer alpha comes from the shared zoom ratio, run through grayscaleRange and then
    /// grayscaleAlphaRange.
    /// </summary>
    private float CalcGrayscaleAlpha()
    {
        float ratio = grayscaleRange.Ratio(CameraControl2.ZoomInRatio);
        return grayscaleAlphaRange.Evaluate(ratio);
    }

    /// <summary>
    /// Writes only emptyGridColor.a; UpdataLayerAlpha then passes that colour to the mesh.
    /// </summary>
    private void CalcEmptyFrameAlpha()
    {
        float ratio = emptyFrameRange.Ratio(CameraControl2.ZoomInRatio);
        emptyGridColor.a = emptyFrameAlphaRange.EvaluateReversed(ratio);
    }

    private void CalcTextAndFrameAlpha()
    {
        float ratio = textAndFrameRange.Ratio(CameraControl2.ZoomInRatio);
        coloredGridColor.a = textAndFrameAlphaRange.EvaluateReversed(ratio);
        // Wrong-cell frames always use the same alpha as the numbers.
        wrongGridColor.a = coloredGridColor.a;
    }

    private void CalcTopPanelAlpha()
    {
        float ratio = topPanelRange.Ratio(CameraControl2.ZoomInRatio);
        topPanelAlpha = topPanelAlphaRange.Evaluate(ratio);
    }


    /// <summary>
    /// An outward pinch (positive delta) counts as the player's own zoom and turns off the auto
    /// zoom-in. The zoom pivots on the board point under the fingers, and layer alphas are
    /// refreshed even when the delta is zero.
    /// </summary>
    public void OnZoom (PinchGesture pinchGesture)
    {
        float pDelta = pinchGesture.Delta;

        if (pDelta > 0f)
        {
            m_PinchPlayed = true;
        }

        if (pDelta != 0f)
        {
            var touchPoint = GetPointForTouch(pinchGesture.Position);
            cameraControl.OnZoom(pinchGesture, touchPoint.x, touchPoint.y);
        }

        UpdataLayerAlpha ();
    }

    /// <summary>
    /// Called after every camera change (pinch, auto zoom, tweens, replay) so that each layer's
    /// fade follows the current zoom.
    /// </summary>
    private void UpdataLayerAlpha ()
    {
        Color grayscaleColor = grayScaleSR.color;
        grayscaleColor.a = CalcGrayscaleAlpha();
        grayScaleSR.color = grayscaleColor;

        Color surpriseColor = surpriseSprite.color;
        // Normalises the orthographic size between 6 and the widest size, then clamps it: with a
        // widest size of 20, size 13 gives 0.5, which surpriseAlphaCurve turns into the cover's
        // alpha.
        var f = (this.mainCamera.orthographicSize - 6) / (this.cameraControl.maxCamOriSize - 6);
        surpriseColor.a = this.surpriseAlphaCurve.Evaluate(Mathf.Clamp(f,0,1));
        surpriseSprite.color = surpriseColor;

        CalcEmptyFrameAlpha();
        CalcTextAndFrameAlpha();

        this.m_MeshGenerator.SetGridColor (emptyGridColor);
        this.m_MeshGenerator.SetNumberColor (coloredGridColor);

        if (m_SelectedColorData != null)
        {
            // The selected hint moves from hintColor toward the darkened grayscale sample as
            // ZoomInRatio goes from 0 to 1; Color.Lerp clamps the factor to that range.
            m_SelectedColorData.hintSR.color = Color.Lerp (hintColor, this.m_SelectedGrayColor, CameraControl2.ZoomInRatio);
        }

        // Keeps the guide particle on its cell after zooming.
        if (this.m_GuideParticle != null)
        {
            UpdateGudieParticlePos();
        }

        var pixelSnap = CameraControl2.ZoomInRatio == 1 ? 0f : 0;
        paintSR.material.SetFloat("PixelSnap", pixelSnap);
        grayScaleSR.material.SetFloat("PixelSnap", pixelSnap);
        if (this.m_SelectedColorData != null)
        {
            this.m_SelectedColorData.hintSR.material.SetFloat("PixelSnap", pixelSnap);
        }
    }

    /// <summary>
    /// Selecting the same button data again does nothing. Otherwise the previous hint is hidden
    /// first. Bucket mode then resets the colour index to 0 and logs the choice, Draw mode looks up
    /// the colour's hint and shows it tinted by the zoom level, and any other mode, such as Clear,
    /// leaves no hint selected.
    /// </summary>
    public void SelectColor(PalettePixelButtonData data)
    {
        if (m_SelectedButtonData == data)
        {
            return;
        }
        if (m_SelectedColorData != null)
        {
            m_SelectedColorData.hintSR.gameObject.SetActive(false);
        }

        m_SelectedButtonData = data;
        currentColor = data.color;
        currentColorIndex = data.numberIndex;

        Debug.LogError("FFFF " + currentColor);

        m_InPaintPotMode = data.mode == PixelDrawMode.DrawPot;
        if (m_InPaintPotMode)
        {
            GameDDNA.DeltaDNA_UiInteraction (
                GlobalData.curVoxelItem.itemName,
                "BucketButtonSelected_2D");

            currentColorIndex = 0;
        }

        if (data.mode == PixelDrawMode.Draw)
        {
            // numberIndex must be one of the colour numbers created in PreparePicture, or this
            // dictionary lookup throws; the 0.85 factor darkens the sample.
            this.m_SelectedGrayColor = this.grayScalColorDict[m_SelectedButtonData.numberIndex] * 0.85f;

            m_SelectedColorData = GetColorData(m_SelectedButtonData.numberIndex);
            m_SelectedColorData.hintSR.color = Color.Lerp (hintColor, this.m_SelectedGrayColor, CameraControl2.ZoomInRatio);
            m_SelectedColorData.hintSR.gameObject.SetActive(true);
        }
        else
        {
            m_SelectedColorData = null;
        }
    }

    /// <summary>
    /// Builds an inactive child of hintsLayer holding the hint sprite at sorting order 2. One-digit
    /// numbers are zero-padded in the name, so 3 gives "Hint_03" and 12 gives "Hint_12".
    /// </summary>
    private SpriteRenderer CreateHint(Texture2D hintTexture, int colorNumber)
    {
        string goName = "Hint_" + (colorNumber > 9 ? string.Empty : "0") + colorNumber;
        GameObject go = new GameObject(goName);
        go.transform.position = new Vector3(0, 0, 0);

        SpriteRenderer hintSR = go.AddComponent<SpriteRenderer>();
        Sprite hintSprite = Sprite.Create (hintTexture, 
            new Rect (0, 0, columns, rows), Vector2.zero);

        
        hintSR.sprite = hintSprite;
        hintSR.color = hintColor;
        go.SetActive(false);

        hintSR.sortingOrder = 2;
        go.transform.SetParent(hintsLayer.transform);

        return hintSR;
    }
    #region 点击绘制
    /// <summary>
    /// Taps that land on UI are not painted.
    /// </summary>
    private void onTap ( TapGesture pGesture )
    {
        if (cameraControl.TouchUI(pGesture.Position))
        {
            return;
        }

        OnDraw(pGesture.Position);
    }
    #endregion

    #region 长按
    /// <summary>
    /// Rasies the long press down/up event.
    /// </summary>
    public void OnLongPressDownUp(Vector3 screenPosition, bool down)
    {
        // Long presses paint nothing in bucket mode.
        if (m_InPaintPotMode) 
        {
            return;
        }

        // Press paints the cell under the finger and shows the continuous drawing tip; release
        // hides the tip and reschedules the guide.
        if (down) 
        {
            OnDraw(screenPosition);
            SetLongDragMode();
        }
        else
        {
            StopLongDragMode();
            PlayGuideParicle();
        }
    }

    /// <summary>
    /// Every drag phase, including Started and Ended, paints the cell under the finger; Ended also
    /// turns off continuous drawing on the camera control.
    /// </summary>
    private void OnLongPressDrag(DragGesture dragGesture)
    {
        if (m_InPaintPotMode)
        {
            return;
        }

        switch (dragGesture.Phase)
        {
            case ContinuousGesturePhase.Started:
            {
                this.m_InZoom = true;
            }
            break;

            case ContinuousGesturePhase.Updated:break;

            case ContinuousGesturePhase.Ended:
            {
                this.m_InZoom = false;
                this.cameraControl.isContinuousDrawing = false;
            }
            break;

        }

        OnDraw(dragGesture.Position);
    }
    #endregion

    #region 双指缩放
    /// <summary>
    /// A pinch start leaves long-drag mode. m_InPinch is cleared 0.1 s after the pinch ends, so
    /// draw events that arrive right after the fingers lift are still ignored.
    /// </summary>
    private void OnScenePinch (PinchGesture pinchGesture)
    {
        switch (pinchGesture.Phase)
        {
            case ContinuousGesturePhase.Started:
            {
                m_InPinch = true;
                this.StopLongDragMode();
            }
            break;

            case ContinuousGesturePhase.Updated:
            {
                OnZoom (pinchGesture);

                m_InPinch = true;
            }
            break;

            case ContinuousGesturePhase.Ended:
            {
                LeanTween.delayedCall (this.gameObject, 0.1f, () => {
                    m_InPinch = false;
                });
            }
            break;
        }
    }

    /// <summary>
    /// One-time zoom toward the grid centre. It is allowed only before any cell is painted
    /// correctly and before any earlier zoom, and it returns true when a zoom was started.
    /// </summary>
    private bool PlayZoomIn()
    {
        if (!m_PinchPlayed && totalPixels == totalRemainingPixels)
        {
            if (this.cameraControl.ShouldActivateAutoZoomIn() == true)
            {
                m_PinchPlayed = true;
                cameraControl.PlayTapZoomIn(columns/2, rows/2, () => 
                        {
                            UpdataLayerAlpha();
                        });
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Same rule, aimed at the touched cell, and never in Clear mode. OnDraw returns when this
    /// starts a zoom, so the first qualifying tap zooms instead of painting.
    /// </summary>
    private bool PlayZoomIn(int x, int y)
    {
        if (m_SelectedButtonData != null && m_SelectedButtonData.mode == PixelDrawMode.Clear)
        {
            return false;
        }

        if (!m_PinchPlayed && totalPixels == totalRemainingPixels)
        {
            if (this.cameraControl.ShouldActivateAutoZoomIn() == true)
            {
                m_PinchPlayed = true;
                cameraControl.PlayTapZoomIn(x, y, () =>
                {
                    UpdataLayerAlpha();
                });
                return true;
            }
        }
        return false;
    }
    #endregion

    #region 绘制
    /// <summary>
    /// Shared entry point for taps, long presses and drags. Nothing is drawn during an auto zoom, a
    /// pinch or a running fill, or when no palette button has been selected.
    /// </summary>
    public void OnDraw(Vector3 screenPosition)
    {
        if (cameraControl.AutoZoomActive)
        {
            return;
        }

        if (m_InPinch)
        {
            return;
        }

        if (m_InDrawArea)
        {
            return;
        }

        if (m_SelectedButtonData == null)
        {
            return;
        }

        Vector3 touchPoint = GetPointForTouch (screenPosition);

        // Flooring maps a board point to its cell: (3.7, 2.2) becomes (3, 2). Points to the left
        // of or below the grid floor to negative values and are rejected by the bounds check.
        int x = Mathf.FloorToInt(touchPoint.x);
        int y = Mathf.FloorToInt(touchPoint.y);

        // A touch outside the grid is ignored.
        if (x < 0 || x >= columns || y < 0 || y >= rows)
        {
            return;
        }

        // On a surprise picture, a tap while the orthographic size is above 12 only zooms the
        // camera to its maximum.
        if(isSurpriseImage)
        {
            if (mainCamera.orthographicSize > 12)
            {
                cameraControl.PlayTapZoomInMax(() =>
                {
                    UpdataLayerAlpha();
                });
                return;
            }

        }
        if (PlayZoomIn (x, y))
        {
            return;
        }

        if (m_InPaintPotMode)
        {
            StartCoroutine (DrawArea (x, y));
        }
        else
        {
            DrawPixel (x, y);
        }
    }

    /// <summary>
    /// Casts the Camera.main ray through the screen point onto the z = 0 plane and returns the
    /// point where it meets the plane.
    /// </summary>
    private Vector3 GetPointForTouch (Vector3 screenPosition)
    {
        var ray = UnityEngine.Camera.main.ScreenPointToRay(screenPosition);
        var plane = new Plane (Vector3.forward, Vector3.zero);
        float distance;
        plane.Raycast(ray, out distance);
        return ray.GetPoint(distance);
    }

    /// <summary>
    /// Paints one cell with the selected colour, or erases it in Clear mode, then updates the cell
    /// state, the saved history, the remaining-dot list and the guide.
    /// </summary>
    private void DrawPixel(int x, int y)
    {
        PixelItemData itemData = m_StateData.GetItemData (x, y);
        if (itemData == null)
        {
            return;
        }

        // Cells that are already correct are locked, and painting a cell with the index it already
        // holds does nothing.
        if (itemData.IsCorrect || itemData.curIndex == currentColorIndex)
        {
            return;
        }

        ColorData colorData = GetColorData (itemData.colorIndex);
        // A tap is ignored when the cell's own colour has no cells left. GetColorData returns null
        // for an unknown number, so the cell's colour must be registered in colors.
        if (colorData.remainingPixels == 0)
        {
            return;
        }

        if (m_SelectedButtonData.mode == PixelDrawMode.Draw)
        {
            // A cell counts as correct only when the selected number equals its expected number.
            // Wrong paint is drawn at half alpha and leaves the counters unchanged.
            bool isCorrect = itemData.colorIndex == currentColorIndex;

            if (isCorrect)
            {
                colorData.remainingPixels--;
                totalRemainingPixels--;
                pallete.UpdateRemainingPixels(colorData.number, colorData.remainingPixels);
                if (Color2DTestData.Instance.GetState("Particle"))
                {
                    ShowBoxParicle(x, y);
                }
            }

            var tColor = currentColor;
            if(!isCorrect)
            {
                tColor.a = 0.5f;
            }

            paintTexture.SetPixel (x, y, tColor);
        }
        else if (m_SelectedButtonData.mode == PixelDrawMode.Clear)
        {
            paintTexture.SetPixel (x, y, emptyColor);
        }
        // The test settings can switch off this Apply; the new pixel then reaches the GPU only at
        // a later Apply.
        if (Color2DTestData.Instance.GetState("Apply"))
        {
            paintTexture.Apply(false, false);
        }
        UpdateSprite();

        UpdateFinishButtonState();

        // Same row-major layout as the picture data: cell (3, 2) on a 10-column grid is dot 23.
        int dot = y * columns + x;

        // The cell state stores the selected index even for wrong paint, so a second tap with the
        // same colour is caught by the curIndex check above.
        m_StateData.SetItemData(x, y, currentColorIndex);
        UpdateHistory(dot, currentColor, itemData.colorIndex, currentColorIndex);

        // Stopping and replaying restarts the 5 s guide delay after every stroke.
        StopGuideParticle();
        PlayGuideParicle();
    }

    /// <summary>
    /// Bucket fill. A background task walks outward from the touched cell in waves. It records
    /// every cell that is not yet correct in the history with the touched colour, saves after each
    /// wave and queues the wave under a lock. This coroutine paints one queued wave every two
    /// frames, with a particle per cell. Counters change only after all waves are drawn, and
    /// m_InDrawArea stays set until the worker has finished saving.
    /// </summary>
    private IEnumerator DrawArea (int x, int y)
    {
        PixelItemData itemData = m_StateData.GetItemData (x, y);
        if (itemData == null)
        {
            yield break;
        }

        if (itemData.IsCorrect)
        {
            yield break;
        }

        // When the bucket control asks for its popup, the popup is shown and nothing is filled.
        bool shoulShowBucketPopup = this.m_BucketControl.ShouldShowBucketPopup();
        if (shoulShowBucketPopup)
        {
            this.m_BucketControl.ShowBucketPopup();
            yield break;
        }

        m_InDrawArea = true;
        StopGuideParticle();

        paintStateModel.havePaintOperation = true;

        paintStateModel.SaveOperationData(m_PixelData.pictureId, null);

        m_BucketControl.UseBucket();

        DateTime tStart = DateTime.Now;

        // Every cell in the fill receives the touched cell's expected colour.
        Color paintColor = m_StateData.GetColor (itemData.colorIndex);
        bool inSearch = true;

        List<List<PixelItemData>> drawList = new List<List<PixelItemData>>();

        int drawCount = 0;
        int drawIndex = 0;
   
        bool inSaveFile = false;

        // Runs through Loom.RunAsync. inSearch, inSaveFile, drawCount and drawList are how it
        // reports back to the coroutine loop below.
        Loom.RunAsync (() => {
            m_StateData.InitSearch ();
            m_StateData.AddSearchItem (itemData);

            List<PixelItemData> searchingList = new List<PixelItemData> () {
                itemData
            };

            while (true)
            {
                if (searchingList.Count == 0)
                {
                    inSearch = false;
                    inSaveFile = false;
                    break;
                }

                List<PixelItemData> childList = new List<PixelItemData>();

                foreach (PixelItemData child in searchingList)
                {
                    // Cells that are already correct are skipped: they are not redrawn, saved or
                    // counted.
                    if (child.IsCorrect)
                    {
                        continue;
                    }

                    m_PixelData.SetPoint (child.id, paintColor, child.colorIndex, child.colorIndex);
                    m_RemaingDotsList.Remove(child.id);
                    childList.Add (child);
                }
                inSaveFile = true;
                m_PixelData.Save();

                if (childList.Count > 0)
                {
                    drawCount += childList.Count;
                    lock (drawList)
                    {
                        drawList.Add(childList);
                    }
                }
                // The next wave comes from m_StateData.GetAroundList; an empty result ends the
                // search on the next pass.
                searchingList = m_StateData.GetAroundList (searchingList);
            }
        });

        while (true)
        {
            // Exits once the search is over and every queued wave has been drawn.
            if (!inSearch && drawIndex >= drawList.Count)
            {
                break;
            }


            // While the search is still running and no new wave is queued, waits one frame.
            if (inSearch && drawIndex >= drawList.Count)
            {
                yield return new WaitForEndOfFrame ();
                continue;
            }
            else if (drawIndex >= drawList.Count)
            {
                Debug.LogError ("************************ DrawArea ************************\ndrawList.Count == 0");
                yield return new WaitForEndOfFrame ();
                continue;
            }

            List<PixelItemData> childList;
            lock (drawList)
            {
                childList = drawList [drawIndex];
            }

            foreach (PixelItemData c in childList)
            {
                // Cell state is updated on the main thread as each wave is drawn, not by the
                // worker.
                c.curIndex = c.colorIndex;

                this.paintTexture.SetPixel(c.x, c.y, paintColor);
                ShowAreaParicle(c.x, c.y, paintColor);
            }

            drawIndex++;

            paintTexture.Apply (false, false);
            UpdateSprite ();

            yield return new WaitForEndOfFrame ();
            yield return new WaitForEndOfFrame ();
        }

        ColorData colorData = GetColorData(itemData.colorIndex);


        // drawCount is final here, because the loop can only exit after the search has ended; the
        // whole count is taken off the touched cell's colour.
        colorData.remainingPixels -= drawCount;
        totalRemainingPixels -= drawCount;

        pallete.UpdateRemainingPixels(colorData.number, colorData.remainingPixels);

        UpdateFinishButtonState();

        Debug.LogWarning ((DateTime.Now - tStart).ToString ());


        //wait 2 Frame end;
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();


        // Waits until the worker clears inSaveFile, which happens only when the search finishes.
        while (inSaveFile)
        {
            yield return new WaitForEndOfFrame();
        }
        m_InDrawArea = false;

        PlayGuideParicle();
    }

    private bool                        playFinishSound { get; set;}

    /// <summary>
    /// Shown progress is painted cells over total cells, scaled by 0.95 until the picture is
    /// complete: 50 of 100 gives 0.475 and 100 of 100 gives 1. The button appears after 15 correct
    /// cells, or only at completion for mystery pictures. At 1 it logs completion, plays the finish
    /// animation, records the item, zooms out and hides the grid and numbers; outside the initial
    /// load it also starts the replay after 0.5 s.
    /// </summary>
    private void UpdateFinishButtonState(bool pInit = false)
    {
        if (totalPixels == 0)
        {
            Debug.LogError("totalPixels == 0");
            return;
        }

        int currentRarePixel = totalPixels - totalRemainingPixels;

        if(totalRemainingPixels == 0)
        {
            this.surpriseSprite.gameObject.SetActive(false);
        }


        var progress = (float)currentRarePixel / totalPixels;

        progress = progress == 1 ? progress : progress * 0.95f;

        // Unchanged progress skips the rest; a value of 0 always passes, so the first call always
        // sets the button state.
        if (_CurrentFinishButtonProcress == progress && _CurrentFinishButtonProcress != 0f)
        {
            return;
        }

        _CurrentFinishButtonProcress = progress;

        var progressMinPixels = m_VoxelItemHolder.keyWord.Contains("mystery") ? totalPixels : 15;

        var showFinishITem = currentRarePixel >= progressMinPixels;
        m_FinishButtonState.gameObject.SetActive(showFinishITem);
        m_FinishButtonState.SetProcess(_CurrentFinishButtonProcress);

        if (ProcessFinished)
        {
            if (totalRemainingPixels == 0)
            {
                var picName = m_VoxelItemHolder.itemName;
                var pictureChunkNum = m_VoxelItemHolder.chunkNum;
                var picColorNum = m_VoxelItemHolder.colorNum;
                var timePlayed = Mathf.FloorToInt(Mathf.Abs(timeCounter - Time.time));
                GameDDNA.DeltaDNA_MissionCompleted (picName,
                                                    pictureChunkNum,
                                                    picColorNum, 
                                                    StageDetailLevel.IMAGE_LEVEL,
                                                    GlobalData.curVoxelItem.isNew,
                                                    m_VoxelItemHolder.keyWord,
                                                    timePlayed);
            }
            m_FinishButtonState.PlayFinishAnimation();

            paintStateModel.AddFinishedItem (m_VoxelItemHolder.itemName);

            this.cameraControl.MoveTo(1f);

            Color tTempColor = emptyGridColor;
            tTempColor.a = 0;

            this.m_MeshGenerator.SetGridColor (tTempColor);
            this.m_MeshGenerator.SetNumberColor (tTempColor);

            if (!pInit)
            {
                LeanTween.delayedCall (0.5f, () => {
                    InitReplay ();
                });

                if (isSurpriseImage)
                {
                    TallenorAudio.PlaySound(TallenorAudioID.LevelUp, false);
                }
            }
        }

        playFinishSound = true;
    }

    /// <summary>
    /// True only when progress is exactly 1, which the 0.95 scaling allows only once no cells
    /// remain.
    /// </summary>
    private bool ProcessFinished
    {
        get
        {
            return _CurrentFinishButtonProcress == 1f;
        }
    }

    /// <summary>
    /// Records a single-cell paint and keeps m_RemaingDotsList in step with it. When the expected
    /// index equals the painted index the dot is removed; any other paint adds it back once. Saving
    /// to storage depends on the test settings.
    /// </summary>
    public void UpdateHistory(int pDot, Color pColor, int colorIdnex, int current_ColorIndex)
    {
        paintStateModel.havePaintOperation = true;
        paintStateModel.SaveOperationData(m_PixelData.pictureId, null);

        m_PixelData.SetPoint(pDot, pColor, colorIdnex, current_ColorIndex);

        if (Color2DTestData.Instance.GetState("Save"))
        {
            m_PixelData.Save();
        }

        if (colorIdnex == current_ColorIndex)
        {
            m_RemaingDotsList.Remove(pDot);
        }
        else if (!m_RemaingDotsList.Contains(pDot))
        {
            m_RemaingDotsList.Add(pDot);
        }
    }

    /// <summary>
    /// Returns null for a number that is not in colors; UpdateFromHistory checks for that case.
    /// </summary>
    private ColorData GetColorData(int colorIndex)
    {
        if (colors.ContainsKey(colorIndex))
        {
            return colors[colorIndex];
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Replays the saved history onto the paint canvas, takes each correct entry off its colour's
    /// count and the total, removes those dots from the remaining list and restores each cell's
    /// painted index. m_PinchPlayed becomes true whenever any history exists, so the auto zoom-in
    /// is offered only on an untouched picture.
    /// </summary>
    private void UpdateFromHistory()
    {
        m_PixelData = PixelSaveData.Load(pictureId);

        // draw old colored dots
        foreach (var kvp in m_PixelData.historyDict)
        {
            PixelHistoryData tHistoryData = kvp.Value;

            bool isCorrect = tHistoryData.ok;
            Color paintColor = tHistoryData.color;

            if (!isCorrect)
            {
                paintColor.a = 0.5f;
            }

            // An entry that is exactly white is drawn fully transparent, overriding the half alpha
            // given to wrong cells.
            if (tHistoryData.color == Color.white)
            {
                paintColor.a = 0;
            }

            int dot = kvp.Key;
            int x = dot % columns;
            int y = (dot - x) / columns;

            paintTexture.SetPixel(x, y, paintColor);

            if (tHistoryData.ok)
            {
                ColorData colorData = GetColorData(tHistoryData.o_index);
                if (colorData != null)
                {
                    colorData.remainingPixels--;
                    totalRemainingPixels--;
                }

                m_RemaingDotsList.Remove(dot);
            }
            m_StateData.SetItemData(x,y, tHistoryData.c_index);
        }

        paintTexture.Apply(false, false);

        UpdateSprite ();
        
        m_PinchPlayed = !(m_PixelData.historyDict.Count == 0);
    }

    /// <summary>
    /// Debug fill: every cell not yet correct is written into the history with its right colour and
    /// painted, and each one is taken off the total. Every palette count is then set to zero and
    /// the finish state is refreshed.
    /// </summary>
    public void God()
    {
        Color paintColor = Color.white;

        int colorIndex = 0;
        foreach (PictureColorData data in m_PixelFileData.pictureColors)
        {
            colorIndex++;
            paintColor = data.color.ToColor();
            foreach (int dot in data.dots)
            {
                bool isUpdate = false;

                PixelHistoryData tItem = m_PixelData.GetItemHistory(dot);

                // Existing wrong entries are corrected in place; existing correct entries are left
                // alone and not counted again.
                if (tItem != null)
                {
                    if (!tItem.ok)
                    {
                        tItem.color = paintColor;
                        tItem.o_index = colorIndex;
                        tItem.c_index = colorIndex;

                        isUpdate = true;
                    }
                }
                else
                {
                    m_PixelData.SetPoint(dot, paintColor, colorIndex, colorIndex);
                    isUpdate = true;
                }

                if (isUpdate)
                {
                    int x = dot % columns;
                    int y = (dot - x) / columns;

                    paintTexture.SetPixel(x, y, paintColor);

                    totalRemainingPixels--;
                }
            }
        }

        paintTexture.Apply(false, false);
        m_PixelData.Save();

        paintStateModel.havePaintOperation = true;
        paintStateModel.SaveOperationData(m_PixelData.pictureId, null);

        foreach (ColorData colorData in colors.Values)
        {
            colorData.remainingPixels = 0;
            pallete.UpdateRemainingPixels(colorData.number, colorData.remainingPixels);
        }

        UpdateSprite();

        UpdateFinishButtonState();
    }

    /// <summary>
    /// Rebuilds the paint sprite after each change to the canvas, destroying the previous sprite
    /// first so each refresh does not leave one behind.
    /// </summary>
    private void UpdateSprite()
    {
        if (paintSprite != null)
        {
            DestroyImmediate(paintSprite, true);
        }

        paintSprite = Sprite.Create (paintTexture,
            new Rect (0, 0, columns, rows), Vector2.zero);

        if (paintSR.sprite != null)
        {
            DestroyImmediate (paintSR.sprite, true);
        }
        paintSR.sprite = paintSprite;
    }
    #endregion

    private bool     inReplaying {get;set;}

    #region Replay
    /// <summary>
    /// Banner ads are hidden on every call, even when a replay is already running.
    /// </summary>
    public void InitReplay()
    {
        GlobalData.shouldShowBannerAds = false;
        GlobalData.showBannerAdsSignal.Dispatch(false);
        if (inReplaying)
        {
            return;
        }

        StartCoroutine(InitReplayIEnumerator());
    }

    /// <summary>
    /// Replay and recording sequence: fix the camera at ratio 1, set up the video file, capture a
    /// first frame, hide the painting UI and mesh, start recording with a capture in LateUpdate
    /// every frame, redraw the history onto the record layer in timed batches, run the finish
    /// animation if complete, keep recording for at least 1 s, then stop, save and show the replay
    /// buttons.
    /// </summary>
    private IEnumerator InitReplayIEnumerator()
    {
        grayScaleSR.enabled = false;
        this.inReplaying = true;
        cameraControl.SetZoomEnable(false);
        cameraControl.SetRatio(1f);
        UpdataLayerAlpha();

        yield return new WaitForEndOfFrame();

        TallenorVideoGenerator tVidelGenerator = replayManager.VideoGenerator;
        tVidelGenerator.InitVideoConverter(m_VoxelItemHolder.itemName);
        replayManager.videoPath = Application.temporaryCachePath + "/" + tVidelGenerator.curVideoFile;

        // On Android the video path is left empty.
        if (Application.platform == RuntimePlatform.Android)
        {
            replayManager.videoPath = string.Empty;
        }

        yield return new WaitForEndOfFrame();

        tVidelGenerator.TakeShot();
        tVidelGenerator.SetFirstImage(Color.white);

        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        grayScaleSR.color = Color.white;

        PaintingUICanvas.SetActive(false);

        m_MeshGenerator.gameObject.SetActive(false);
        paintBoardRoot.SetActive(false);

        StopGuideParticle();
        replayManager.InitUI();
        replayManager.EnableReplayLayer(true);

        float tStartRecordTime = Time.time;
        tVidelGenerator.StartRecord();
        needTakeScreenShot = true;

        yield return new WaitForEndOfFrame();

        // The record canvas is blanked on every run, so a repeated replay starts from an empty
        // picture.
        for (int x = 0; x < columns; x++)
        {
            for (int y = 0; y < rows; y++)
            {
                recordPaintTexture.SetPixel(x, y, emptyColor);
            }
        }

        //如果直接由蒙层升起的话会出现一个边线。
        recordPaintLayer.SetActive(true);

        Dictionary<int, PixelHistoryData> tHistoryMap = m_PixelData.historyDict;
        recordPaintSR = recordPaintLayer.GetComponent<SpriteRenderer>();
        recordPaintSR.transform.localPosition = Vector3.zero;

        // Aims for about 10 s in total, at most 0.1 s per step. With 1000 entries the step is 0.01
        // s, below 0.02, so pCountLimit becomes 2. With 50 entries, 10 / 50 = 0.2 is clamped to
        // 0.1 and the limit stays 1.
        float pTimePerCount = Mathf.Clamp(10f / tHistoryMap.Count, 0, 0.1f);
        int pCountLimit = 1;

        if (pTimePerCount < 0.02f)
        {
            pCountLimit = Mathf.CeilToInt(0.02f / pTimePerCount);
        }

        int pCountIndex = 0;

        foreach (KeyValuePair<int, PixelHistoryData> tKVP in tHistoryMap)
        {
            bool isCorrect = tKVP.Value.ok;
            Color paintColor = tKVP.Value.color;

            if (!isCorrect)
            {
                paintColor.a = 0.5f;
            }

            int tDot = tKVP.Key;
            int x = tDot % columns;
            int y = (tDot - x) / columns;

            recordPaintTexture.SetPixel(x, y, paintColor);

            // pCountIndex cycles from 0 to pCountLimit, so the sprite is refreshed and the wait
            // taken once every pCountLimit + 1 entries: every third entry for a limit of 2 and
            // every second entry for a limit of 1.
            if (pCountIndex > pCountLimit)
            {
                pCountIndex = 0;
            }

            if (pCountIndex == 0)
            {
                recordPaintTexture.Apply(false, false);
                if (recordPaintSprite != null)
                {
                    DestroyImmediate(recordPaintSprite, true);
                }

                recordPaintSprite = Sprite.Create(recordPaintTexture,
                    new Rect(0, 0, columns, rows), Vector2.zero);

                if (recordPaintSR.sprite != null)
                {
                    DestroyImmediate(recordPaintSR.sprite, true);
                }
                recordPaintSR.sprite = recordPaintSprite;
                yield return new WaitForSeconds(pTimePerCount);
            }

            pCountIndex++;
        }
        recordPaintTexture.Apply(false, false);

        Debug.LogError("videoGenerator apply");

        // A finished picture hides the grayscale layer beneath the record layer.
        if (totalRemainingPixels == 0){
            grayScaleSR.color = Color.clear;
        }

        if (recordPaintSprite != null)
        {
            DestroyImmediate(recordPaintSprite, true);
        }

        recordPaintSprite = Sprite.Create(recordPaintTexture,
            new Rect(0, 0, columns, rows), Vector2.zero);

        if (recordPaintSR.sprite != null)
        {
            DestroyImmediate(recordPaintSR.sprite, true);
        }
        recordPaintSR.sprite = recordPaintSprite;

        yield return new WaitForSeconds(pTimePerCount);

        Debug.LogError("videoGenerator recordPaintSprite");
        replayManager.SetSpriteRenderer(recordPaintSR, recordPaintSprite,
            new Rect(0, 0, columns, rows));

        // The finish animation only plays when the picture is complete.
        if (ProcessFinished)
        {
            yield return replayManager.InitAnimation();
        }
        Debug.LogError("videoGenerator InitAnimation");

        yield return new WaitForEndOfFrame();

        needTakeScreenShot = false;
        float tTimeContinue = Time.time - tStartRecordTime;

        // Recording lasts at least 1 s: if the replay took 0.4 s, it waits another 0.6 s.
        if (tTimeContinue < 1)
        {
            yield return new WaitForSeconds(1 - tTimeContinue);
        }

        yield return new WaitForEndOfFrame ();
        yield return new WaitForEndOfFrame ();

        Debug.LogError("videoGenerator before end");
        tVidelGenerator.StopRecord();
        tVidelGenerator.SaveVideoFile();

        Debug.LogError("videoGenerator end");

        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        replayManager.SetLoadingActive(false);
        replayManager.EnableReplayButton(true);

        yield return null;
        replayManager.PlayButtonAnim(this.totalRemainingPixels == 0);
    }

    /// <summary>
    /// Runs after every Update, so one frame is captured per rendered frame while recording.
    /// </summary>
    private void LateUpdate()
    {
        if (needTakeScreenShot)
        {
            replayManager.VideoGenerator.TakeShot();
        }
    }

    /// <summary>
    /// Restores the painting view only when returning to painting, and StopAllCoroutines ends any
    /// replay still running. Otherwise only the grayscale renderer is re-enabled and inReplaying
    /// stays true, so InitReplay will not start another replay.
    /// </summary>
    private void OnReplayModeClose(bool pIsBackToPainting)
    {
        grayScaleSR.enabled = true;
        if (pIsBackToPainting)
        {
            replayManager.VideoGenerator.ClearAsset();

            StopAllCoroutines();
            recordPaintLayer.SetActive(false);
            m_MeshGenerator.gameObject.SetActive(true);
            paintBoardRoot.SetActive(true);
            grayScaleSR.color = Color.white;
            PaintingUICanvas.SetActive(true);
            cameraControl.SetZoomEnable(true);
            UpdataLayerAlpha();

            PlayGuideParicle();
            if (ProcessFinished)
            {
                m_FinishButtonState.PlayAnimation();
            }

            this.inReplaying = false;
        }
    }
    #endregion

    protected override void OnDestroy()
    {
        base.OnDestroy();
        ClearAsset ();
    }

    /// <summary>
    /// Destroys the sprites, textures and record renderer held in fields, plus every hint texture;
    /// the helper skips null entries, so this also works before PreparePicture has run.
    /// </summary>
    public void ClearAsset()
    {
        Action<UnityEngine.Object> destroy = (obj) =>
        {
            if (obj != null)
            {
                Destroy (obj);
            }
        };
            
        destroy (paintSprite);
        destroy (grayscaleSprite);

        destroy (recordPaintSR);
        destroy (recordPaintSprite);

        destroy (grayscaleTexture);
        destroy (paintTexture);
        destroy (recordPaintTexture);

        foreach (Texture t in m_ClearTextureList)
        {
            destroy (t);
        }
    }

    /// <summary>
    /// Reuses a stopped burst from the pool, or loads a new one under particleRoot, so the pool
    /// only grows while every burst is still playing. Bursts are smaller during continuous drawing
    /// and are tinted with the current colour.
    /// </summary>
    private void ShowBoxParicle(int x, int y)
    {
        ParticleSystem tParticleSystem = mBoxParticles.Find(box => box.isStopped);
        if (tParticleSystem == null)
        {
            ParticleSystem box = TallenorLoad.Instantiate<ParticleSystem>("prefabs/BoxParticle", particleRoot);
            mBoxParticles.Add(box);
            tParticleSystem = box;
        }
        if(cameraControl.isContinuousDrawing)
        {
            tParticleSystem.maxParticles = 5;
        }
        else
        {
            tParticleSystem.maxParticles = 10;
        }
        tParticleSystem.transform.position = new Vector3(x + 0.5f, y + 0.5f, 0);
        Renderer tRenderer = tParticleSystem.GetComponent<Renderer>();
        tRenderer.material.SetColor("_TintColor", currentColor);
        tParticleSystem.Play();
    }

    /// <summary>
    /// Creates a new particle object for each filled cell. The tint is written to the prefab
    /// renderer's shared material, not to the new instance's renderer.
    /// </summary>
    private void ShowAreaParicle(int x, int y, Color paintColor)
    {
        ParticleSystem particle = TallenorLoad.Instantiate<ParticleSystem>(m_PrefabsParticle.gameObject, particleRoot);
        particle.maxParticles = 5;
        particle.transform.position = new Vector3 (x + 0.5f, y + 0.5f, 0);
        Renderer tRenderer = m_PrefabsParticle.GetComponent<Renderer>();
        tRenderer.sharedMaterial.SetColor("_TintColor", paintColor);

        particle.gameObject.SetActive (true);

        particle.Play ();
    }

    /// <summary>
    /// Schedules the guide 5 s ahead, only when between 1 and guidePixels cells remain and
    /// continuous drawing is off; otherwise any guide is stopped. m_InGuideParticle is set when the
    /// guide is scheduled, so further calls do nothing until StopGuideParticle runs.
    /// </summary>
    private void PlayGuideParicle()
    {
        if (m_InGuideParticle)
        {
            return;
        }

        if (this.cameraControl.isContinuousDrawing 
            || totalRemainingPixels > guidePixels 
            || totalRemainingPixels == 0)
        {
            StopGuideParticle();
            return;
        }

        m_InGuideParticle = true;

        m_GuideLTDescr = LeanTween.delayedCall (5f, ShowGuideParicle);
    }

    /// <summary>
    /// Runs from the delayed call. It keeps pointing at the previous guided dot while that cell
    /// still needs paint, otherwise it picks a random remaining dot, then places the particle and a
    /// quad tinted with the colour m_StateData gives for that cell.
    /// </summary>
    private void ShowGuideParicle()
    {
        if (this.m_GuideParticleMat == null)
        {
            var tRenderer = this.m_GuideParticle.GetComponent<Renderer>();
            this.m_GuideParticleMat = Instantiate (tRenderer.material);
            tRenderer.material = m_GuideParticleMat;

            this.m_GuideParticle.loop = true;

            this.m_GuideQuad.sortingOrder = 2;
        }

        int dot = m_RemaingDotsList.GetRandomItem ();
        if (this.m_RemaingDotsList.Contains (m_GuideDot))
        {
            dot = this.m_GuideDot;
        }
            
        int x = dot % columns;
        int y = (dot - x) / columns;

        m_GuideDot = dot;

        this.m_GuidePos = new Vector3 (x + 0.5f, y + 0.5f, 0);

        UpdateGudieParticlePos ();

        Color paintColor = m_StateData.GetPixcelColor (x, y);

        m_GuideParticle.gameObject.SetActive (true);

        m_GuideParticle.Play ();

        m_GuideQuad.material.SetColor ("_Color", paintColor);

        this.m_GuideQuad.transform.position = this.m_GuidePos;

        m_GuideQuad.gameObject.SetActive (true);
    }

    /// <summary>
    /// Cancels the pending delayed call, hides both guide objects and resets m_GuideDot to 0.
    /// </summary>
    private void StopGuideParticle()
    {
        if (!this.m_InGuideParticle)
        {
            return;
        }

        if (this.m_GuideLTDescr != null)
        {
            LeanTween.cancel(this.m_GuideLTDescr.id);
        }

        if (this.m_GuideParticle != null)
        {
            this.m_GuideParticle.gameObject.SetActive (false);
        }

        m_InGuideParticle = false;

        m_GuideDot = 0;

        if (this.m_GuideQuad != null)
        {
            this.m_GuideQuad.gameObject.SetActive (false);
        }
    }

    /// <summary>
    /// Projects the cell centre through the main camera to screen space and back into the UI
    /// camera's world, so the particle follows its cell while the board pans and zooms. The scale
    /// is taken from the 0.3 to 0.5 range using 1 - ZoomInRatio.
    /// </summary>
    private void UpdateGudieParticlePos()
    {
        if (this.m_GuideParticle == null || !this.m_InGuideParticle)
        {
            return;
        }
            
        Vector3 pos2 = mainCamera.WorldToScreenPoint (this.m_GuidePos);
        Vector3 finalpos = uiCamera.ScreenToWorldPoint (pos2);

        this.m_GuideParticle.transform.position = finalpos;
        this.m_GuideParticle.transform.SetLocal_Z (0);

        var tRange = new FloatRange (0.3f, 0.5f);

        float ratio = tRange.Evaluate (1f - CameraControl2.ZoomInRatio);

        this.m_GuideParticle.transform.localScale = Vector3.one * ratio;
    }
    /// <summary>
    /// Does nothing if already in long-drag mode; otherwise it shows and plays the continuous
    /// drawing tip and hides the top UI root.
    /// </summary>
    private void SetLongDragMode()
    {
        if (this.m_InLongDragMode)
        {
            return;
        }
        this.m_InLongDragMode = true;
        this.m_ContinuousDrawingTip.gameObject.SetActive (true);
        this.m_ContinuousDrawingTip.Play ();

        this.m_UITopRoot.SetActive(false);

    }
    /// <summary>
    /// Undoes SetLongDragMode and brings the top UI root back.
    /// </summary>
    private void StopLongDragMode()
    {
        if (!this.m_InLongDragMode)
        {
            return;
        }

        this.m_InLongDragMode = false;
        this.m_ContinuousDrawingTip.gameObject.SetActive (false);
        this.m_UITopRoot.SetActive (true);
    }

    /// <summary>
    /// Debug keys: toggle the grid mesh, or bucket-fill all remaining regions either in list order
    /// or at random.
    /// </summary>
    private void OnDebugButtonClick (string key)
    {
        if (key == "hidemesh")
        {
            UpdateMeshActive ();
        }

        else if (key == "drawarea")
        {
            StartCoroutine (DrawAreaAll ());
        }
        else if (key == "drawarea_random")
        {
            StartCoroutine (DrawAreaAllRandom ());
        }
    }

    /// <summary>
    /// Fills one region at a time, waiting for each DrawArea to finish, seeded from the first
    /// remaining dot until none remain. It relies on each fill removing its dots from
    /// m_RemaingDotsList.
    /// </summary>
    private IEnumerator DrawAreaAll()
    {
        if (m_InDrawArea)
        {
            yield break;
        }

        while (true)
        {
            if (m_RemaingDotsList.Count == 0)
            {
                break;
            }

            int dot = m_RemaingDotsList [0];
            int x = dot % columns;
            int y = (dot - x) / columns;

            yield return DrawArea (x, y);
        }
    }

    /// <summary>
    /// Same loop, seeded from a random remaining dot each time.
    /// </summary>
    private IEnumerator DrawAreaAllRandom()
    {
        if (m_InDrawArea)
        {
            yield break;
        }

        while (true)
        {
            if (m_RemaingDotsList.Count == 0)
            {
                break;
            }

            int dot = m_RemaingDotsList.GetRandomItem ();
            int x = dot % columns;
            int y = (dot - x) / columns;

            yield return DrawArea (x, y);
        }
    }

    private void UpdateMeshActive ()
    {
        this.m_MeshGenerator.gameObject.SetActive (!this.m_MeshGenerator.gameObject.active);
    }

    #region UI Button

    /// <summary>
    /// Finds the first palette button at or after pIndex that still has cells left. It scrolls that
    /// button's container so the button's x, in its grandparent's space, lies between 170 and 610;
    /// an x of 100 moves the container right by 70. After 0.1 s it clicks the button, also
    /// selecting its colour during continuous drawing. The method returns right after scheduling,
    /// so the i captured by the lambda keeps its value.
    /// </summary>
    private void CheckPaleteBtn (int pIndex)
    {
        PalettePixelButton[] pChildBtns = this.pallete.GetComponentsInChildren<PalettePixelButton>();
        for (int i = pIndex; i < pChildBtns.Length; i++)
        {
            if (pChildBtns [i].remainingPixels > 0)
            {
                Transform tParent = pChildBtns [i].transform.parent.parent;
                Vector3 tPos = tParent.InverseTransformPoint (pChildBtns [i].transform.position);

                if (tPos.x < 170)
                {
                    float x = pChildBtns [i].transform.parent.localPosition.x - (tPos.x - 170);
                    LeanTween.moveLocalX (pChildBtns [i].transform.parent.gameObject, x, 0.3f);
                }
                else if (tPos.x > 610)
                {
                    float x = pChildBtns [i].transform.parent.localPosition.x - (tPos.x - 610);
                    LeanTween.moveLocalX (pChildBtns [i].transform.parent.gameObject, x, 0.3f);
                }

                LeanTween.delayedCall (0.1f, ()=> {
                    if (this.cameraControl.isContinuousDrawing)
                    {
                        this.SelectColor (pChildBtns [i].m_Data);
                    }
                    pChildBtns [i].ClickButtonUi ();
                });
                return;
            }
        }
    }
    #endregion

    /// <summary>
    /// Debug key R: jumps to the widest camera size, then eases to 6 over testZoomTime seconds,
    /// updating zoom status and layer alphas at each step.
    /// </summary>
    private void Update()
    {
        if (Input.GetKeyDown (KeyCode.R))
        {
            this.mainCamera.orthographicSize = this.cameraControl.maxCamOriSize;
            LeanTween.value (gameObject, this.cameraControl.maxCamOriSize, 6, testZoomTime).setOnUpdate ((float f) => {
                mainCamera.orthographicSize = f;
                this.cameraControl.SetZoomStatus();
                UpdataLayerAlpha ();
            });
        }
    }
    /// <summary>
    /// Length in seconds of the R-key debug zoom in Update.
    /// </summary>
    public float testZoomTime = 30f;
    #endregion // private methods
}
