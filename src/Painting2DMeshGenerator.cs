using UnityEngine;

/// <summary>
/// The grid lines and colour numbers drawn over the sprite scene's picture; the scene fades them by
/// zoom through their colours.
/// </summary>
public class Painting2DMeshGenerator : MonoBehaviour
{
    private bool        m_WithGrid;
    private bool        m_WithNumbers;

    public Color        gridColor { get; private set; }
    public Color        numberColor { get; private set; }

    public static Painting2DMeshGenerator CreateGenerator(PixelFileData data, bool withGrid, bool withNumbers)
    {
        GameObject tObject = new GameObject("PaintingMesh_" + data.columns + "x" + data.rows);
        Painting2DMeshGenerator tGenerator = tObject.AddComponent<Painting2DMeshGenerator>();
        tGenerator.m_WithGrid = withGrid;
        tGenerator.m_WithNumbers = withNumbers;
        return tGenerator;
    }

    public void SetGridColor(Color color)
    {
        gridColor = m_WithGrid ? color : Color.clear;
    }

    public void SetNumberColor(Color color)
    {
        numberColor = m_WithNumbers ? color : Color.clear;
    }
}
