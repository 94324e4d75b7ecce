// Small stand-in for the TMS FlexCel library, written from this project's callers; the workbook itself is
// read and written by NPOI.
namespace FlexCel.Core
{
    /// <summary>
    /// A rectangular range of cells, 1-based and inclusive.
    /// </summary>
    public class TXlsCellRange
    {
        public TXlsCellRange(int aTop, int aLeft, int aBottom, int aRight)
        {
            Top = aTop;
            Left = aLeft;
            Bottom = aBottom;
            Right = aRight;
        }

        public int Top { get; set; }
        public int Left { get; set; }
        public int Bottom { get; set; }
        public int Right { get; set; }
    }
}
