using UnityEngine;

/// <summary>
/// Debug output; NSLog writes to the log.
/// </summary>
public class OnGUIDebug : MonoBehaviour
{
    public static void NSLog(object message)
    {
        Debug.Log(message);
    }
}
