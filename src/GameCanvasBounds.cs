using UnityEngine;

/// <summary>
/// Sizes this rect to the screen's aspect at a fixed reference width, so anchors placed inside it
/// mark the visible area. AdjustUi runs once on Start, or earlier when someone needs the bounds.
/// </summary>
public class GameCanvasBounds : MonoBehaviour
{
    public float referenceWidth = 1125f;
    public bool haveInit = false;

    void Start()
    {
        if (!haveInit)
            AdjustUi();
    }

    public void AdjustUi()
    {
        GetComponent<RectTransform>().SetSize(new Vector2(referenceWidth, referenceWidth * Screen.height / Screen.width));
        haveInit = true;
    }
}
