/*
 * Picks a position and scale for its transform once at Start from the width/height ratio. A ratio
 * above 0.625 uses the wide values (768x1024 gives 0.75); otherwise the tall ones are used
 * (1080x1920 gives 0.5625).
 */
using UnityEngine;

public class MapScreenUiAdjustor : MonoBehaviour
{
    public Vector3 widePos = Vector3.zero;
    public Vector3 wideScale = Vector3.one;

    public Vector3 heiPos = Vector3.zero;
    public Vector3 heiScale = Vector3.one;

    void Start()
    {
        bool wide = ((float) Screen.width) / Screen.height > 0.625f;

        transform.localPosition = wide ? widePos : heiPos;
        transform.localScale = wide ? wideScale : heiScale;
    }
}
