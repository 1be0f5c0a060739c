/*
 * Shows a one-column, single-selection list of options, each an optional image above an optional
 * caption. OptionGridModel holds one OptionData per row; OptionCell draws it, reading PicSize from
 * its host OptionGrid, and repaints on mouse events so the hover highlight follows the pointer.
 * The row height is derived from PicSize and ShowText whenever either changes.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using PowerGui.Grid;
using PowerGui.Cells;

namespace PowerGui.Controls
{
	/// <summary>
	/// A grid that is a selection from several options, where options may have icons.
	/// User provides an OptionGridModel.
	/// </summary>
	public class OptionGrid : GridView
	{
		/// <summary>
		/// How large the options should be.
		/// </summary>
		private int picSize;
		
		/// <summary>
		/// True if the text should be displayed.
		/// </summary>
		private bool showText = true;
		
		public OptionGrid() {
			this.CellManager.DefaultValue = new OptionCell();
			this.PicSize = 48;
			
			this.Selection.Mode = GridSelectionMode.Single;
			this.BackColor = Color.White;
			this.ShowRowGrid = false;
			this.ShowColumnGrid = false;
			
			this.ColumnWidth.Weights[0] = 1;
		}
		
		public int PicSize {
			get {
				return this.picSize;
			}
			set {
				// Sizes under 16 throw; 16 extra pixels are reserved below the picture for the
				// caption, e.g. 48 gives rows 64 high.
				if (value<16)
					throw new ArgumentOutOfRangeException();
				
				if (this.picSize == value)
					return;
				
				this.picSize = value;
				this.RowHeight.Sizes.DefaultValue = value + (showText? 16 : 0);
			}
		}
		
		public bool ShowText {
			get {
				return this.showText;
			}
			set {
				if (this.showText == value)
					return;
				
				this.showText = value;
				// Hiding text drops the caption band, e.g. PicSize 48 then gives rows 48 high.
				this.RowHeight.Sizes.DefaultValue = PicSize + (showText? 16 : 0);
			}
		}
		
		
		public class OptionCell : Cell
		{
			public override void OnMouseMove(CellMouseEventArgs e) {
				InvalidateCell(e);
			}
			
			public override void OnMouseEnter(CellMouseEventArgs e) {
				InvalidateCell(e);
			}
			
			public override void OnMouseLeave(CellMouseEventArgs e) {
				InvalidateCell(e);
			}
			
			public override void Render(CellPaintEventArgs e)
			{
				this.DrawBack(e);
				
				OptionGridModel.OptionData opt = e.Value as OptionGridModel.OptionData;
				if (opt == null)
					return;
				
				// Falls back to 32 when the cell is hosted by something other than an OptionGrid.
				int picSize = 32;
				OptionGrid g = e.CellInfo.HostControl as OptionGrid;
				if (g != null)
					picSize = g.PicSize;
				
				Rectangle clientRect = e.CellInfo.ClientCellRect;
				
				int x, y, width;
				
				if (opt.Image != null) {
					width = opt.Image.Width;
					int height = opt.Image.Height;
					int max = height > width ? height : width;
					// Only larger images are scaled, keeping the aspect ratio so the longer side
					// equals picSize: a 96 by 48 image at picSize 48 becomes 48 by 24. Smaller
					// images keep their size.
					if (max > picSize) {
						width = width*picSize/max;
						height = height*picSize/max;
					}
					x = Alignment.Center.GetLocation(clientRect.Width, width);
					// Centered horizontally across the cell and vertically within the picture
					// band, 2 pixels below the cell top.
					y = Alignment.Center.GetLocation(picSize, height);
					e.Graphics.DrawImage(
						opt.Image, 
						e.CellInfo.ClientCellRect.X+x, 
						e.CellInfo.ClientCellRect.Y+2+y,
						width, height
					);
				}
				
				if (opt.Text != null) {
					width = (int)e.Graphics.MeasureString(opt.Text, e.CellInfo.HostControl.Font).Width;
					x = Alignment.Center.GetLocation(clientRect.Width, width);
					e.Graphics.DrawString(
						opt.Text, 
						e.CellInfo.HostControl.Font, 
						Brushes.Black, 
						clientRect.X+x, 
						clientRect.Y+picSize+2
					);
				}
			}
			
			void DrawBack(CellPaintEventArgs e)
			{
				bool selected = e.CellInfo.IsSelected;
				bool hover = e.CellInfo.IsMouseHover;
				
				// Selection wins over hover for the color; cells neither selected nor hovered get
				// no background.
				if (!selected && !hover)
					return;
				
				Color c = (selected ? Color.RoyalBlue : Color.LightSteelBlue);
				
				Rectangle br = e.CellInfo.ClientCellRect;
				// Shrinks the rectangle 1 pixel each side and 1 more in width, because
				// DrawRectangle reaches one pixel past Width; the fill is the color at alpha 64.
				br.Inflate(-1, -1);
				br.Width -= 1;
				using (Brush b = new SolidBrush(Color.FromArgb(64, c)))
				{
					e.Graphics.FillRectangle(b, br);
				}
				using (Pen p = new Pen(c))
				{
					e.Graphics.DrawRectangle(p, br);
				}
			}
		}
	}
	
	public class OptionGridModel : PowerGui.Grid.SimpleGridModel
	{
		public OptionGridModel() : this(0) { }
		public OptionGridModel(int row) : base(row, 1) { }
		
		public OptionData this[int row,int col] {
			get {
				// The cast reads the base model's storage; an empty cell gets a stored new
				// OptionData, so this getter never returns null.
				OptionData opt = (OptionData)((SimpleGridModel)this)[row,col];
				if (opt == null)
					((SimpleGridModel)this)[row,col] = opt = new OptionData();
				return opt;
			}
			set {
				((SimpleGridModel)this)[row,col] = value;
			}
		}
		
		public class OptionData
		{
			public Image Image;
			public string Text;
			
			public OptionData() { }
			
			public OptionData(Image img, string s) {
				this.Image = img;
				this.Text = s;
			}
		}
	}
}
