using UnityEngine;

namespace ZenmeNia
{
    /// <summary>
    /// A scene's module: its data, signals and submodules are set up when the scene starts and
    /// cleaned in reverse order when the scene ends. Subclasses fill the hooks.
    /// </summary>
    public class TallenorSceneModuleBase : MonoBehaviour
    {
        protected virtual void Start()
        {
            InitDatas();
            InitSignals();
            InitSubModules();
        }

        protected virtual void OnDestroy()
        {
            CleanSubModules();
            CleanSignals();
            CleanDatas();
        }

        protected virtual void InitDatas() { }

        protected virtual void CleanDatas() { }

        protected virtual void InitSignals() { }

        protected virtual void CleanSignals() { }

        protected virtual void InitSubModules() { }

        protected virtual void CleanSubModules() { }
    }
}
