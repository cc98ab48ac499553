/*
 * Lays out a store screen once at start, picking one of two hard-coded sets of positions, sizes,
 * scales and font sizes by the screen's aspect ratio. Start calls SetPopItemsRate, which reads the
 * screen size through isWidthScreen, writes the serialized RectTransform and Text references in
 * the chosen branch, and turns on one of the two star particle objects. After the layout it checks
 * the injected global data: when a store holder is present and its keyword contains a given
 * substring, both particle objects are turned off, overriding the branch's choice. The layout is
 * not recomputed later, so a resolution or orientation change after Start keeps the first layout.
 */
using UnityEngine;
using UnityEngine.UI;
using UITools;
using TMPro;
using UnityEngine.EventSystems;
using DG.Tweening;
using Zenject;
using SN;
using TabTale;


public class StoreMainStorexdaysScreen : MonoBehaviour
{

    /// <summary>
    /// Filled by Zenject injection; SetPopItemsRate reads storeHolder from it at the end of Start,
    /// so injection has to have happened before Start runs.
    /// </summary>
    [Inject]
    public Game.GameGlobalData globalData { get; set; }
    /// <summary>
    /// Every reference below has to be assigned in the scene: SetPopItemsRate writes to them
    /// without null checks, so one missing reference stops the layout partway through.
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

    public Text headerTxt;
    public Text header2Txt;
    public Text butDetailTxt;
    public Text buyWeeklyContentTxt;
    public Text buyMonthlyContentTxt;
    public Text buyMonthlyPriceText;
    public Text buyYearlyContentTxt;
    public Text buyYearlyPriceText;
    public Text restoreTxt;
    public Text detailTxt;
    public Text privacyTxt;
    public Text TermsTxt;
    public GameObject particleStarWidth;
    public GameObject particleStarHeight;

    public float posWidthX1 = -321f;
    public float posWidthX2 = -145f;
    public float posHeightX1 = -325f;
    public float posHeightX2 = -175f;

    /// <summary>
    /// Compares width over height as a float against 0.625, a 5:8 ratio. Example: 1080x1920 gives
    /// 0.5625, so false and the tall layout is used; 1536x2048 gives 0.75, so true. Exactly 0.625
    /// counts as tall because the test is strict. The float cast avoids integer division, which
    /// would give 0 for any portrait screen.
    /// </summary>
    private bool isWidthScreen
    {
        get { return (Screen.width / (float)Screen.height) > 0.625f; }
    }

    /// <summary>
    /// Layout runs only here, not per frame, so later changes to the screen size are not picked up.
    /// </summary>
    void Start ()
    {
        SetPopItemsRate();
    }
	
    private void SetPopItemsRate()
	{
		// Wide branch, for screens wider than 5:8, with smaller header and text sizes than the
		// tall branch.
		if (isWidthScreen)
		{
            // This branch sets no position for headerTxt and no size for buyWeeklyContent, so
            // those keep the values the scene gave them, with buyWeeklyContent only scaled to
            // 0.885.
            bgImage.SetWidth(1125);
            bgImage.SetHeight(2450);
            headerIcon.localPosition = new Vector2(0, 405);
            headerIcon.SetWidth(450);
            headerIcon.SetHeight(450);
            headerIcon.localScale = new Vector2(0.8f, 0.8f);
            headerTxt.rectTransform.SetWidth(800);
            headerTxt.rectTransform.SetHeight(120);
            headerTxt.fontSize = 70;
            header2Txt.rectTransform.localPosition = new Vector2(0, 207);
            header2Txt.fontSize = 45;
            buyWeeklyBtn.localPosition = new Vector2(0, 7);
            buyWeeklyBtn.SetWidth(700);
            buyWeeklyBtn.SetHeight(178);
            buyWeeklyContent.localScale = new Vector2(0.885f, 0.885f);
            buyWeeklyContentTxt.fontSize = 70;
            buyMonthlyBtn.localPosition = new Vector2(0, -243);
            buyMonthlyBtn.SetWidth(544);
            buyMonthlyBtn.SetHeight(171);
            buyMonthlyContentTxt.rectTransform.localPosition = new Vector2(-60 , 20);
            buyMonthlyContentTxt.fontSize = 45;
            buyMonthlyPriceText.rectTransform.localPosition = new Vector2(60 , 20);
            buyMonthlyPriceText.fontSize = 45;
            buyYearlyBtn.localPosition = new Vector2(0, -399);
            buyYearlyBtn.SetWidth(544);
            buyYearlyBtn.SetHeight(171);
            buyYearlyContentTxt.rectTransform.localPosition = new Vector2(-60, 20);
            buyYearlyContentTxt.fontSize = 45;
            buyYearlyPriceText.rectTransform.localPosition = new Vector2(60, 20);
            buyYearlyPriceText.fontSize = 45;
            butDetailTxt.rectTransform.localPosition = new Vector2(0, -101);
            butDetailTxt.fontSize = 32;
            restoreBtn.localPosition = new Vector2(0, -531);
            restoreLine.localPosition = new Vector2(0, -20);
            restoreLine.SetWidth(130);
            restoreLine.SetHeight(1);
            restoreTxt.fontSize = 35;
            detailContentParentParent.localPosition = new Vector2(0, -568);
            detailContentParentParent.SetWidth(1000);
            detailContentParentParent.SetHeight(125);
            detailContentParent.localPosition = new Vector2(0f, 62.4f);
            detailContentParent.SetWidth(1000);
            detailContentParent.SetHeight(850);
            detailTxt.rectTransform.localPosition = new Vector2(0, -530);
            detailTxt.rectTransform.SetHeight(1025);
            detailTxt.fontSize = 30;
            privacyBtn.localPosition = new Vector2(-220, 40);
            privacyLine.localPosition = new Vector2(16.6f, -20);
            privacyLine.SetWidth(185);
            privacyLine.SetHeight(1);
            privacyTxt.rectTransform.SetWidth(220);
            privacyTxt.fontSize = 30;
            TermsBtn.localPosition = new Vector2(220, 40);
            TermsLine.localPosition = new Vector2(-16.6f, -20);
            TermsLine.SetWidth(170);
            TermsLine.SetHeight(1);
            TermsTxt.fontSize = 30;
            // Each branch enables exactly one of the two star particle objects; the keyword check
            // at the end may then disable both.
            particleStarWidth.SetActive(true);
            particleStarHeight.SetActive(false);

        }
        else
        {

            // Tall branch: a taller background (3000 against 2450) and mostly larger elements. For
            // example, the header font is 100 against 70, and the monthly and yearly buttons are
            // 600.6 wide against 544.
            bgImage.SetWidth(1130);
            bgImage.SetHeight(3000);
            headerIcon.localPosition = new Vector2(0, 1784);
            headerIcon.SetWidth(450);
            headerIcon.SetHeight(450);
            // Scale 1.6 on a 450-unit icon gives an on-screen size of about 720, against 360 from
            // the wide branch's 0.8.
            headerIcon.localScale = new Vector2(1.6f, 1.6f);
            headerTxt.rectTransform.localPosition = new Vector2(0, 1264);
            headerTxt.rectTransform.SetWidth(1000);
            headerTxt.rectTransform.SetHeight(120);
            headerTxt.fontSize = 100;
            header2Txt.rectTransform.localPosition = new Vector2(0, 1194);
            header2Txt.fontSize = 67;
            buyWeeklyBtn.localPosition = new Vector2(0, -165);
            buyWeeklyBtn.SetWidth(700);
            buyWeeklyBtn.SetHeight(178);
            // The tall branch sets an explicit size and resets scale to 1, so it does not depend on
            // the scale the scene set.
            buyWeeklyContent.SetWidth(920);
            buyWeeklyContent.SetHeight(212);
            buyWeeklyContent.localScale = new Vector2(1, 1);
            buyWeeklyContentTxt.fontSize = 70;
            buyMonthlyBtn.localPosition = new Vector2(0, -468);
            buyMonthlyBtn.SetWidth(600.6f);
            buyMonthlyBtn.SetHeight(188.1f);
            buyMonthlyContentTxt.rectTransform.localPosition = new Vector2(-42, 20);
            buyMonthlyContentTxt.fontSize = 51;
            buyMonthlyPriceText.rectTransform.localPosition = new Vector2(15, 20);
            buyMonthlyPriceText.fontSize = 51;
            buyYearlyBtn.localPosition = new Vector2(0, -644);
            buyYearlyBtn.SetWidth(600.6f);
            buyYearlyBtn.SetHeight(188.1f);
            buyYearlyContentTxt.rectTransform.localPosition = new Vector2(-42, 20);
            buyYearlyContentTxt.fontSize = 51;
            buyYearlyPriceText.rectTransform.localPosition = new Vector2(15, 20);
            buyYearlyPriceText.fontSize = 51;
            butDetailTxt.rectTransform.localPosition = new Vector2(0, -142);
            butDetailTxt.fontSize = 38;
            restoreBtn.localPosition = new Vector2(0, -611);
            restoreLine.localPosition = new Vector2(0, -30);
            restoreLine.SetWidth(150);
            restoreLine.SetHeight(1);
            restoreTxt.fontSize = 40;
            detailContentParentParent.localPosition = new Vector2(0, -664);
            detailContentParentParent.SetWidth(1000);
            detailContentParentParent.SetHeight(146);
            detailContentParent.localPosition = new Vector2(0f, 72.9f);
            detailContentParent.SetWidth(1000);
            detailContentParent.SetHeight(1235);
            detailTxt.rectTransform.localPosition = new Vector2(0, -620);
            detailTxt.rectTransform.SetHeight(1210);
            detailTxt.fontSize = 36;
            // The privacy and terms buttons stay mirrored at x -220 and 220 in both branches; only
            // their height and underline sizes change.
            privacyBtn.localPosition = new Vector2(-220, 73);
            privacyLine.localPosition = new Vector2(17.4f, -22);
            privacyLine.SetWidth(220);
            privacyLine.SetHeight(1);
            privacyTxt.rectTransform.SetWidth(250);
            privacyTxt.fontSize = 35;
            TermsBtn.localPosition = new Vector2(220, 73);
            TermsLine.localPosition = new Vector2(-4.1f, -22);
            TermsLine.SetWidth(185);
            TermsLine.SetHeight(1);
            TermsTxt.fontSize = 35;
            particleStarWidth.SetActive(false);
            particleStarHeight.SetActive(true);
        }
        // Runs after either branch so it can override particle visibility; with no store holder
        // the branch's particle choice stands.
        if (globalData.storeHolder != null)
        {
            Debug.LogError("eeeees");
            // string.Contains is an ordinal, case-sensitive substring match; when the keyword
            // matches, both star effects are hidden whatever the aspect ratio.
            if (globalData.storeHolder.keyWord.Contains("Garfield"))
            {
                particleStarWidth.SetActive(false);
                particleStarHeight.SetActive(false);
            }
        }
	}

}
