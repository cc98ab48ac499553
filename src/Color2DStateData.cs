using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The cell grid of the sprite scene with the colour of each colour index, and the ring-by-ring
/// search of the bucket fill (run on a worker thread).
/// </summary>
public class Color2DStateData
{
    private int                         m_Rows;
    private int                         m_Columns;
    private PixelItemData[,]            m_Items;
    private bool[,]                     m_Searched;
    private Dictionary<int, Color>      m_Colors = new Dictionary<int, Color>();

    public Color2DStateData(int rows, int columns)
    {
        m_Rows = rows;
        m_Columns = columns;
        m_Items = new PixelItemData[columns, rows];
        m_Searched = new bool[columns, rows];
    }

    public void AddItemData(PixelItemData data)
    {
        if (Inside(data.x, data.y))
        {
            m_Items[data.x, data.y] = data;
        }
    }

    public PixelItemData GetItemData(int x, int y)
    {
        return Inside(x, y) ? m_Items[x, y] : null;
    }

    public void SetItemData(int x, int y, int colorIndex)
    {
        PixelItemData tItem = GetItemData(x, y);
        if (tItem != null)
        {
            tItem.curIndex = colorIndex;
        }
    }

    public void AddColor(int colorIndex, Color color)
    {
        m_Colors[colorIndex] = color;
    }

    public Color GetColor(int colorIndex)
    {
        Color tColor;
        return m_Colors.TryGetValue(colorIndex, out tColor) ? tColor : Color.clear;
    }

    /// <summary>
    /// The expected colour of a cell; clear for a cell outside the picture.
    /// </summary>
    public Color GetPixcelColor(int x, int y)
    {
        PixelItemData tItem = GetItemData(x, y);
        return tItem == null ? Color.clear : GetColor(tItem.colorIndex);
    }

    public void InitSearch()
    {
        m_Searched = new bool[m_Columns, m_Rows];
    }

    public void AddSearchItem(PixelItemData data)
    {
        m_Searched[data.x, data.y] = true;
    }

    /// <summary>
    /// The next ring: the not yet searched 4-neighbours of the given cells that have the same
    /// expected colour.
    /// </summary>
    public List<PixelItemData> GetAroundList(List<PixelItemData> list)
    {
        List<PixelItemData> tAround = new List<PixelItemData>();
        foreach (PixelItemData tItem in list)
        {
            AddAround(tAround, tItem, tItem.x - 1, tItem.y);
            AddAround(tAround, tItem, tItem.x + 1, tItem.y);
            AddAround(tAround, tItem, tItem.x, tItem.y - 1);
            AddAround(tAround, tItem, tItem.x, tItem.y + 1);
        }
        return tAround;
    }

    private void AddAround(List<PixelItemData> around, PixelItemData from, int x, int y)
    {
        PixelItemData tItem = GetItemData(x, y);
        if (tItem != null && tItem.colorIndex == from.colorIndex && !m_Searched[x, y])
        {
            m_Searched[x, y] = true;
            around.Add(tItem);
        }
    }

    private bool Inside(int x, int y)
    {
        return x >= 0 && x < m_Columns && y >= 0 && y < m_Rows;
    }
}
