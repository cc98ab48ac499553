using Game;
using UnityEngine;

/// <summary>
/// 两键式选择
/// 2D模式 点击 “2D” 按钮
/// 3D模式 点击 “3D” 按钮
/// </summary>
public class MapSelectPaintTypePopup : GameGenericPopupBase
{
    /// <summary>
    /// Left empty; the 2D/3D buttons are handled by MapSceneManager through SelectType2D and
    /// SelectType3D.
    /// </summary>
    protected override void ShowPopup()
    {
    }

    protected override void CloseBtnClick()
    {
        base.ClosePopup();
    }
}
