/*
 * Builds a row of palette buttons from the voxel cube data and turns taps on the voxel model into
 * color changes on the volume's first frame. Taps come through the injected tap signal. onTap
 * drops taps on the UI layer, during replays or taken by the operation control, then ChangeColor
 * steps a ray through the volume and paints, marks correct, erases or hands off to BucketOption.
 * Palette clicks swap mCurButton and mLastButton, then ChangeChunkColor retints voxels, with alpha
 * values from TransPacity marking each voxel's highlight state. Init must run before any tap
 * because it sets mVolume, which the painting methods read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ZenmeNia;
using Game;
using PicaVoxel;
using TabTale;
using TabTale.Leanplum;
using UnityEngine;
using UnityEngine.UI;
using Voxaria.Painting;

public class PaintingPaletteControl : GameView
{
	[Inject]
	public TapGestureSignal tapGestureSignal { get;set;}

	[Inject]
	public PaletteButtonClickSignal paletteButtonClickSignal { get;set;}

	[Inject]
	public VoxelPaintStateModel paintStateModel { get;set;}

	[Inject]
	public PaintingPaletteColorSiglal PaintingPaletteColorSiglal { get;set;}

	[Inject]
	public GameGlobalData GlobalData {get;set;}

	[SerializeField]
	Transform m_Palette;

	[SerializeField]
	PaintingSceneManager m_PaintingSceneManager;

	[SerializeField]
	PaintingOperationControl m_PaintingOperationControl;

	[SerializeField]
	Camera m_UICamera;

	[SerializeField]
	Collider m_TouchCollider;

	[SerializeField]
	GameObject boxParicle;

	/// <summary>
	/// Pool for ShowBoxParicle: a stopped system is reused before a new one is created.
	/// </summary>
	List<ParticleSystem> mBoxParticles = new List<ParticleSystem>();
	/// <summary>
	/// Called with the hit voxel when the current button is in bucket mode; if it is null, bucket
	/// taps change nothing.
	/// </summary>
	public Action<Voxel> BucketOption;

	/// <summary>
	/// Previously selected button, read by ChangeChunkColor to undo the highlight on its voxels.
	/// </summary>
	PaletteButton mLastButton;
	[HideInInspector]
	public PaletteButton mCurButton;
	Volume mVolume;
	/// <summary>
	/// Clone of the first pooled particle's renderer; each later particle takes its sharedMaterial.
	/// </summary>
	Renderer tRenderer;

	protected override void AddListeners ()
	{
		base.AddListeners ();
		GlobalData.checkPaleteBtnSignal.AddListener (CheckPaleteBtn);
		tapGestureSignal.AddListener (onTap);
		paletteButtonClickSignal.AddListener(OnPaletteButtonClick);
	}

	protected override void RemoveListeners ()
	{
		GlobalData.checkPaleteBtnSignal.RemoveListener (CheckPaleteBtn);
		tapGestureSignal.RemoveListener (onTap);
		paletteButtonClickSignal.RemoveListener(OnPaletteButtonClick);
		base.RemoveListeners ();
	}

	/// <summary>
	/// Stores the volume, then builds the palette; the first unfinished color is selected a few
	/// frames later.
	/// </summary>
	public void Init(PicaVoxel.Volume pVolume)
	{
		mVolume = pVolume;
		AddPaletes ();

	}

	/// <summary>
	/// Makes one button per mColorAllCount entry; the first button without allFinish becomes
	/// current. The content width is mColorIndex.Count * (cellSize.x + spacing.x), e.g. 8 colors
	/// with cell 80 and spacing 10 gives 720.
	/// </summary>
	void AddPaletes()
	{
		VolumeVoxelCubesData data = GameData.instance.getVoxelCubesData;
		foreach (var item in data.mColorAllCount) {
			int tIndex = data.GetPaletteIndex(item.Key);
			PaletteButtonData tData = new PaletteButtonData(item.Key, tIndex, data.mColor[tIndex], item.Value);
			PaletteButton tButton = PaletteButton.Create(m_Palette, tData);
			if(mCurButton == null && !tButton.allFinish)
			{
				mCurButton = tButton;
				StartCoroutine (InitCurButton(mCurButton));
			}
		}
		RectTransform tRe = m_Palette.GetComponent<RectTransform>();
		Vector2 tResoult = tRe.sizeDelta;
		GridLayoutGroup tG = m_Palette.GetComponent<GridLayoutGroup> ();
		int tCount = data.mColorIndex.Count;
		tResoult.x = tCount * (tG.cellSize.x + tG.spacing.x);
		tRe.sizeDelta = tResoult;
	}

	/// <summary>
	/// Waits four end-of-frame yields, then dispatches the current button's own click, so
	/// OnPaletteButtonClick runs while mPaletteButtonInited is still false.
	/// </summary>
	IEnumerator InitCurButton(PaletteButton pButton)
	{
		yield return new WaitForEndOfFrame ();
		yield return new WaitForEndOfFrame ();
		yield return new WaitForEndOfFrame ();
		yield return new WaitForEndOfFrame ();
		if (mCurButton != null) {
			mCurButton.paletteButtonClickSignal.Dispatch(mCurButton);
		}
	}

	void onTap(TapGesture pGesture)
	{
		// A hit on the UI camera's layer within 1000 units means the tap landed on UI, so no voxel
		// is painted.
		if (Physics.Raycast (
			m_UICamera.ScreenPointToRay (pGesture.Position), 1000f, 1 << m_UICamera.gameObject.layer)) {
			return;
		}
		if (m_PaintingSceneManager.isReplaying) {
			return;
		}
		if (m_PaintingOperationControl.onTap ()) {
			return;
		}

		ChangeColor (pGesture.Position);
	}

	public void ChangeColor(Vector3 pPos)
	{
		if (mCurButton == null) {
			return;
		}
		if (m_PaintingSceneManager.isUsingBucketOption) {
			return;
		}
		var ray = Camera.main.ScreenPointToRay(pPos);
		// Moves the origin 1000 units back along the ray, so the 2000-unit cast also reaches
		// geometry close to or behind the camera.
		ray = new Ray(ray.GetPoint(-1000f), ray.direction);
		RaycastHit hit;
		if (Physics.Raycast (ray, out hit, 2000f)) {
			ray = new Ray(hit.point, ray.direction);
			// Samples the ray every half voxel from the hit point, e.g. voxel size 1 and getMaxSiz
			// 10 gives 20 samples at 0, 0.5 … 9.5.
			for (float check = 0f; check < GameData.instance.getVoxelCubesData.getMaxSiz; check += mVolume.VoxelSize * 0.5f) {
				var tVoxel = mVolume.Frames[0].GetVoxelAtWorldPosition(ray.GetPoint(check));
			if (tVoxel != null)
			{
				// A hidden voxel on the path ends the whole tap rather than letting the ray pass
				// through it.
				if (tVoxel.Value.State == VoxelState.Hidden)
				{
					return; 
				}
			}
				if (tVoxel != null) {
					if (tVoxel.Value.Active) {
						
						Voxel tVoxelTry = tVoxel.Value;
						if (tVoxelTry.ColorState == VoxelColorState.Normal)
						{
							return;
						}
			
						// A color whose voxels are all done can no longer be changed.
						if (GameData.instance.getVoxelCubesData.ColorFinished (tVoxelTry.Value)) {
							return;
						}
					

						int x = tVoxelTry.ArrayIndex.X;
						int y = tVoxelTry.ArrayIndex.Y;
						int z = tVoxelTry.ArrayIndex.Z;
						// Flattened array index, e.g. XSize 10, YSize 10 and voxel (2,3,4) gives 2
						// + 10*(3 + 10*4) = 432; it keys the operation record, and erase removes
						// that record by its string form.
						int index = x + mVolume.Frames [0].XSize * (y + mVolume.Frames [0].YSize * z);
						Vector3 resoult = ray.GetPoint (check);
						// During drag painting the render camera moves to a point 20 units back
						// along the ray and looks at the hit point.
						Vector3 resoult1 = ray.GetPoint (check - 20f);
						if(mCurButton.m_IsBucketMode)
						{
							if(BucketOption != null)
							{
								BucketOption (tVoxelTry);
							}
							return;
						}
						if (m_PaintingOperationControl.dragPainting) {
							m_PaintingOperationControl.mRenderCameraTargetPos = resoult1;
							m_PaintingOperationControl.mRenderCameraTargetLookAt = resoult;
						}
						if (!mCurButton.m_IsEarseMode) {
							
							VoxelCubeData tData = new VoxelCubeData (x, y, z);
							tData.o = index;
							// Matching color: the voxel returns to OriginColor with alpha 0, is
							// marked Normal, the remaining count drops, and a particle shows in
							// that color.
							if (tVoxelTry.Value.Equals (mCurButton.data.colorIndex)) {
								if (tVoxelTry.ColorState == VoxelColorState.Normal) {
									break;
								}
								tVoxelTry.Color = tVoxelTry.OriginColor;
								tVoxelTry.Color.a = 0;
								tVoxelTry.ColorState = VoxelColorState.Normal;
								GameData.instance.getVoxelCubesData.ReduceRestData (tVoxelTry.Value);
                                PaintingPaletteColorSiglal.Dispatch(tVoxelTry.Value);

                                tData.ok = true;
                                ShowBoxParicle(resoult, tVoxelTry.Color);
							} else {
								// Same RGB as the selected color means nothing changes; otherwise
								// the voxel takes the button color at the Trans77 alpha and is
								// recorded with ok false.
								if (tVoxelTry.Color.r == mCurButton.data.color.r
								    && tVoxelTry.Color.g == mCurButton.data.color.g
								    && tVoxelTry.Color.b == mCurButton.data.color.b) {
									break;
								}
								tVoxelTry.Color = mCurButton.data.color;
								tVoxelTry.Color.a = (byte)TransPacity.Trans77;
								if (tVoxelTry.ColorState == VoxelColorState.Normal) {
									tVoxelTry.ColorState = VoxelColorState.Gray;
									GameData.instance.getVoxelCubesData.AddRestData (tVoxelTry.Value);
                                    PaintingPaletteColorSiglal.Dispatch(tVoxelTry.Value);
                                }
								tData.ok = false;
							}
							tData.mColor = tVoxelTry.Color;
							paintStateModel.AddOperationData (tData);
						} else {
							// Erase restores OriginColor at full alpha and drops the stored
							// operation; a voxel already at OriginColor stops the scan unchanged.
							if (tVoxelTry.Color.Equals (tVoxelTry.OriginColor))
								break;
							tVoxelTry.Color = tVoxelTry.OriginColor;
							tVoxelTry.Color.a = 255;
							if (tVoxelTry.ColorState == VoxelColorState.Normal) {
								tVoxelTry.ColorState = VoxelColorState.Gray;
								GameData.instance.getVoxelCubesData.AddRestData (tVoxelTry.Value);
                                PaintingPaletteColorSiglal.Dispatch(tVoxelTry.Value);
                            }
							paintStateModel.RemoveOperationData (index.ToString (), true);
						}
						// Voxel is a value type, so the edited copy is written back and the chunks
						// rebuilt; break keeps the change to the first active voxel on the ray.
						m_PaintingSceneManager.EnableFinishButton (false);
						m_PaintingSceneManager.SaveData (false);
						mVolume.Frames [0].SetVoxelAtArrayPosition (x, y, z, tVoxelTry);
						mVolume.Frames [0].UpdateChunks (true);
						break;
					}
				}
			}
		}
	}

	public void ShowBoxParicle(Vector3 pPosition, Color pColor)
	{
		ParticleSystem tParticle;
		// Reuses a stopped system; if none is stopped, a new one is instantiated under the volume.
		tParticle = mBoxParticles.Find((ParticleSystem box)=>{return box.isStopped;});
		if (tParticle == null) {
			ParticleSystem tBoxParticle = TallenorLoad.Instantiate<ParticleSystem> (boxParicle, mVolume.transform, TallenorLoad.TransStayOption.Non);
			mBoxParticles.Add (tBoxParticle);
			tParticle = tBoxParticle;
			if (tRenderer == null) {
				tRenderer = GameObject.Instantiate (tBoxParticle.GetComponent<Renderer> ());
			} else {
				tBoxParticle.GetComponent<Renderer> ().sharedMaterial = tRenderer.sharedMaterial;
			}
		}
		// Drag and bucket painting show 5 particles per voxel, a single tap shows 20.
		if (m_PaintingOperationControl.dragPainting || m_PaintingSceneManager.isUsingBucketOption) {
			tParticle.maxParticles = 5;
		} else {
			tParticle.maxParticles = 20;
		}

		tParticle.transform.position = pPosition;
		// Forces opacity because painted voxel colors carry marker alphas such as 0.
		pColor.a = 1f;
		tParticle.GetComponent<Renderer> ().sharedMaterial.SetColor ("_TintColor", pColor);
		tParticle.Play ();
	}

	/// <summary>
	/// Intersects the ray with a plane through planePoint whose normal is Vector3.back. Example:
	/// origin (0,0,-10), direction (0,0,1), plane point at the origin gives d = -10 / -1 = 10,
	/// which returns (0,0,0). A ray parallel to the plane divides by zero.
	/// </summary>
	public static Vector3 GetIntersectWithLineAndPlane(Ray tRay, Vector3 planePoint)
	{
		Vector3 planeNormal = Vector3.back;
		Vector3 linePoint = tRay.origin;
		Vector3 lineVec = tRay.direction;
		float d = Vector3.Dot(planePoint - linePoint, planeNormal) / Vector3.Dot(lineVec, planeNormal);
		return d * lineVec.normalized + linePoint;
	}

	void OnPaletteButtonClick(PaletteButton pButton)
	{
		// Bucket analytics and the popup check run before the null check below, on every bucket
		// click.
		if (pButton.m_IsBucketMode) {
			GameDDNA.DeltaDNA_UiInteraction (GlobalData.curVoxelItem.itemName, "BucketButtonSelected_3D");
			bool ifShow = TallenorMainController.Instance.BucketControl.ShouldShowBucketPopup ();
			if (ifShow) {
				TallenorMainController.Instance.BucketControl.ShowBucketPopup ();
			}
		}

		if (mCurButton == null) {
			return;
		}

		if (!pButton.m_IsEarseMode && mPaletteButtonInited)
		{
			m_PaintingOperationControl.onTap();
		}
		// Once initialised, clicking the selected button again changes nothing; the first dispatch
		// from InitCurButton passes even though pButton equals mCurButton.
		if (mCurButton == pButton && mPaletteButtonInited) {
			return;
		}
		mPaletteButtonInited = true;

		mLastButton = mCurButton;
		mCurButton = pButton;
		if (mLastButton != null) {
			mLastButton.EnableTextGameobject (false);
		}
		mCurButton.EnableTextGameobject (true);
		ChangeChunkColor (false);
	}


	/// <summary>
	/// False until the first click is handled.
	/// </summary>
	bool mPaletteButtonInited;
	/// <summary>
	/// Alpha encodes state: selecting a color button moves its voxels to Trans128, or from Trans77
	/// to Trans110, while the previous color's voxels go back from Trans128 to full alpha and from
	/// Trans110 to Trans77. Choosing bucket or erase only undoes the previous color. Voxels at
	/// Trans179, inactive voxels and Normal voxels are skipped.
	/// </summary>
	public void ChangeChunkColor(bool pReset = false)
	{
		if (mCurButton == null) {
			return;
		}
		Voxel[] tArrVoxel = mVolume.Frames [0].Voxels;
		for (int i = 0; i < tArrVoxel.Length; i++) {
			Voxel tVoxel = tArrVoxel [i];
			if (!tVoxel.Active) {
				continue;
			}
			if (tVoxel.ColorState == VoxelColorState.Normal) {
				continue;
			}

			if (tVoxel.Color.a.Equals ((byte)TransPacity.Trans179)) {
				continue;
			}

			if (!pReset) {
				
				if (mCurButton.m_IsBucketMode || mCurButton.m_IsEarseMode) {
					if (mLastButton != null && !mLastButton.m_IsBucketMode && !mLastButton.m_IsEarseMode
						&& tVoxel.Value.Equals (mLastButton.data.colorIndex)) {
						if (tVoxel.Color.a == (byte)TransPacity.Trans128) {
							tVoxel.Color = mLastButton.data.color;
							tVoxel.Color.a = 255;
						} else if (tVoxel.Color.a == (byte)TransPacity.Trans110) {
							tVoxel.Color.a = (byte)TransPacity.Trans77;
						}
					}
				} else {

					if (tVoxel.Value.Equals (mCurButton.data.colorIndex)) { 
						if (tVoxel.Color.a != (byte)TransPacity.Trans77) {
							tVoxel.Color = mCurButton.data.color;
							tVoxel.Color.a = (byte)TransPacity.Trans128;
						} else {
							tVoxel.Color.a = (byte)TransPacity.Trans110;
						}
					} else if (mLastButton != null && !mLastButton.m_IsBucketMode && !mLastButton.m_IsEarseMode
						   && tVoxel.Value.Equals (mLastButton.data.colorIndex)) {
						if (tVoxel.Color.a == (byte)TransPacity.Trans128) {
							tVoxel.Color = mLastButton.data.color;
							tVoxel.Color.a = 255;
						} else if (tVoxel.Color.a == (byte)TransPacity.Trans110) {
							tVoxel.Color.a = (byte)TransPacity.Trans77;
						}
					}
				}

			} else if (!mCurButton.m_IsBucketMode && !mCurButton.m_IsEarseMode
				&& tVoxel.Value.Equals (mCurButton.data.colorIndex)
				&& !tVoxel.Active && tVoxel.Color.a == 0) {
				tVoxel.Color = mCurButton.data.color;
				tVoxel.Color.a = 255;
			}
			// Writes the modified copy back and marks its chunk dirty; only a reset call rebuilds
			// all chunks here.
			mVolume.Frames [0].Voxels [i] = tVoxel;
			mVolume.Frames [0].SetChunkAtVoxelPositionDirty (tVoxel.ArrayIndex.X, tVoxel.ArrayIndex.Y, tVoxel.ArrayIndex.Z);
		}
		if (pReset) {
			mVolume.Frames [0].UpdateAllChunks ();
		}
	}
	/// <summary>
	/// From pIndex on, the first unfinished button is selected through the click signal. Its parent
	/// is then tweened over 0.3 s so the button's x in the grandparent stays within 170 to 610,
	/// e.g. x 100 shifts the parent by +70.
	/// </summary>
	void CheckPaleteBtn (int pIndex)
	{
		PaletteButton[] tBrr = m_Palette.GetComponentsInChildren<PaletteButton> ();
		for (int i = pIndex; i < tBrr.Length; i++) {
			if (!tBrr [i].allFinish) {
				 paletteButtonClickSignal.Dispatch (tBrr [i]);
				Transform tTrans = tBrr [i].transform.parent.parent;
				Vector3 tPos = tTrans.InverseTransformPoint (tBrr [i].transform.position);
				if (tPos.x < 170f) {
					float tX = tBrr [i].transform.parent.localPosition.x - (tPos.x - 170f);
					LeanTween.moveLocalX (tBrr [i].transform.parent.gameObject, tX, 0.3f);
				} else if (tPos.x > 610f) {
					float tX = tBrr [i].transform.parent.localPosition.x - (tPos.x - 610f);
					LeanTween.moveLocalX (tBrr [i].transform.parent.gameObject, tX, 0.3f);
				}
				break;
			}
		}
	}
}
