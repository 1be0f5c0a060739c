/*
 * A cell range spanning one column across every row of a WordTable, with a relative width that is
 * scaled to the table's width.
 */
using System;

namespace PowerGui.Text.RtfWrite {
	public class WordColumn : WordCellRange {		
		internal int Width;
		internal int index;
		public int Index {
			get { return index; }
		}


		int compensatedWidth;

		internal WordColumn(WordTable WordTable, int index) {
			this.WordTable = WordTable;
			this.index = index;
			startColumn = index;
			endColumn = index;
			startRow = 0;
			endRow = this.WordTable.rows - 1;
		}
		
		public void SetWidth(int RelativeWidth) {
			Width = RelativeWidth;
		}
               
		internal int CompensatedWidth {
			get {
				if(compensatedWidth != 0) {
					return compensatedWidth;
				}

				float totalWidth = 0;

				foreach(WordColumn wordColumn in WordTable.rtfColumns) {
					totalWidth += wordColumn.Width;
				}

				// The quotient is truncated to int before it is multiplied, and the result is
				// cached once it is nonzero. With a width of 9000 and columns weighted 1 and 2,
				// the scale is 3000, giving widths of 3000 and 6000.
				compensatedWidth = (int) (WordTable.width / totalWidth) * Width;

				return compensatedWidth;
			}
		}


	}
}
