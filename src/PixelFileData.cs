using System.Collections.Generic;

/// <summary>
/// A pixel picture as stored in its JSON file: each colour lists its cells, with dot = y * columns + x.
/// </summary>
public class PixelFileData
{
    public int columns;
    public int rows;
    public List<PictureColorData> pictureColors = new List<PictureColorData>();
}
