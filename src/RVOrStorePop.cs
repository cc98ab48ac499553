/*
 * Popup that offers to unlock the item in globalData.selectStoreHolder either by watching a
 * rewarded ad or by opening the main store. On Start it sets the ad button's visibility and loads
 * the item's header image in a coroutine. While open, signal listeners refresh the button when ad
 * status or subscription changes, and a successful purchase closes the popup. A rewarded ad that
 * completes adds the item to the unlock list, saves the state and dispatches the move to the paint
 * scene.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections;
using UnityEngine.UI;
using TabTale;
using TabTale.Publishing;
using ZenmeNia;
using Game;


public class RVOrStorePop : GameGenericPopupBase
{
	#region Signals

	[Inject]
	public RequestRewardedAdsSignal requestRewardAdsSignal { get; set; }
	[Inject]
	public RewardedAdResultSignal rewardAdResultSignal { get; set; }
	[Inject]
	public IRewardedAds rewardedAds { get; set; }
	[Inject]
	public UpdateRvStatusSignal refreshRvSignal { get; set; }
	[Inject]
	public IAPPurchaseDoneSignal purchaseDoneSignal { get; set; }

	#endregion


	// GAME STATES ----------------------------

	#region Models

	[Inject]
	public VoxelPaintStateModel paintStateModel { get; set; }
	[Inject]
	public GameGlobalData globalData { get; set; }

	#endregion

	public VoxelItemHolder curItemHolder { get; set; }

	/// <summary>
	/// Its active state also gates ShowRV, so a hidden button blocks ad requests even if the click
	/// still arrives.
	/// </summary>
	[SerializeField]
   private GameObject m_RvButton;

	[SerializeField]
   private RawImage headerImg;
	[SerializeField]
   private RawImage shadowImg;


    protected override void Start()
    {
        base.Start();

		UpdateRvButton();

		StartCoroutine (InitHeaderImg());
	}
	/// <summary>
	/// Runs as a coroutine so the icon and shadow can be fetched over WWW without blocking; a
	/// failed or missing request leaves the header as the prefab set it.
	/// </summary>
	private IEnumerator InitHeaderImg() {
		if (shadowImg != null) {
			shadowImg.gameObject.SetActive (false);	
		}
		VoxelItemHolder pItemHolder = globalData.selectStoreHolder;
		// An unfinished item whose keyWord contains "mystery" shows the fixed cover texture from
		// Resources, and nothing else is loaded; once it is in finishedItemList its real icon is
		// used.
		if (pItemHolder.keyWord.Contains("mystery") && !paintStateModel.finishedItemList.Contains(pItemHolder.itemName)){
			headerImg.texture = Resources.Load<Texture2D>("map_cover_surprise");
			yield break;
		}
		string pHeaderString = Application.platform == RuntimePlatform.Android ? string.Empty : "file://";

		// Imported items are read synchronously from persistentDataPath; iconLocalPath is appended
		// with no separator, and File.ReadAllBytes throws if the file is missing.
		if (pItemHolder.isImport) {
			string pLocalStreamPath = Application.persistentDataPath + pItemHolder.iconLocalPath;
			byte[] pIconBytes = File.ReadAllBytes(pLocalStreamPath);
			// The 2x2 size is only a starting value; LoadImage resizes the texture to the decoded
			// image.
			Texture2D pTextureIcon = new Texture2D(2, 2, TextureFormat.RGB24, false);
			pTextureIcon.wrapMode = TextureWrapMode.Clamp;

			if (pItemHolder.itemType == 1){
				pTextureIcon.filterMode = FilterMode.Point;

			}
			pTextureIcon.LoadImage (pIconBytes);
			headerImg.texture = pTextureIcon;
			yield break;

		}

		// Only slot 1 (streaming asset) or slot 2 (server URL) is ever filled and slot 0 stays
		// empty, so the loop below makes exactly one request.
		string[] pUrlPathArray = new string[3];
		if (string.IsNullOrEmpty(pItemHolder.iconServerPath)) {
			pUrlPathArray [1] = pHeaderString + Application.streamingAssetsPath + "/" + pItemHolder.iconLocalPath;
		} else {
			pUrlPathArray [2] = pItemHolder.iconServerPath;	
		}

		WWW iconWWW = null;
		for (int i = 0; i < pUrlPathArray.Length; i++) {
			if (string.IsNullOrEmpty (pUrlPathArray [i])) {
				continue;
			}

			iconWWW = new WWW (pUrlPathArray [i]);
			yield return iconWWW;//start
		}
		// On a failed request the header keeps whatever texture the prefab gave it.
		if (iconWWW == null || !string.IsNullOrEmpty (iconWWW.error)) {
			if (iconWWW != null) iconWWW.Dispose ();
			yield break;
		}

		TextureFormat pFormat = TextureFormat.RGB24;
		switch (Application.platform) {
		case RuntimePlatform.Android:
			pFormat = TextureFormat.ETC_RGB4;
			break;
		case RuntimePlatform.IPhonePlayer:
			pFormat = TextureFormat.PVRTC_RGB2;
			break;
		}


		Texture2D pIconTex = new Texture2D (2, 2, pFormat, false);
		// The second argument marks the texture non-readable, releasing its CPU-side copy after
		// upload.
		pIconTex.LoadImage (iconWWW.bytes, true);
		pIconTex.wrapMode = TextureWrapMode.Clamp;
		// itemType 0 gets bilinear filtering; every other type gets point filtering.
		pIconTex.filterMode = pItemHolder.itemType == 0 ? FilterMode.Bilinear : FilterMode.Point;

		headerImg.texture = pIconTex;

		headerImg.gameObject.SetActive (true);
		iconWWW.Dispose ();
		iconWWW = null;


		WWW pShadowWww = null;
		// Only itemType 0 loads a shadow; if the request fails or shadowImg is unset, the shadow
		// stays hidden from the start of the coroutine.
		if (pItemHolder.itemType == 0) {//drawing
			string pShadowPath = pHeaderString + Application.streamingAssetsPath + "/" + pItemHolder.shadowLocalPath;
			pShadowWww = new WWW (pShadowPath);
			yield return pShadowWww;
			if (shadowImg != null && string.IsNullOrEmpty (pShadowWww.error)) {
				shadowImg.texture = pShadowWww.texture;		
				shadowImg.gameObject.SetActive (true);
			}
			pShadowWww.Dispose ();
			pShadowWww = null;

		}
	}



	/// <summary>
	/// Each listener added here is removed in RemoveListeners; base setup runs first here and base
	/// teardown runs last there.
	/// </summary>
	protected override void AddListeners()
	{
		base.AddListeners();

		refreshRvSignal.AddListener(UpdateRvButton);
		// UpdateRVUI ignores the flag it receives and rechecks the subscription itself.
		globalData.subscriptionStatusChangedSigal.AddListener(UpdateRVUI);
		purchaseDoneSignal.AddListener (OnPurchaseDoneEvent);
	}

	protected override void RemoveListeners()
	{
		refreshRvSignal.RemoveListener(UpdateRvButton);
		globalData.subscriptionStatusChangedSigal.RemoveListener(UpdateRVUI);
		purchaseDoneSignal.RemoveListener(OnPurchaseDoneEvent);

		base.RemoveListeners();
	}

	/// <summary>
	/// Button names not handled here fall through to the base popup.
	/// </summary>
	protected override void OnButtonClickWithButtonName(string buttonName)
	{
		switch (buttonName)
		{
		case "PaintAfterRV":
			ShowRV ();
			break;
		case "ToMainStore":
			TallenorMainController.Instance.ShowMainStorePopup (Vector3.zero, TallenorStoreID.FullVersion); 
			break;
		default:
			base.OnButtonClickWithButtonName(buttonName);
			break;
		}

	}

	/// <summary>
	/// Only a Successful result closes the popup; any other result leaves it open.
	/// </summary>
	private void OnPurchaseDoneEvent(PurchaseIAPResult pRes) {
		if (pRes.result == PurchaseResult.Successful) {
			Debug.LogError ("1");
			CloseBtnClick ();
		}
	}


	private void ShowRV(){
		// Both checks must hold, otherwise the click does nothing.
		if (TallenorMainController.AdsControl.RVReady && m_RvButton.activeSelf) {
			GameDDNA.DeltaDNA_rvClicked ("RV", rewardedAds.IsAdReady ());
			// The result listener is added per request and removed when the result arrives.
			rewardAdResultSignal.AddListener (RewardClickResultEvent);
			requestRewardAdsSignal.Dispatch (new GameElementData (GameElementType.State, "RV", 0));
		}

	}

	private void RewardClickResultEvent(bool pResult, GameElementData pData){
		// Ad icons are refreshed before the result is checked, so they update whether or not the
		// ad paid out.
		TallenorSignals.refreshButtonRvSignal.Dispatch(); //update all rv icon

		rewardAdResultSignal.RemoveListener(RewardClickResultEvent);
		if (pResult) {
			// The Contains check keeps the name from being added twice; state is saved even when
			// it was already there.
			if (!paintStateModel.rvUnlockList.Contains(globalData.selectStoreHolder.itemName))
				paintStateModel.rvUnlockList.Add(globalData.selectStoreHolder.itemName);
			paintStateModel.SaveState();
				
			BeginPaintArt();
		}
	}

	private void BeginPaintArt(){
		globalData.goToPaintSceneSignal.Dispatch();

	}

	private void UpdateRVUI(bool subscriptionActive)
	{
		UpdateRvButton();
	}

	private void UpdateRvButton(){
		// Shown only when an ad is ready and no subscription is active.
		m_RvButton.SetActive (TallenorMainController.AdsControl.RVReady && !globalData.IsSubscriptionActive ());
	}
}
