/*
 * Keeps a grid's values in memory as one object array per row, with a parallel list of per-cell
 * editable flags and an array of column names. Every change to the row list updates both lists
 * together so their indexes stay aligned. Structural changes and value writes are announced
 * through GridChanged with a GridEventArgs. Changes to editable flags or column names raise no
 * event.
 */
using System;
using System.Collections.Generic;

namespace PowerGui.Grid
{
    public class SimpleGridModel : IGridModel
    {
        private int numcolumn;
        private String[] names;

        List<object[]> rows;
        List<bool[]> editables;

        public SimpleGridModel() : this(0, 0)
        {
        }

        public SimpleGridModel(int row, int col)
        {
            // Redim(int, int) must run first, because it creates the lists that every other member
            // uses.
            Redim(row, col);
        }

        public virtual int NumRows
        {
            get
            {
                return rows.Count;
            }
        }

        public virtual int NumColumns
        {
            get
            {
                return numcolumn;
            }
        }

        public virtual bool IsEditable(int row, int col)
        {
            return editables[row][col];
        }

        public virtual Object this[int row, int col]
        {
            get
            {
                // Indexes go straight into the lists and arrays, so an out-of-range row or column
                // throws.
                return ((Object[])rows[row])[col];
            }
            set
            {
                ((Object[])rows[row])[col] = value;
                // A value write reports its row and column as an Update event.
                OnGridEvent(new GridEventArgs(row, row, col));
            }
        }

        public virtual Object GetCellType(int row, int col) 
        {
            // The column index itself serves as the cell type, so every cell in a column shares
            // one type.
            return col;
        }


        public virtual String GetColumnName(int col)
        {
            return names[(int)col];
        }

        /// <summary>
        /// Add an EventHandler to listen to grid events
        /// </summary>
        public event GridEventHandler GridChanged;

        protected virtual void OnGridEvent(GridEventArgs e)
        {
            if (null != GridChanged)
                GridChanged(this, e);
        }

        //accessors
        public String this[int column]
        {
            get { return names[column]; }
            set { names[column] = value; }
        }

        public virtual void Redim(int row, int col)
        {
            // Replaces all rows, flags and names, dropping any existing data. The new names start
            // out null.
            names = new String[col];

            numcolumn = col;
            // Capacity is set ten slots above the requested row count.
            rows = new List<object[]>(row + 10);
            editables = new List<bool[]>(row + 10);
            Redim(row);
        }

        public virtual void Redim(int row)
        {
            // Grows the grid by appending empty rows that are fully editable. For example, 2 rows
            // and Redim(5) adds three.
            while (row > rows.Count)
            {
                rows.Add(new object[numcolumn]);
                editables.Add(CreateTrueLine());
            }
            // Shrinks from the end until the count equals row. For example, 5 rows and Redim(3)
            // removes the last two. A negative row skips the loop, and after growing the count
            // already equals row.
            while (row >= 0 && row < rows.Count)
            {
                // The flag entry is removed first because its index is computed from rows.Count.
                // Removing the row first would shift that index by one.
                editables.RemoveAt(rows.Count - 1);
                rows.RemoveAt(rows.Count - 1);
            }

            // One ModelChange event covers any resize, even one that changed nothing.
            OnGridEvent(new GridEventArgs());
        }

        private bool[] CreateTrueLine()
        {
            bool[] true_line = new bool[numcolumn];
            for (int i = 0; i < numcolumn; i++)
                true_line[i] = true;
            return true_line;
        }

        public virtual void RemoveAt(int row)
        {
            rows.RemoveAt(row);
            editables.RemoveAt(row);
            OnGridEvent(new GridEventArgs(row, row, GridEventType.Delete));
        }

        public virtual void Insert(int row)
        {
            rows.Insert(row, new object[numcolumn]);
            editables.Insert(row, CreateTrueLine());
            OnGridEvent(new GridEventArgs(row, row, GridEventType.Insert));
        }

        public virtual void Swap(int row1, int row2)
        {
            object[] rtmp = rows[row1];
            rows[row1] = rows[row2];
            rows[row2] = rtmp;
            bool[] etmp = editables[row1];
            editables[row1] = editables[row2];
            editables[row2] = etmp;
            // A swap raises two single-row Update events rather than one range event.
            OnGridEvent(new GridEventArgs(row1));
            OnGridEvent(new GridEventArgs(row2));
        }

        public void SetColumEditable(int col, bool editable)
        {
            // These flags only cover rows that exist now; rows added later start out editable.
            for (int i = 0; i < editables.Count; i++)
                editables[i][col] = editable;
        }

        public void SetRowEditable(int row, bool editable)
        {
            for (int i = 0; i < numcolumn; i++)
                editables[row][i] = editable;
        }

        public void SetCellEditable(int row, int col, bool editable)
        {
            editables[row][col] = editable;
        }
    }
}
