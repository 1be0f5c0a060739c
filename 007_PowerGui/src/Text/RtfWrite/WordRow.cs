using System;

namespace PowerGui.Text.RtfWrite {
    /// <summary>
    /// A single row of a word table.
    /// </summary>
    public class WordRow: WordCellRange {

        internal int height;
        internal int index;

        /// <summary>
        /// this is the index in the tablecollection for the row, rows are used for define formatting cell settings
        /// </summary>
        public int Index {
            get {
                return index;
            }
        }

        /// <summary>
        /// Sets the height of the row
        /// </summary>
        /// <param name="Height"></param>
        public void SetRowHeight( int Height ) {
            this.height= Height;
        }

        /// <summary>
        /// A row covers every column of a single table row, from 0 to columns - 1. It reads columns
        /// at construction, so columns added afterwards are not covered.
        /// </summary>
        internal WordRow( WordTable WordTable, int index ) {
            this.WordTable= WordTable;
            this.index= index;
            this.startColumn= 0;
            this.endColumn= (this.WordTable.columns - 1);
            this.startRow= index;
            this.endRow= index;
        }

        /// <summary>
        /// get the cell at the current column position in the row
        /// WordTable will be null if not in a table 
        /// </summary>
        public WordCell this[int column] {
            get {
                // The row's own index is passed with the column, so this is the same as calling
                // WordTable.Cell(index, column).
                return this.WordTable.Cell( this.index, column );
            }
        }
    }
}
