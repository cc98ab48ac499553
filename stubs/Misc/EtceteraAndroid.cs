// Stands in for the Prime31 Etcetera plugin (Android toasts, the photo album picker); the toast is logged, the album answers with the photo the host names.
using UnityEngine;

public class EtceteraAndroid
{
    /// <summary>The photo the user picks in the album (not a Prime31 API: the host's `photo FILE` sets it); none picked cancels.</summary>
    public static string albumPhotoPath;

    public static void showToast(string text, bool useShortDuration)
    {
        Debug.Log("Toast: " + text);
    }

    public static void promptForPictureFromAlbum(string name)
    {
        EtceteraAndroidManager.AlbumChooserAnswer(albumPhotoPath);
    }
}
