/*
 * Offers the 2D or 3D tutorial video. Each button instantiates the matching guide prefab with no
 * parent and then closes this popup. Other button names go to the base handler.
 */
using ZenmeNia;
using Game;
using UnityEngine;

public class MapSelectTutorialVideoPopup : GameGenericPopupBase
{
    protected override void OnButtonClickWithButtonName(string buttonName)
    {
        switch (buttonName)
        {
            case "Select2dVideo":
                TallenorLoad.Instantiate("VodeoGuidePopup_2D", null, TallenorLoad.TransStayOption.Non);
                CloseBtnClick();
                break;
            case "Select3dVideo":
                TallenorLoad.Instantiate("VodeoGuidePopup", null, TallenorLoad.TransStayOption.Non);
                CloseBtnClick();
                break;
            default:
                base.OnButtonClickWithButtonName(buttonName);
                break;
        }
    }
}
