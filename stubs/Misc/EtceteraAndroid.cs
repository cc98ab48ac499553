// Stands in for the Prime31 Etcetera plugin (Android toasts); the toast is logged.
using UnityEngine;

public class EtceteraAndroid
{
    public static void showToast(string text, bool useShortDuration)
    {
        Debug.Log("Toast: " + text);
    }
}
