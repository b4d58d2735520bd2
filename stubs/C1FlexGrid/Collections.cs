// Stand-in for the ComponentOne grid, written for this project.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;

namespace C1.Win.C1FlexGrid
{
    public class CellStyle
    {
        // Color.Empty means the style sets no back colour.
        public Color BackColor { get; set; }
        public TextAlignEnum TextAlign { get; set; }
        public int ImageSpacing { get; set; }
    }

    public class CellStyleCollection
    {
        internal CellStyleCollection()
        {
            Fixed = new CellStyle();
        }

        public CellStyle Fixed { get; private set; }
    }

    public class Row
    {
        private readonly RowCollection owner;
        private bool selected;
        internal CellStyle Style;

        internal Row(RowCollection owner)
        {
            this.owner = owner;
        }

        public int Index
        {
            get { return owner.List.IndexOf(this); }
        }

        public bool Selected
        {
            get { return selected; }
            set { selected = value; owner.Grid.Invalidate(); }
        }

        // Created on first use; the grid repaints after the caller changes it.
        public CellStyle StyleNew
        {
            get
            {
                if (Style == null)
                    Style = new CellStyle();
                owner.Grid.Invalidate();
                return Style;
            }
        }
    }

    public class Column
    {
        private readonly ColumnCollection owner;
        private string caption;
        private bool visible = true;
        private int width = 60;
        private TextAlignEnum? alignFixed;
        private CellStyle style;
        // Name of the bound DataColumn, null for an unbound column.
        internal string Field;

        internal Column(ColumnCollection owner, string name)
        {
            this.owner = owner;
            Name = name;
            caption = name;
            AllowEditing = true;
            Format = "";
            ImageAndText = true;
        }

        public int Index
        {
            get { return owner.List.IndexOf(this); }
        }

        public string Name { get; set; }
        public bool AllowEditing { get; set; }
        public Type DataType { get; set; }
        public object UserData { get; set; }
        public TextAlignEnum TextAlign { get; set; }
        public string Format { get; set; }
        public IDictionary ImageMap { get; set; }
        public bool ImageAndText { get; set; }
        public IDictionary DataMap { get; set; }
        public ImageAlignEnum ImageAlign { get; set; }

        public string Caption
        {
            get { return caption; }
            set { caption = value; owner.Grid.Invalidate(); }
        }

        public bool Visible
        {
            get { return visible; }
            set { visible = value; owner.Grid.Invalidate(); }
        }

        public int Width
        {
            get { return width; }
            set { width = value; owner.Grid.Invalidate(); }
        }

        // Falls back to the grid's fixed style until set.
        public TextAlignEnum TextAlignFixed
        {
            get { return alignFixed ?? owner.Grid.Styles.Fixed.TextAlign; }
            set { alignFixed = value; }
        }

        public CellStyle Style
        {
            get { return style ?? (style = new CellStyle()); }
        }
    }

    public class RowCollection : IEnumerable
    {
        internal readonly List<Row> List = new List<Row>();
        internal readonly C1FlexGrid Grid;
        private int fixedCount = 1;

        internal RowCollection(C1FlexGrid grid)
        {
            Grid = grid;
            List.Add(new Row(this));
        }

        public Row this[int index]
        {
            get { return List[index]; }
        }

        // Bound: the fixed rows plus one row per DataView row.
        public int Count
        {
            get { return List.Count; }
            set
            {
                while (List.Count < value)
                    List.Add(new Row(this));
                if (List.Count > value)
                    List.RemoveRange(value, List.Count - value);
                fixedCount = Math.Min(fixedCount, value);
                Grid.RowsChanged();
            }
        }

        // On a bound grid fixed rows are added or taken at the top, so the data rows stay.
        public int Fixed
        {
            get { return fixedCount; }
            set
            {
                value = Math.Max(0, value);
                for (; fixedCount < value; fixedCount++)
                    List.Insert(0, new Row(this));
                for (; fixedCount > value; fixedCount--)
                    List.RemoveAt(0);
                Grid.RowsChanged();
            }
        }

        // Removing a bound data row deletes it from the DataView.
        public void Remove(int index)
        {
            if (index < fixedCount)
            {
                List.RemoveAt(index);
                fixedCount--;
            }
            else if (Grid.View != null)
                Grid.View[index - fixedCount].Delete();
            else
                List.RemoveAt(index);
            Grid.RowsChanged();
        }

        public IEnumerator GetEnumerator()
        {
            return List.GetEnumerator();
        }

        internal void Bind(bool sameView)
        {
            if (!sameView)
                List.RemoveRange(fixedCount, List.Count - fixedCount);
            Fit();
        }

        internal void OnListChanged(System.ComponentModel.ListChangedEventArgs e)
        {
            int n = List.Count - fixedCount;
            switch (e.ListChangedType)
            {
                case System.ComponentModel.ListChangedType.ItemAdded:
                    if (e.NewIndex >= 0 && e.NewIndex <= n)
                        List.Insert(fixedCount + e.NewIndex, new Row(this));
                    break;
                case System.ComponentModel.ListChangedType.ItemDeleted:
                    if (e.NewIndex >= 0 && e.NewIndex < n)
                        List.RemoveAt(fixedCount + e.NewIndex);
                    break;
                case System.ComponentModel.ListChangedType.ItemMoved:
                    if (e.OldIndex >= 0 && e.OldIndex < n && e.NewIndex >= 0 && e.NewIndex < n)
                    {
                        Row r = List[fixedCount + e.OldIndex];
                        List.RemoveAt(fixedCount + e.OldIndex);
                        List.Insert(fixedCount + e.NewIndex, r);
                    }
                    break;
                case System.ComponentModel.ListChangedType.Reset:
                    List.RemoveRange(fixedCount, n);
                    break;
            }
            Fit();
        }

        // Makes the number of data rows match the DataView.
        private void Fit()
        {
            int count = fixedCount + Grid.View.Count;
            while (List.Count < count)
                List.Add(new Row(this));
            if (List.Count > count)
                List.RemoveRange(count, List.Count - count);
        }
    }

    public class ColumnCollection : IEnumerable
    {
        internal readonly List<Column> List = new List<Column>();
        internal readonly C1FlexGrid Grid;
        private int fixedCount = 1;

        internal ColumnCollection(C1FlexGrid grid)
        {
            Grid = grid;
            List.Add(new Column(this, null));
        }

        public Column this[int index]
        {
            get { return List[index]; }
        }

        public Column this[string name]
        {
            get
            {
                foreach (Column c in List)
                    if (string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase))
                        return c;
                throw new ArgumentException("No column named '" + name + "'.");
            }
        }

        public int Count
        {
            get { return List.Count; }
            set
            {
                while (List.Count < value)
                    List.Add(new Column(this, null));
                if (List.Count > value)
                    List.RemoveRange(value, List.Count - value);
                fixedCount = Math.Min(fixedCount, value);
                Grid.Invalidate();
            }
        }

        public int Fixed
        {
            get { return fixedCount; }
            set { fixedCount = Math.Max(0, Math.Min(value, List.Count)); }
        }

        public void Remove(int index)
        {
            List.RemoveAt(index);
            if (index < fixedCount)
                fixedCount--;
            Grid.Invalidate();
        }

        public IEnumerator GetEnumerator()
        {
            return List.GetEnumerator();
        }

        // Keeps the fixed columns and, for each data column, the column already bound to it or
        // named after it, with its settings; new data columns get a new column.
        internal void Bind(DataTable table)
        {
            List<Column> cols = List.GetRange(0, fixedCount);
            foreach (DataColumn dc in table.Columns)
            {
                string name = dc.ColumnName;
                Column c = List.Find(x => !cols.Contains(x) && (Same(x.Field, name) || Same(x.Name, name)));
                if (c == null)
                    c = new Column(this, name) { DataType = dc.DataType };
                c.Field = name;
                cols.Add(c);
            }
            List.Clear();
            List.AddRange(cols);
        }

        private static bool Same(string a, string b)
        {
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }
    }
}
