// Stands in for the Unbiased Time asset (global namespace); here it reads the system clock.
using System;
using UnityEngine;

public class UnbiasedTime : MonoBehaviour
{
    private static UnbiasedTime s_Instance;

    public static UnbiasedTime Instance
    {
        get
        {
            if (s_Instance == null)
            {
                GameObject go = new GameObject("UnbiasedTimeManager");
                DontDestroyOnLoad(go);
                s_Instance = go.AddComponent<UnbiasedTime>();
            }
            return s_Instance;
        }
    }

    public DateTime Now()
    {
        return DateTime.Now;
    }

    public DateTime UtcNow()
    {
        return DateTime.UtcNow;
    }
}
