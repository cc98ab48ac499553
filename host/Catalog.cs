using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using ZenmeNia;

namespace Host
{
    /// <summary>
    /// What the scene and prefab files would hold: each scene's root objects and each prefab's root
    /// component types, by the names the game loads them with. Templates are built once and kept.
    /// </summary>
    public static class Catalog
    {
        static readonly Dictionary<string, GameObject> s_Templates = new Dictionary<string, GameObject>();

        static readonly Dictionary<string, Type[]> s_Prefabs = new Dictionary<string, Type[]>
        {
            { "VoxBtnParUiHandleCommon", new[] { typeof(VoxBtnPartUiHandle) } },
            { "VoxBtnParUiHandleCommonCollection", new[] { typeof(VoxBtnPartUiHandle) } },
            { "VoxBtnEmptyText", new[] { typeof(Text) } },
            { "MapBannerPoint", new[] { typeof(Image) } },
            { "VodeoGuidePopup", new[] { typeof(VideoGuidePopup) } },
            { "VodeoGuidePopup_2D", new[] { typeof(VideoGuidePopup) } },
            { "SelectRVOrStoreModel", new[] { typeof(RVOrStorePop) } },
            { "SpecialOffer", new[] { typeof(GameStoreSpecialOfferPop) } },
            { "prefabs/BoxParticle", new[] { typeof(ParticleSystem) } },
            { "prefabs/PicaVoxelVolume", new[] { typeof(PicaVoxel.Volume) } },
            { "Store_Main", new[] { typeof(GameGenericPopupBase), typeof(StoreMainScreenSize) } },
        };

        /// <summary>The key a popup prefab closes with, where it is not the name it is opened by.</summary>
        static readonly Dictionary<string, string> s_PopupKeys = new Dictionary<string, string>
        {
            { "Store_Main", "MainStore" },
        };

        public static GameObject Scene(string name)
        {
            GameObject tScene = BuildScene(name);
            if (tScene != null)
            {
                Wire(name, tScene);
            }
            return tScene;
        }

        /// <summary>The components and links a scene file holds on objects that filling made blank.</summary>
        static void Wire(string name, GameObject scene)
        {
            switch (name)
            {
                case "Map":
                    MapSelectVoxelUiControl tUi = scene.GetComponentInChildren<MapSelectVoxelUiControl>(true);
                    SceneBuilder.Add<UIScrollRectEndless>(scene, tUi.bannerUiGrid);
                    SceneBuilder.Add<Image>(scene, tUi.fontBarRectTrans);
                    SceneBuilder.Add<Image>(scene, tUi.bgBarRectTrans);
                    break;
                case "Painting":
                    break;
                case "Vox":
                    break;
                case "Storebook":
                    break;
            }
        }

        /// <summary>The same for a prefab template.</summary>
        static void WirePrefab(string name, GameObject prefab)
        {
            switch (name)
            {
                default:
                    break;
            }
        }

        static GameObject BuildScene(string name)
        {
            switch (name)
            {
                case "Map":
                    return SceneBuilder.BuildScene(name, ("Main Camera", new[] { typeof(Camera) }),
                        ("Canvas", new[] { typeof(Canvas), typeof(CanvasScaler), typeof(GameCanvasBounds) }),
                        ("Canvas/MapUi", new[] { typeof(MapScreenUiAdjustor), typeof(MapSelectVoxelUiControl) }),
                        ("MapScene", new[] { typeof(MapSceneManager), typeof(MapSceneModule), typeof(ZenmeNia.VCSInfo.TallenorVCSInfoDisplayer) }));
                case "Painting":
                    return SceneBuilder.BuildScene(name, ("Main Camera", new[] { typeof(Camera) }),
                        ("PaintingScene", new[] { typeof(PaintingSceneManager) }),
                        ("Canvas", new[] { typeof(Canvas), typeof(CanvasScaler), typeof(BannerAdsUiLayoutAdjustor) }));
                case "Vox":
                    return SceneBuilder.BuildScene(name, ("Main Camera", new[] { typeof(Camera), typeof(CameraControl2) }),
                        ("Painting2dScene", new[] { typeof(Painting2dSceneManager) }),
                        ("Canvas", new[] { typeof(Canvas), typeof(CanvasScaler), typeof(BannerAdsUiLayoutAdjustor) }));
                case "Storebook":
                    return SceneBuilder.BuildScene(name, ("Main Camera", new[] { typeof(Camera) }),
                        ("PixelScene", new[] { typeof(PixelSceneManager), typeof(LongPressRecognizer) }),
                        ("Canvas", new[] { typeof(Canvas), typeof(CanvasScaler), typeof(BannerAdsUiLayoutAdjustor) }));
            }
            return null;
        }

        /// <summary>The prefab template for a name: a listed one, a component type of that name, or a plain popup.</summary>
        public static GameObject Prefab(string name)
        {
            GameObject tTemplate;
            if (s_Templates.TryGetValue(name, out tTemplate))
            {
                return tTemplate;
            }
            Type[] tTypes;
            if (!s_Prefabs.TryGetValue(name, out tTypes))
            {
                Type tType = FindType(name);
                if (tType != null)
                {
                    tTypes = new[] { tType };
                }
                else if (name.StartsWith("Store_FirstSession"))
                {
                    tTypes = new[] { typeof(GameGenericPopupBase), typeof(StoreFirstSessionScreen) };
                    s_PopupKeys[name] = "StoreFirstSession";
                }
                else if (name.Contains("Pop") || name.StartsWith("Store_"))
                {
                    tTypes = new[] { typeof(GameGenericPopupBase) };
                }
                else
                {
                    return null;
                }
            }
            tTemplate = SceneBuilder.BuildTemplate(name.Substring(name.LastIndexOf('/') + 1), tTypes);
            string tKey;
            if (s_PopupKeys.TryGetValue(name, out tKey))
            {
                tTemplate.GetComponent<GameGenericPopupBase>().SetDefaultKey(tKey);
            }
            WirePrefab(name, tTemplate);
            s_Templates[name] = tTemplate;
            return tTemplate;
        }

        static Type FindType(string name)
        {
            return AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).SelectMany(a => a.GetExportedTypes())
                .FirstOrDefault(t => t.Name == name && typeof(Component).IsAssignableFrom(t));
        }

        public static void Clear()
        {
            s_Templates.Clear();
        }
    }
}
