/*
 * Moves the attached UI element by the banner's height while banner ads show, and puts it back
 * when they hide. OnRegister hooks the subscription-status and show-banner signals on the injected
 * global data. Both paths end in SetBannerAdsState, which shows or hides the banner service and
 * then calls MovePosByBannerState. The offset and resting position are only known after InitUis
 * runs in Start.
 */
using UnityEngine;
using TabTale;
using Zenject;
using TabTale.Plugins.PSDK;

public class BannerAdsUiLayoutAdjustor : GameView {

	[Inject]
	public Game.GameGlobalData globalData{ get; set; }

	/// <summary>
	/// Local y distance for the move while a banner shows; it is 0 until InitUis runs.
	/// </summary>
	float moveDis = 0;
	Vector3 originPos = Vector3.zero;

	/// <summary>
	/// The offset is moveDir times moveDis, so a direction that is not unit length also scales the
	/// distance.
	/// </summary>
	public Vector3 moveDir = Vector3.down;

	protected override void Start()
	{
		base.Start ();
		InitUis ();
	}

	protected override void OnRegister()
	{
		base.OnRegister ();
		// Setting the flag here lets later show requests pass the first check in
		// SetBannerAdsState.
		globalData.shouldShowBannerAds = true;
            PsdkSingleton<PsdkEventSystem>.Instance.onBannerShownEvent += onBannerShownEvent;
            PsdkSingleton<PsdkEventSystem>.Instance.onBannerHiddenEvent += onBannerHiddenEvent;

		globalData.subscriptionStatusChangedSigal.AddListener (UpdateBanner);
		globalData.showBannerAdsSignal.AddListener (SetBannerAdsState);
	}

	protected override void OnUnRegister()
	{
            PsdkSingleton<PsdkEventSystem>.Instance.onBannerShownEvent -= onBannerShownEvent;
            PsdkSingleton<PsdkEventSystem>.Instance.onBannerHiddenEvent -= onBannerHiddenEvent;
		globalData.subscriptionStatusChangedSigal.RemoveListener (UpdateBanner);
		globalData.showBannerAdsSignal.RemoveListener (SetBannerAdsState);

		base.OnUnRegister ();
	}

	void onBannerShownEvent(){
		Debug.LogError("Banners - onBannerShownEvent");
	}

	void onBannerHiddenEvent(){
		Debug.LogError("Banners - onBannerHiddenEvent");
	}

	public void SetBannerAdsState(bool show)
	{
		if(show) {
            
			// Show is refused when the flag is off, when a subscription is active, or on the map
			// scene; in these cases the position is not touched.
			if(!globalData.shouldShowBannerAds || globalData.IsSubscriptionActive())
				return ;
			if(globalData.CurSceneID == Game.TallenorSceneID.Map){
				return;
			}

			if (PSDKMgr.Instance.GetBannersService() != null){
				PSDKMgr.Instance.GetBannersService().Show();
				MovePosByBannerState(true);
            }else {
                Debug.Log("Banners - ShowBanners - banner service null");
            }
		} else {
            if (PSDKMgr.Instance.GetBannersService() != null){
				PSDKMgr.Instance.GetBannersService ().Hide ();
            }else {
                Debug.Log("Banners - HideBanners - banner service null");
            }
            // This runs even when the service is missing, so every hide request returns the view
            // to originPos.
            MovePosByBannerState(false);
		}
	}
		
	private void MovePosByBannerState(bool pHaveBanner){
		// The position is set from originPos, not added to the current one, so repeated shows do
		// not drift; originPos (0,0,0), moveDir down and moveDis 150 give (0,-150,0).
		transform.localPosition = pHaveBanner ? originPos + moveDir * moveDis : originPos;
	}

	void InitUis(){
		originPos = transform.localPosition;
		float offsetPer = 0f;
		Camera myCam = GetComponentInParent<Camera>();
		// A width/height ratio above 0.5 picks the first fraction. For 1080x1920 the ratio is
		// 0.5625, so the band is 1920 × 0.109, about 209 pixels.
		bool slim = ((float)Screen.width / (float)Screen.height > 0.5f);
		if(slim) {
			offsetPer = 0.10909092f;
		} else {
			offsetPer = 0.09375f;
		}
		Vector3 pointUp = myCam.ScreenToWorldPoint(new Vector2(0, Screen.height * offsetPer));
		Vector3 pointDown = myCam.ScreenToWorldPoint(Vector3.zero);
		// Both screen points are turned into this transform's local space and subtracted, so
		// moveDis is the band height in local units, with parent scaling included.
		Vector3 moveVect = transform.InverseTransformPoint(pointUp) - transform.InverseTransformPoint(pointDown);
		moveDis = moveVect.y;
	}

	private void UpdateBanner(bool subscriptionActive)
	{
        Debug.LogError (subscriptionActive);
        // Chooses show only when the flag is set and the new status has no subscription;
        // SetBannerAdsState still checks both again itself.
        if(globalData.shouldShowBannerAds && !subscriptionActive) {
			SetBannerAdsState (true);
		}
		else {
			SetBannerAdsState (false);
		}
	}
}
