/*
 * Base for scene managers: subclasses override the empty virtual hooks, while the base wires the
 * injected click signal and back button service to them, adding and removing both alongside the
 * view's own listeners. A static pointer tracks the newest instance. PopupClosed, PopupButtonClick
 * and HandleBackButtonPress are public entry points that forward to the protected hooks, so
 * outside callers reach a scene's handlers without touching its protected members.
 */
using TabTale;
using ZenmeNia;

namespace Game
{
    /// <summary>
    /// A scene's manager. Start runs initScene and then PlayStart; when the main controller leaves
    /// the scene, PlayEnd and then Clear run. Buttons outside popups come in by id (Common_Back
    /// goes back) or by key. Back (button or device) returns to the map from any other scene.
    /// </summary>
    public class GameGenericSceneBase : GameView, IBackButtonListener
    {
        /// <summary>
        /// The scene manager of the loaded scene.
        /// </summary>
        public static GameGenericSceneBase Current { get; private set; }

        [Inject]
        public GameGlobalData GlobalData { get; set; }

        [Inject]
        public GameRecordStateModel recordStateModel { get; set; }

        [Inject]
        public VoxelPaintStateModel paintStateModel { get; set; }

        /// <summary>
        /// Closes the popup on top.
        /// </summary>
        [Inject]
        public TallenorRemovePopupSignal removePopupSignal { get; set; }

        [Inject]
        public TallenorUIButtonClickSignal uiButtonClickSignal { get; set; }

        [Inject]
        public IBackButtonService backButtonService { get; set; }

        protected override void Awake()
        {
            // Set before base.Awake so Current already points at this scene while the base class
            // wakes; a later scene's Awake overwrites it.
            Current = this;
            base.Awake();
        }

        protected override void Start()
        {
            base.Start();
            initScene();
            PlayStart();
        }

        protected override void OnDestroy()
        {
            // Clears Current only if no newer scene has replaced it, so destroying an old scene
            // does not wipe the new scene's pointer.
            if (Current == this)
            {
                Current = null;
            }
            base.OnDestroy();
        }

        protected override void AddListeners()
        {
            base.AddListeners();
            uiButtonClickSignal.AddListener(OnUIButtonClick);
            backButtonService.AddListener(this);
        }

        protected override void RemoveListeners()
        {
            // Removed in the reverse order of AddListeners, and before the base removes its own
            // listeners.
            uiButtonClickSignal.RemoveListener(OnUIButtonClick);
            backButtonService.RemoveListener(this);
            base.RemoveListeners();
        }

        protected void OnApplicationPause(bool isPause)
        {
            Pause(isPause);
        }

        public void EndScene()
        {
            PlayEnd();
            Clear();
        }

        public void PopupClosed(string key)
        {
            OnPopupClose(key);
        }

        public void PopupButtonClick(TallenorUINormalButton button, string buttonName)
        {
            OnButtonClickWithButtonName(button, buttonName);
        }

        public bool HandleBackButtonPress()
        {
            return OnBackButtonPress();
        }

        protected virtual void initScene()
        {
        }

        protected virtual void PlayStart()
        {
        }

        protected virtual void PlayEnd()
        {
        }

        public virtual void Clear()
        {
        }

        protected virtual void Pause(bool isPause)
        {
        }

        protected virtual void OnPopupClose(string key)
        {
        }

        /// <summary>
        /// The map is the first scene, so back is not taken there.
        /// </summary>
        protected virtual bool OnBackButtonPress()
        {
            if (GlobalData.CurSceneID == TallenorSceneID.Map)
            {
                return false;
            }
            OnBackButtonClick();
            return true;
        }

        protected virtual void OnBackButtonClick()
        {
            TallenorMainController.EnterScene(TallenorSceneID.Map);
        }

        protected virtual void OnButtonClickWithButtonId(TallenorUINormalButton button, TallenorUIButtonID buttonID)
        {
            // Only Common_Back has a default action; every other id is ignored unless a subclass
            // overrides this hook.
            if (buttonID == TallenorUIButtonID.Common_Back)
            {
                OnBackButtonClick();
            }
        }

        protected virtual void OnButtonClickWithButtonName(TallenorUINormalButton button, string pButtonName)
        {
        }

        private void OnUIButtonClick(TallenorUINormalButton pButton)
        {
            // Buttons under a GameGenericPopupBase are ignored here. A button with an id goes to
            // the id hook, and one whose id is None goes to the name hook with its ButtonKey.
            if (pButton.GetComponentInParent<GameGenericPopupBase>() != null)
            {
                return;
            }
            if (pButton.ButtonID != TallenorUIButtonID.None)
            {
                OnButtonClickWithButtonId(pButton, pButton.ButtonID);
            }
            else
            {
                OnButtonClickWithButtonName(pButton, pButton.ButtonKey);
            }
        }
    }
}
