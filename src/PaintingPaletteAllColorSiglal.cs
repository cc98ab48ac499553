using strange.extensions.signal.impl;

/// <summary>
/// Strange signal sent when every voxel was painted at once.
/// </summary>
public class PaintingPaletteAllColorSiglal : Signal
{
}
