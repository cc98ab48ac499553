/*
 * Audio identifiers, whose default value None is the first member.
 */
namespace Game
{
    public enum TallenorAudioID
    {
        None,
        Bgm_Map,
        Button_Click_01,
        Success,
        LevelUp,
    }
}
