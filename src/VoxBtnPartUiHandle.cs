/*
 * Holds references to the parts of one voxel item button. Clicks from its child buttons are
 * forwarded by name to onChildBtnClicked. When destroyed, it detaches any texture from
 * contentImage.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class VoxBtnPartUiHandle : MonoBehaviour
{
    [Header("UI内容")]
    //根物体
    public RectTransform contentParent;
    //图片
    public RawImage contentImage;
    //NEW标记
    public GameObject newUI;
    //diamond标记
    public GameObject diamondUI;
    //动画标记
    public GameObject animUI;
    //删除应用按钮
    public GameObject deleteUiBtn;
    //删除应用面板
    public GameObject deleteUiPanel;
    //名称文本框
    public Text nameText;
    //shadow图片
    public RawImage shadowImage;
    //title标签
    public Text titelText;
    //模型类型标签
    public GameObject modelTagUI;

    public Action<string> onChildBtnClicked;

    public void OnChildBtnClicked(string pName)
    {
        // With no handler assigned, child clicks are dropped and nothing throws.
        if (onChildBtnClicked != null)
        {
            onChildBtnClicked(pName);
        }
    }

    //回收对象清理RawImage指向的RenderTexture
    void OnDestroy()
    {
        if (contentImage != null && contentImage.texture != null)
        {
            contentImage.texture = null;
        }
    }
}
