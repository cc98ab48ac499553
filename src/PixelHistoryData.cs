using UnityEngine;

/// <summary>
/// One painted cell of the sprite scene: the painted colour, the expected colour index (o_index) and
/// the painted colour index (c_index, 0 = cleared).
/// </summary>
public class PixelHistoryData
{
    public Color    color;
    public int      o_index;
    public int      c_index;

    public bool ok
    {
        get { return o_index == c_index; }
    }
}
