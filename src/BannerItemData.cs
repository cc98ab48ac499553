/*
 * Holds one banner's settings and builds its localization keys by putting a fixed prefix in front
 * of id.
 */
using UnityEngine.UI;
using UnityEngine;
using ZenmeNia;

public class BannerItemData
{
    public int order;
    public bool enable;

    public string id = string.Empty;
    public string icon = string.Empty;

    public BannerClickType actionType = BannerClickType.OpenStore;
    public string openCate = string.Empty;

    public Color titleColor = Color.white;
    public Color topBgColor = Color.white;
    public int titleSize = 90;

    /// <summary>
    /// For example, an id of "sale" gives the key "txt_banner_title_sale", and the button key
    /// follows the same pattern.
    /// </summary>
    public string title
    {
        get
        {
			return "txt_banner_title_" + id;
        }
    }

    public string btn
    {
        get
        {
			return "txt_banner_btn_" + id;
        }
    }
}
