/*
 * Builds closed outlines, as a GraphicsPath or a Region, for rectangles whose corners can each be
 * rounded or left square. Both routines double the radius into a diameter and clamp it to the
 * shorter side. They then go clockwise from the top-right corner, adding a 90-degree arc for each
 * rounded corner or a zero-length line at the corner point for each square one. GDI+ joins
 * consecutive segments of a figure with straight lines, so closing the figure fills in the edges.
 * A radius of zero or less gives a plain rectangle.
 */
namespace MineTro.Utils.Drawing.Drawing2D {
	using System.Drawing;
	using System.Drawing.Drawing2D;

	public static class GraphicsPathHelper {
		public static GraphicsPath GetRoundedRectanglePath(RectangleF rect, float radius)
		{
			return GetRoundedRectanglePath(rect,radius,false,false,false,false);
		}
		public static GraphicsPath GetRoundedRectanglePath(RectangleF rect, float radius, bool excludeTopLeft, bool excludeTopRight, bool excludeBottomRight, bool excludeBottomLeft)
		{
			GraphicsPath path=new GraphicsPath();
			float diametr=radius*2;
			// A zero or negative radius skips the corner logic and returns the rectangle
			// unchanged.
			if(diametr<=0){
				path.StartFigure();
				path.AddRectangle(rect);
				path.CloseAllFigures();
				return path;
			}
			// Clamping keeps arcs on opposite sides from overlapping: a 100x40 rectangle with
			// radius 30 gives diameter 60, which is cut to 40, so the left and right ends become
			// semicircles.
			if( rect.Height<=rect.Width ){
				if( diametr>rect.Height )
					diametr=rect.Height;
			}else{
				if( diametr>rect.Width )
					diametr=rect.Width;
			}
			path.StartFigure();
			// With y pointing down, the start angles 270, 0, 90 and 180 each sweep 90 degrees
			// clockwise. Each arc therefore starts on the edge where the previous corner's segment
			// ended.
			if( !excludeTopRight )
				path.AddArc( rect.Right - diametr, rect.Y, diametr, diametr, 270, 90 );
			else
				path.AddLine( rect.Right , rect.Y, rect.Right , rect.Y );
			if( !excludeBottomRight )
				path.AddArc( rect.Right - diametr, rect.Bottom - diametr, diametr, diametr, 0, 90 );
			else
				path.AddLine( rect.Right , rect.Bottom, rect.Right , rect.Bottom );
			if( !excludeBottomLeft )
				path.AddArc( rect.X, rect.Bottom - diametr, diametr, diametr, 90, 90 );
			else
				path.AddLine( rect.X , rect.Bottom, rect.X , rect.Bottom );
			if( !excludeTopLeft )
				path.AddArc( rect.X, rect.Y, diametr, diametr, 180, 90 );
			else
				path.AddLine( rect.X , rect.Y, rect.X , rect.Y );
			path.CloseAllFigures();
			return path;
		}

		public static Region GetRoundedRegion(SizeF size, float radius)
		{
			return GetRoundedRegion(size,radius,false,false,false,false);
		}
		/// <summary>
		/// Works in local coordinates starting at the origin, as needed for a control's Region.
		/// Each arc's bounding box is one unit smaller than the diameter, so the arcs end one unit
		/// inside the right and bottom edges.
		/// </summary>
		public static Region GetRoundedRegion(SizeF size, float radius, bool excludeTopLeft, bool excludeTopRight, bool excludeBottomRight, bool excludeBottomLeft)
		{
			float diametr=radius*2;
			GraphicsPath path=new GraphicsPath();
			// Four zero-length lines at the corners make the closed figure trace the full size
			// rectangle.
			if(diametr<=0){
				path.StartFigure();
				path.AddLine(size.Width ,0 , size.Width ,0);
				path.AddLine(size.Width ,size.Height , size.Width ,size.Height);
				path.AddLine(0 ,size.Height , 0 ,size.Height);
				path.AddLine(0 ,0 , 0 ,0);
				path.CloseAllFigures();
				return new Region(path);
			}
			if( size.Height<size.Width ){
				if( diametr>size.Height )
					diametr=size.Height;
			}else{
				if( diametr>size.Width )
					diametr=size.Width;
			}
			path.StartFigure();
			if( !excludeTopRight )
				path.AddArc( size.Width - diametr, 0 , diametr-1, diametr-1, 270, 90 );
			else
				path.AddLine( size.Width ,0, size.Width , 0 );
			
			if( !excludeBottomRight ){
				// Explicit straight edges are added here and before the bottom-left arc, offset by
				// radius from the corners. The other two edges come only from the automatic joins.
				path.AddLine(size.Width,radius,size.Width,size.Height-radius);
				path.AddArc( size.Width - diametr, size.Height - diametr, diametr-1, diametr-1, 0, 90 );
			}else
				path.AddLine( size.Width ,size.Height, size.Width , size.Height );
			
			if( !excludeBottomLeft ){
				path.AddLine(size.Width-radius,size.Height,radius,size.Height);
				path.AddArc( 0, size.Height - diametr, diametr-1, diametr-1, 90, 90 );
			}else
				path.AddLine( 0 ,size.Height, 0 , size.Height );
			
			if( !excludeTopLeft )
				path.AddArc( 0, 0, diametr-1, diametr-1, 180, 90 );
			else
				path.AddLine( 0,0,0,0  );
			path.CloseAllFigures();
			return new Region(path);
		}
	}
}
