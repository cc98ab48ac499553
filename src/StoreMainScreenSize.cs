/*
 * Lays out a store screen once at startup by choosing one of two hard-coded sets of positions,
 * sizes, scales and font sizes for its HUD elements. The choice depends on the screen's
 * width-to-height ratio. Start calls SetPopItemsRate, which writes the values straight onto the
 * serialized RectTransforms and Text components. Afterwards one of two star particle objects is
 * shown to suit the chosen layout, and both are hidden when the injected global data holds a store
 * holder whose keyword contains a given word.
 */
using UnityEngine;
using TabTale;

public class StoreMainScreenSize : GameView
{
	/// <summary>
	/// Read only at the end of SetPopItemsRate, so injection must be complete before Start runs,
	/// because storeHolder is read through this reference without a null check.
	/// </summary>
	[Inject]
	public Game.GameGlobalData globalData { get; set; }
	
	#region HUD
	/// <summary>
	/// Both layout branches write to these references directly, so every one must be assigned in
	/// the inspector or layout stops with an exception partway through.
	/// </summary>
	public RectTransform bgImage;
	public RectTransform headerIcon;
	public RectTransform starImage;
	public RectTransform buyWeeklyBtn;
	public RectTransform buyWeeklyContent;
	public RectTransform buyMonthlyBtn;
	public RectTransform buyYearlyBtn;
	public RectTransform restoreBtn;
	public RectTransform restoreLine;
	public RectTransform detailContentParentParent;
	public RectTransform detailContentParent;
	public RectTransform privacyBtn;
	public RectTransform privacyLine;
	public RectTransform TermsBtn;
	public RectTransform TermsLine;
	public UnityEngine.UI.Text headerTxt;
	public UnityEngine.UI.Text header2Txt;
	public UnityEngine.UI.Text butDetailTxt;
	public UnityEngine.UI.Text buyWeeklyContentTxt;
	public UnityEngine.UI.Text buyMonthlyContentTxt;
	public UnityEngine.UI.Text buyMonthlyPriceText;
	public UnityEngine.UI.Text buyYearlyContentTxt;
	public UnityEngine.UI.Text buyYearlyPriceText;
	public UnityEngine.UI.Text restoreTxt;
	public UnityEngine.UI.Text detailTxt;
	public UnityEngine.UI.Text privacyTxt;
	public UnityEngine.UI.Text TermsTxt;
	/// <summary>
	/// After layout exactly one of these two is active, unless the store holder keyword check below
	/// turns both off.
	/// </summary>
	public GameObject particleStarWidth;
	public GameObject particleStarHeight;
	/// <summary>
	/// The threshold 0.625 is a 5:8 ratio. For example, 1080x1920 gives 0.5625, which is false and
	/// selects the tall layout, while 1536x2048 gives 0.75, which is true. A ratio of exactly
	/// 0.625, such as 1000x1600, also counts as tall.
	/// </summary>
	private bool isWidthScreen
	{
		get
		{
			float ratio = (float)Screen.width/(float)Screen.height;
			return ratio > 0.625f;
		}
	}
	#endregion
	
	/// <summary>
	/// posWidthX1 and posWidthX2 are the star's x positions in the wide layout. Because these
	/// fields are public, values set in the inspector replace the defaults written here.
	/// </summary>
	public float posWidthX1 = -321;
	public float posWidthX2 = -145;
	public float posHeightX1 = -325;
	public float posHeightX2 = -175;
	/// <summary>
	/// The layout is applied only once here, so a later rotation or resize does not switch layouts.
	/// </summary>
	void Start()
	{
		SetPopItemsRate();
	}

	/// <summary>
	/// The two branches do not set exactly the same properties. The wide one leaves headerTxt's
	/// position and buyWeeklyContent's size alone, and the tall one never touches starImage, so
	/// those keep whatever values the scene gives them.
	/// </summary>
	private	void SetPopItemsRate() {
		if(isWidthScreen) {
			bgImage.SetWidth(1125);
			bgImage.SetHeight(2450);
			
			headerIcon.localPosition = new Vector2(0,405);
			headerIcon.SetWidth(450);
			headerIcon.SetHeight(450);
			headerIcon.localScale = new Vector2(0.8f,0.8f);
			
			// Only the y of 636 from this line lasts, because the x is overwritten below.
			starImage.localPosition = new Vector2(-321,636);
			if(starImage != null)
			{
				Game.TallenorLanguage tallenorLanguage = ZenmeNia.TallenorMainController.PluginManager.Language;
				// For example, with Simplified or Traditional Chinese the star moves to posWidthX2
				// (-145 by default); with any other language it stays at posWidthX1 (-321).
				float pos = posWidthX1;
				if (tallenorLanguage == Game.TallenorLanguage.ChineseSimplified || tallenorLanguage == Game.TallenorLanguage.ChineseTraditional)
				{
					pos = posWidthX2;
				}

				starImage.transform.SetLocal_X(pos);
			}
			
			headerTxt.rectTransform.SetWidth(800);
			headerTxt.rectTransform.SetHeight(120);
			headerTxt.fontSize = 70;
			header2Txt.rectTransform.localPosition = new Vector2(0,207);
			header2Txt.fontSize = 45;
			
			buyWeeklyBtn.localPosition = new Vector2(0,7);
			buyWeeklyBtn.SetWidth(700);
			buyWeeklyBtn.SetHeight(178);
			buyWeeklyContent.localScale = new Vector2(0.885f,0.885f);
			buyWeeklyContentTxt.fontSize = 70;
			
			buyMonthlyBtn.localPosition = new Vector2(0,-243);
			buyMonthlyBtn.SetWidth(544);
			buyMonthlyBtn.SetHeight(171);
			buyMonthlyContentTxt.rectTransform.localPosition = new Vector2(-60,20);
			buyMonthlyContentTxt.fontSize = 45;
			buyMonthlyPriceText.rectTransform.localPosition = new Vector2(60,20);
			buyMonthlyPriceText.fontSize = 45;
			
			buyYearlyBtn.localPosition = new Vector2(0,-399);
			buyYearlyBtn.SetWidth(544);
			buyYearlyBtn.SetHeight(171);
			buyYearlyContentTxt.rectTransform.localPosition = new Vector2(-60,20);
			buyYearlyContentTxt.fontSize = 45;
			buyYearlyPriceText.rectTransform.localPosition = new Vector2(60,20);
			buyYearlyPriceText.fontSize = 45;
			
			butDetailTxt.rectTransform.localPosition = new Vector2(0,-101);
			butDetailTxt.fontSize = 32;
			
			restoreBtn.localPosition = new Vector2(0,-531);
			restoreLine.localPosition = new Vector2(0,-20);
			restoreLine.SetWidth(130);
			restoreLine.SetHeight(1);
			restoreTxt.fontSize = 35;
			
			detailContentParentParent.localPosition = new Vector2(0,-568);
			detailContentParentParent.SetWidth(1000);
			detailContentParentParent.SetHeight(125);
			
			detailContentParent.localPosition = new Vector2(0,62.4f);
			detailContentParent.SetWidth(1000);
			detailContentParent.SetHeight(850);
			
			detailTxt.rectTransform.localPosition = new Vector2(0,-530);
			detailTxt.rectTransform.SetHeight(1025);
			detailTxt.fontSize = 30;
			
			privacyBtn.localPosition = new Vector2(-220,40);
			privacyLine.localPosition = new Vector2(16.6f,-20);
			privacyLine.SetWidth(185);
			privacyLine.SetHeight(1);
			privacyTxt.rectTransform.SetWidth(220);
			privacyTxt.fontSize = 30;
			
			TermsBtn.localPosition = new Vector2(220,40);
			TermsLine.localPosition = new Vector2(-16.6f,-20);
			TermsLine.SetWidth(170);
			TermsLine.SetHeight(1);
			TermsTxt.fontSize = 30;

			// The wide layout uses the width-specific star particles and turns off the height
			// variant.
			particleStarWidth.SetActive(true);
			particleStarHeight.SetActive(false);
		}
		else {
			// The tall layout uses larger header scale (1.6 against 0.8) and bigger fonts, and
			// places the header far higher at y 1784, to fill the taller 3000-unit background.
			bgImage.SetWidth(1130);
			bgImage.SetHeight(3000);
			headerIcon.localPosition = new Vector2(0,1784);
			headerIcon.SetWidth(450);
			headerIcon.SetHeight(450);
			headerIcon.localScale = new Vector2(1.6f,1.6f);
			headerTxt.rectTransform.localPosition = new Vector2(0,1264);
			headerTxt.rectTransform.SetWidth(1000);
			headerTxt.rectTransform.SetHeight(120);
			headerTxt.fontSize = 100;
			header2Txt.rectTransform.localPosition = new Vector2(0,1194);
			header2Txt.fontSize = 67;
			buyWeeklyBtn.localPosition = new Vector2(0,-165);
			buyWeeklyBtn.SetWidth(700);
			buyWeeklyBtn.SetHeight(178);
			buyWeeklyContent.SetWidth(920);
			buyWeeklyContent.SetHeight(212);
			buyWeeklyContent.localScale = new Vector2(1,1);
			buyWeeklyContentTxt.fontSize = 70;
			buyMonthlyBtn.localPosition = new Vector2(0,-468);
			buyMonthlyBtn.SetWidth(600.6f);
			buyMonthlyBtn.SetHeight(188.10f);
			buyMonthlyContentTxt.rectTransform.localPosition = new Vector2(-42,20);
			buyMonthlyContentTxt.fontSize = 51;
			buyMonthlyPriceText.rectTransform.localPosition = new Vector2(15,20);
			buyMonthlyPriceText.fontSize = 51;
			buyYearlyBtn.localPosition = new Vector2(0,-644);
			buyYearlyBtn.SetWidth(600.6f);
			buyYearlyBtn.SetHeight(188.10f);
			buyYearlyContentTxt.rectTransform.localPosition = new Vector2(-42,20);
			buyYearlyContentTxt.fontSize = 51;
			buyYearlyPriceText.rectTransform.localPosition = new Vector2(15,20);
			buyYearlyPriceText.fontSize = 51;
			butDetailTxt.rectTransform.localPosition = new Vector2(0,-142);
			butDetailTxt.fontSize = 38;
			restoreBtn.localPosition = new Vector2(0,-611);
			restoreLine.localPosition = new Vector2(0,-30);
			restoreLine.SetWidth(150);
			restoreLine.SetHeight(1);
			restoreTxt.fontSize = 40;
			detailContentParentParent.localPosition = new Vector2(0,-664);
			detailContentParentParent.SetWidth(1000);
			detailContentParentParent.SetHeight(146);
			detailContentParent.localPosition = new Vector2(0,72.9f);
			detailContentParent.SetWidth(1000);
			detailContentParent.SetHeight(1235);
			detailTxt.rectTransform.localPosition = new Vector2(0,-620);
			detailTxt.rectTransform.SetHeight(1210);
			detailTxt.fontSize = 36;
			privacyBtn.localPosition = new Vector2(-220,73);
			privacyLine.localPosition = new Vector2(17.4f,-22);
			privacyLine.SetWidth(220);
			privacyLine.SetHeight(1);
			privacyTxt.rectTransform.SetWidth(250);
			privacyTxt.fontSize = 35;
			TermsBtn.localPosition = new Vector2(220,73);
			TermsLine.localPosition = new Vector2(-4.1f,-22);
			TermsLine.SetWidth(185);
			TermsLine.SetHeight(1);
			TermsTxt.fontSize = 35;
			// The tall layout shows the height-specific star particles in place of the width
			// variant.
			particleStarWidth.SetActive(false);
			particleStarHeight.SetActive(true);
		}
		// This runs after either branch, so hiding both particle objects here overrides whichever
		// one the layout just turned on. The keyword match uses string.Contains, which is
		// case-sensitive.
		if(globalData.storeHolder != null)
		{
		    Debug.LogError("eeeees");
			if(globalData.storeHolder.keyWord.Contains("Garfield"))
			{
				particleStarWidth.SetActive(false);
				particleStarHeight.SetActive(false);
			}
		}
	}

}
