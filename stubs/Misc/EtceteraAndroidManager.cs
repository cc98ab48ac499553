// Stands in for the Prime31 Etcetera plugin's event manager (the album picker's answer).
using System;

public class EtceteraAndroidManager
{
    public static event Action<string> albumChooserSucceededEvent;
    public static event Action albumChooserCancelledEvent;

    /// <summary>The picker's answer: the picked file's path, or a cancel when none was picked.</summary>
    internal static void AlbumChooserAnswer(string path)
    {
        if (string.IsNullOrEmpty(path))
        {
            albumChooserCancelledEvent?.Invoke();
        }
        else
        {
            albumChooserSucceededEvent?.Invoke(path);
        }
    }
}
