/*
 * Lays out the first-session store screen from code, choosing one of two fixed sets of positions,
 * sizes and font sizes by the screen's aspect ratio. The choice is made once in Start, and every
 * Text and RectTransform field must be assigned in the inspector beforehand.
 */
using UnityEngine;
using UnityEngine.UI;
using TabTale;
using ZenmeNia;
using Game;

public class StoreFirstSessionScreen : MonoBehaviour
{
    public Text titleWelcomeTxt;
    public Text welcomeDetailTxt;
    public Text buyBtnTxt;
    public Text prizeTxt;
    public Text restoreBtnTxt;
    public Text buyDetailTxt;

public RectTransform bgImage;
public RectTransform restoreLine;
public RectTransform closeImg;
public RectTransform buyBtnParent;
public RectTransform buyBtn;
public RectTransform buyBtnContent;
public RectTransform restoreBtn;
public RectTransform fullStorePopBtn;
public Image iconImage;

/// <summary>
/// Width over height above 0.625: 1536x2048 gives 0.75 (true), while 1080x1920 gives 0.5625 and
/// 1125x2436 gives about 0.46 (both false).
/// </summary>
private bool isWidthScreen{ get { return ((float)Screen.width/(float)Screen.height)>0.625f; } }
	
    /// <summary>
    /// Layout runs only once, so later rotation or resizing does not redo it.
    /// </summary>
    void Start()
    {
	    SetPopItemsRate ();
    }

	/// <summary>
	/// Any unassigned field throws a NullReferenceException and leaves the layout half applied.
	/// </summary>
	private void SetPopItemsRate(){
		// The branch for ratios above 0.625 uses a shorter background (2450) and smaller fonts and
		// offsets, and scales the icon to 0.75.
		if (isWidthScreen) {
			// Assigning a Vector2 to a position sets z to 0.
			iconImage.rectTransform.localPosition = new Vector2 (0, 415);
			iconImage.rectTransform.SetWidth(823);
			iconImage.rectTransform.SetHeight(823);
			iconImage.rectTransform.localScale = new Vector2 (0.75f, 0.75f);

			bgImage.SetWidth(1125);
			bgImage.SetHeight(2450);

			titleWelcomeTxt.rectTransform.localPosition = new Vector2 (0, 33);
			titleWelcomeTxt.fontSize = 90;
			titleWelcomeTxt.rectTransform.SetWidth (1100);
			titleWelcomeTxt.rectTransform.SetHeight (130);

			welcomeDetailTxt.rectTransform.localPosition = new Vector2 (0, -191);
			welcomeDetailTxt.fontSize = 58;
			welcomeDetailTxt.rectTransform.SetWidth (1100);
			welcomeDetailTxt.rectTransform.SetHeight (250);

			buyBtn.localPosition = new Vector2 (0, -280);
			buyBtn.SetWidth (831.69f);
			buyBtn.SetHeight (191.2f);
			buyBtnContent.SetWidth (920);
			buyBtnContent.SetHeight (212);
			// Content is scaled to 0.885 here and reset to 1 in the other branch, so whichever
			// branch runs decides the scale.
			buyBtnContent.localScale = new Vector3 (0.885f, 0.885f, 1f);

			buyBtnTxt.rectTransform.localPosition = new Vector2 (0, -6);
			buyBtnTxt.fontSize = 78;

			prizeTxt.rectTransform.localPosition = new Vector2 (0, -400);
			prizeTxt.rectTransform.SetWidth (1000);
			prizeTxt.rectTransform.SetHeight (80);
			prizeTxt.fontSize = 43;

			restoreBtn.localPosition = new Vector2 (0, -527);
			restoreLine.localPosition = new Vector2 (0, -23);
			restoreLine.SetWidth (140);
			restoreLine.SetHeight (1);
			restoreBtnTxt.fontSize = 40;

			buyDetailTxt.rectTransform.localPosition = new Vector2 (0, -655.9f);
			buyDetailTxt.fontSize = 39;

			fullStorePopBtn.localPosition = new Vector2 (0, -702);
		}else if (!isWidthScreen) {
			// The taller layout moves items further from center, for example the icon to 550
			// instead of 415 and the background to 3000 tall.
			iconImage.rectTransform.localPosition = new Vector2 (0, 550);
			iconImage.rectTransform.SetWidth(840);
			iconImage.rectTransform.SetHeight(840);
			iconImage.rectTransform.localScale = new Vector2 (0.9f, 0.9f);

			bgImage.SetWidth(1130);
			bgImage.SetHeight(3000);

			titleWelcomeTxt.rectTransform.localPosition = new Vector2 (0, 53);
			titleWelcomeTxt.fontSize = 97;
			titleWelcomeTxt.rectTransform.SetWidth (1100);
			titleWelcomeTxt.rectTransform.SetHeight (140);

			welcomeDetailTxt.rectTransform.localPosition = new Vector2 (0, -225);
			welcomeDetailTxt.fontSize = 64;
			welcomeDetailTxt.rectTransform.SetWidth (1120);
			welcomeDetailTxt.rectTransform.SetHeight (250);

			buyBtn.localPosition = new Vector2 (0, -340);
			buyBtn.SetWidth (1060);
			buyBtn.SetHeight (278);
			buyBtnContent.SetWidth (950);
			buyBtnContent.SetHeight (212);
			buyBtnContent.localScale = new Vector3 (1, 1, 1);

			buyBtnTxt.rectTransform.localPosition = new Vector2 (0, 0);
			buyBtnTxt.fontSize = 85;

			prizeTxt.rectTransform.localPosition = new Vector2 (0, -490);
			prizeTxt.rectTransform.SetWidth (1000);
			prizeTxt.rectTransform.SetHeight (80);
			prizeTxt.fontSize = 50;

			restoreBtn.localPosition = new Vector2 (0, -680);
			restoreLine.localPosition = new Vector2 (0, -35);
			restoreLine.SetWidth (170);
			restoreLine.SetHeight (1);
			restoreBtnTxt.fontSize = 50;

			buyDetailTxt.rectTransform.localPosition = new Vector2 (0, -825);
			buyDetailTxt.fontSize = 42;

			// The full-store button sits lowest, below buyDetailTxt, in both layouts.
			fullStorePopBtn.localPosition = new Vector2 (0, -930);
		}

	}

}
