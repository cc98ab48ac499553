using System.Collections.Generic;

/// <summary>
/// Debug switches of the sprite scene ("Particle", "Apply", "Save"); every switch is on unless set off.
/// </summary>
public class Color2DTestData
{
    private static Color2DTestData      s_Instance;

    private Dictionary<string, bool>    m_States = new Dictionary<string, bool>();

    public static Color2DTestData Instance
    {
        get
        {
            if (s_Instance == null)
            {
                s_Instance = new Color2DTestData();
            }
            return s_Instance;
        }
    }

    public bool GetState(string key)
    {
        bool tState;
        return !m_States.TryGetValue(key, out tState) || tState;
    }

    public void SetState(string key, bool state)
    {
        m_States[key] = state;
    }
}
