using UnityEngine;

namespace ZenmeNia.VCSInfo
{
    /// <summary>
    /// Shows which build this is (kept only in god mode: the map removes it otherwise).
    /// </summary>
    public class TallenorVCSInfoDisplayer : MonoBehaviour
    {
        [SerializeField]
        private string m_Info;

        void Start()
        {
            if (string.IsNullOrEmpty(m_Info))
            {
                m_Info = "build " + typeof(TallenorVCSInfoDisplayer).Assembly.GetName().Version;
            }
            Debug.Log("TallenorVCSInfoDisplayer: " + m_Info);
        }
    }
}
