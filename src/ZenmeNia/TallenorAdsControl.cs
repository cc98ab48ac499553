using TabTale.Publishing;
using UnityEngine;

namespace ZenmeNia
{
    public class TallenorAdsControl
    {
        /// <summary>
        /// A rewarded video can be shown now.
        /// </summary>
        public bool RVReady
        {
            get { return TallenorRoot.GetInstance<IRewardedAds>().IsAdReady(); }
        }

        public void showMoreApps()
        {
            Debug.Log("TallenorAdsControl: more apps (no store page to open here)");
        }
    }
}
