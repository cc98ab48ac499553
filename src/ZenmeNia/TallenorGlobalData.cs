using Game;

namespace ZenmeNia
{
    public class TallenorGlobalData
    {
        /// <summary>
        /// Set once the first map visit of this run has passed its start-up checks.
        /// </summary>
        public static bool m_GamePlayIsStarted;

        /// <summary>
        /// The scene the main controller entered last.
        /// </summary>
        public TallenorSceneID CurSceneID { get; set; }

        /// <summary>
        /// Drops the artworks unlocked for now by a rewarded video; the game data keeps that list.
        /// </summary>
        public virtual void ClearRvRelease()
        {
        }

        /// <summary>
        /// No interstitial between scenes unless the game data allows it.
        /// </summary>
        public virtual bool CanShowInterstitialBetweenScene(TallenorSceneID prevSceneId, TallenorSceneID nextSceneId)
        {
            return false;
        }
    }
}
