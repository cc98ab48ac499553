/*
 * Runs a pixel-by-number painting scene. StartPrepareTex loads the picture data, sizes the camera
 * and grid, and restores saved paint records before building cells, the grayscale picture, the
 * palette and the UI; only after that does it subscribe to gesture signals. Taps, long-press drags
 * and bucket fills paint PixelQuads through cellGenerator, and each change is recorded in
 * cellGenerator.paintRecordDic, which SavePaintHistory writes as one JSON line per cell. The
 * camera's orthographic size, between 5 and maxCamSize, drives SetTextureColors, which fades the
 * overlays and recomputes the pan limits. Finished-pixel events count down the remaining pixels,
 * which updates the finish button and ends in a zoom-out and replay; PlayEnd saves the history and
 * a PNG snapshot, then unsubscribes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using ZenmeNia;
using System.IO;
using System;
using LitJson;
using Game;
using ColorZPixel;

public class PixelSceneManager : GameGenericSceneBase
{
	/// <summary>
	/// Set to Time.time in PlayStart; completion and abandon analytics report the elapsed whole
	/// seconds measured from it.
	/// </summary>
	private float timeCounter = 0f;
	#region
	[Header ("底板网格")]
	public Pixel2dGridGenerator gridGenerator;
	public Pixel2dCellGenerator cellGenerator;
	/// <summary>
	/// Stays false until StartPrepareTex has finished, and AutoZoomIn does nothing while it is
	/// false.
	/// </summary>
	bool assetIsReady = false;
	public SpriteRenderer grayScaleTex;
	Camera mainCam;
	public Camera uiCam;
	public bool useRandomHolder;
	public int debuHolderIndex;
	/// <summary>
	/// StartPrepareTex replaces this with 17/15 of the column count, for example 34 for 30 columns.
	/// It is the fully zoomed-out size and the upper pinch limit.
	/// </summary>
	float maxCamSize = 5;
	PixelFileData pixelFileData = new PixelFileData();
	/// <summary>
	/// Fully transparent; painting with this color is recorded as an erase.
	/// </summary>
	Color32 clearColor = new Color32(0, 0, 0, 0);
	public Color selectTipColor = new Color(0f, 0f, 0f, 0.7f);
	/// <summary>
	/// Chunks whose quads had their tip color changed. They must be passed to UpdateChunkColor
	/// before the change shows.
	/// </summary>
	List<PixelChunk> tipChunks = new List<PixelChunk>();
	/// <summary>
	/// Remaining-pixel threshold at or below which the hint effect is scheduled. InitCommonUis
	/// recomputes it from the total.
	/// </summary>
	int completeTipCount = 5;
	Color completeTipShowColor = Color.white;
	Color32 completeTipHideColor = new Color32 (255, 255, 255, 150);
	[Inject]
	public TapGestureSignal tapGestureSignal { get; set; }
	[Inject]
	public UpEventSignal upEventSignal { get; set; }
	[Inject]
	public DragGestureSignal dragGestureSignal { get; set; }
	[Inject]
	public PinchGestureSignal pinchGestureSignal { get; set; }

	/// <summary>
	/// Runs only at the end of StartPrepareTex, so no gesture reaches the handlers before the cells
	/// and palette exist. RemoveFingerGestureEvent in PlayEnd undoes the subscriptions.
	/// </summary>
	void AddFingerGestureEvent()
	{
		tapGestureSignal.AddListener (OnTapEvnet);
		upEventSignal.AddListener (OnFingerUpEvent);
		dragGestureSignal.AddListener (OnDragEvent);
		pinchGestureSignal.AddListener (OnPinchEvent);
		this.GetComponent<LongPressRecognizer> ().enabled = true;
		this.GetComponent<LongPressRecognizer> ().OnGesture += OnLongPressEvent;
		dragPaintTipUi.SetActive (enableDragPaint);
	}

	void RemoveFingerGestureEvent()
	{
		tapGestureSignal.RemoveListener (OnTapEvnet);
		upEventSignal.RemoveListener (OnFingerUpEvent);
		dragGestureSignal.RemoveListener (OnDragEvent);
		pinchGestureSignal.RemoveListener (OnPinchEvent);
		this.GetComponent<LongPressRecognizer> ().OnGesture -= OnLongPressEvent;
	}

	/// <summary>
	/// Ignored while input is blocked, no palette button is selected, or a bucket fill is running
	/// (enablePaint false). Only rays that hit the cell generator's own collider count.
	/// </summary>
	void OnTapEvnet(TapGesture pGesture)
	{
		if (!enableOperation || curPaletteBtn == null || !enablePaint) {
			return;
		}
		Vector3 tapWorldPos = mainCam.ScreenToWorldPoint (pGesture.Position);
		// The ray starts one unit behind the tapped world point and runs along +z, so it crosses
		// the 2D collider under the finger.
		RaycastHit2D pRaycastHit2D = Physics2D.Raycast (tapWorldPos + Vector3.back, Vector3.forward);
		if (pRaycastHit2D.transform == cellGenerator.transform) {
			switch (curPaletteBtn.mode) {
			case PixelDrawMode.DrawPot:
				// Bucket fills run as a coroutine over several frames.
				StartCoroutine (StartBucketPaint (pRaycastHit2D.point));
				break;
			case PixelDrawMode.Clear:
				PixelQuad clearPaintQuad = cellGenerator.GetPixelQuad (pRaycastHit2D.point);
				// Only a non-empty cell is erased. Tapping an empty cell instead re-arms the hint
				// timer.
				if (clearPaintQuad != null && clearPaintQuad.curColor != clearColor) {
					UpdatePaintHistory (clearPaintQuad, clearColor, true);
					cellGenerator.PaintQuad (clearPaintQuad, clearColor);
				}
				else
				{
					PlayCompleteTipParticel ();
				}
				break;
			case PixelDrawMode.Draw:
				// On a mystery image zoomed out past size 8, the tap only zooms toward the point.
				// Clearing zoomInPlayed first lets AutoZoomIn run, and nothing is painted.
				if (isSurpriseImage && mainCam.orthographicSize > 8f)
				{
					zoomInPlayed = false;
					AutoZoomIn (pRaycastHit2D.point, 8f);
					return;
				}
				// Before any zoom-in has happened, the tap zooms to size 5 instead of painting.
				// AutoZoomIn sets zoomInPlayed, so the next tap paints.
				if (!zoomInPlayed)
				{
					AutoZoomIn (pRaycastHit2D.point);
					return;
				}
				PixelQuad paintQuad = cellGenerator.GetPixelQuad (pRaycastHit2D.point);
				// Painting a cell again with its current color is skipped, so no history record is
				// written for it. isFinished is read after PaintQuad, so the particle plays only
				// when the quad reports finished after this paint.
				if (paintQuad != null && paintQuad.curColor != curPaletteBtn.color) {
					UpdatePaintHistory(paintQuad, curPaletteBtn.color);
					cellGenerator.PaintQuad (paintQuad, curPaletteBtn.color);
					if (paintQuad.isFinished) {
						PlayPaintParticle (paintQuad.correctColor, pRaycastHit2D.point, Space.World);
					}
				}
				else
				{
					PlayCompleteTipParticel();
				}
				break;
			}
		}
	}

	/// <summary>
	/// Lifting the finger ends the drag-paint mode started by a long press. The hint is re-armed
	/// only if that mode was on.
	/// </summary>
	void OnFingerUpEvent(FingerUpEvent pUpEvent)
	{
		if (!enableOperation) {
			return;
		}
		bool pTipShowed = enableDragPaint;
		enableDragPaint = false;
		dragPaintTipUi.SetActive (enableDragPaint);
		if (pTipShowed) {
			PlayCompleteTipParticel ();
		}
	}

	/// <summary>
	/// Turns on drag-paint mode for Draw and Clear but not for the bucket, and is ignored during a
	/// pinch. A zoomed-out mystery image only zooms and returns; the first-zoom case zooms and
	/// still enables drag painting.
	/// </summary>
	void OnLongPressEvent(LongPressGesture pGesture)
	{
		if (!enableOperation || isPinching) {
			return;
		}
		if (curPaletteBtn != null && curPaletteBtn.mode != PixelDrawMode.DrawPot && enablePaint) {
			if (isSurpriseImage && mainCam.orthographicSize > 8f)
			{
				Vector3 tapWorldPos = mainCam.ScreenToWorldPoint (pGesture.Position);
				RaycastHit2D pRaycastHit2D = Physics2D.Raycast (tapWorldPos + Vector3.back, Vector3.forward);
				if (pRaycastHit2D.transform == cellGenerator.transform) {
					zoomInPlayed = false;
					AutoZoomIn (pRaycastHit2D.point, 8f);
					return;
				}
			}
			if (!zoomInPlayed)
			{
				Vector3 tapWorldPos = mainCam.ScreenToWorldPoint (pGesture.Position);
				RaycastHit2D pRaycastHit2D = Physics2D.Raycast (tapWorldPos + Vector3.back, Vector3.forward);
				if (pRaycastHit2D.transform == cellGenerator.transform) {
					AutoZoomIn (pRaycastHit2D.point);
				}
			}
			enableDragPaint = true;
			dragPaintTipUi.SetActive (enableDragPaint);
		}
	}
		
	/// <summary>
	/// Screen position of the current drag anchor. ProcessDragToMove re-projects it after each pan.
	/// </summary>
	private Vector3 startDragPos = Vector3.zero;
	bool enableDrag;
	/// <summary>
	/// Pan limits packed as (minX, minY, maxX, maxY). SetTextureColors recomputes them from the
	/// zoom.
	/// </summary>
	Vector4 dragEdgeVec = Vector4.zero;

	/// <summary>
	/// enableDrag is latched when the drag starts. A drag that begins on UI stays ignored for its
	/// whole length, and one that begins on the canvas continues even if it passes over UI. Each
	/// update either paints the cell under the finger or pans the camera.
	/// </summary>
	void OnDragEvent(DragGesture pGesture)
	{
		switch (pGesture.Phase) {
		case ContinuousGesturePhase.Started:
			startDragPos = pGesture.Position;
			enableDrag = enableOperation;
			break;
		case ContinuousGesturePhase.Updated:
			if (enableDrag) {
				if (enableDragPaint) {
					Vector3 tapWorldPos = mainCam.ScreenToWorldPoint (pGesture.Position);
					RaycastHit2D pRaycastHit2D = Physics2D.Raycast (tapWorldPos + Vector3.back, Vector3.forward);
					if (pRaycastHit2D.transform == cellGenerator.transform && curPaletteBtn != null) {
						// In Clear mode the cell is painted transparent and the record is stored
						// as an erase.
						Color32 pColor = curPaletteBtn.mode == PixelDrawMode.Clear ? clearColor : curPaletteBtn.color;
						PixelQuad pQuad = cellGenerator.GetPixelQuad (pRaycastHit2D.point);
						if (pQuad != null && pQuad.curColor != pColor) {
							UpdatePaintHistory(pQuad, pColor, curPaletteBtn.mode == PixelDrawMode.Clear);
							cellGenerator.PaintQuad (pQuad, pColor);
							if (pQuad.isFinished) {
								PlayPaintParticle (pQuad.correctColor, pRaycastHit2D.point, Space.World);
							}
						}
					}
				} else {
					ProcessDragToMove (pGesture.Position);
				}
			}
			break;
		case ContinuousGesturePhase.Ended:
			break;
		}
	}

	/// <summary>
	/// Moves the camera by the world-space gap between the anchor and the finger, so the content
	/// under the finger follows it. For example, an anchor at world x 2 and a finger at x 1 move
	/// the camera +1 before clamping. Re-projecting the anchor through the moved camera means the
	/// next update applies only new movement.
	/// </summary>
	void ProcessDragToMove(Vector2 pDragScreenPos)
	{
		Vector3 startWorldPos = mainCam.ScreenToWorldPoint (startDragPos);
		Vector3 pCurWorldPoint = mainCam.ScreenToWorldPoint (pDragScreenPos);
		mainCam.transform.position = GetLimitedPosInEdge (mainCam.transform.position + startWorldPos - pCurWorldPoint);
		startDragPos = mainCam.WorldToScreenPoint (startWorldPos);
	}

	/// <summary>
	/// True between the pinch's Started and Ended phases; it blocks long presses.
	/// </summary>
	bool isPinching;

	/// <summary>
	/// Every phase applies the zoom step, including Started and Ended. The size drops by
	/// Delta×deltaTime×10 and is clamped to [5, maxCamSize]; Delta 3 at deltaTime 0.02 shrinks it
	/// by 0.6. A pinch inward marks zoomInPlayed, and a pinch outward eases the camera back inside
	/// the tighter limits.
	/// </summary>
	void OnPinchEvent(PinchGesture pGesture)
	{
		if (!enableOperation) {
			return;
		}
		switch (pGesture.Phase) {
		case ContinuousGesturePhase.Started:
			isPinching = true;
			break;
		case ContinuousGesturePhase.Ended:
			isPinching = false;
			break;
		}
		mainCam.orthographicSize = Mathf.Clamp (mainCam.orthographicSize - pGesture.Delta * Time.deltaTime * 10, 5f, maxCamSize);
		SetTextureColors (); 
		if (pGesture.Delta > 0) {
			zoomInPlayed = true;
		} else {
			// At deltaTime 0.02 or more the factor reaches 1 and Lerp clamps it, so the camera
			// snaps inside the limits. At 60 fps it moves about 83% of the way.
			mainCam.transform.position = Vector3.Lerp (mainCam.transform.position, GetLimitedPosInEdge (mainCam.transform.position), Time.deltaTime * 50f);
		}
	}

	/// <summary>
	/// Set once a zoom-in has happened (automatic, pinch, or the mystery intro). While set,
	/// AutoZoomIn is skipped.
	/// </summary>
	bool zoomInPlayed = false;

	/// <summary>
	/// Tweens the size to pSize and the camera to pPos over one second with ease-out. It runs at
	/// most once until zoomInPlayed is cleared again.
	/// </summary>
	void AutoZoomIn(Vector3 pPos, float pSize = 5f)
	{
		if (!assetIsReady || zoomInPlayed) {
			return;
		}
		zoomInPlayed = true;
		// Each tween step refreshes the overlays and pan limits for the new size.
		LeanTween.value (this.gameObject, mainCam.orthographicSize, pSize, 1f).setEase (LeanTweenType.easeOutQuad).setOnUpdate ((float f) => {
			mainCam.orthographicSize = f;
			SetTextureColors ();
		});
		LeanTween.move (mainCam.gameObject, pPos, 1f).setEase (LeanTweenType.easeOutQuad);
	}

	/// <summary>
	/// Clamps x to [dragEdgeVec.x, dragEdgeVec.z] and y to [dragEdgeVec.y, dragEdgeVec.w], leaving
	/// z unchanged. With limits of ±6, the point (8, -7) becomes (6, -6).
	/// </summary>
	Vector3 GetLimitedPosInEdge(Vector3 pCurPos)
	{
		if (pCurPos.x < dragEdgeVec.x)
		{
			pCurPos.x = dragEdgeVec.x;
		}
		else if (pCurPos.x > dragEdgeVec.z)
		{
			pCurPos.x = dragEdgeVec.z;
		}
		if (pCurPos.y < dragEdgeVec.y)
		{
			pCurPos.y = dragEdgeVec.y;
		}
		else if (pCurPos.y > dragEdgeVec.w)
		{
			pCurPos.y = dragEdgeVec.w;
		}
		return pCurPos;
	}

	/// <summary>
	/// The order matters: the data must arrive before the grid and camera are sized, and the
	/// records are assigned to cellGenerator before CreateCells runs. InitPaletes must precede
	/// InitCommonUis, because the latter reads the totals it sums. End-of-frame waits split the
	/// steps across frames.
	/// </summary>
	IEnumerator StartPrepareTex()
	{
		mainCam = Camera.main;
		// If the download never invokes this callback, pixelFileData keeps its empty default.
		Action<PixelFileData> getPixelFileAc = (PixelFileData f) => {
			pixelFileData = f;
		};
		// Used when no item was chosen beforehand. A random item, or the debug index clamped into
		// range, is taken; index 99 with 10 items picks item 9.
		if (GlobalData.curVoxelItem == null) {
			if (this.useRandomHolder) {
				GlobalData.curVoxelItem = PixelConfigData.Instance.pixelItemsList [UnityEngine.Random.Range (0, PixelConfigData.Instance.pixelItemsList.Count)];
			} else {
				GlobalData.curVoxelItem = PixelConfigData.Instance.pixelItemsList [Mathf.Clamp (debuHolderIndex, 0, PixelConfigData.Instance.pixelItemsList.Count - 1)];
			}
		}
		yield return StartCoroutine (GlobalData.StartDownloadPixelData (GlobalData.curVoxelItem, getPixelFileAc));
		// For example, 60 columns give a maximum size of 68, and the scene opens fully zoomed out.
		maxCamSize = 17f / 15f * pixelFileData.columns;
		mainCam.orthographicSize = maxCamSize;
		gridGenerator.SetSize (pixelFileData.rows, pixelFileData.columns);
		yield return new WaitForEndOfFrame();
		LoadPaintHistory ();
		yield return new WaitForEndOfFrame();
		cellGenerator.CreateCells (pixelFileData);

		// The sprite is centered at one pixel per unit, so each texel spans one world unit.
		Action<Texture2D> getGrayTexAc = (Texture2D f) => {
			Sprite pSprite = Sprite.Create (f, new Rect (0, 0, f.width, f.height), new Vector2 (0.5f, 0.5f), 1f);
			grayScaleTex.sprite = pSprite;
		};
		yield return StartCoroutine (GlobalData.StartDownloadPixelGrayTex (GlobalData.curVoxelItem, getGrayTexAc));

		TallenorMainController.StopActivityIndicator ();
		InitPaletes ();
		InitCommonUis ();
		SetTextureColors ();
		// Subscribed after the palette counts exist, so each finished pixel decrements initialized
		// totals.
		cellGenerator.haveNewFinishedPixel += OnNewPixelFinishedEvent;
		// Mystery intro: the camera zooms from the maximum size to 8 over two seconds with touch
		// off. zoomInPlayed is set so the first tap does not zoom again.
		if (isSurpriseImage && surpriseSprite.gameObject.activeInHierarchy)
		{
			zoomInPlayed = true;
			TallenorMainController.Instance.TouchEnable = false;
			LeanTween.value (this.gameObject, maxCamSize, 8f, 2f).setEase (LeanTweenType.easeOutQuad).setOnUpdate ((float f) => {
				mainCam.orthographicSize = f;
				SetTextureColors ();
			}).setOnComplete(()=>{TallenorMainController.Instance.TouchEnable = true;});
		}
		yield return new WaitForEndOfFrame();
		AddFingerGestureEvent ();
		GlobalData.showBannerAdsSignal.Dispatch (true);
		// Set last, which enables AutoZoomIn.
		assetIsReady = true;
		string pCate = GlobalData.curVoxelItem.isImport ? "importImage" : GlobalData.curVoxelItem.keyWord;
		// Progress is reported as total minus remaining.
		GameDDNA.DeltaDNA_MissionStarted (GlobalData.curVoxelItem.itemName, (int)totalPixelNum - remainingPixelNum, (int)totalPixelNum, GlobalData.curVoxelItem.colorNum, StageDetailLevel.IMAGE_LEVEL, GlobalData.curVoxelItem.isNew, pCate);
	}

	/// <summary>
	/// Set in LoadPaintHistory before the existence check, so SavePaintHistory writes to this path
	/// even for a new picture.
	/// </summary>
	string opeFilePath
	{
		get;
		set;
	}

	/// <summary>
	/// The format is chosen by the first line. Lines with "earse" carry id, earse and a 1-based
	/// c_index and are converted, which marks the history changed so it is rewritten. Lines in the
	/// "rm" format parse straight into PaintRecordData. In both formats, later lines for an id
	/// replace earlier ones, and erase lines remove the id. If the file is missing,
	/// cellGenerator.paintRecordDic is left as it was.
	/// </summary>
	void LoadPaintHistory()
	{
		opeFilePath = paintStateModel.GetOpeFilePath (GlobalData.curVoxelItem.itemName);
		if(!File.Exists(opeFilePath))
		{
			return;
		}
		Dictionary<int, PaintRecordData> paintRecordDic = new Dictionary<int, PaintRecordData> ();
		string[] lines = File.ReadAllLines (opeFilePath);
		if (lines.Length > 0) {
			if (lines [0].Contains ("earse")) {
				Debug.LogError ("此处还是旧文件保存模式，需要转化成新实现方式！");
				for (int i = 0; i < lines.Length; i++) {
					if (!lines [i].Contains ("earse")) {
						continue;
					}
					paintHistoryChanged = true;
					JsonData jd = LitJson.JsonMapper.ToObject(lines[i]);
					int pId = (int)jd ["id"];
					bool pEarse = (bool)jd ["earse"];
					if (paintRecordDic.ContainsKey(pId))
					{
						paintRecordDic.Remove (pId);
					}
					if (!pEarse) {
						PaintRecordData pPaintRecordData = new PaintRecordData();
						pPaintRecordData.id = pId;
						// The stored index is 1-based, so c_index 3 becomes ci 2.
						pPaintRecordData.ci = (int)jd ["c_index"] - 1;
						paintRecordDic.Add (pId, pPaintRecordData);
					}
				}
			} else if (lines [0].Contains ("rm")) {
				Debug.LogError ("此处是新实现方式！");
				for (int p = 0; p < lines.Length; p++)
				{
					// Only lines starting with '{' are parsed; other lines are skipped.
					if (!lines[p].StartsWith ("{", System.StringComparison.Ordinal))
					{
						continue;
					}
					PaintRecordData pRecordData = LitJson.JsonMapper.ToObject<PaintRecordData>(lines[p], false);
					if (paintRecordDic.ContainsKey(pRecordData.id))
					{
						paintRecordDic.Remove (pRecordData.id);
						// A duplicate id means the file holds superseded lines, so it is marked
						// for compaction. For example, "id 7 ci 2" followed by "id 7 rm" leaves id
						// 7 absent and forces a rewrite.
						paintHistoryChanged = true;
					}
					if (!pRecordData.rm)
					{
						paintRecordDic.Add (pRecordData.id, pRecordData);
					}
				}
			}
		}
		// Rewrites the file as one record per painted cell when anything was converted or
		// compacted.
		cellGenerator.paintRecordDic = paintRecordDic;
		SavePaintHistory ();
	}

	/// <summary>
	/// Keeps at most one record per cell id. An erase (pRm) only removes the record; both set
	/// paintHistoryChanged.
	/// </summary>
	void UpdatePaintHistory(PixelQuad pQuad, Color pColor, bool pRm = false)
	{
		if (cellGenerator.paintRecordDic.ContainsKey (pQuad.id))
		{
			cellGenerator.paintRecordDic.Remove (pQuad.id);
		}
		if (!pRm)
		{
			PaintRecordData pRecordData = new PaintRecordData();
			pRecordData.id = pQuad.id;
			// Only the palette index returned for the color is stored, not the color itself.
			pRecordData.ci = cellGenerator.GetIndexByColor(pColor);
			cellGenerator.paintRecordDic.Add (pQuad.id, pRecordData);
		}
		paintHistoryChanged = true;
		paintStateModel.havePaintOperation = true;
	}

	/// <summary>
	/// Dirty flag set by conversion, compaction and every paint; cleared after a write.
	/// </summary>
	bool paintHistoryChanged;

	/// <summary>
	/// Called from LoadPaintHistory, OnUnRegister and PlayEnd. It overwrites the file with one JSON
	/// object per line in dictionary order, then has the model save its operation data.
	/// </summary>
	void SavePaintHistory()
	{
		int pCount = cellGenerator.paintRecordDic.Values.Count;
		// Nothing is written when nothing has changed since the last save.
		if (!paintHistoryChanged) {
			return;
		}
		string[] allOpeString = new string[pCount];
		int pIndex = 0;
		foreach (PaintRecordData pRecord in cellGenerator.paintRecordDic.Values)
		{
			allOpeString[pIndex] = LitJson.JsonMapper.ToJson (pRecord, false);
			pIndex++;
		}
		File.WriteAllLines (opeFilePath, allOpeString);
		paintStateModel.SaveOperationData (GlobalData.curVoxelItem.itemName, null);
		paintHistoryChanged = false;
	}

	/// <summary>
	/// Builds a columns×rows snapshot from the grayscale pixels, overlays the current color of each
	/// recorded cell, and writes it as a PNG. An id maps to x = id % columns and y = id / columns,
	/// so id 95 with 30 columns is cell (5, 3). The grayscale texture is expected to be
	/// columns×rows.
	/// </summary>
	void SaveRecordTex()
	{
		Texture2D newTex = new Texture2D (pixelFileData.columns, pixelFileData.rows, TextureFormat.RGBA32, false);
		newTex.filterMode = FilterMode.Point;
		newTex.SetPixels32 (grayScaleTex.sprite.texture.GetPixels32 ());
		foreach (PaintRecordData pRecordData in cellGenerator.paintRecordDic.Values)
		{
			int pXPos = pRecordData.id % pixelFileData.columns;
			int pYPos = (pRecordData.id - pXPos) / pixelFileData.columns;
			PixelQuad pRecordPixelQuad = cellGenerator.GetPixelQuadNoJudge(pXPos, pYPos);
			if (pRecordPixelQuad == null) {
				continue;
			}
			newTex.SetPixel (pXPos, pYPos, pRecordPixelQuad.curColor);
		}
		newTex.Apply ();
		string pPath = paintStateModel.GetScreenShotPath (GlobalData.curVoxelItem.itemName);
		byte[] pData = newTex.EncodeToPNG ();
		File.WriteAllBytes (pPath, pData);
		Destroy (newTex);
	}

	#endregion

	#region 走Pixel的相关逻辑
	#region 调色板

	[Header("调色板")]
	public PixelPaletteUiControl paletteUiControl;
	PalettePixelButtonData curPaletteBtn;
	BucketControl bucketControl;

	/// <summary>
	/// Adds one button per picture color by index, then sets each color's remaining count and adds
	/// every color's totals to the scene totals. The totals only accumulate, so this is meant to
	/// run once per scene.
	/// </summary>
	void InitPaletes()
	{
		TallenorSignals.OnSelectColor.AddListener (OnSelectColorEvent);
		bucketControl = TallenorMainController.Instance.BucketControl;
		for (int i = 0; i < pixelFileData.pictureColors.Count; i++) {
			paletteUiControl.AddPaletteButton (i, pixelFileData.pictureColors [i].color.ToColor (), 1);
		}
		foreach (PixelColor pColor in cellGenerator.pixelColorsDic.Values)
		{
			paletteUiControl.SetRemainingPixels (pColor.colorIndex, pColor.remainingNum);
			totalPixelNum += pColor.totalNum;
			remainingPixelNum += pColor.remainingNum;
		}
		paletteUiControl.SetCurrentButton ();
	}

	void ClearPaletes()
	{
		TallenorSignals.OnSelectColor.RemoveListener (OnSelectColorEvent);
	}

	/// <summary>
	/// pIndex is a color key. Unknown keys are ignored, and the overall remaining count never goes
	/// below zero.
	/// </summary>
	void OnNewPixelFinishedEvent(int pIndex)
	{
		if (cellGenerator.pixelColorsDic.ContainsKey(pIndex))
		{
			cellGenerator.pixelColorsDic[pIndex].remainingNum--;
			paletteUiControl.UpdateRemainingPixels (pIndex, cellGenerator.pixelColorsDic [pIndex].remainingNum);
			remainingPixelNum = Mathf.Clamp (remainingPixelNum - 1, 0, (int)totalPixelNum);
			UpdateFinishBtnStatus ();
		}
	}

	/// <summary>
	/// Reselecting the same button does nothing. The old selection's tips are cleared before
	/// curPaletteBtn changes and the new tips are marked after, then every touched chunk is redrawn
	/// once and the list is reset. Non-clear modes zoom toward the center at size 5 if no zoom-in
	/// has happened yet.
	/// </summary>
	void OnSelectColorEvent(PalettePixelButtonData pData)
	{
		if (curPaletteBtn == pData && pData != null) {
			return;
		}
		SetSelectColorTip (true);
		curPaletteBtn = pData;
		SetSelectColorTip ();
		foreach (PixelChunk pChunk in tipChunks) {
			cellGenerator.UpdateChunkColor (pChunk);
		}
		tipChunks = new List<PixelChunk> ();
		if (curPaletteBtn.mode != PixelDrawMode.Clear) {
			AutoZoomIn (Vector3.zero, 5f);
		}
		if (curPaletteBtn.mode == PixelDrawMode.DrawPot) {
			GameDDNA.DeltaDNA_UiInteraction (GlobalData.curVoxelItem.itemName, "BucketButtonSelected_2D");
		}
	}

	/// <summary>
	/// Re-arms the hint, then works only in Draw mode, on the first color entry that matches
	/// numberIndex and still has remaining cells. Showing tints empty cells (alpha below 0.1).
	/// Clearing resets tip cells whose alpha lies strictly between 0 and 0.9, which includes the
	/// 0.7 tip color. Painted cells are left alone, and the caller redraws the collected chunks.
	/// </summary>
	void SetSelectColorTip(bool pIsClear = false)
	{
		if (curPaletteBtn == null) {
			return;
		}
		PlayCompleteTipParticel ();
		if (curPaletteBtn.mode == PixelDrawMode.DrawPot || curPaletteBtn.mode == PixelDrawMode.Clear) {
			return;
		}
		foreach (PixelColor pColor in cellGenerator.pixelColorsDic.Values) {
			if (pColor.remainingNum > 0 && pColor.colorIndex == curPaletteBtn.numberIndex) {
				foreach (PixelQuad pQuad in pColor.allPixelQuads) {
					if (pIsClear) {
						if (pQuad.showTip && (pQuad.curColor.a > 0f && pQuad.curColor.a < 0.9f)) {
							pQuad.showTip = false;
							pQuad.curColor = clearColor;
							PixelChunk pChunk = cellGenerator.GetPixelChunk (pQuad.chunkX, pQuad.chunkY);
							if (pChunk != null && !this.tipChunks.Contains (pChunk)) {
								this.tipChunks.Add (pChunk);
							}
						}
					} else {
						if (pQuad.curColor.a < 0.1f) {
							pQuad.showTip = true;
							pQuad.curColor = selectTipColor;
							PixelChunk pChunk = cellGenerator.GetPixelChunk (pQuad.chunkX, pQuad.chunkY);
							if (pChunk != null && !this.tipChunks.Contains (pChunk)) {
								this.tipChunks.Add (pChunk);
							}
						}
					}
				}
				break;
			}
		}
	}

	/// <summary>
	/// Starts at pIndex and picks the first button that still has pixels left; if none remains from
	/// there, nothing happens. During drag painting it selects that button at once. Its row is
	/// scrolled so the button's x lies within 170–610 in content space; a button at 100 moves its
	/// parent +70. The button is then clicked.
	/// </summary>
	void CheckPaleteBtn(int pIndex)
	{
		PalettePixelButton[] pButtons = paletteUiControl.GetComponentsInChildren<PalettePixelButton> ();
		// If the index is at or past the last button, the search starts over from the
		// first button.
		if (pIndex >= pButtons.Length - 1) {
			pIndex = 0;
		}
		for (int i = pIndex; i < pButtons.Length; i++) {
			if (pButtons [i].remainingPixels > 0) {
				if (enableDragPaint) {
					OnSelectColorEvent (pButtons [i].m_Data);
				}
				Transform pContentTrans = pButtons [i].transform.parent.parent;
				Vector3 lastInvertPosi = pContentTrans.InverseTransformPoint (pButtons [i].transform.position);
				if (lastInvertPosi.x < 170f) {
					float pLast = pButtons [i].transform.parent.localPosition.x - (lastInvertPosi.x - 170f);
					LeanTween.moveLocalX (pButtons [i].transform.parent.gameObject, pLast, 0.3f);
				} else if (lastInvertPosi.x > 610f) {
					float pLast = pButtons [i].transform.parent.localPosition.x - (lastInvertPosi.x - 610f);
					LeanTween.moveLocalX (pButtons [i].transform.parent.gameObject, pLast, 0.3f);
				}
				pButtons [i].ClickButtonUi ();
				break;
			}
		}
	}
	#endregion

	#region 一些零碎的画布操作

	[Header("长按涂抹提示")]
	public GameObject dragPaintTipUi;
	bool enableDragPaint;
	public DebugInfoView DebugView;
	public FinishButtonStateControl finishBtnState;
	float totalPixelNum  = 0f;
	int remainingPixelNum  = 0;
	public SpriteRenderer surpriseSprite;
	public AnimationCurve surpriseAlphaCurve;
	bool isSurpriseImage;
	public Transform allrightsTrans;
	public GameObject paintParticleParent;
	private ParticleSystem[] paintParticles;
	public ParticleSystem completeTipParticle;
	public GameObject completeTipQuad;

	/// <summary>
	/// False while a popup is showing, touch is disabled, or a ray from the UI camera through the
	/// pointer hits a collider on layer 5 within 50 units.
	/// </summary>
	public bool enableOperation
	{
		get
		{
			if (TallenorMainController.isPopupShowing || !TallenorMainController.Instance.TouchEnable || Physics.Raycast(uiCam.ScreenPointToRay(Input.mousePosition), 50, 1<<5)) {
				return false;
			}
			return true;
		}
	}

	/// <summary>
	/// 0 at size 5 and 1 at maxCamSize. With a maximum of 34, size 19.5 gives 0.5.
	/// </summary>
	float cameOrthPercent
	{
		get
		{
			return (mainCam.orthographicSize - 5f) / (maxCamSize - 5f);
		}
	}

	/// <summary>
	/// The grayscale picture's alpha equals the zoom percent, so it shows when zoomed out. The pan
	/// limit is half of 29/30 of the columns times (1 − percent): 30 columns at size 5 allow ±14.5,
	/// while full zoom-out pins the camera to ±0.
	/// </summary>
	void SetTextureColors()
	{
		float pCurPercent = this.cameOrthPercent;
		grayScaleTex.color = new Color (1f, 1f, 1f, pCurPercent);
		this.surpriseSprite.color = new Color (1f, 1f, 1f, this.surpriseAlphaCurve.Evaluate (Mathf.Clamp01 (pCurPercent)));
		gridGenerator.SetColor (pCurPercent);
		cellGenerator.SetColor (pCurPercent);
		float pSize = 29f / 30f * pixelFileData.columns;
		float pLimitedSize = pSize * 0.5f * (1 - cameOrthPercent);
		dragEdgeVec = new Vector4 (-pLimitedSize, -pLimitedSize, pLimitedSize, pLimitedSize); 
	}

	/// <summary>
	/// Depends on totalPixelNum from InitPaletes. A keyword containing "mystery" enables a cover
	/// sprite sized to the column count. The first of the three listed keywords found places a
	/// rights notice under the picture at y = −columns/2 − 0.5. Its scale grows linearly from 1 at
	/// 24 columns to 5.5 at 152.
	/// </summary>
	public void InitCommonUis()
	{
		this.DebugView.SetInfo (pixelFileData);
		this.UpdateFinishBtnStatus (true);
		this.paintParticles = paintParticleParent.GetComponentsInChildren<ParticleSystem> ();
		this.isSurpriseImage = GlobalData.curVoxelItem.keyWord.Contains ("mystery");
		if (isSurpriseImage) {
			this.surpriseSprite.sprite = Resources.Load<Sprite> ("map_cover_surprise_1");
			this.surpriseSprite.size = Vector2.one * this.pixelFileData.columns;
		}
		this.surpriseSprite.gameObject.SetActive (isSurpriseImage);
		this.surpriseSprite.color = Color.white;
		string[] pKeyWords = new string[]{
			"Garfield",
			"Ladybug",
			"Carebears"
		};
		bool showAllright = false;
		foreach (string pKey in pKeyWords) {
			if (GlobalData.curVoxelItem.keyWord.Contains (pKey)) {
				this.allrightsTrans.gameObject.SetActive (true);
				this.allrightsTrans.transform.localPosition = new Vector3 (0, -pixelFileData.columns * 0.5f - 0.5f, 0f);
				float pScale = (pixelFileData.columns - 24f) / 128f * 4.5f + 1f;
				this.allrightsTrans.transform.localScale = Vector3.one * pScale;
				SpriteRenderer pSpriteRenderer = this.allrightsTrans.GetComponent<SpriteRenderer> ();
				pSpriteRenderer.sprite = Resources.Load<Sprite> (string.Format ("All_Rights_Reserved_{0}", pKey));
				showAllright = true;
				break;
			}
		}
		this.allrightsTrans.gameObject.SetActive (showAllright);
		// 2% of the total, clamped to 5–200: 5000 pixels give 100, and 100 pixels give 5.
		completeTipCount = Mathf.Clamp (Mathf.RoundToInt(totalPixelNum * 0.02f), 5, 200);
		this.completeTipQuad.SetActive (false);
		this.completeTipParticle.Stop ();
	}

	/// <summary>
	/// Does nothing before the totals exist. The button shows after 15 finished cells, or for a
	/// mystery image only when every cell is done. At zero remaining it runs completion. When pInit
	/// is false it also zooms out over 0.5 s with touch off and then starts the replay, so a
	/// picture already finished at load does not replay automatically.
	/// </summary>
	void UpdateFinishBtnStatus(bool pInit = false)
	{
		if (totalPixelNum < 1f) {
			return;
		}
		float pFinishPixelNum = totalPixelNum - remainingPixelNum;
		int pCheckNum = isSurpriseImage ? (int)this.totalPixelNum : 15;
		finishBtnState.SetProcess (Mathf.Clamp01 (pFinishPixelNum / totalPixelNum));
		finishBtnState.gameObject.SetActive (pFinishPixelNum >= pCheckNum);
		if (remainingPixelNum == 0) {
			this.surpriseSprite.gameObject.SetActive (false);
			paintStateModel.AddFinishedItem (GlobalData.curVoxelItem.itemName);
			finishBtnState.PlayFinishAnimation ();
			int pTime = Mathf.FloorToInt(Mathf.Abs (timeCounter - Time.time));
			GameDDNA.DeltaDNA_MissionCompleted (GlobalData.curVoxelItem.itemName, GlobalData.curVoxelItem.chunkNum, GlobalData.curVoxelItem.colorNum, StageDetailLevel.IMAGE_LEVEL, GlobalData.curVoxelItem.isNew, GlobalData.curVoxelItem.keyWord, pTime);
			if (!pInit) {
				TallenorMainController.Instance.TouchEnable = false;
				LeanTween.value (this.gameObject, mainCam.orthographicSize, maxCamSize, 0.5f).setOnUpdate ((float f) => {
					mainCam.orthographicSize = f;
					SetTextureColors ();
					mainCam.transform.position = Vector3.Lerp (mainCam.transform.position, GetLimitedPosInEdge (mainCam.transform.position), Time.deltaTime * 50f);
				}).setOnComplete (() => {TallenorMainController.Instance.TouchEnable = true;StartReplay();});
			}
		}
		else
			{
				PlayCompleteTipParticel();
			}
	}

	/// <summary>
	/// Uses the first idle system in the pool, and none plays if all are busy. Self space means
	/// pPos is in the cell generator's local cell coordinates.
	/// </summary>
	void PlayPaintParticle(Color pColor, Vector2 pPos, Space pSpace = Space.Self)
	{
		if (pSpace == Space.Self) {
			pPos = cellGenerator.transform.TransformPoint (pPos);
		}
		for (int i = 0; i < paintParticles.Length; i++) {
			if (!paintParticles [i].isPlaying) {
				ParticleSystem.MainModule pMain = paintParticles [i].main;
				pMain.startColor = pColor;
				paintParticles [i].transform.position = pPos;
				paintParticles [i].Play ();
				break;
			}
		}
	}


	/// <summary>
	/// Stops the current hint and cancels any pending show first, so each call restarts the
	/// five-second wait. A new show is scheduled only when between 1 and completeTipCount cells
	/// remain and drag painting is off.
	/// </summary>
	void PlayCompleteTipParticel()
	{
		StopCompleteTipEffect ();
		if (remainingPixelNum > completeTipCount || remainingPixelNum < 1 || enableDragPaint) {
			return;
		}
		LeanTween.delayedCall (this.completeTipParticle.gameObject, 5f, ShowCompleteTipEffect);
	}

	/// <summary>
	/// Marks the first unfinished quad in dictionary order. Its center is chunk × maxChunkSize +
	/// local + 0.5; with chunk size 16, chunkX 2 and x 3 that gives 35.5. The quad flashes between
	/// its correct color at alpha 0.59 and the hide color.
	/// </summary>
	void ShowCompleteTipEffect()
	{
		foreach (PixelColor pColor in cellGenerator.pixelColorsDic.Values) {
			foreach (PixelQuad pQuad in pColor.allPixelQuads) {
				if (!pQuad.isFinished) {
					Vector3 pPos = Vector3.zero;
					pPos.x = pQuad.chunkX * cellGenerator.maxChunkSize + pQuad.x + 0.5f;
					pPos.y = pQuad.chunkY * cellGenerator.maxChunkSize + pQuad.y + 0.5f;
					pPos = cellGenerator.transform.TransformPoint (pPos);
					completeTipQuad.SetActive (true);
					completeTipQuad.GetComponent<Renderer> ().material.color = pQuad.correctColor;
					completeTipQuad.transform.localPosition = pPos;
					this.completeTipShowColor = pQuad.correctColor;
					this.completeTipShowColor.a = 0.59f;
					completeTipQuad.GetComponent<PixelTipQuadEffect> ().colorArray = new Color[]{completeTipShowColor, completeTipHideColor};
					completeTipParticle.Play ();
					completeTipParticle.transform.localPosition = pPos;
					return;
				}
			}
		}
	}

	void StopCompleteTipEffect()
	{
		completeTipParticle.Stop ();
		completeTipQuad.SetActive (false);
		LeanTween.cancel (completeTipParticle.gameObject);
	}

	#endregion

	#region 涂料桶相关
	/// <summary>
	/// Four-neighbor offsets (left, up, right, down); diagonals are not included.
	/// </summary>
	Vector2[] checkPosArray = new Vector2[]{
		new Vector2 (-1f, 0f),
		new Vector2 (0f, 1f),
		new Vector2 (1f, 0f),
		new Vector2 (0f, -1f)
	};
	/// <summary>
	/// Ids already queued in the current fill, so each cell joins at most one ring.
	/// </summary>
	List<int> haveFoundQuads = new List<int>();
	/// <summary>
	/// Cleared while a bucket fill runs, which blocks taps.
	/// </summary>
	bool enablePaint = true;

	/// <summary>
	/// Breadth-first fill over cells connected to the tapped cell that share its correct color, one
	/// ring per loop with two frames between rings. A missing or finished start cell, or a shown
	/// bucket popup, ends the fill before a bucket is used. Finished cells inside a ring are not
	/// repainted but still spread to their neighbors. Chunks touched in a ring are redrawn once
	/// after it.
	/// </summary>
	IEnumerator StartBucketPaint(Vector2 pPos)
	{
		PixelQuad pQuad = cellGenerator.GetPixelQuad (pPos);
		if (pQuad == null || pQuad.isFinished) {
			yield break;
		}
		bool pShowShowAd = bucketControl.ShouldShowBucketPopup ();
		if (pShowShowAd) {
			bucketControl.ShowBucketPopup ();
			yield break;
		}
		bucketControl.UseBucket ();
		yield return new WaitForEndOfFrame ();
		this.enablePaint = false;
		Color pFindColor = pQuad.correctColor;
		List<PixelQuad> pAvailableQuads = new List<PixelQuad>{ pQuad };
		haveFoundQuads = new List<int> { pQuad.id };
		while (pAvailableQuads.Count > 0) {
			List<PixelChunk> pUpdateChunks = new List<PixelChunk> ();
			for (int i = 0; i < pAvailableQuads.Count; i++) {
				PixelQuad pCurrQuad = pAvailableQuads [i];
				if (!pCurrQuad.isFinished) {
					// The position is the cell's global index in generator-local space, which
					// PlayPaintParticle converts to world space.
					PlayPaintParticle (pFindColor, new Vector2 (pCurrQuad.chunkX * cellGenerator.maxChunkSize + pCurrQuad.x, pCurrQuad.chunkY * cellGenerator.maxChunkSize + pCurrQuad.y));
					cellGenerator.PaintQuad (pCurrQuad, pFindColor, false);
					UpdatePaintHistory (pCurrQuad, pFindColor);
					PixelChunk pChunk = cellGenerator.chunkArray [pCurrQuad.chunkX, pCurrQuad.chunkY];
					if (!pUpdateChunks.Contains (pChunk)) {
						pUpdateChunks.Add (pChunk);
					}
				}
			}
			for (int i = 0; i < pUpdateChunks.Count; i++) {
				cellGenerator.UpdateChunkColor (pUpdateChunks [i]);
			}
			yield return new WaitForEndOfFrame ();
			yield return new WaitForEndOfFrame ();
			pAvailableQuads = FindAvailableBucketQuad (pAvailableQuads, pFindColor);
		}
		yield return new WaitForEndOfFrame ();
		this.enablePaint = true;
	}

	/// <summary>
	/// A cell's global position is chunk × maxChunkSize + local. Neighbors outside [0, columns−1] ×
	/// [0, rows−1] are skipped, and only exact correctColor matches not seen before are added to
	/// the next ring.
	/// </summary>
	List<PixelQuad> FindAvailableBucketQuad(List<PixelQuad> pCurQuads, Color pColor)
	{
		List<PixelQuad> pNewQuadsUpdate = new List<PixelQuad> ();
		for (int i = 0; i < pCurQuads.Count; i++) {
			int pCurQuadPosX = pCurQuads [i].chunkX * cellGenerator.maxChunkSize + pCurQuads [i].x;
			int pCurQuadPosY = pCurQuads [i].chunkY * cellGenerator.maxChunkSize + pCurQuads [i].y;
			for (int j = 0; j < checkPosArray.Length; j++) {
				Vector2 pNewPos = new Vector2 (pCurQuadPosX, pCurQuadPosY) + checkPosArray [j];
				if (pNewPos.x < 0 || pNewPos.x > pixelFileData.columns - 1 || pNewPos.y < 0 || pNewPos.y > pixelFileData.rows - 1) {
					continue;
				}
				PixelQuad pQuad = cellGenerator.GetPixelQuadNoJudge (Mathf.FloorToInt(pNewPos.x), Mathf.FloorToInt(pNewPos.y));
				if (pQuad != null && pQuad.correctColor == pColor && !pNewQuadsUpdate.Contains (pQuad) && !haveFoundQuads.Contains(pQuad.id)) {
					pNewQuadsUpdate.Add (pQuad);
					haveFoundQuads.Add (pQuad.id);
				}
			}
		}
		return pNewQuadsUpdate;
	}
	#endregion
	#endregion

	/// <summary>
	/// Subscribes to the palette-check signal before the loading coroutine starts.
	/// </summary>
	protected override void Start ()
	{
		base.Start ();
		GlobalData.checkPaleteBtnSignal.AddListener (CheckPaleteBtn);
		StartCoroutine (this.StartPrepareTex ());
	}

	/// <summary>
	/// The activity indicator started here is stopped in StartPrepareTex once the grayscale texture
	/// arrives.
	/// </summary>
	protected override void PlayStart ()
	{
		base.PlayStart ();
		TallenorMainController.StartActivityIndicator ();
		timeCounter = Time.time;
	}

	protected override void OnUnRegister ()
	{
		SavePaintHistory ();
		base.OnUnRegister ();
	}

	/// <summary>
	/// Saves the history (only if changed) and the snapshot, then unsubscribes. An abandon event is
	/// sent only if cells remain.
	/// </summary>
	protected override void PlayEnd ()
	{
		GlobalData.showBannerAdsSignal.Dispatch (false);
		SavePaintHistory ();
		SaveRecordTex ();
		GlobalData.checkPaleteBtnSignal.RemoveListener (CheckPaleteBtn);
		ClearPaletes ();
		paintStateModel.ClearOperationsData ();
		RemoveFingerGestureEvent ();
		if (remainingPixelNum > 0) {
			int pTime = Mathf.FloorToInt(Mathf.Abs (timeCounter - Time.time));
			string pCate = GlobalData.curVoxelItem.isImport ? "importImage" : GlobalData.curVoxelItem.keyWord;
			GameDDNA.DeltaDNA_MissionAbandoned (GlobalData.curVoxelItem.itemName, (int)totalPixelNum - remainingPixelNum, (int)totalPixelNum, GlobalData.curVoxelItem.colorNum, StageDetailLevel.IMAGE_LEVEL, GlobalData.curVoxelItem.isNew, PlayerPrefs.HasKey(VideoGuidePopup.GUIDEKEY_2D), pTime);
		}
		base.PlayEnd ();
	}

	void Update ()
	{
		if (Input.GetKeyDown (KeyCode.Q)) {
		}
		if (Input.GetKeyDown (KeyCode.W)) {
		}
	}
		
	#region IOcoUiButtonClickHandler implementation

	/// <summary>
	/// The OK button starts the replay; every other id goes to the base handler.
	/// </summary>
	protected override void OnButtonClickWithButtonId (TallenorUINormalButton button, TallenorUIButtonID buttonID)
	{
		switch (buttonID) {
		case TallenorUIButtonID.Common_Ok:
			StartReplay ();
			break;
		default:
			base.OnButtonClickWithButtonId (button, buttonID);
			break;
		}
	}
	#endregion

	#region 反重力还原重绘

	/// <summary>
	/// Completes the picture: each unfinished quad gets its correct color and a history record, and
	/// every color's remaining count is set to zero. Touched chunks are then redrawn, and
	/// UpdateFinishBtnStatus(false) runs the completion flow, including the zoom-out and replay.
	/// </summary>
	public void ProcessGodBtn()
	{
		List<PixelChunk> pUpdateChunks = new List<PixelChunk> ();
		foreach (PixelColor pColor in cellGenerator.pixelColorsDic.Values) {
			foreach (PixelQuad pQuad in pColor.allPixelQuads) {
				if (!pQuad.isFinished) {
					pQuad.curColor = pQuad.correctColor;
					PixelChunk pChunk = cellGenerator.GetPixelChunk (pQuad.chunkX, pQuad.chunkY);
					if (pChunk != null && !tipChunks.Contains (pChunk)) {
						pUpdateChunks.Add (pChunk);
					}
					UpdatePaintHistory (pQuad, pQuad.correctColor);
				}
			}
			pColor.remainingNum = 0;
			paletteUiControl.SetRemainingPixels (pColor.colorIndex, pColor.remainingNum);
		}
		foreach (PixelChunk pChunk in pUpdateChunks) {
			cellGenerator.UpdateChunkColor (pChunk);
		}
		this.remainingPixelNum = 0;
		this.UpdateFinishBtnStatus (false);
	}
	#endregion

	#region 回放

	/// <summary>
	/// Stops the hint, hides the grayscale picture and banner, and resets the camera to the full
	/// view at the origin. It then opens the replay popup with the cells and data; textFinished is
	/// true when no pixels remain.
	/// </summary>
	void StartReplay()
	{
		StopCompleteTipEffect ();
		grayScaleTex.enabled = false;
		GlobalData.showBannerAdsSignal.Dispatch (false);
		GlobalData.shouldShowBannerAds = false;
		mainCam.orthographicSize = maxCamSize;
		SetTextureColors ();
		mainCam.transform.localPosition = Vector3.zero;
		var pCurPopup = TallenorLoad.Instantiate<PixelReplayPopup>("PixelReplayPopup");
		pCurPopup.cellGenerator = cellGenerator;
		pCurPopup.pixelFileData = pixelFileData;
		pCurPopup.textFinished = remainingPixelNum < 1;
		pCurPopup.modelCamera.orthographicSize = maxCamSize;
		pCurPopup.OnClose += OnReplayPopupClose;
	}

	/// <summary>
	/// Restores the grayscale picture and banner ads and re-arms the hint.
	/// </summary>
	void OnReplayPopupClose()
	{
		grayScaleTex.enabled = true;
		GlobalData.shouldShowBannerAds = true;
		GlobalData.showBannerAdsSignal.Dispatch (true);
		PlayCompleteTipParticel ();
	}
	#endregion
}
