/*
 * Tracks grid selection as an ordered list of rectangular operations, each spanning rows and
 * columns, where -1 in a dimension means every row or every column. Add, Xor and SelectTo append
 * operations. In Single and Continuous modes they first clear the list, so only one operation
 * remains. Anchor and lead record where a range starts and ends. Queries replay the list in order:
 * a plain hit marks a cell selected, and a Xor hit flips it. Each change raises SelectionChanged,
 * first with the range being replaced and then with the new one. Changing Kind or Mode clears the
 * selection.
 */
using System;
using System.Collections.Generic;
using MineTro.Utils.Collections.Generic;

namespace PowerGui.Grid {

	public class GridSelectionModel {
		/// <summary>
		/// One rectangle. Any negative index is stored as -1, meaning the dimension is unbounded.
		/// Xor makes the rectangle toggle cells rather than set them.
		/// </summary>
		struct GridSelection {
			public int MinRow;
			public int MaxRow;
			public int MinColumn;
			public int MaxColumn;
			public bool Xor;

			public GridSelection(int row, int col) {
				if (row < 0)
					row = -1;

				if (col < 0)
					col = -1;

				MinRow = MaxRow = row;
				MinColumn = MaxColumn = col;
				Xor = false;
			}

			/// <summary>
			/// Normalizes and orders the corners. For example, (5, 2) to (1, 4) gives rows 1..5 and
			/// columns 2..4, and (-3, 2) to (6, 2) gives MinRow -1, MaxRow 6.
			/// </summary>
			public GridSelection(int row1, int col1, int row2, int col2) {
				if (row1 < 0)
					row1 = -1;

				if (col1 < 0)
					col1 = -1;

				if (col2 < 0)
					col2 = -1;

				if (row2 < 0)
					row2 = -1;

				MinRow = row1 < row2 ? row1 : row2;
				MaxRow = row1 > row2 ? row1 : row2;
				MinColumn = col1 < col2 ? col1 : col2;
				MaxColumn = col1 > col2 ? col1 : col2;
				Xor = false;
			}

			/// <summary>
			/// Grows an existing rectangle just enough to include (row2, col2).
			/// </summary>
			public GridSelection(GridSelection sel, int row2, int col2) {
				if (col2 < 0)
					col2 = -1;

				if (row2 < 0)
					row2 = -1;

				MinRow = sel.MinRow < row2 ? sel.MinRow : row2;
				MaxRow = sel.MaxRow > row2 ? sel.MaxRow : row2;
				MinColumn = sel.MinColumn < col2 ? sel.MinColumn : col2;
				MaxColumn = sel.MaxColumn > col2 ? sel.MaxColumn : col2;
				Xor = false;
			}

			/// <summary>
			/// A dimension is checked only when both the rectangle and the query bound it. For
			/// example, a column-only rectangle (MinRow -1, columns 2..2) hits (5, 2) but not (5,
			/// 3), and a query with col -1 ignores columns.
			/// </summary>
			public bool HitTest(int row, int col) {
				if (MinRow > -1 && row > -1)
					if (row < MinRow || MaxRow < row)
						return false;
					
				if (MinColumn > -1 && col > -1)
					if (col < MinColumn || MaxColumn < col)
						return false;

				return true;
			}

			public GridSelectionEventArgs ToEvent() {
				return new GridSelectionEventArgs(MinRow, MinColumn, MaxRow, MaxColumn);
			}

			/// <summary>
			/// Yields candidate cells: the bounded columns over all rows, the bounded rows over all
			/// columns, or else the whole grid. GetSelectedCells filters the candidates through
			/// IsSelected.
			/// </summary>
			public IEnumerable<CellLocation> GetCells(int numRow, int numCol) {
				if (MinRow == -1 || MaxRow == -1) {
					for (int col = MinColumn; col <= MaxColumn; col++)
						for (int row = 0; row < numRow; row++)
							yield return new CellLocation(row, col);

				} else if (MinColumn == -1 || MaxColumn == -1) {
					for (int row = MinRow; row <= MaxRow; row++)
						for (int col = 0; col < numCol; col++)
							yield return new CellLocation(row, col);
				} else {
					for (int row = 0; row < numRow; row++)
						for (int col = 0; col < numCol; col++)
							yield return new CellLocation(row, col);

				}
			}
		};

		/// <summary>
		/// Replay order matters: later operations override or toggle the result of earlier ones.
		/// </summary>
		private List<GridSelection> operations = new List<GridSelection>();
		/// <summary>
		/// Anchor is the fixed corner of a range and lead is its moving end; both start as
		/// CellLocation.Empty.
		/// </summary>
		private CellLocation anchor = CellLocation.Empty;
		private CellLocation lead = CellLocation.Empty;

		private EventHandler<GridSelectionEventArgs> selectionChangedHandler;
		private GridSelectionMode mode = GridSelectionMode.Continuous;    

        public CellLocation Anchor { 
            get {
                return anchor;
            }
            set {
                anchor = value;
            }
        }
        public CellLocation Lead {
            get {
                return lead;
            }
        }

		/// <summary>
		/// Does nothing and raises no event when already empty. Otherwise it drops all operations
		/// and resets anchor and lead.
		/// </summary>
		public void Clear() {
			if (operations.Count == 0)
				return;

			operations.Clear();
			Anchor = lead = CellLocation.Empty;

			OnSelectionChanged(new GridSelectionEventArgs());

		}

		/// <summary>
		/// Removes only the newest operation and reports its area; anchor and lead are left as they
		/// were.
		/// </summary>
		public void ClearLast() {
			if (operations.Count == 0)
				return;

			var old = operations[operations.Count - 1].ToEvent();

			operations.RemoveAt(operations.Count - 1);
			OnSelectionChanged(old);
		}

		public void SelectTo(int row, int col) {
			SelectTo(row, col, false);
		}

		public void XorTo(int row, int col) {
			SelectTo(row, col, true);
		}

		/// <summary>
		/// Kind forces the unused dimension to -1. A call left with both at -1 is ignored.
		/// </summary>
		private void SelectTo(int row, int col, bool xor) {
			switch (Kind) {
				case GridSelectionKind.Row:
					col = -1;
					break;
				case GridSelectionKind.Column:
					row = -1;
					break;
			}

			if (col == -1 && row == -1)
				return;

            GridSelectionEventArgs oldArgs = null;
			// In Single and Continuous modes the previous state is discarded. One old operation is
			// reported by its range, and several old operations by a default-constructed argument.
			switch (Mode) {
				case GridSelectionMode.Single:
				case GridSelectionMode.Continuous:
					if (operations.Count == 1)
						oldArgs = operations[0].ToEvent();
					else if (operations.Count > 1)
						oldArgs = new GridSelectionEventArgs();
					operations.Clear();
					break;
			}
			lead = new CellLocation(row, col);
			// Single mode moves the anchor to the new cell, so the range collapses to that one
			// cell.
			if (Mode == GridSelectionMode.Single) Anchor = lead;

            // The operation spans from the anchor to the new point; the anchor itself is left
            // unchanged.
            var op = new GridSelection(anchor.Row, anchor.Column, row, col);
			op.Xor = xor;
			operations.Add(op);
            if (oldArgs != null)
                OnSelectionChanged(oldArgs);
			OnSelectionChanged(operations[operations.Count - 1].ToEvent());
		}

		public void Add(int row, int col) {
			switch (Kind) {
				case GridSelectionKind.Row:
					col = -1;
					break;
				case GridSelectionKind.Column:
					row = -1;
					break;
			}

			if (col == -1 && row == -1)
				return;

			GridSelectionEventArgs oldArgs = null;
			switch (Mode) {
				case GridSelectionMode.Single:
				case GridSelectionMode.Continuous:
					if (operations.Count == 1)
						oldArgs = operations[0].ToEvent();
					else if (operations.Count > 1)
						oldArgs = new GridSelectionEventArgs();
					operations.Clear();
					break;
			}
			// Unlike SelectTo, this also resets the anchor, so a later SelectTo extends from this
			// cell.
			operations.Add(new GridSelection(row, col));
			Anchor = lead = new CellLocation(row, col);
			if (oldArgs != null)
				OnSelectionChanged(oldArgs);
			OnSelectionChanged(operations[operations.Count - 1].ToEvent());
		}

		public void Xor(int row, int col) {
			switch (Kind) {
				case GridSelectionKind.Row:
					col = -1;
					break;
				case GridSelectionKind.Column:
					row = -1;
					break;
			}

			if (col == -1 && row == -1)
				return;

			GridSelectionEventArgs oldArgs = null;
			switch (Mode) {
				case GridSelectionMode.Single:
				case GridSelectionMode.Continuous:
					if (operations.Count == 1)
						oldArgs = operations[0].ToEvent();
					else if (operations.Count > 1)
						oldArgs = new GridSelectionEventArgs();
					operations.Clear();
					break;
			}
			// A one-cell (or one-row or one-column) toggle; in modes that keep history it can
			// deselect earlier selections.
			var xor = new GridSelection(row, col);
			xor.Xor = true;
			operations.Add(xor);
            Anchor = lead = new CellLocation(row, col);
            if (oldArgs != null)
                OnSelectionChanged(oldArgs);
            OnSelectionChanged(operations[operations.Count - 1].ToEvent());
        }

        public event EventHandler<GridSelectionEventArgs> SelectionChanged {
            // Synchronized locks on the instance while handlers are added or removed.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add { selectionChangedHandler += value; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove { selectionChangedHandler -= value; }
        }
		protected virtual void OnSelectionChanged(GridSelectionEventArgs e) {
            if (selectionChangedHandler != null) selectionChangedHandler(this, e);
        }

		private GridSelectionKind kind;

        /// <summary>
        /// Clear runs before the new value is stored, so any old selection is reported under the
        /// old mode.
        /// </summary>
        public GridSelectionMode Mode {
            get {
                return mode;
            }
            set {
                Clear();
                mode = value;
            }
        }

		public GridSelectionKind Kind {
			get {
				return kind;
			}
			set {
				Clear();
				kind = value;
			}
		}

        /// <summary>
        /// Takes the smallest bounded value, skipping -1. For example, rows 2..4, a column-only
        /// operation and rows 7..9 give MinRow 2 and MaxRow 9. With nothing bounded the result is
        /// -1.
        /// </summary>
        public int MinRow {
            get {
                int min = -1;
                foreach (GridSelection s in operations) {
                    if (s.MinRow > -1) {
                        if (min == -1 || min > s.MinRow)
                            min = s.MinRow;
                    }
                }
                return min;
            }
        }

        public int MaxRow {
            get {
                int max = -1;
                foreach (GridSelection s in operations) {
                    if (s.MaxRow > -1) {
                        if (max == -1 || max < s.MaxRow)
                            max = s.MaxRow;
                    }
                }
                return max;
            }
        }

        public int MinColumn {
            get {
                int min = -1;
                foreach (GridSelection s in operations) {
                    if (s.MinColumn > -1) {
                        if (min == -1 || min > s.MinColumn)
                            min = s.MinColumn;
                    }
                }
                return min;
            }
        }

        public int MaxColumn {
            get {
                int max = -1;
                foreach (GridSelection s in operations) {
                    if (s.MaxColumn > -1) {
                        if (max == -1 || max < s.MaxColumn)
                            max = s.MaxColumn;
                    }
                }
                return max;
            }
        }

		/// <summary>
		/// Operations without a row bound are skipped. Xor toggles each index, so Add row 3
		/// followed by XorRow 3 in a mode that keeps both leaves row 3 out.
		/// </summary>
		public int[] GetSelectedRows() {
			var result = new OrderedSet<int>();
			foreach (var s in operations) {
				if (s.MinRow > -1) {
					for (int i = s.MinRow; i <= s.MaxRow; i++) {
						if (s.Xor) {
							if (result.Contains(i))
								result.Remove(i);
							else
								result.Add(i);
						} else {
							result.Add(i);
						}

					}
				}
			}

			return result.ToArray();
		}

		public int[] GetSelectedColumns() {
			var result = new OrderedSet<int>();
			foreach (var s in operations) {
				if (s.MinColumn > -1) {
					for (int i = s.MinColumn; i <= s.MaxColumn; i++) {
						if (s.Xor) {
							if (result.Contains(i))
								result.Remove(i);
							else
								result.Add(i);
						} else {
							result.Add(i);
						}

					}
				}
			}

			return result.ToArray();
		}

		/// <summary>
		/// A set is used because overlapping operations yield the same cell more than once.
		/// </summary>
		public Set<CellLocation> GetSelectedCells(int numRow, int numColumn) {
			Set<CellLocation> result = new Set<CellLocation>();
			foreach (var s in operations) {
				foreach (var c in s.GetCells(numRow, numColumn)) {
					if (IsSelected(c)) {
						result.Add(c);
					}
				}
			}

			return result;
		}

		public bool IsSelected(CellLocation location) {
			return IsSelected(location.Row, location.Column);
		}

		/// <summary>
		/// For example, Add(2, 3) then Xor(2, 3) gives true and then false. A later plain hit sets
		/// true again.
		/// </summary>
		public bool IsSelected(int row, int col) {
			bool result = false;
			foreach (var s in operations)
        		if (s.HitTest(row, col))
					result = s.Xor ? !result : true;

			return result;
		}

		/// <summary>
		/// Passing -1 for the column tests only the row range, so an operation that covers every
		/// row, such as a column-only one, counts as a hit.
		/// </summary>
		public bool IsRowSelected(int row) {
			bool result = false;
			foreach (var s in operations)
				if (s.HitTest(row, -1))
					result = s.Xor ? !result : true;

			return result;
		}

		public bool IsColumnSelected(int col) {
			bool result = false;
			foreach (var s in operations)
				if (s.HitTest(-1, col))
					result = s.Xor ? !result : true;

			return result;
		}

		/// <summary>
		/// True when any operation has no column bound, including Xor operations.
		/// </summary>
		public bool IsFullRowSelected {
			get {
				foreach (var s in operations)
					if (s.MinColumn == -1)
						return true;

				return false;
			}
		}

		public bool IsFullColumnSelected {
			get {
				foreach (var s in operations)
					if (s.MinRow == -1)
						return true;

				return false;
			}
		}
		             
		public bool IsEmpty { 
			get { 
				return operations.Count == 0; 
			}
		}

		public void SelectTo(CellLocation location) {
			SelectTo(location.Row, location.Column);
		}

		public void XorTo(CellLocation location) {
			XorTo(location.Row, location.Column);
		}

		public void Add(CellLocation cell) {
			Add(cell.Row, cell.Column);
		}


		/// <summary>
		/// Kind still applies: with Kind Column the row becomes -1, and with col already -1 the
		/// call does nothing.
		/// </summary>
		public void AddRow(int row) {
			Add(row, -1);
		}

		public void AddColumn(int col) {
			Add(-1, col);
		}
		public void Xor(CellLocation cell) {
			Xor(cell.Row, cell.Column);
		}

		public void XorRow(int row) {
			Xor(row, -1);
		}
		public void XorColumn(int col) {
			Xor(-1, col);
		}
	}
}
