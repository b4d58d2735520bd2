// Stand-in for the ComponentOne grid, written for this project.
using System;

namespace C1.Win.C1FlexGrid
{
    public enum SelectionModeEnum { Default, ListBox }
    public enum AllowDraggingEnum { None }
    public enum AllowFreezingEnum { None }
    public enum AllowMergingEnum { None }
    public enum AllowResizingEnum { None }
    public enum AllowSortingEnum { None }
    public enum KeyActionEnum { None }
    public enum TextAlignEnum { LeftCenter, CenterCenter, RightCenter }
    public enum ImageAlignEnum { CenterCenter }
    public enum HitTestTypeEnum { None, Cell, ColumnHeader }

    public class HitTestInfo
    {
        internal HitTestInfo(HitTestTypeEnum type, int row, int column)
        {
            Type = type;
            Row = row;
            Column = column;
        }

        public HitTestTypeEnum Type { get; private set; }
        public int Row { get; private set; }
        public int Column { get; private set; }
    }

    public delegate void BeforeMouseDownEventHandler(object sender, BeforeMouseDownEventArgs e);

    public class BeforeMouseDownEventArgs : EventArgs
    {
        internal BeforeMouseDownEventArgs(int x, int y)
        {
            X = x;
            Y = y;
        }

        public int X { get; private set; }
        public int Y { get; private set; }
    }

    public delegate void SortColEventHandler(object sender, SortColEventArgs e);

    public class SortColEventArgs : EventArgs
    {
    }
}
