/*
 * Makes room for a banner ad at the top of the UI by lowering the top edge of topTrans.
 * AddListeners hooks the banner shown and hidden events. The shown event runs ShowEvent, which
 * turns the service's ad height into canvas units and applies it. The hidden event runs HideEvent,
 * which sets the offset back to 0.
 */
using UnityEngine;
using TabTale.Plugins.PSDK;
using TabTale;
using Zenject;

public class BannersManager : GameView {

	public RectTransform topTrans;
	public RectTransform uiCanvasRT;
	public UnityEngine.UI.CanvasScaler CanvasScaler;

	[Inject]
	public Game.GameGlobalData _GameGlobalData{ get; set; }

	protected override void AddListeners ()
	{
		base.AddListeners ();
		PsdkSingleton<PsdkEventSystem>.Instance.onBannerShownEvent += onBannerShownEvent;
		PsdkSingleton<PsdkEventSystem>.Instance.onBannerHiddenEvent += onBannerHiddenEvent;
	}
	protected override void RemoveListeners ()
	{
		PsdkSingleton<PsdkEventSystem>.Instance.onBannerShownEvent -= onBannerShownEvent;
		PsdkSingleton<PsdkEventSystem>.Instance.onBannerHiddenEvent -= onBannerHiddenEvent;
        base.RemoveListeners ();
	}
	public void ShowBanners()
	{
	}

	public void HideBanners()
	{
	}		
	void onPsdkReady(){
		Debug.Log("Banners - onPsdkReady");
	}
	void onBannerConfigurationUpdateEvent(){
		Debug.Log("Banners - onBannerConfigurationUpdateEvent");
		Debug.LogError("Banners - onBannerConfigurationUpdateEvent");
	}
	
	void onBannerFailedEvent(){
		Debug.Log("Banners - onBannerFailedEvent");
		Debug.LogError("Banners - onBannerFailedEvent");
		HideEvent();
	}

	void onBannerShownEvent(){
		Debug.Log("Banners - onBannerShownEvent");
		Debug.LogError("Banners - onBannerShownEvent");
		ShowEvent();
	}

	void onBannerHiddenEvent(){
		Debug.Log("Banners - onBannerShownEvent");
		Debug.LogError("Banners - onBannerHiddenEvent");
		HideEvent();
	}

	void ShowEvent(){
		if(topTrans == null || uiCanvasRT == null){
			Debug.LogError("ShowEvent fun ");
			return;
		}
    	// Turns the ad height into canvas units: divide by screen width, multiply by canvas width,
    	// then by the dpi scale. For example, height 50, screen width 1080, canvas width 1080 and
    	// 480 dpi give 50/1080×1080×3 = 150.
    	float adHeight = PSDKMgr.Instance.GetBannersService().GetAdHeight();
		adHeight = adHeight / Screen.width;
		adHeight = uiCanvasRT.sizeDelta.x * adHeight ;
		adHeight *= getBannersScale();
        // Screens taller than 1.5 times their width add 80 units and others add 20. A 1080x1920
        // screen has a ratio of 1.78, which gives 230 in the example above.
        if((float)Screen.height / Screen.width > 1.5f){
            adHeight += 80;
        }else{
            adHeight += 20;
        }
		// A negative offsetMax.y moves the top edge down by adHeight; the x value is kept.
		topTrans.offsetMax = new Vector2( topTrans.offsetMax.x, -adHeight);
	}

	void HideEvent(){
		if(topTrans == null ){
			Debug.LogError("HideEvent fun ");
			return;
		}
		// Zero puts the top edge back; only topTrans is needed here, so uiCanvasRT is not checked.
		topTrans.offsetMax = new Vector2( topTrans.offsetMax.x, 0);
	}

	/// <summary>
	/// The result is dpi / 160, e.g. 480 dpi gives 3; a dpi of 0 gives the default 2.
	/// </summary>
	public float getBannersScale(){
		
		float scale = 2.0f; 
		float dpi = Screen.dpi;
		if( dpi != 0.0f)
		{
			scale = Screen.dpi / 160f;
		}
		return scale;
	}
}
