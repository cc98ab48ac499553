namespace ZenmeNia
{
    /// <summary>
    /// The debug switches; both are off until the debug toggles in the settings popup turn them on.
    /// </summary>
    public class TallenorDebugSettingsData
    {
        public static TallenorDebugSettingsData Instance
        {
            get { return TallenorRoot.GetInstance<TallenorDebugSettingsData>(); }
        }

        public bool IsGodModeEnabled { get; set; }

        /// <summary>
        /// Opens 2D pixel items in the Storebook scene instead of the Vox scene.
        /// </summary>
        public bool IsDebugStoreMode { get; set; }
    }
}
