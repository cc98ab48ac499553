using System.Globalization;
using UnityEngine;

/// <summary>
/// Colour helpers of the pixel pictures. Colours are compared by their 8-bit channels, because the
/// picture colours come from hex strings and the palette keeps them as Color32.
/// </summary>
public static class HexColorExtensions
{
    public static Color ToColor(this string hex)
    {
        string tHex = hex.TrimStart('#');
        uint tValue = uint.Parse(tHex, NumberStyles.HexNumber);
        if (tHex.Length <= 6)
        {
            tValue = (tValue << 8) | 0xFF;
        }
        return new Color32((byte)(tValue >> 24), (byte)(tValue >> 16), (byte)(tValue >> 8), (byte)tValue);
    }

    public static bool SameColor(this Color color, Color other)
    {
        Color32 a = color;
        Color32 b = other;
        return a.r == b.r && a.g == b.g && a.b == b.b && a.a == b.a;
    }
}
