using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Game;
using TabTale;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace ZenmeNia
{
    /// <summary>
    /// Lives on the boot object for the whole run: switches scenes, opens and tracks popups, turns
    /// the finger recognizers into the game's gesture signals and holds the ads, plugin and bucket
    /// helpers.
    /// </summary>
    public class TallenorMainController : MonoBehaviour
    {
        private static readonly List<KeyValuePair<string, GameObject>> s_Popups = new List<KeyValuePair<string, GameObject>>();

        public static TallenorMainController Instance { get; private set; }

        public static TallenorAdsControl AdsControl { get; private set; }

        public static TallenorPluginManager PluginManager { get; private set; }

        /// <summary>
        /// Not null while a scene switch runs (until the frame after the new scene was built).
        /// </summary>
        public static object sceneSwitchControl { get; private set; }

        public static bool mIndicatorIsShowing { get; private set; }

        /// <summary>
        /// A popup opened by ShowPopup is open until it closes or the scene changes.
        /// </summary>
        public static bool isPopupShowing
        {
            get { return OpenPopups.Count > 0; }
        }

        /// <summary>
        /// The names of the open popups, oldest first.
        /// </summary>
        public static List<string> OpenPopups
        {
            get
            {
                s_Popups.RemoveAll(p => p.Value == null);
                return s_Popups.Select(p => p.Key).ToList();
            }
        }

        public BucketControl BucketControl { get; private set; }

        /// <summary>
        /// Cleared by the painting scenes while an animation must not be interrupted by gestures.
        /// </summary>
        public bool TouchEnable { get; set; }

        private bool m_FingerEnable = true;
        private Transform m_PopupParent;

        void Awake()
        {
            Instance = this;
            TouchEnable = true;
            AdsControl = new TallenorAdsControl();
            PluginManager = gameObject.AddComponent<TallenorPluginManager>();
            BucketControl = TallenorRoot.GetInstance<BucketControl>();
            m_PopupParent = new GameObject("Popups").transform;
            m_PopupParent.SetParent(transform, false);
            TallenorRoot.GetInstance<TallenorRemovePopupSignal>().AddListener(RemoveTopPopup);

            gameObject.AddComponent<TapRecognizer>().OnGesture += g => { if (FingerOn) TallenorRoot.GetInstance<TapGestureSignal>().Dispatch(g); };
            gameObject.AddComponent<DragRecognizer>().OnGesture += g => { if (FingerOn) TallenorRoot.GetInstance<DragGestureSignal>().Dispatch(g); };
            gameObject.AddComponent<PinchRecognizer>().OnGesture += g => { if (FingerOn) TallenorRoot.GetInstance<PinchGestureSignal>().Dispatch(g); };
            gameObject.AddComponent<FingerUpDetector>().OnFingerUp += e => { if (FingerOn) TallenorRoot.GetInstance<UpEventSignal>().Dispatch(e); };
        }

        private bool FingerOn
        {
            get { return m_FingerEnable && TouchEnable; }
        }

        public void SetFingerEnable(bool enable)
        {
            m_FingerEnable = enable;
        }

        /// <summary>
        /// The host's back press: the back-button listeners are asked, newest first (an open popup
        /// closes, a painting scene returns to the map). False when none took it.
        /// </summary>
        public bool HandleBackButton()
        {
            return TallenorRoot.GetInstance<IBackButtonService>().HandleBackButton();
        }

        /// <summary>
        /// Ends the current scene (PlayEnd, then Clear), closes the popups and loads the scene named
        /// like sceneId. Ignored while another switch runs.
        /// </summary>
        public static void EnterScene(TallenorSceneID sceneId)
        {
            if (sceneSwitchControl != null || Instance == null)
            {
                return;
            }
            sceneSwitchControl = sceneId;
            Instance.StartCoroutine(Instance.EndSceneSwitch());

            if (GameGenericSceneBase.Current != null)
            {
                GameGenericSceneBase.Current.EndScene();
            }
            foreach (KeyValuePair<string, GameObject> tPopup in s_Popups)
            {
                if (tPopup.Value != null)
                {
                    Destroy(tPopup.Value);
                }
            }
            s_Popups.Clear();

            GameGlobalData tGlobalData = TallenorRoot.GetInstance<GameGlobalData>();
            tGlobalData.CurSceneID = sceneId;
            TallenorAudio.PlaySound(tGlobalData.GetSceneBG(sceneId), true);
            SceneManager.LoadScene(sceneId.ToString());
        }

        private IEnumerator EndSceneSwitch()
        {
            yield return null;
            sceneSwitchControl = null;
        }

        /// <summary>
        /// Opens the popup prefab popupName on the popup layer. A GameGenericPopupBase on it that
        /// has no key of its own takes popupName as its key.
        /// </summary>
        public static GameObject ShowPopup(string popupName, IModalMaskType maskType = IModalMaskType.NonMasked, TallenorAudioID audioId = TallenorAudioID.None, bool flag = false)
        {
            TallenorAudio.PlaySound(audioId);
            GameObject tPopup = TallenorLoad.Instantiate(popupName, Instance == null ? null : Instance.m_PopupParent);
            if (tPopup == null)
            {
                return null;
            }
            s_Popups.Add(new KeyValuePair<string, GameObject>(popupName, tPopup));
            GameGenericPopupBase tBase = tPopup.GetComponent<GameGenericPopupBase>();
            if (tBase != null)
            {
                tBase.SetDefaultKey(popupName);
            }
            return tPopup;
        }

        public static T ShowPopup<T>(string popupName, IModalMaskType maskType, TallenorAudioID audioId) where T : Component
        {
            GameObject tPopup = ShowPopup(popupName, maskType, audioId, false);
            return tPopup == null ? null : tPopup.GetComponent<T>();
        }

        /// <summary>
        /// Called by a closing popup: it is no longer open, goes away, and the scene hears its key.
        /// </summary>
        public static void OnPopupClosed(GameObject popup, string key)
        {
            s_Popups.RemoveAll(p => p.Value == popup);
            Destroy(popup);
            if (GameGenericSceneBase.Current != null)
            {
                GameGenericSceneBase.Current.PopupClosed(key);
            }
        }

        private void RemoveTopPopup()
        {
            if (!isPopupShowing)
            {
                return;
            }
            GameObject tTop = s_Popups[s_Popups.Count - 1].Value;
            GameGenericPopupBase tBase = tTop.GetComponent<GameGenericPopupBase>();
            if (tBase != null)
            {
                tBase.Remove();
            }
            else
            {
                OnPopupClosed(tTop, s_Popups[s_Popups.Count - 1].Key);
            }
        }

        public static void StartActivityIndicator()
        {
            mIndicatorIsShowing = true;
        }

        public static void StopActivityIndicator()
        {
            mIndicatorIsShowing = false;
        }

        public static void ShowNoInternetPopup()
        {
            ShowPopup(TallenorStoreKey.NoInternetPopupPath, IModalMaskType.Masked);
        }

        /// <summary>
        /// Opens the main store offering storeId.
        /// </summary>
        public void ShowMainStorePopup(Vector3 position, TallenorStoreID storeId)
        {
            TallenorMainStorePopManager.MiniStoreID = storeId;
            ShowPopup(TallenorStoreKey.MainStorePopupPath, IModalMaskType.Masked);
        }

        /// <summary>
        /// For tests (TallenorRoot.Reset).
        /// </summary>
        public static void ResetStatics()
        {
            s_Popups.Clear();
            Instance = null;
            AdsControl = null;
            PluginManager = null;
            sceneSwitchControl = null;
            mIndicatorIsShowing = false;
        }
    }
}
