using System.Collections.Generic;
using UnityEngine;

public static class MiscExtensions
{
    public static T GetRandomItem<T>(this List<T> list)
    {
        return list[Random.Range(0, list.Count)];
    }

    /// <summary>
    /// Luminance grey (0.299 r + 0.587 g + 0.114 b) with the alpha kept.
    /// </summary>
    public static Color ToGrayscale(this Color color)
    {
        var pGray = color.r * 0.299f + color.g * 0.587f + color.b * 0.114f;
        return new Color(pGray, pGray, pGray, color.a);
    }
}
