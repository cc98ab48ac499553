using System.Linq;
using Game;
using Host;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;
using ZenmeNia;

namespace Tests
{
    public class MapBannerTests : GameTest
    {
        readonly ITestOutputHelper m_Out;
        public MapBannerTests(ITestOutputHelper o) { m_Out = o; }

        static MapSelectVoxelUiControl Ui => Object.FindObjectsOfType<MapSelectVoxelUiControl>().Single();

        void Dump(MapSelectVoxelUiControl ui)
        {
            var cam = Camera.main;
            m_Out.WriteLine("parent " + ui.bannerUiParent.transform.position + " follow " + ui.itemPixelGrid.bannerCellTrans?.position + " limit " + ui.bannerLimitTrans.position + " mapui " + ui.transform.position+ " cam " + cam.name + cam.orthographicSize);
            m_Out.WriteLine("grid " + ui.itemPixelGrid.transform.localPosition + ui.itemPixelGrid.transform.position + " view " + ui.itemPixelGrid.verScrollRect.transform.localPosition + ui.itemPixelGrid.verScrollRect.transform.position + ui.itemPixelGrid.verScrollRect.horizontal + " cell " + ui.itemPixelGrid.bannerCellTrans.localPosition + ((RectTransform)ui.itemPixelGrid.transform).rect);
            foreach (var c in ui.itemPixelGrid.childVoxelCates) m_Out.WriteLine("row " + c.selfCate + " " + c.transform.localPosition + " " + ((RectTransform)c.transform).rect + " icon " + c.iconImage.gameObject.activeSelf + " tiles " + c.childVoxelBtns.Count + " items " + c.childVoxelItems.Count);
            foreach (Transform t in Enumerable.Range(0, ui.bannerUiGrid.childCount).Select(i => ui.bannerUiGrid.GetChild(i)))
                m_Out.WriteLine(t.name + " " + t.localPosition + " " + t.position + " screen " + cam.WorldToScreenPoint(t.position));
            foreach (Transform t in Enumerable.Range(0, ui.bannerPointParent.childCount).Select(i => ui.bannerPointParent.GetChild(i)))
                m_Out.WriteLine(t.name + " " + t.GetComponentInChildren<UnityEngine.UI.Image>().color);
        }

        [Fact]
        public void Explore()
        {
            Start();
            string tOut = Run("frames 200", "click Popup_Close", "frames 30");
            m_Out.WriteLine(tOut);
            var ui = Ui;
            m_Out.WriteLine("bannerParent active " + ui.bannerUiParent.activeInHierarchy + " grid children " + ui.bannerUiGrid.childCount + " points " + ui.bannerPointParent.childCount);
            Dump(ui);
            m_Out.WriteLine(Run("frames 150"));
            Dump(ui);
            foreach (var e in EngineHost.CaughtExceptions) m_Out.WriteLine(e.ToString());
        }
    }
}
