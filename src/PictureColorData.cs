using System.Collections.Generic;

/// <summary>
/// One colour of a pixel picture: its hex colour ("#RRGGBB" or "#RRGGBBAA") and its cells.
/// </summary>
public class PictureColorData
{
    public string color = "#FFFFFF";
    public List<int> dots = new List<int>();
}
