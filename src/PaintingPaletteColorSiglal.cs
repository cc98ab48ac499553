using strange.extensions.signal.impl;

/// <summary>
/// Strange signal carrying the voxel value whose remaining count changed.
/// </summary>
public class PaintingPaletteColorSiglal : Signal<byte>
{
}
