namespace ColorZPixel
{
    /// <summary>
    /// One line of the chunk-quad scene's record file: cell id, index into pictureColors (ci) and
    /// whether the cell was cleared (rm). rm is always written: the file format is told by it.
    /// </summary>
    public class PaintRecordData
    {
        public int  id;
        public int  ci;
        public bool rm;
    }
}
