using System.Resources;

namespace PowerGui.Tree
{
	public class TreeHandle
	{
        public virtual void Draw(System.Drawing.Graphics g, System.Drawing.PointF p, bool opened, bool over)
        {
            g.DrawLine(System.Drawing.Pens.DimGray, p.X + 3, p.Y + 5, p.X + 3, p.Y + 11);
            g.DrawLine(System.Drawing.Pens.DimGray, p.X + 11, p.Y + 5, p.X + 11, p.Y + 11);
            g.DrawLine(System.Drawing.Pens.DimGray, p.X + 4, p.Y + 4, p.X + 10, p.Y + 4);
            g.DrawLine(System.Drawing.Pens.DimGray, p.X + 4, p.Y + 12, p.X + 10, p.Y + 12);
            var r = new System.Drawing.RectangleF(p.X + 4, p.Y + 5, 7, 7);
            var c2 = over ? System.Drawing.Color.Orange : System.Drawing.Color.LightGray;
            var c1 = System.Drawing.Color.FromArgb(0, c2);
            using (var b = new System.Drawing.Drawing2D.LinearGradientBrush(r, c1, c2, System.Drawing.Drawing2D.LinearGradientMode.ForwardDiagonal))
            {
                var gp = new System.Drawing.Drawing2D.GraphicsPath();
                gp.AddLine(p.X + 3, p.Y + 12, p.X + 11, p.Y + 4);
                gp.AddLine(p.X + 11, p.Y + 4, p.X + 11, p.Y + 12);
                g.FillPath(b, gp);
            }
            g.DrawLine(System.Drawing.Pens.Black, p.X + 5, p.Y + 8, p.X + 9, p.Y + 8);
            if (!opened)
                g.DrawLine(System.Drawing.Pens.Black, p.X + 7, p.Y + 6, p.X + 7, p.Y + 10);
        }

	}
}
