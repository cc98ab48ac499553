/// <summary>
/// What a palette button does: paint its colour, bucket-fill, or clear.
/// </summary>
public enum PixelDrawMode
{
    Draw,
    DrawPot,
    Clear,
}
