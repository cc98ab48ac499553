/// <summary>
/// One cell of the sprite scene: its expected colour index and the index painted on it (0 = empty).
/// </summary>
public class PixelItemData
{
    public int  id;
    public int  x;
    public int  y;
    public int  colorIndex;
    public int  curIndex;

    public PixelItemData(int id, int x, int y, int colorIndex, int curIndex)
    {
        this.id = id;
        this.x = x;
        this.y = y;
        this.colorIndex = colorIndex;
        this.curIndex = curIndex;
    }

    public bool IsCorrect
    {
        get { return curIndex == colorIndex; }
    }
}
