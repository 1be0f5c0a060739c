/*
 * A scrollable grid control that draws cells from an IGridModel, with optional row and column
 * header strips, grid lines and alternating row colors. Each location is resolved to a Cell,
 * either one of the three header cells or one looked up in the CellManager, and that Cell renders,
 * measures, edits and receives forwarded mouse and key events. Column widths and row heights live
 * in two GridSizeManager objects whose index -1 holds the header strip size. Hit tests, cell
 * rectangles, painting and the scroll extent are all computed by summing these sizes and then
 * offsetting by the visible headers. Model and selection change events come back through
 * HGridChanged and HSelectionChanged, which re-measure and repaint only the affected range where
 * they can. Editing goes through an EditorManager created on first use.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

using PowerGui.Controls;
using PowerGui.Cells;

namespace PowerGui.Grid
{
	public class GridView : ScrollView
	{
		#region public properties

        /// <summary>
        /// Set on mouse down over a resize edge: the distance between the click and the far edge of
        /// the row or column being resized, so that OnMouseMove keeps that edge at the same offset
        /// from the cursor while dragging.
        /// </summary>
        private struct MouseDownInfo
        {
            public float endHeaderOffset;
        }

		/// <summary>
		/// Whether the pointer is over a resize edge; any value other than Normal turns a left
		/// press into a resize drag instead of a selection, and hides MouseHoverCell.
		/// </summary>
		private enum MouseHoverState
		{
			Normal = 0,
			ResizeRow = 1,
			ResizeColumn = 2,
		}
        
		private GridLineStyle gridLineStyle;
		/// <summary>
		/// The style of the lines used to draw the grid
		/// </summary>
		[Category("Appearance"), Description("The style of the lines used to draw the grid"), DefaultValue(GridLineStyle.Solid)]
		public GridLineStyle GridLineStyle
		{
			get 
			{
				return gridLineStyle;
			}
			set
			{
				// Returning early on an unchanged value avoids a needless full repaint.
				if(gridLineStyle == value) return;
				gridLineStyle = value;
				Invalidate();
			}
		}

		private bool showRowline = true;
		/// <summary>
		/// Wether grid line are displayed between each rows.
		/// </summary>
		[Category("Appearance"), Description("Wether grid line are displayed between each rows."), DefaultValue(true)]
		public bool ShowRowGrid
		{
			get { return showRowline; }
			set
			{
				if(showRowline == value) return;
				showRowline = value;
				Invalidate();
			}
		}

		private bool showColline = true;
		/// <summary>
		/// Wether grid line are displayed between each rows.
		/// </summary>
		[Category("Appearance"), Description("Wether grid line are displayed between each rows."), DefaultValue(true)]
		public bool ShowColumnGrid
		{
			get { return showColline; }
			set
			{
				if(showColline == value) return;
				showColline = value;
				Invalidate();
			}
		}

		private Color gridColor = SystemColors.Control;

		/// <summary>
		/// The color used to draw the grid lines.
		/// </summary>
		/// <remarks>
		/// <para>Set Alpha to 0 to disable the display. <see cref="ShowRowGrid" /> and <see cref="ShowColumnGrid"/> are not used when GridColor is transparent.</para>
		///</remarks>
        public Color GridColor
        {
            get { return gridColor; }
			set
			{
				if(gridColor == value) return;
				gridColor = value;
				Invalidate();
			}
		}

		/// <summary>
		/// OnPaint fills rows with an odd index using this color, and only when its alpha is above
		/// 0; rows count from 0, so rows 1, 3, 5 and so on are tinted before the cell renderer
		/// draws over them.
		/// </summary>
		private Color alternateColor = Color.Transparent;
		
		/// <summary>
		/// The background color of odd-numbered rows in the Table
		/// </summary>
		[Category("Appearance"), Description("The background color of odd-numbered rows in the Table"), DefaultValue(typeof(Color), "Transparent")]
		public Color AlternatingRowColor
		{
			get { return alternateColor; }
			set
			{
				if(alternateColor == value) return;
				alternateColor = value;
				Invalidate();
			}
		}

		public Color SelectedBackground {
			get { return selBackColor; }
			set {
				if(selBackColor== value) return;
				selBackColor = value;
				// Only the area returned by GetSelectionRect is repainted, not the whole control.
				InvalidateSelection();
			}
		}
		private Color selBackColor = SystemColors.Highlight;
		#endregion

		#region headers

		private bool showColumnHeader = true;
		/// <summary>
		/// The kind of column header this table should have.
		/// </summary>
		[Category("Appearance"), Description("The kind of column header this table should have."), DefaultValue(true)]
		public bool ShowColumnHeader
		{
			get
			{
				return showColumnHeader;
			}
			set
			{
				if(showColumnHeader == value) return;
				showColumnHeader = value;
				// Toggling a header strip shifts every cell rectangle and hit test by the strip
				// size (RowHeight.Sizes[-1] here), so the whole control is repainted.
				Invalidate();
			}
		}
		
		private bool showRowHeader = false;
		/// <summary>
		/// The kind of row header this table should have.
		/// </summary>
		[Category("Appearance"), Description("The kind of row header this table should have."), DefaultValue(false)]
		public bool ShowRowHeader
		{
			get
			{
				return showRowHeader;
			}
			set
			{
				if(showRowHeader == value) return;
				showRowHeader = value;
				Invalidate();
			}
		}

		#endregion

		#region resize

		/// <summary>
		/// With ResizeWithHeader, UpdateMouseHover offers a column resize only at the right edge of
		/// a column header cell; with ResizeWithGrid it does so at the right edge of any cell.
		/// AutoResize makes AutoSizeCells fit widths to content. A new value takes effect on the
		/// next mouse move or model change, because the setter does not repaint.
		/// </summary>
		private ResizeMode resizeColumnMode = ResizeMode.ResizeWithHeader;

		/// <summary>
		/// Control how the columns should be resized with the mouse.
		/// </summary>
		[Category("Behavior"), Description("Control how the columns should be resized with the mouse."), DefaultValue(ResizeMode.ResizeWithHeader)]
		public ResizeMode ResizeColumnMode
		{
			get { return resizeColumnMode; }
			set { resizeColumnMode = value; }
		}
		

		/// <summary>
		/// Same modes as ResizeColumnMode, applied to bottom edges and row heights. The default
		/// NoResize means neither the hover test nor AutoSizeCells touches rows.
		/// </summary>
		private ResizeMode resizeRowMode = ResizeMode.NoResize;
		
		/// <summary>
		/// Control how the rows should be resized with the mouse.
		/// </summary>
		[Category("Behavior"), Description("Control how the rows should be resized with the mouse."), DefaultValue(ResizeMode.NoResize)]
		public ResizeMode ResizeRowMode
		{
			get { return resizeRowMode; }
			set { resizeRowMode = value; }
		}

		/// <summary>
		/// Width in pixels of the strip just inside a cell's right or bottom edge that triggers a
		/// resize. With 5 and a right edge at x = 150, the pointer shows the resize cursor for x
		/// from 145 to 149.
		/// </summary>
		private int resizeSensibility = 5;
		/// <summary>
		/// Control the pizel size of the area that will trigger a resize when dragged, should be >= 1.
		/// </summary>
		[Category("Behavior"), Description("Control the pizel size of the area that will trigger a resize when dragged, should be >= 1."), DefaultValue(5)]
		public int ResizeSensibility
		{
			get { return resizeSensibility; }
			set
			{
				// Zero or less would make the strip empty, so the value is rejected.
				if(value<1)
					throw new ArgumentOutOfRangeException("value");
				resizeSensibility = value;
			}
		}
		

		#endregion resize

		#region Model & Renderers

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual IGridModel GridModel {
			get { return model; }
			set {
				// Swapping models needs this order: cancel any editor that belongs to the old
				// model, move the GridChanged handler so the old model stops driving this view,
				// reset focus and selection whose locations referred to the old data, then
				// re-measure and recompute the scroll extent.
				if(model == value) return;
				if(IsEditing)
					EditorManager.CancelEditing();
				if(model != null)
					model.GridChanged -= HGridChanged;
				model = value;
				if(model != null)
					model.GridChanged += HGridChanged;
				focusedCell = CellLocation.Empty;
				Selection.Clear();
				AutoSizeAll();
				RecalcSize();
				Invalidate();
			}
		}
		private IGridModel model;

		/// <summary>
		/// The first switch re-measures: ModelChange re-measures everything, Insert measures
		/// nothing, and every other type measures rows FirstRow to LastRow in e.Column. The second
		/// switch chooses the repaint: structural changes recompute the scroll extent, while Update
		/// and the rest repaint only that range. For example, an Update of rows 3 to 5 in column 2
		/// calls AutoSizeCells(3, 2, 5, 2) and then InvalidateCells(3, 2, 5, 2).
		/// </summary>
		protected virtual void HGridChanged(object sender, GridEventArgs e) {
			switch (e.Type) {
				case GridEventType.ModelChange: AutoSizeAll(); break;
				case GridEventType.Insert: break;
				default:
					AutoSizeCells(e.FirstRow, e.Column, e.LastRow, e.Column);
					break;
			}
			switch (e.Type) {
				case GridEventType.ModelChange:
				case GridEventType.Insert:
				case GridEventType.Delete:
					RecalcSize();
					break;
				case GridEventType.Update:
				default:
					InvalidateCells(e.FirstRow, e.Column, e.LastRow, e.Column);
					break;
			}
		}

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public GridSelectionModel Selection {
			// Creating the default through the setter attaches the SelectionChanged handler, so
			// the getter never returns a selection that this view is not listening to.
			get {
				if(selection == null)
					Selection = new GridSelectionModel();
				return selection;
			}
			set {
				// Null becomes a fresh model. The incoming model is cleared before it is attached,
				// so a selection handed in arrives empty, and the handler is moved from the old
				// model to the new one.
				if(value == null)
					value = new GridSelectionModel();
				if(selection == value) return;
				value.Clear();
				if(selection != null)
					selection.SelectionChanged -= HSelectionChanged;
				selection = value;
				selection.SelectionChanged += HSelectionChanged;
			}
		}
		private GridSelectionModel selection;

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public CellManager CellManager {
			get { return renderers; }
			set {
				if(renderers == value) return;
				// Null is replaced by an empty CellManager so the indexer lookups in GetCell and
				// OnPaint always have a manager to query.
				if(value == null)
					value = new CellManager();
				renderers = value;
				Invalidate();
			}
		}
		private CellManager renderers = new CellManager();
		
		/// <summary>
		/// Header locations are dispatched by coordinate: a row other than -1 can only be a row
		/// header (column -1), a column other than -1 a column header (row -1), and (-1, -1) the
		/// corner. For example, (4, -1) gives RowHeaderCell, (-1, 3) gives ColumnHeaderCell, and
		/// all other locations go to the CellManager.
		/// </summary>
		public Cell GetCell(CellLocation location) {
			if(IsHeader(location)) {
				if(location.Row != -1)
					return RowHeaderCell;
				if(location.Column != -1)
					return ColumnHeaderCell;
				else return CornerHeaderCell;
			}
			else return CellManager[new GridCellInfo(this, location)];
		}
		
		/// <summary>
		/// Same dispatch as the overload above, but it passes the caller's GridCellInfo to the
		/// CellManager instead of building a new one.
		/// </summary>
		public Cell GetCell(GridCellInfo info) {
			if(IsHeader(info.Location)) {
				if(info.Location.Row != -1)
					return RowHeaderCell;
				if(info.Location.Column != -1)
					return ColumnHeaderCell;
				else return CornerHeaderCell;
			}
			else return CellManager[info];
		}

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Cell ColumnHeaderCell {
			get 
			{
				// Created on first read, so a default header cell always exists; assigning a new
				// cell repaints only while column headers are shown.
				if(columnHeaderCell == null)
					columnHeaderCell = new ColumnHeaderCell();
				return columnHeaderCell; 
			}
			set {
				if(columnHeaderCell == value) return;
				columnHeaderCell = value;
				if(ShowColumnHeader)
					Invalidate();
			}
		}
		private PowerGui.Cells.Cell columnHeaderCell;

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Cell RowHeaderCell {
			get 
			{
				if(rowHeaderCell == null)
					rowHeaderCell = new RowHeaderCell();
				return rowHeaderCell;
			}
			set {
				if(rowHeaderCell == value) return;
				rowHeaderCell = value;
				if(ShowRowHeader)
					Invalidate();
			}
		}
		private PowerGui.Cells.Cell rowHeaderCell;

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Cell CornerHeaderCell {
			get 
			{
				// The default is assigned through the setter, which repaints when both header
				// strips are shown.
				if(cornerHeaderCell == null)
					CornerHeaderCell = new CornerHeaderCell();
				return cornerHeaderCell; 
			}
			set {
				if(cornerHeaderCell == value) return;
				cornerHeaderCell = value;
				if(ShowRowHeader && ShowColumnHeader)
					Invalidate();
			}
		}
		private PowerGui.Cells.Cell cornerHeaderCell;


		#endregion Model & Renderers

		#region cell location

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public CellLocation FocusedCell {
			get {
				return focusedCell;
			}
			set {
				// An out-of-range or model-less coordinate becomes -2. If either coordinate ends
				// up below -1, both are set to -2, so a bad value collapses to (-2, -2) while -1
				// is kept for headers. With 10 rows and 4 columns, (12, 2) becomes (-2, -2).
				if( GridModel == null || value.Column < -1 || value.Column >= GridModel.NumColumns)
					value.Column = -2;
				if( GridModel == null || value.Row < -1 || value.Row >= GridModel.NumRows)
					value.Row = -2;
				if(value.Column < -1 || value.Row < -1) {
					value.Column = -2;
					value.Row = -2;
				}
				if(focusedCell == value) return;
				// The old cell is repainted before the field changes, so its focus drawing is
				// cleared; the new one is scrolled into view and repainted after.
				InvalidateCell(focusedCell);
				focusedCell = value;
				if(IsValid(focusedCell))
					ScrollToVisible(focusedCell);
				InvalidateCell(focusedCell);
			}
		}
		private CellLocation focusedCell = CellLocation.Empty;

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public CellLocation MouseDownCell {
			get { return mouseDownCell; }
			set {
				// Any location outside the model, headers at -1 aside, is stored as
				// CellLocation.Empty; MouseLastCell and MouseHoverCell apply the same rule.
				if(GridModel == null)
					value = CellLocation.Empty;
				else if(value.Column < -1 || value.Column >= GridModel.NumColumns)
					value = CellLocation.Empty;
				else if(value.Row < -1 || value.Row >= GridModel.NumRows)
					value = CellLocation.Empty;
				if(mouseDownCell == value)
					return;
				mouseDownCell = value;
			}
		}
		private CellLocation mouseDownCell = CellLocation.Empty;

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public CellLocation MouseLastCell {
			get { return mouseLastCell; }
			set {
				if(GridModel == null)
					value = CellLocation.Empty;
				else if(value.Column < -1 || value.Column >= GridModel.NumColumns)
					value = CellLocation.Empty;
				else if(value.Row < -1 || value.Row >= GridModel.NumRows)
					value = CellLocation.Empty;
				if(mouseLastCell == value)
					return;
				
				// The cursor position is read here rather than passed in, because this setter is
				// also called outside mouse events, by UpdateMouseHover and OnMouseLeave. Both
				// forwarded events carry no button and use the same control and grid coordinates.
				Point mp = PointToClient(Control.MousePosition);
				PointF cmp = ToClient(mp);
				// OnMouseLeave goes to the previous cell before the field changes, and
				// OnMouseEnter to the new cell after, so a cell never sees an enter before its
				// neighbour's leave.
				if(IsValid(mouseLastCell)) {
					GridCellInfo info = new GridCellInfo(this, mouseLastCell);
					CellMouseEventArgs ce = new CellMouseEventArgs(info, new MouseEventArgs(MouseButtons.None, 0, mp.X, mp.Y, 0), cmp);
					GetCell(info).OnMouseLeave(ce);
				}
				mouseLastCell = value;
				
				if(IsValid(mouseLastCell)) {
					GridCellInfo info = new GridCellInfo(this, mouseLastCell);
					CellMouseEventArgs ce = new CellMouseEventArgs(info, new MouseEventArgs(MouseButtons.None, 0, mp.X, mp.Y, 0), cmp);
					GetCell(info).OnMouseEnter(ce);
				}
			}
		}
		private CellLocation mouseLastCell = CellLocation.Empty;

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public CellLocation MouseHoverCell {
			get { 
				// While the pointer is over a resize edge, no cell counts as hovered, so
				// OnMouseHover does not reach a cell.
				if(HoverState != MouseHoverState.Normal)
					return CellLocation.Empty;
				return mouseHoverCell;
			}
			set {
				if(GridModel == null)
					value = CellLocation.Empty;
				else if(value.Column < -1 || value.Column >= GridModel.NumColumns)
					value = CellLocation.Empty;
				else if(value.Row < -1 || value.Row >= GridModel.NumRows)
					value = CellLocation.Empty;
				if(mouseHoverCell == value)
					return;
				mouseHoverCell = value;
			}
		}
		private CellLocation mouseHoverCell = CellLocation.Empty;

		// Edit FocusedCell+/-1 and give focus to it
		public virtual void EditNextCell(bool forward) {
			if(GridModel == null)
				return;
			// An open editor's location wins over the focus, so Tab moves on from the cell being
			// edited. When neither is valid, the walk starts from (0, 0).
			CellLocation pos = IsEditing ? EditLocation : FocusedCell;
			if(!IsValid(pos))
				pos = new CellLocation(0,0);
			int numcols = GridModel.NumColumns;
			int numrows = GridModel.NumRows;
			if(numrows == 0 || numcols == 0)
				return;
			// The walk follows reading order: past the last column it wraps to column 0 of the
			// next row, and before column 0 it wraps to the last column of the previous row. With
			// 3 columns, (2, 2) forward gives (3, 0), which stops here if row 3 does not exist.
			// (0, 0) backward gives (-1, 2), which is either a header or invalid, so it stops as
			// well.
			CellLocation next = new CellLocation(pos.Row, pos.Column + (forward?1:-1));
			if(next.Column >= numcols)
				next = new CellLocation(next.Row + 1, 0);
			else if(next.Column < 0)
				next = new CellLocation(next.Row -1, numcols -1);
			if(!IsValid(next) || IsHeader(next))
				return;
			// The current editor is closed before the focus moves and the next cell's editor
			// starts.
			EditorManager.StopEditing();
			FocusedCell = next;
			GetCell(next).StartEditing(new CellEventArgs(new GridCellInfo(this, next)));
		}
		#endregion

		#region Row cols

		private GridSizeManager columnsW;
		public GridSizeManager ColumnWidth {
			get { 
				// Created on first use. Sizes[-1] is the width of the row-header strip, as every
				// offset calculation in this class uses it, and the ValueChanged handler is
				// attached only once, here.
				if(columnsW == null) {
					columnsW = new GridSizeManager(20, float.MaxValue, 50);
					columnsW.Sizes[-1] = 20; // column headers
					columnsW.Sizes.ValueChanged += ColumnSizes_ValueChanged;
				}
				return columnsW;
			}
		}

		private GridSizeManager rowsH;
		public GridSizeManager RowHeight {
			get {
				// Sizes[-1] is the height of the column-header strip used by every offset
				// calculation, and the handler is attached only at creation.
				if(rowsH == null){
					rowsH = new GridSizeManager(18, float.MaxValue, 18);
					rowsH.Sizes[-1] = 21; // row headers
					rowsH.Sizes.ValueChanged += RowSizes_ValueChanged;
				}
				return rowsH;
			}
		}

		/// <summary>
		/// A change at index 0 or below, meaning the header or first column, repaints everything
		/// and resets the scroll width to the column total plus the row-header width when shown.
		/// Indexes past the model are ignored. Any other column repaints only from its left edge
		/// rightward, re-measures, and resets the scroll width to the column total.
		/// </summary>
		private void ColumnSizes_ValueChanged(object sender, UIntWeightChangedEventArgs e) {
			if(GridModel == null)
				return;
			if(e.ChangedIndex <= 0) {
				Invalidate();
				Size s0 = AutoScrollMinSize;
				float w0 = ColumnWidth.Sizes.SumTo(GridModel.NumColumns);
				if(ShowRowHeader)
					w0 += ColumnWidth.Sizes[-1];
				s0.Width = (int)Math.Round(w0);
				AutoScrollMinSize = s0;
				return;
			}
			if(e.ChangedIndex >= GridModel.NumColumns)
				return;
			// partial invalidate
			Point p = ToControl(GetCellRect(0, e.ChangedIndex).Location);
			Rectangle r = DisplayRectangle;
			r.X = p.X;
			base.Invalidate(r);
			AutoSizeAll();
			Size s = AutoScrollMinSize;
			s.Width = (int)Math.Round(ColumnWidth.Sizes.SumTo(GridModel.NumColumns));
			AutoScrollMinSize = s;
		}


		/// <summary>
		/// Mirrors ColumnSizes_ValueChanged for rows. A change to the header or first row only
		/// repaints and leaves the scroll height as it is, and other rows repaint from their top
		/// edge downward.
		/// </summary>
		private void RowSizes_ValueChanged(object sender, UIntWeightChangedEventArgs e) {
			if(GridModel == null)
				return;
			if(e.ChangedIndex <= 0) {
				Invalidate();
				return;
			}
			if(e.ChangedIndex >= GridModel.NumRows)
				return;
			// partial invalidate
			Point p = ToControl(GetCellRect(e.ChangedIndex, 0).Location);
			Rectangle r = DisplayRectangle;
			r.Y = p.Y;
			base.Invalidate(r);
			AutoSizeAll();
			Size s = AutoScrollMinSize;
			s.Height = (int)Math.Round(RowHeight.Sizes.SumTo(GridModel.NumRows));
			AutoScrollMinSize = s;
		}

		/// <summary>
		/// Used by a double-click on a row resize edge. The height is the largest preferred height
		/// across the data columns, but never below the size manager's minimum; with a minimum of
		/// 18 and preferred heights 15, 24 and 20, the row becomes 24. The row header at column -1
		/// is not measured.
		/// </summary>
		private void AutoSizeRow(int row) {
			if(GridModel == null || GridModel.NumColumns == 0)
				return;
			float height = RowHeight.Sizes.MinimumValue;
			for(int i = 0, l = GridModel.NumColumns; i < l; i++) {
				Size ps = GetCellSize(CellMeasuringMode.Preferred, row, i);
				if(ps.Height > height)
					height = ps.Height;
			}
			RowHeight.Sizes[row] = height;
		}

		/// <summary>
		/// Column counterpart of AutoSizeRow: the width is the largest preferred width over all
		/// data rows, floored at the size manager's minimum.
		/// </summary>
		private void AutoSizeColumn(int column) {
			if(GridModel == null || GridModel.NumRows == 0)
				return;
			float width = ColumnWidth.Sizes.MinimumValue;
			for(int i = 0, l = GridModel.NumRows; i < l; i++) {
				Size ps = GetCellSize(CellMeasuringMode.Preferred, i, column);
				if(ps.Width > width)
					width = ps.Width;
			}
			ColumnWidth.Sizes[column] = width;
		}

		/// <summary>
		/// Acts only when a resize mode is AutoResize. The measuring mode tells each cell which
		/// dimension it may choose. A column's width depends on every row, so fitting columns
		/// widens the row range to all rows, and fitting rows widens the column range to all
		/// columns. A -1 bound also means the full range. Ranges start at -1, so header cells are
		/// measured too. For example, with rows only, a call with rows 3 to 5 and column 2 measures
		/// rows 3 to 5 across columns -1 to NumColumns - 1.
		/// </summary>
		private void AutoSizeCells(int minrow, int mincol, int maxrow, int maxcol) {
			if(GridModel == null)
				return;
			bool rows = ResizeRowMode == ResizeMode.AutoResize;
			bool cols = ResizeColumnMode == ResizeMode.AutoResize;
			if(!rows && !cols)
				return;
			CellMeasuringMode mode;
			if(rows && cols)
				mode = CellMeasuringMode.Preferred;
			else if(cols)
				mode = CellMeasuringMode.FixedHeight;
			else
				mode = CellMeasuringMode.FixedWith;
			
			if(cols || minrow <= -1 || maxrow <= -1) {
				minrow = -1;
				maxrow = GridModel.NumRows - 1;
			}
			if(rows || mincol <= -1 || maxcol <= -1) {
				mincol = -1;
				maxcol = GridModel.NumColumns - 1;
			}
			
			// Indexed by c - mincol because mincol may be -1; for columns -1 to 3 there are 5
			// entries, and the header column sits at index 0.
			Size[] colsize = new Size[ maxcol - mincol + 1]; // max size of each colum

			for(int r = minrow; r <= maxrow; r++) {
				int height = 0;// max height of current row
				for(int c = mincol; c <= maxcol; c++) {
					Size ps = GetCellSize(mode, r, c );
					if(rows) {
						if(ps.Height > height)
							height = ps.Height;
					}
					if(cols) {
						if(ps.Width > colsize[c - mincol].Width)
							colsize[c - mincol] = ps;
					}
				}
				if(rows)
					RowHeight.Sizes[r] = height;
			}
			if(cols)
				for(int c = mincol; c <= maxcol; c++)
					ColumnWidth.Sizes[c] = colsize[c - mincol].Width;

		}

		private void AutoSizeAll() {
			AutoSizeCells(-1,-1,-1,-1);
		}

		/// <summary>
		/// Goes through GetCell so header locations are measured by the header cells rather than by
		/// the CellManager.
		/// </summary>
		private Size GetCellSize(CellMeasuringMode mode, int row, int col) {
			GridCellInfo info = new GridCellInfo ( this, new CellLocation( row, col ));
			return GetCell(info).Measure(info, mode);
		}

		#endregion

		public GridView()
		{
			// Mouse-wheel and key scrolling in the base view are turned off; keyboard movement is
			// handled by ProcessDialogKey instead.
			HorizontalAlignment = Alignment.Left;
			VerticalAlignment = Alignment.Top;
			IsMouseScroll = false;
			IsKeyNavigate = false;
			ClientBackColor = SystemColors.Window;
			CausesValidation = true;
		}

		public GridView(int row, int col) : this()
		{
			GridModel = new SimpleGridModel(row, col);
		}

		public GridView(IGridModel model) : this() {
			GridModel = model;
		}

		/// <summary>
		/// Only the editor manager, which this class creates on demand, is disposed here.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if(disposing) {
				if(editorManager != null)
					editorManager.Dispose();
				editorManager = null;
			}
			base.Dispose (disposing);
		}

		protected override Size DefaultSize {
			get { return new Size(70, 80);}
		}
		
		/// <summary>
		/// Layout and resize both recompute track sizes against the new display area. OnResize does
		/// this before the base handler runs, so the base already has the updated
		/// AutoScrollMinSize.
		/// </summary>
		protected override void OnLayout(LayoutEventArgs levent) {
			base.OnLayout (levent);
			RecalcSize();
		}

		protected override void OnResize(EventArgs e) {
			RecalcSize();
			base.OnResize(e);
		}

		/// <summary>
		/// The header strips are taken out of the proposal, each size manager gives the preferred
		/// total for the remaining space, and the headers are added back. For a 300 x 200 proposal
		/// with a 20-pixel row header and a 21-pixel column header, 280 and 179 are passed to the
		/// managers.
		/// </summary>
		public override Size GetPreferredSize(Size proposed)
		{
			if(GridModel == null)
				return proposed;
			IGridModel m = GridModel;
			if(ShowRowHeader)
				proposed.Width -= (int)ColumnWidth.Sizes[-1];
			if(ShowColumnHeader)
				proposed.Height -= (int)RowHeight.Sizes[-1];
			float w = ColumnWidth.GetPreferredSize(m.NumColumns, proposed.Width);
			float h = RowHeight.GetPreferredSize(m.NumRows, proposed.Height);
			if(ShowRowHeader)
				w += (int)ColumnWidth.Sizes[-1];
			if(ShowColumnHeader)
				h += (int)RowHeight.Sizes[-1];
			return new Size((int)Math.Round(w), (int)Math.Round(h));
		}

		/// <summary>
		/// Gives both size managers the display area left after the headers and then sets the
		/// scroll extent to the summed tracks plus the headers. When either dimension is 0 or less,
		/// the sizes and the extent are left unchanged. For example, columns summing to 230.4 with
		/// a 20-pixel row header give a width of 250.
		/// </summary>
		private void RecalcSize() {
			if(GridModel == null)
				return;
			Size available = DisplayRectangle.Size;
			if(ShowRowHeader)
				available.Width -= (int)ColumnWidth.Sizes[-1];
			if(ShowColumnHeader)
				available.Height -= (int)RowHeight.Sizes[-1];
			if(available.Width <= 0)
				available.Width = 0;
			if(available.Height <= 0)
				available.Height = 0;
			if(available.Width <= 0 || available.Height <= 0)
				return;
			ColumnWidth.Resize(GridModel.NumColumns, available.Width);
			RowHeight.Resize(GridModel.NumRows, available.Height);
			float w = ColumnWidth.Sizes.SumTo(GridModel.NumColumns);
			float h = RowHeight.Sizes.SumTo(GridModel.NumRows);
			if(ShowRowHeader)
				w += ColumnWidth.Sizes[-1];
			if(ShowColumnHeader)
				h += RowHeight.Sizes[-1];
			available = new Size(
				(int) Math.Round(w),
				(int) Math.Round(h)
			);
			AutoScrollMinSize = available;
		}

		/// <summary>
		/// Scroll to make the specified cell visible
		/// </summary>
		/// <param name="loc"></param>
		public void ScrollToVisible(CellLocation loc) {
			Rectangle r;
			// Header rectangles come from GetHeaderRect, because they are offset by the scroll
			// position differently from data cells.
			if(IsHeader(loc))
				r = GetHeaderRect(loc);
			else
				r = GetCellRect(loc);
			base.ScrollToVisible(r);
			// Headers are painted last, over the cells, so a second pass widens the rectangle up
			// and left by the header strip. The scrolled-to cell then is not left underneath a
			// header.
			if(ShowColumnHeader || ShowRowHeader) {
				if(loc.Row > -1 && ShowColumnHeader)
					r.Y -= (int)RowHeight.Sizes[-1];
				if(loc.Column > -1 && ShowRowHeader)
					r.X -= (int)ColumnWidth.Sizes[-1];
				base.ScrollToVisible(r);
			}
		}

		/// <summary>
		/// Get the bounds of the full selection in this grid
		/// </summary>
		public Rectangle GetSelectionRect() {
			// The union of the first and last selected cells, in grid coordinates;
			// InvalidateSelection converts it with ToControl. A full-column selection spans every
			// row and a full-row selection every column. An empty selection or no model gives a
			// zero rectangle.
			if(GridModel == null || Selection.IsEmpty)
				return new Rectangle(0, 0, 0, 0);
			int minr = Selection.MinRow;
			int minc = Selection.MinColumn;
			int maxr = Selection.MaxRow;
			int maxc = Selection.MaxColumn;
			if(Selection.IsFullColumnSelected) {
				minr = 0;
				maxr = GridModel.NumRows - 1;
			}
			if(Selection.IsFullRowSelected) {
				minc = 0;
				maxc = GridModel.NumColumns -1;
			}
			Rectangle el = GetCellRect(minr, minc);
			Rectangle er = GetCellRect(maxr, maxc);
			return Rectangle.Union(el, er);
		}

		/// <summary>
		/// Get the cell at or near the mouse or cell. Return value may be invalid if cell is out of the grid
		/// </summary>
		public CellLocation GetNearestCell(PointF mouse) {
			return GetNearestCell(GetCellAt(mouse));
		}
		/// <summary>
		/// Get the cell at or near the mouse or cell. Return value may be invalid if cell is out of the grid
		/// </summary>
		public CellLocation GetNearestCell(CellLocation location) {
			return GetNearestCell(location.Row, location.Column);
		}
		/// <summary>
		/// Get the cell at or near the mouse or cell. Return value may be invalid if cell is out of the grid
		/// </summary>
		public CellLocation GetNearestCell(int row, int col) {
			int maxrow = GridModel == null? 0: GridModel.NumRows;
			int maxcol = GridModel == null? 0: GridModel.NumColumns;
			if(row < 0)
				row = 0;
			if(row >= maxrow)
				row = maxrow - 1;
			if(col < 0)
				col = 0;
			if(col >= maxcol)
				col = maxcol - 1;
			return new CellLocation(row, col);
		}

		/// <summary>
		/// Get the cell at location
		/// </summary>
		public CellLocation GetCellAt(PointF p) {
			return GetCellAt(p.X, p.Y);
		}
		/// <summary>
		/// Get the cell at location
		/// </summary>
		public CellLocation GetCellAt(float x, float y) {
			// The header strips are subtracted, truncated to whole pixels, before each size
			// manager maps the remaining offset to an index.
			if(ShowRowHeader)
				x -= (int)ColumnWidth.Sizes[-1];
			if(ShowColumnHeader) // row height
				y -= (int)RowHeight.Sizes[-1];
			return new CellLocation(RowHeight.Sizes.GetIndexAt(y), ColumnWidth.Sizes.GetIndexAt(x));//row, col
		}

		/// <summary>
		/// Get the cell under the mouse
		/// </summary>
		public CellLocation GetMouseCell() {
			// The cursor is converted from screen to control coordinates and then to grid
			// coordinates. The header test comes first, so a point over a header strip maps to the
			// header rather than to the cell beneath it.
			PointF loc = ToClient(PointToClient(Control.MousePosition));
			if(IsHeader(loc))
				return GetHeaderAt(loc);
			return GetCellAt(loc);
		}

		/// <summary>
		/// Get the bounds of a cell at the specified location
		/// </summary>
		public Rectangle GetCellRect(CellLocation location) {
			return GetCellRect(location.Row, location.Column);
		}
		/// <summary>
		/// Get the bounds of a cell at the specified location
		/// </summary>
		public Rectangle GetCellRect(int row, int col) {
			// The left and top edges are sums of the earlier tracks. Both corners are rounded
			// separately, so neighbours share edges with no gaps. With widths of 50.4, column 0
			// spans 0 to 50 and column 1 spans 50 to 101, a width of 51.
			float left = ColumnWidth.Sizes.SumTo(col);
			float top = RowHeight.Sizes.SumTo(row);
			SizeF size = new SizeF(ColumnWidth.Sizes[col], RowHeight.Sizes[row]);
			if(ShowRowHeader)
				left += (int)Math.Round(ColumnWidth.Sizes[-1]);
			if(ShowColumnHeader)
				top += (int)Math.Round(RowHeight.Sizes[-1]);
			
			PointF tr = new PointF(left + size.Width, top + size.Height);
			Point ptop = Point.Round(new PointF(left, top));
			Point pbottom = Point.Round(tr);
			Size rsize = new Size(pbottom.X - ptop.X, pbottom.Y - ptop.Y);
			return new Rectangle(ptop, rsize);
		}
		
		/// <summary>
		/// Shown headers count as valid; data cells must lie inside the model. Without a model
		/// nothing is valid, because IsHeader is also false then.
		/// </summary>
		public bool IsValid(CellLocation cell) {
			if(IsHeader(cell))
				return true;
			if(GridModel == null) // no model, should be a header
				return false;
			if(cell.Row < 0 || GridModel.NumRows <= cell.Row)
				return false;
			if(cell.Column < 0 || GridModel.NumColumns <= cell.Column)
				return false;
			return true;
		}

		public bool IsHeader(CellLocation location) {
			if(GridModel == null)
				return false;
			// The column-header row accepts column -1, so (-1, -1) counts as a header when either
			// strip is shown; with only column headers, (-1, -1) still returns true.
			bool colh = ShowColumnHeader && location.Row == -1 && location.Column >= -1 && location.Column < GridModel.NumColumns;
			bool rowh = ShowRowHeader && location.Column == -1 && location.Row >= -1 && location.Row < GridModel.NumRows;
			return colh || rowh;
		}

		public bool IsHeader(PointF point) {
			// The scroll offset is taken out of the point before it is compared with the header
			// sizes, so the strips are tested at the top and left of the view and not where they
			// lie in the scrolled content.
			PointF scroll = AutoScrollPosition;
			point.X -= scroll.X;
			point.Y -= scroll.Y;
			bool colh = ShowColumnHeader && point.Y >=0 && point.Y < RowHeight.Sizes[-1];
			bool rowh = ShowRowHeader && point.X >=0 && point.X < ColumnWidth.Sizes[-1];
			return colh || rowh;
		}

		/// <summary>
		/// In the overlap of both strips it returns the corner (-1, -1). Inside one strip the
		/// scroll offset is put back and the other strip's size removed, so the index along that
		/// strip follows the scrolled content. When the point is in neither strip it falls back to
		/// (0, 0).
		/// </summary>
		public CellLocation GetHeaderAt(PointF point) {
			PointF scroll = AutoScrollPosition;
			point.X -= scroll.X;
			point.Y -= scroll.Y;
			bool colh = ShowColumnHeader && point.Y >=0 && point.Y < RowHeight.Sizes[-1];
			bool rowh = ShowRowHeader && point.X >=0 && point.X < ColumnWidth.Sizes[-1];
			if(colh && rowh)
				return new CellLocation(-1, -1);
			float left = ShowRowHeader? ColumnWidth.Sizes[-1]: 0;
			float top  = ShowColumnHeader? RowHeight.Sizes[-1]: 0;
			if(colh)
				return new CellLocation(-1, ColumnWidth.Sizes.GetIndexAt(point.X + scroll.X - left));//row, col
			if(rowh)
				return new CellLocation( RowHeight.Sizes.GetIndexAt(point.Y + scroll.Y - top), -1);//row, col
			return new CellLocation(0,0);
		}

		public Rectangle GetHeaderRect(CellLocation location) {
			bool c = ShowColumnHeader && location.Row == -1;
			bool r = ShowRowHeader && location.Column == -1;
			// Returns Rectangle.Empty for any location that is not on a shown header strip.
			if(!c && !r)
				return Rectangle.Empty;
			int left = ShowRowHeader?(int)Math.Round(ColumnWidth.Sizes[-1]): 0;
			int top = ShowColumnHeader?(int)Math.Round(RowHeight.Sizes[-1]): 0;
			float l1 = ColumnWidth.Sizes.SumTo(location.Column);
			float l2 = l1 + ColumnWidth.Sizes[location.Column];
			float t1 = RowHeight.Sizes.SumTo(location.Row);
			float t2 = t1 + RowHeight.Sizes[location.Row];
			int x = (int)Math.Round(l1);
			int y = (int)Math.Round(t1);
			int width = (int)Math.Round(l2) - x;
			int height = (int)Math.Round(t2) - y;
			x += left; y += top;
			Point offset = Point.Round(AutoScrollPosition);
			
			Rectangle rect = new Rectangle(x, y, width, height);
			// Per the two comments here, each strip takes the scroll offset only along its fixed
			// axis, and the corner, being on both strips, takes both.
			if(c) rect.Y += offset.Y; // if column header, then scroll horizontal
			if(r) rect.X += offset.X; // if row header, then scroll vertical
			return rect;
		}

		#region Special Keys

		protected override bool ProcessDialogKey(Keys k) {
			switch(k) {
				// Tab and Shift+Tab always move to the next or previous cell's editor, even when
				// nothing is being edited.
				case Keys.Tab:
					EditNextCell(true);
					return true;
				case Keys.Tab | Keys.Shift:
					EditNextCell(false);
					return true;
			}
			// While editing, every other key goes to the base handling so the editor receives it.
			// Otherwise the focused cell's Cell gets the first chance to handle the key.
			if(IsEditing)
				return base.ProcessDialogKey(k);
			CellLocation cell = FocusedCell;
			if(IsValid(cell)) {
				GridCellInfo info = new GridCellInfo(this, cell);
				CellKeyEventArgs ki = new CellKeyEventArgs(info, k);
				bool handled = GetCell(info).ProcessDialogKey(ki);
				if(handled)
					return true;
			}
			Keys kc = k & Keys.KeyCode;
			Keys km = k & Keys.Modifiers;
			bool shift = (km & Keys.Shift) == Keys.Shift;
			bool ctrl = (km & Keys.Control) == Keys.Control;
			// A page is half the control height divided by the default row height, and at least 1:
			// a height of 200 with 18-pixel rows gives 5 rows.
			int vdisplay = (int)(Height / 2 / RowHeight.Sizes.DefaultValue);
			if(vdisplay <= 0)
				vdisplay = 1;
			switch(kc) {
				case Keys.Up:
					// From a header row or from no focus (row below 0), Up jumps to the last row;
					// otherwise it stops at row 0. A negative column is moved to 0.
					if(cell.Row < 0 && GridModel != null)
						cell.Row = GridModel.NumRows -1;
					else if(cell.Row > 0)
						cell.Row--;
					if(cell.Column < 0)
						cell.Column = 0;
					break;
				case Keys.Down :
					if(GridModel != null && cell.Row < GridModel.NumRows - 1)
						cell.Row++;
					if(cell.Row < 0)
						cell.Row = 0;
					break;
				case Keys.Left :
					if(cell.Column < 0 && GridModel != null)
						cell.Column = GridModel.NumColumns -1;
					else if(cell.Column > 0)
						cell.Column--;
					if(cell.Row < 0)
						cell.Row = 0;
					break;
				case Keys.Right:
					if(GridModel != null && cell.Column < GridModel.NumColumns - 1)
						cell.Column++;
					if(cell.Row < 0)
						cell.Row = 0;
					break;
				// From a row below 0, PageDown lands on row 0; otherwise it moves a page down and
				// stops at the last row.
				case Keys.PageDown :
					if(GridModel != null) {
						if(cell.Row < 0)
							cell.Row = 0;
						else
							cell.Row += vdisplay;
						if(cell.Row >= GridModel.NumRows)
							cell.Row = GridModel.NumRows -1;
					}
					break;
				case Keys.PageUp :
					if(cell.Row < 0 && GridModel != null)
						cell.Row = GridModel.NumRows -1;
					else {
						cell.Row -= vdisplay;
						if(cell.Row < 0)
							cell.Row = 0;
					}
					break;
				case Keys.Home :
					if(GridModel != null) {
						cell.Column = cell.Row = 0;
					}
					break;
				case Keys.End :
					if(GridModel != null) {
						cell.Column = GridModel.NumColumns -1;
						cell.Row = GridModel.NumRows -1;
					}
					break;
				// Keys that are not navigation keys return here, so the focus and selection below
				// change only for navigation keys.
				default :
					return base.ProcessDialogKey(k);
			}
			cell = FocusedCell = cell;
			// Shift or Control adds the new cell to the selection; a plain navigation key replaces
			// the selection with that one cell.
			if(shift || ctrl)
				Selection.Add(cell);
			else {
				Selection.Clear();
				Selection.Add(cell);
			}
			return true;
		}

		#endregion Special Keys

		#region Drag & Drop

		private DragBehavior dragBehavior;
		/// <summary>
		/// Set on mouse down: true when the press landed on an already selected data row, which
		/// SelectAndDrag requires before a drag can start.
		/// </summary>
		private bool downInSelected;
		/// <summary>
		/// True when the press held Control, so that a drag-select extends the selection with XorTo
		/// instead of SelectTo.
		/// </summary>
		private bool dragXor;

		[Browsable(false), DefaultValue(DragBehavior.DoNotDrag)]
		public DragBehavior DragBehavior {
			get { return dragBehavior; }
			set {
				if (dragBehavior == value) return;
				dragBehavior = value;
			}
		}

		/// <summary>
		/// Begin drag and drop with data
		/// </summary>
		/// <returns>Wether the drag succeeded</returns>
		public virtual DragDropEffects StartDraging() {
			// Returns None without starting a drag while editing or when DragValue has nothing to
			// offer; otherwise the base drag starts with the allowed effects, the data and the
			// selection bounds.
			if(IsEditing)
				return DragDropEffects.None;
			object draggedValue = DragValue();
			if(draggedValue == null)
				return DragDropEffects.None;
			return StartDraging(DragAllowedEffects(), draggedValue, GetDragRect());
		}

		public virtual Rectangle GetDragRect() {
			return GetSelectionRect(); // not displayrect, and not automove control size
		}

		public virtual DragDropEffects DragAllowedEffects() {
			return DragDropEffects.All;
			// override this method to "return DragDropEffects.Move" if you want to move, and not "DragDropEffects.Copy", for Copy only
		}
		
		/// <summary>
		/// Override this to allow drag and drop inside this control and other controls
		/// </summary>
		public virtual object DragValue() {
			// by default, drag the selected content in an object[][] variable
			if ( GridModel == null )
				return null;
			// Takes every selected row between MinRow and MaxRow, with all of its columns whatever
			// columns are selected. For selected rows 2 and 4 with row 3 unselected, the result
			// holds two arrays, each NumColumns long. The result is null when no row qualifies.
			List<object[]> rows = new List<object[]>();
			for(int i = Selection.MinRow, m = Selection.MaxRow;  i <= m  && i < GridModel.NumRows; i++) {
				if(Selection.IsRowSelected(i)) {
					object[] rowvalues = new Object[GridModel.NumColumns];
					for(int c=0; c<rowvalues.Length; c++)
						rowvalues[c] = GridModel[i, c];
					rows.Add(rowvalues);
				}
			}
			if(rows.Count == 0)
				return null;
			return rows.ToArray();
		}
		#endregion Drag & Drop

		#region Paint

		/// <summary>
		/// Paints in this order: data cells, grid lines, column headers, row headers, then the
		/// corner, so each layer covers the one before. Every element is drawn with the clip
		/// narrowed to its own rectangle, and the graphics state is restored in finally even if a
		/// renderer throws.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e) {
			base.OnPaint (e);
			if(GridModel == null)
				return;
			e.Graphics.Transform = ClientTransform();
			using(DrawCache cache = new DrawCache() ) {
				Rectangle client = DisplayRectangle;
				client.Intersect(e.ClipRectangle);
				RectangleF clip = ToClient(client);
				// The visible clip is widened by one pixel on each side and clamped into the grid,
				// so cells cut by the clip edge are still painted. With an empty model the maximum
				// is set below the minimum and the loops run zero times.
				CellLocation minc = GetNearestCell(GetCellAt(clip.X -1, clip.Y -1));
				CellLocation maxc = GetNearestCell(GetCellAt(clip.Right +1, clip.Bottom +1));
				if(GridModel.NumRows == 0)
					maxc.Row = minc.Row - 1;
				if(GridModel.NumColumns == 0)
					maxc.Column = minc.Column - 1;
				PointF mouse = ToClient(PointToClient( Control.MousePosition));
				Brush alter = null;
				if(alternateColor.A > 0)
					alter = cache.GetBrush(alternateColor);
				for(int c = minc.Column; c <= maxc.Column; c++) {
					for(int r = minc.Row; r <= maxc.Row ; r++) {
						GraphicsState currState = e.Graphics.Save();
						try {
							Rectangle bounds = GetCellRect(r, c);
							e.Graphics.IntersectClip(bounds);
							// Row Renderer does not display alternate color
							if( r % 2 == 1 && alter != null) {
								e.Graphics.FillRectangle(alter, bounds);
							}
							GridCellInfo container = new GridCellInfo(this, r, c);
							CellPaintEventArgs pi = new CellPaintEventArgs(container, e.Graphics, cache, mouse);
							// minc and maxc are clamped to data cells, so the CellManager is asked
							// directly and the header dispatch in GetCell is not needed.
							CellManager[container].Render(pi);
						} finally {
							e.Graphics.Restore(currState);
						}
					}
				}
				
				if(GridColor.A > 0) {
					if(ShowRowGrid || ShowColumnGrid) {
						DashStyle dashStyle = DashStyle.Solid;
						switch(GridLineStyle) {
							case GridLineStyle.Dash: dashStyle = DashStyle.Dash; break;
							case GridLineStyle.DashDot: dashStyle = DashStyle.DashDot; break;
							case GridLineStyle.DashDotDot: dashStyle = DashStyle.DashDotDot; break;
							case GridLineStyle.Dot: dashStyle = DashStyle.Dot; break;
							case GridLineStyle.Solid: dashStyle = DashStyle.Solid; break;
						}
						Pen gPen = cache.GetPen(GridColor, dashStyle);
						
						int dx = ShowRowHeader? (int)ColumnWidth.Sizes[-1] : 0;
						int dy = ShowColumnHeader? (int)RowHeight.Sizes[-1] : 0;
						// Lines sit one pixel before each boundary, on the last pixel of the
						// preceding track. With a 20-pixel row header and 50-pixel columns, the
						// line after column 0 is at x = 20 + 50 - 1 = 69.
						int xmin = dx + (int)Math.Round(ColumnWidth.Sizes.SumTo(minc.Column)) - 1;
						int xmax = dx + (int)Math.Round(ColumnWidth.Sizes.SumTo(maxc.Column + 1)) - 1;
						int ymin = dy + (int)Math.Round(RowHeight.Sizes.SumTo(minc.Row)) - 1;
						int ymax = dy + (int)Math.Round(RowHeight.Sizes.SumTo(maxc.Row + 1)) - 1;
						if(ShowRowGrid) {
							// The loop goes one past the last visible row, so the closing line
							// below it is drawn; the column loop does the same.
							for(int r = minc.Row; r <= maxc.Row + 1; r++) {
								int v = dy + (int)Math.Round(RowHeight.Sizes.SumTo(r)) - 1;
								e.Graphics.DrawLine(gPen, xmin, v, xmax, v);
							}
						}
						if(ShowColumnGrid) {
							for(int c = minc.Column; c <= maxc.Column + 1; c++) {
								int h = dx + (int)Math.Round(ColumnWidth.Sizes.SumTo(c)) - 1;
								e.Graphics.DrawLine(gPen, h, ymin, h, ymax);
							}
						}
					}
				}
						
				// Only headers for the visible range of columns or rows are painted.
				if(ShowColumnHeader) {
					for(int c = minc.Column; c <= maxc.Column; c++) {
						GraphicsState currState = e.Graphics.Save();
						try {
							CellLocation p = new CellLocation(-1, c);
							Rectangle bounds = GetHeaderRect(p);
							e.Graphics.IntersectClip(bounds);
							GridCellInfo info = new GridCellInfo(this, p);
							CellPaintEventArgs pi = new CellPaintEventArgs(info, e.Graphics, cache, mouse);
							ColumnHeaderCell.Render(pi);
						} finally {
							e.Graphics.Restore(currState);
						}
					}
				}
				
				if(ShowRowHeader) {
					for(int r = minc.Row; r <= maxc.Row; r++) {
						GraphicsState currState = e.Graphics.Save();
						try {
							CellLocation p = new CellLocation(r, -1);
							Rectangle bounds = GetHeaderRect(p);
							e.Graphics.IntersectClip(bounds);
							GridCellInfo info = new GridCellInfo(this, p);
							CellPaintEventArgs pi = new CellPaintEventArgs(info, e.Graphics, cache, mouse);
							RowHeaderCell.Render(pi);
						} finally {
							e.Graphics.Restore(currState);
						}
					}
				}
				
				if(ShowRowHeader && ShowColumnHeader) {
					GraphicsState currState = e.Graphics.Save();
					try {
						CellLocation p = new CellLocation(-1, -1);
						Rectangle bounds = GetHeaderRect(p);
						e.Graphics.IntersectClip(bounds);
						GridCellInfo info = new GridCellInfo(this, p);
						CellPaintEventArgs pi = new CellPaintEventArgs(info, e.Graphics, cache, 
							ToClient(PointToClient( Control.MousePosition)));
						CornerHeaderCell.Render(pi);
					} finally {
						e.Graphics.Restore(currState);
					}
				}
			}
		}
		#endregion

		#region mouse

        MouseDownInfo mouseDownInfo;

		/// <summary>
		/// The cursor is changed only when the state really changes, and any state other than the
		/// two resize states shows the arrow.
		/// </summary>
		private MouseHoverState HoverState {
			get {
				return _mouseHoverState;
			}
			set {
				if(_mouseHoverState == value)
					return;
				_mouseHoverState = value;
				switch(_mouseHoverState) {
					case MouseHoverState.ResizeRow:
						Cursor = Cursors.SizeNS;
						return;
					case MouseHoverState.ResizeColumn:
						Cursor = Cursors.SizeWE;
						return;
				}
				Cursor = Cursors.Arrow;
			}
		}
		private MouseHoverState _mouseHoverState;

		/// <summary>
		/// Compares the cursor, in control coordinates, with the right and bottom edges of the cell
		/// or header under it. The column edge is checked first, and the row edge only when no
		/// column edge matched. Entering a resize state clears MouseLastCell, so the cell receives
		/// OnMouseLeave. For example, with ResizeWithHeader, a sensitivity of 5 and a header right
		/// edge at 150, x from 145 to 149 gives ResizeColumn.
		/// </summary>
		private void UpdateMouseHover(CellLocation p) {
			if(!IsValid(p)) {
				HoverState = MouseHoverState.Normal;
				return;
			}
			bool isHeader = IsHeader(p);
			Rectangle b;
			if(isHeader)
				b = GetHeaderRect(p);
			else
				b = GetCellRect(p);
			Rectangle bounds = ToControl(b); // client coords
			Point m = PointToClient( Control.MousePosition);
			HoverState = MouseHoverState.Normal;
			switch(resizeColumnMode) {
				case ResizeMode.ResizeWithHeader:
					if(p.Row == -1 && p.Column > -1  && m.X >= bounds.Right - ResizeSensibility &&  m.X < bounds.Right) {
						HoverState = MouseHoverState.ResizeColumn;
					}
					break;
				case ResizeMode.ResizeWithGrid:
					if(m.X >= bounds.Right - ResizeSensibility &&  m.X < bounds.Right) {
						HoverState = MouseHoverState.ResizeColumn;
					}
					break;
			}
			if(HoverState == MouseHoverState.Normal) {
				switch(resizeRowMode) {
					case ResizeMode.ResizeWithHeader:
						if(p.Column == -1 && p.Row > -1 && m.Y >= bounds.Bottom - ResizeSensibility &&  m.Y < bounds.Bottom) {
							HoverState = MouseHoverState.ResizeRow;
						}
						break;
					case ResizeMode.ResizeWithGrid:
						if(m.Y >= bounds.Bottom - ResizeSensibility &&  m.Y < bounds.Bottom) {
							HoverState = MouseHoverState.ResizeRow;
						}
						break;
				}
			}
			if(HoverState != MouseHoverState.Normal)
				MouseLastCell  = CellLocation.Empty;
		}


		protected override void OnMouseDown(MouseEventArgs e) {
			base.OnMouseDown(e);
			Focus();
			CellLocation p = GetMouseCell();
			MouseDownCell = p;
			MouseHoverCell = p;
			MouseLastCell = p; // ensure we have a mouse enter even 
			UpdateMouseHover(p); // avoid hover update when click
			if(e.Button == MouseButtons.Left) {
				// A left press on a resize edge captures the mouse, records the edge offset and
				// returns, so no selection change or cell mouse-down happens.
				if(HoverState != MouseHoverState.Normal) {
					Capture = true;
					PointF clientclick = ToClient(e.Location);
					switch(HoverState) {
						case MouseHoverState.ResizeRow :
							// If the row's far edge sums to 90 and the click is at 87, the offset
							// is 3. OnMouseMove later sets the height to cursor minus row top plus
							// 3, so with a top of 60 a drag to 100 gives 43.
							mouseDownInfo.endHeaderOffset = RowHeight.Sizes.SumTo(p.Row + 1) - clientclick.Y;
							return;
						case MouseHoverState.ResizeColumn:
							mouseDownInfo.endHeaderOffset = ColumnWidth.Sizes.SumTo(p.Column + 1) - clientclick.X;
							return;
					}
					return;
				}
				if (IsHeader(p)) {
					// A press on a header clears the selection unless Shift or Control is held;
					// OnMouseClick then adds the header location.
					if ((ModifierKeys & (Keys.Shift | Keys.Control)) == 0) {
						Selection.Clear();
					}
				} else {
					downInSelected = Selection.IsSelected(p.Row, p.Column) && GridModel != null && p.Row > -1 && p.Row < GridModel.NumRows;
					if(e.Button == MouseButtons.Left || e.Button == MouseButtons.Right) {
						FocusedCell = p;
						p = GetNearestCell(p);
						dragXor = false;
						// The anchor is set before the modifier branches, so Control toggles and
						// Shift extends from the pressed cell. The plain branch clears the
						// selection and sets the anchor again before selecting that single cell.
						Selection.Anchor = p;
						if ((ModifierKeys & Keys.Control) == Keys.Control) {
							dragXor = true;
							Selection.XorTo(p);
						}
						else if ((ModifierKeys & Keys.Shift) == Keys.Shift) {
							Selection.SelectTo(p);
						} else {
							Selection.Clear();
							Selection.Anchor = p;
							Selection.SelectTo(p);
						}
					}
				}
			}
			// The cell under the press gets its mouse-down event in every case except a resize
			// press, which returned above.
			if(IsValid(MouseDownCell)) {
				GridCellInfo info = new GridCellInfo(this, MouseDownCell);
				CellMouseEventArgs ce = new CellMouseEventArgs(info, e, ToClient(e.Location));
				GetCell(info).OnMouseDown(ce);
			}
		}
		
		protected override void OnMouseClick(MouseEventArgs e) {
			base.OnMouseClick(e);
			CellLocation p = GetMouseCell();
			// A click counts only when the button is released over the same cell where it was
			// pressed, and never on a resize edge.
			if(p != MouseDownCell)
				return;
			if(HoverState != MouseHoverState.Normal) {
				return;
			}
			if(IsHeader(p) && e.Button == MouseButtons.Left) {
				if ((ModifierKeys & Keys.Control) == Keys.Control)
					Selection.Xor(p);
				else
					Selection.Add(p);
			}
			if(IsValid(MouseDownCell)) {
				GridCellInfo info = new GridCellInfo(this, p);
				CellMouseEventArgs ce = new CellMouseEventArgs(info, e, ToClient(e.Location));
				GetCell(info).OnMouseClick(ce);
			}
		}

		protected override void OnMouseDoubleClick(MouseEventArgs e) {
			base.OnMouseDoubleClick(e);
			CellLocation p = GetMouseCell();
			UpdateMouseHover(p);
			// A double-click on a resize edge auto-fits that row or column to its content instead
			// of reaching the cell.
			if(HoverState != MouseHoverState.Normal) {
                switch(HoverState)
                {
                    case MouseHoverState.ResizeRow: AutoSizeRow(p.Row); break;
                    default: AutoSizeColumn(p.Column); break;
                }
				return;
			}
			if(p == MouseDownCell && IsValid(MouseDownCell)) {
				GridCellInfo info = new GridCellInfo(this, p);
				CellMouseEventArgs ce = new CellMouseEventArgs(info, e, ToClient(e.Location));
				GetCell(info).OnMouseDoubleClick(ce);
			}
		}

		protected override void OnMouseWheel(MouseEventArgs e) {
			if(IsEditing) {
				// While a cell editor is open the wheel is ignored, so the view does not scroll
				// away from the editor; otherwise the base scrolls and the focused cell gets the
				// event.
				if(EditorManager.EditorType == EditorType.Cell) // cancel jump with mouse wheel
					return;
			}
			base.OnMouseWheel (e);
			CellLocation p = FocusedCell;
			if(IsValid(p)) {
				GridCellInfo info = new GridCellInfo(this, p);
				CellMouseEventArgs ce = new CellMouseEventArgs(info, e, ToClient(e.Location));
				GetCell(info).OnMouseWheel(ce);
			}
		}

		protected override void OnMouseMove(MouseEventArgs e) {
			base.OnMouseMove(e);
			
			CellLocation p = GetMouseCell();
			MouseHoverCell = p;
			// MouseLastCell and the hover state are only updated while no button holds the
			// capture, so during a drag they keep the cell from mouse down.
			if(!Capture) {
				MouseLastCell = p;
				UpdateMouseHover(p);
			}
			
			// While resizing, the size is rewritten on every move from the cursor and the offset
			// recorded at mouse down.
			if(Capture && HoverState != MouseHoverState.Normal) {
				PointF clientmouse = ToClient(e.Location);
				switch(HoverState) {
					case MouseHoverState.ResizeRow :
						RowHeight.Sizes[MouseDownCell.Row] = (int)Math.Round(clientmouse.Y - RowHeight.Sizes.SumTo(MouseDownCell.Row) + mouseDownInfo.endHeaderOffset);
						return;
					case MouseHoverState.ResizeColumn:
						ColumnWidth.Sizes[MouseDownCell.Column] = (int)Math.Round(clientmouse.X - ColumnWidth.Sizes.SumTo(MouseDownCell.Column) + mouseDownInfo.endHeaderOffset);
						return;
				}
				return;
			}
			// A left drag that started on a data cell either starts drag-and-drop, depending on
			// DragBehavior, or extends the selection.
			if(Capture && e.Button == MouseButtons.Left && !IsHeader(MouseLastCell)) {
				bool drag = false;
				switch(DragBehavior) {
					case DragBehavior.ClickAndDrag :
						drag = true; break;
					case DragBehavior.SelectAndDrag :
						drag = downInSelected; break;
				}
				if(drag)
					drag = !Selection.IsEmpty;
				if(drag) {
					Size s = (Size)LastMousePoint - (Size)MouseDownPoint;
					// Compares the squared distance against 5: a move of (2, 2) gives 8 and starts
					// the drag, while (2, 1) gives 5 and does not.
					int d2 = s.Width * s.Width + s.Height * s.Height;
					int DragLimit2 = 5;
					if(d2 > DragLimit2 && !Selection.IsEmpty) {
						StartDraging(); // start dragging, no select cell
					}
				} else {
					p = GetNearestCell(p.Row, p.Column);
					FocusedCell = p;
					// The last range is removed and rebuilt from the anchor to the current cell,
					// so moving back shrinks the selection instead of leaving cells behind.
					Selection.ClearLast();
					if (dragXor)
						Selection.XorTo(p);
					else
						Selection.SelectTo(p);
				}
			}
			
			// Move events go to MouseLastCell, so during a drag the pressed cell keeps receiving
			// them.
			p = MouseLastCell;
			if(IsValid(p)) {
				GridCellInfo info = new GridCellInfo(this, p);
				CellMouseEventArgs ce = new CellMouseEventArgs(info, e, ToClient(e.Location));
				GetCell(info).OnMouseMove(ce);
			}
		}

		protected override void OnMouseHover(EventArgs e) {
			base.OnMouseHover (e);
			if(IsValid(MouseHoverCell)) {
				GridCellInfo info = new GridCellInfo(this,MouseHoverCell);
				CellEventArgs ce = new CellEventArgs(info);
				GetCell(info).OnMouseHover(ce);
			}
		}

		protected override void OnMouseUp(MouseEventArgs e) {
			base.OnMouseUp(e);
			// A resize drag ends without a mouse-up reaching any cell.
			if(HoverState != MouseHoverState.Normal)
				return;
			if(IsValid(MouseDownCell)) {
				GridCellInfo info = new GridCellInfo(this, MouseDownCell);
				CellMouseEventArgs ce = new CellMouseEventArgs(info, e, ToClient(e.Location));
				GetCell(info).OnMouseUp(ce);
			}
			MouseDownCell = CellLocation.Empty;
		}

		protected override void OnMouseLeave(EventArgs e) {
			base.OnMouseLeave (e);
			// Clearing MouseLastCell through its setter sends OnMouseLeave to the last hovered
			// cell.
			MouseLastCell = CellLocation.Empty;
			MouseHoverCell = CellLocation.Empty;
			HoverState = MouseHoverState.Normal;
		}

		protected override void OnMouseEnter(EventArgs e) {
			HoverState = MouseHoverState.Normal;
			base.OnMouseEnter(e);
		}
		#endregion mouse
		
		#region mouse selection
		protected virtual void HSelectionChanged(object sender, GridSelectionEventArgs e) {
			if(GridModel == null)
				return;
			// Repaints only the changed range, through InvalidateCells.
			Invalidate(e);
		}
		#endregion mouse selection

        #region event handler

        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);
            // The selection bounds are repainted whenever focus is lost or gained.
            InvalidateSelection();
        }

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            InvalidateSelection();
        }
	
		#endregion event handler

		#region Invalidate

        public void Invalidate(GridSelectionEventArgs selectionEvent) {
			InvalidateCells(selectionEvent.MinRow, selectionEvent.MinColumn, selectionEvent.MaxRow, selectionEvent.MaxColumn);
		}

		public void InvalidateSelection()
		{
			Invalidate(ToControl(GetSelectionRect()));
		}

		public void InvalidateCell(int row, int col)
		{
			InvalidateCells(row, col, row, col);
		}

		public void InvalidateCell(CellLocation location)
		{
			InvalidateCells(location.Row, location.Column, location.Row, location.Column);
		}

		public void InvalidateRow(int row) {
			InvalidateCells(row, -1, row, -1);
		}

		public void InvalidateColumn(int col) {
			InvalidateCells(-1, col, -1, col);
		}

		/// <summary>
		/// A negative bound becomes -1, which means the whole axis. Bounds are swapped into order,
		/// so (3, -1) becomes (-1, 3) and the rows count as unbounded. With both axes unbounded,
		/// the whole control is repainted. A row-only range spans columns -1 to NumColumns:
		/// InvalidateRow(4) repaints the union of GetCellRect(4, -1) and GetCellRect(4,
		/// NumColumns).
		/// </summary>
		public void InvalidateCells(int minrow, int mincol, int maxrow, int maxcol) {
			if(GridModel == null)
				return;
			if(minrow < 0) minrow = -1;
			if(maxrow < 0) maxrow = -1;
			if(mincol < 0) mincol = -1;
			if(maxcol < 0) maxcol = -1;
			// swap invalid values
			if(maxrow < minrow) {
				int r = minrow;
				minrow = maxrow;
				maxrow = r;
			}
			if(maxcol < mincol) {
				int c = mincol;
				mincol = maxcol;
				maxcol = c;
			}
			if(minrow == -1 || maxrow == -1)
				if(mincol == -1 || maxcol == -1) {
					Invalidate();
					return; // cannot do much, row not limited
				}
			Rectangle cell1, cell2;
			if(maxcol == -1 || mincol == -1) {	// row selection only
				cell1 = GetCellRect(minrow, -1);
				cell2 = GetCellRect(maxrow, GridModel.NumColumns);
			} else if(maxrow == -1 || minrow == -1) {
				cell1 = GetCellRect(-1, mincol);
				cell2 = GetCellRect(GridModel.NumRows, maxcol);
			} else {
				cell1 = GetCellRect(minrow, mincol);
				cell2 = GetCellRect(maxrow, maxcol);
			}
			Invalidate(ToControl(Rectangle.Union(cell1, cell2)));
		}
		#endregion invalidate
		
		#region Editing

		private EditorManager editorManager;

		/// <summary>
		/// The getter creates a manager on demand. The setter rejects a manager hosted by another
		/// control, cancels editing in the old one and raises EditorManagerChanged.
		/// </summary>
		public virtual EditorManager EditorManager { 
			get {
				if(editorManager == null) {
					editorManager = new EditorManager(this);
				}
				return editorManager;
			}
			protected set {
				if(value != null) {
					if(value.Host != this)
						throw new ArgumentException("value.Host != this");
				}
				if(editorManager == value)
					return;
				if(editorManager != null)
					editorManager.CancelEditing();
				editorManager = value;
				OnEditorManagedChanged(EventArgs.Empty);
			}
		}

		public event EventHandler EditorManagerChanged;
        protected virtual void OnEditorManagedChanged(EventArgs e)
        {
            if (EditorManagerChanged != null)
                EditorManagerChanged(this, e);
        }
		
		public bool StartEditing(int row, int col) {
			// The model decides first whether the cell is editable; the method returns false when
			// it is not, when the CellManager has no Cell, or when the Cell's StartEditing
			// refuses.
			if(!GridModel.IsEditable(row, col)) 
				return false;
			GridCellInfo info = new GridCellInfo(this, row, col);
			GetCellRect(row, col);
			Cell c = CellManager[info]; // child and parents will not gives us the grid sizes we need.
			if(c == null)
				return false;
			return c.StartEditing(new CellEventArgs(info));
		}

		/// <summary>
		/// Which row is being edited by this cell, -1 if not Editing
		/// </summary>
		public int EditingRow {
			get {
				if(EditingCell == null )
					return -1;
				// The location comes from the editor's EditingCellInfo, cast to GridCellInfo.
				return ((GridCellInfo)EditingCell.EditingCellInfo).Location.Row;
			}
		}
		/// <summary>
		/// Which column is being edited by this cell, -1 if not Editing
		/// </summary>
		public int EditingColumn {
			get {
				if(EditingCell == null )
					return -1;
				return ((GridCellInfo)EditingCell.EditingCellInfo).Location.Column;
			}
		}
		/// <summary>
		/// Get the editing Cell coordinate
		/// </summary>
		public CellLocation EditLocation {
			get {
				return new CellLocation(EditingRow, EditingColumn);
			}
		}
		public PowerGui.Cells.Cell EditingCell {
			get { 
				if(!IsEditing)
					return null;
				// Null when not editing or when the active editor is not a Cell.
				return EditorManager.Editor as PowerGui.Cells.Cell;
			}
		}

		/// <summary>
		/// Wether the cell is in edit mode.
		/// </summary>
		public bool IsEditing {
			// Reads the field and not the property, so checking for editing never creates an
			// EditorManager.
			get { return editorManager != null && editorManager.IsEditing; }
		}
		#endregion
	}
}
