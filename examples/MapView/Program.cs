using System;
using System.Drawing;
using System.Windows.Forms;
using EvreRen;
using MineTro.Data;
using MineTro.GUI;

namespace MapView
{
    /// <summary>
    /// Shows the first map of the document named on the command line (opened through the EvreRen
    /// import plug-in, as the application opens files), or of a new default document, in a
    /// NovaView: click to select, type or F2 to edit a branch's text, Insert/Tab for a child,
    /// Enter for a sibling, Delete, Ctrl+C/X/V, Ctrl+Z/Y, Ctrl+wheel to zoom. With a second
    /// argument, the window is drawn into that PNG file once shown, and the program ends.
    /// </summary>
    static class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            NMMapsDoc doc;
            if (args.Length > 0 && args[0] != "-")
            {
                IImport import = new ImportEvreRen();
                if (!import.CanImportDocument(args[0]))
                {
                    Console.Error.WriteLine("{0} is not a document EvreRen can open", args[0]);
                    return 1;
                }
                doc = import.ImportDocument(args[0]);
            }
            else
            {
                doc = NMMapsDoc.CreateDefaultDocument();
            }
            Application.EnableVisualStyles();
            using (Form form = new Form())
            {
                form.Text = "MapView - " + doc.Maps[0].UserName;
                form.ClientSize = new Size(900, 600);
                NovaView view = new NovaView { Dock = DockStyle.Fill, Map = doc.Maps[0] };
                form.Controls.Add(view);
                form.Shown += delegate
                {
                    view.Center(MapCentre(doc.Maps[0]));
                    view.MapUI.GraphicsSelection.SelectExclusive(doc.Maps[0].Root.MainGraphic);
                    view.Focus();
                    if (args.Length > 1)
                    {
                        Application.DoEvents();
                        using (Bitmap shot = new Bitmap(view.Width, view.Height))
                        {
                            view.DrawToBitmap(shot, new Rectangle(Point.Empty, shot.Size));
                            shot.Save(args[1]);
                        }
                        Console.WriteLine("saved {0}", args[1]);
                        form.Close();
                    }
                };
                Application.Run(form);
            }
            return 0;
        }

        static PointF MapCentre(NMMap map)
        {
            RectangleF r = MapDrawing.DrawingBounds(map);
            return new PointF(r.X + r.Width / 2, r.Y + r.Height / 2);
        }
    }
}
