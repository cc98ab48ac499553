using Game;
using TabTale;
using UnityEngine;

namespace ZenmeNia
{
    /// <summary>
    /// The game's sound wrapper. Nothing is played here: a sound whose layer (Music for Bgm_*,
    /// Main for the rest) is not muted in the SoundManager is logged.
    /// </summary>
    public class TallenorAudio
    {
        public static void PlaySound(TallenorAudioID audioId, bool loop = false)
        {
            if (audioId == TallenorAudioID.None)
            {
                return;
            }

            SoundLayer tLayer = audioId.ToString().StartsWith("Bgm") ? SoundLayer.Music : SoundLayer.Main;
            if (TallenorRoot.GetInstance<SoundManager>().IsLayerMuted(tLayer))
            {
                return;
            }
            Debug.Log("TallenorAudio: play " + audioId + (loop ? " (loop)" : string.Empty));
        }
    }
}
