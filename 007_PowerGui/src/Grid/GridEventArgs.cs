/*
 * Describes what changed in a grid: a row range, an optional column and a change kind. The kind
 * defaults to Update, and the parameterless constructor marks a whole-model change instead. Column
 * stays -1 unless a constructor supplies it.
 */
using System;

namespace PowerGui.Grid
{
    public class GridEventArgs : EventArgs
    {
        private int firstRow;
        private int lastRow;
        /// <summary>
        /// A value of -1 means the event does not refer to a single column.
        /// </summary>
        private int column = -1;
        private GridEventType type = GridEventType.Update;
        public GridEventArgs()
        {
            // The rows stay 0 here, because a ModelChange event does not describe a row range.
            type = GridEventType.ModelChange;
        }
        public GridEventArgs(int row)
        {
            // A single-row event sets both bounds to the same row; for example, row 4 gives
            // FirstRow = LastRow = 4.
            firstRow = lastRow = row;
        }
        public GridEventArgs(int row, GridEventType type)
        {
            firstRow = lastRow = row;
            this.type = type;
        }
        public GridEventArgs(int firstRow, int lastRow)
        {
            this.firstRow = firstRow;
            this.lastRow = lastRow;
        }
        public GridEventArgs(int firstRow, int lastRow, GridEventType type)
        {
            this.firstRow = firstRow;
            this.lastRow = lastRow;
            this.type = type;
        }
       
        public GridEventArgs(int firstRow, int lastRow, int column)
        {
            this.firstRow = firstRow;
            this.lastRow = lastRow;
            this.column = column;
        }

        public int Column
        {
            get
            {
                return column;
            }
        }
        public int FirstRow
        {
            get 
            { 
                return firstRow; 
            }
        }
        public int LastRow
        {
            get
            { 
                return lastRow; 
            }
        }
        public GridEventType Type
        {
            get 
            {
                return type; 
            }
        }
    }
}
