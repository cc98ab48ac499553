using UnityEngine;

namespace ZenmeNia
{
    /// <summary>
    /// Game-centre / play-games sign-in. There is no sign-in here, so there is no age gate to show
    /// and no popup is opened.
    /// </summary>
    public class TallenorGcGpgsService
    {
        public static TallenorGcGpgsService Instance
        {
            get { return TallenorRoot.GetInstance<TallenorGcGpgsService>(); }
        }

        public void ShowAgeGatePopup()
        {
            Debug.Log("TallenorGcGpgsService: no sign-in, no age gate to show");
        }
    }
}
