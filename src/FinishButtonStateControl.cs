using Game;
using UnityEngine;
using UnityEngine.UI;
using ZenmeNia;

/// <summary>
/// The finish button of the 2D scenes: shows the painting progress on its fill image and, when pressed, sends Common_Ok
/// (the scenes start the replay on it).
/// </summary>
public class FinishButtonStateControl : MonoBehaviour
{
    [SerializeField]
    private Animation       m_Animation;

    [SerializeField]
    private Image           m_FillImage;

    public float            process { get; private set; }
    public bool             finished { get; private set; }

    private void Awake()
    {
        if (GetComponent<TallenorUINormalButton>() == null)
        {
            gameObject.AddComponent<TallenorUINormalButton>().ButtonID = TallenorUIButtonID.Common_Ok;
        }
    }

    public void SetProcess(float process)
    {
        this.process = Mathf.Clamp01(process);
        m_FillImage.fillAmount = this.process;
    }

    public void PlayFinishAnimation()
    {
        finished = true;
        PlayAnimation();
    }

    public void PlayAnimation()
    {
        if (m_Animation != null)
        {
            m_Animation.Play();
        }
    }
}
