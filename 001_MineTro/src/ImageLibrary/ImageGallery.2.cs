using System.Drawing;
using System.Windows.Forms;
using MineTro.Resources;
using MineTro.GUI;
using MineTro.Utils;
using PowerGui.Controls;
using PowerGui.Tree;
using System;

namespace MineTro.ImageLibrary
{
  public class ImageGalleryCell : DefaultTreeCell<TextBox>
  {
    /// <summary>
    /// Width is the text plus a 16 pixel icon and 2 pixel gap; height is at least 16. Text
    /// measuring 40 by 13 gives 58 by 16.
    /// </summary>
    public override Size Measure(TreeNode node)
    {
      Size s = new Size(16, 16);
      s.Width += 2;

      Size s2;
      using (PowerGui.Utils.ScreenGraphics sg = new PowerGui.Utils.ScreenGraphics())
        s2 = Size.Ceiling(sg.Graphics.MeasureString(Convert.ToString(node.Value), Font));

      if (s.Height > s2.Height)
        s2.Height = s.Height;

      s2.Width += s.Width;

      return s2;
    }

    /// <summary>
    /// Clicking toggles expansion; returning false means no editor is ever opened.
    /// </summary>
    public override bool StartEditing(TreeCellEventArgs e)
    {
      e.Node.Expanded = !e.Node.Expanded;
      return false;
    }
  }

  public class ImageGalleryTree : TreeView
  {
    public string DragType = NMDataTypes.NamedImageData;

    public ImageGalleryTree()
    {
      DragBehavior = DragBehavior.Drag;
      Selection.SelectionMode = TreeSelectionMode.Single;
      Cells.DefaultValue = new ImageGalleryCell();
    }

    /// <summary>
    /// Only a selected leaf tagged with a LibImage can be dragged. The data carries the LibImage
    /// itself, a named image under DragType, and a plain bitmap.
    /// </summary>
    public override object DragValue()
    {
      TreeNode node = Selection.SelectedNode;
      if (null != node && node.IsLeaf)
      {
        LibImage LibImg = node.Tag as LibImage;
        if (LibImg != null)
        {
          DataObject data = new DataObject();
          data.SetData(LibImg);

          NamedImageData img = LibImg.ToNamedImage();

          data.SetData(this.DragType, img);
          data.SetData(DataFormats.Bitmap, LibImg.Image);
          return data;
        }
      }
      return null;
    }

    public override DragDropEffects StartDraging(DragDropEffects effect, object value)
    {
      // Uses the image as the drag preview when one is present; otherwise the base drag proceeds
      // without it.
      if (value is IDataObject && ((IDataObject)value).GetDataPresent(typeof(LibImage)))
      {
        LibImage Image = (LibImage)((IDataObject)value).GetData(typeof(LibImage));
        if (Image.Image != null)
        {
          DragingForm.Image = Image.Image;
          DragingForm.MouseOffset = new Size(8, 8);
        }
      }

      return base.StartDraging(effect, value);
    }

    public override DragDropEffects DragAllowedEffects()
    {
      return DragDropEffects.Copy | DragDropEffects.Move | DragDropEffects.Link | DragDropEffects.Scroll;
    }
  }
}
