using UnityEngine;
using ZenmeNia;

/// <summary>
/// A view: in Awake its [Inject] members are filled, then OnRegister and AddListeners run; when
/// it is destroyed RemoveListeners and OnUnRegister run. Some subclasses hide Start, so nothing
/// here depends on Start.
/// </summary>
public class GameView : MonoBehaviour
{
    private bool m_Registered;

    protected virtual void Awake()
    {
        TallenorRoot.Inject(this);
        m_Registered = true;
        OnRegister();
        AddListeners();
    }

    protected virtual void Start()
    {
    }

    protected virtual void OnDestroy()
    {
        if (!m_Registered)
        {
            return;
        }
        m_Registered = false;
        RemoveListeners();
        OnUnRegister();
    }

    protected virtual void OnRegister()
    {
    }

    protected virtual void OnUnRegister()
    {
    }

    protected virtual void AddListeners()
    {
    }

    protected virtual void RemoveListeners()
    {
    }
}
