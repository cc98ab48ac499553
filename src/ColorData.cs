using UnityEngine;

/// <summary>
/// Per-colour counters and hint layer of the sprite painting scene.
/// </summary>
public class ColorData
{
    public Color            color;
    public int              number;
    public int              totalPixels;
    public int              remainingPixels;
    public SpriteRenderer   hintSR;
}
