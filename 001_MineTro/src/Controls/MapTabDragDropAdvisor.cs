/*
 * Drives drag and drop of map tabs. As a source, it wraps the NMMap attached to a dragged element
 * in a DataObject under a custom format. As a target, it accepts that format only when DocViewer
 * is set and works out an insertion index by comparing the pointer with each tab's horizontal
 * midpoint. On drop it copies, reorders or moves the map between documents. Map index i is looked
 * up as tab container i of TabControl, so both TabControl and DocViewer must be set before drops
 * are handled.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using MineTro.Data;
using MineTro.Wpf.DragAndDrop;

namespace MineTro.Controls
{
	public class MapTabDragDropAdvisor : IDragSourceAdvisor, IDropTargetAdvisor
	{
        #region Constructor
		public MapTabDragDropAdvisor()
		{
		}
		#endregion

		#region Properties
		public TabControl TabControl { get; internal set; }

        public MapsDocViewer DocViewer { get; internal set; }
		#endregion

		#region Public

		#endregion

		#region Protected

		#endregion

		#region Private
		/// <summary>
		/// Registered by name once and shared by all instances; GetDataObject stores the map under
		/// this name and each target method reads it back with it.
		/// </summary>
		static System.Windows.DataFormat MemoryMapFormat = System.Windows.DataFormats.GetDataFormat("MemoryNMMap");
		#endregion

		#region IDragSourceAdvisor

		public DragDropEffects SupportedEffects
		{
            get { return DragDropEffects.All; }
		}

		public DataObject GetDataObject(UIElement draggedElt, Point loc)
		{
			NMMap map = DragDropManager.GetDragData(draggedElt) as NMMap;
			DataObject obj = new DataObject(MemoryMapFormat.Name, map);
			return obj;
		}

		public void FinishDrag(UIElement draggedElt, DragDropEffects finalEffects)
		{
		}

		/// <summary>
		/// Only elements whose attached drag data is an NMMap count as draggable.
		/// </summary>
		public bool IsDraggable(UIElement dragElt)
		{
			NMMap map = DragDropManager.GetDragData(dragElt) as NMMap;
			return (map != null);
		}

		#endregion

		#region IDropTargetAdvisor

		/// <summary>
		/// A drop is refused when no viewer is set or when the data carries no map under the custom
		/// format; otherwise both copy and move are offered.
		/// </summary>
		public DragDropEffects GetAllowedEffects(UIElement target, Point p, IDataObject data)
		{
            if (DocViewer == null)
                return DragDropEffects.None;

			NMMap map = data.GetData(MemoryMapFormat.Name) as NMMap;
			if (map == null)
				return System.Windows.DragDropEffects.None;

			return DragDropEffects.Copy | DragDropEffects.Move;
		}

		/// <summary>
		/// Returns where the insertion marker goes, in the target's coordinates. That is the left
		/// edge of the tab at dropIndex, the right edge of the last tab when dropping past the end,
		/// or the TabControl origin when the index is 0 and there are no tabs.
		/// </summary>
		public System.Windows.Point GetDropLocation(UIElement target, Point suggestedPoint, IDataObject data)
		{
		    NMMap map = data.GetData(MemoryMapFormat.Name) as NMMap;
            int dropIndex = this.GetDropIndex(target, suggestedPoint);

		    if (DocViewer.Document == null || dropIndex == DocViewer.Document.Maps.Count)
			{
				// A missing document makes GetDropIndex return 0, so that case always reaches the
				// origin branch.
				if (dropIndex == 0)
					return TabControl.TranslatePoint(new Point(), target);

				// The dropped item belongs after the last item.
				TabItem lastItem = (TabItem)TabControl.ItemContainerGenerator.ContainerFromIndex(DocViewer.Document.Maps.Count - 1);
				Rect lastRect = this.GetRect(lastItem, target);
				return new Point(lastRect.Right, lastRect.Y);
			}

			// The dropped item belongs before the item at dropIndex.
			TabItem dropAfterItem = (TabItem)TabControl.ItemContainerGenerator.ContainerFromIndex(dropIndex);
			return this.GetRect(dropAfterItem, target).Location;
		}

        /// <summary>
        /// A tab whose container is not available gets a zero-size rectangle at -1000,-1000, so
        /// GetDropIndex treats it as lying left of any ordinary pointer position.
        /// </summary>
        private Rect GetRect(TabItem item, UIElement target)
        {
            if (item == null)
                return new Rect(-1000, -1000, 0, 0);
            return new Rect(item.TranslatePoint(new Point(), target), item.RenderSize);
        }

        /// <summary>
        /// Example: with tabs spanning 0–100 and 100–200, X=120 is past the first midpoint (50) but
        /// before the second (150), so the index is 1. X=180 passes both midpoints and gives 2, the
        /// count, meaning append.
        /// </summary>
        private int GetDropIndex(UIElement target, Point p)
		{
		    if (DocViewer.Document == null)
                return 0;

		    for (int i = 0; i < DocViewer.Document.Maps.Count; i++)
		    {
		        TabItem item = (TabItem) TabControl.ItemContainerGenerator.ContainerFromIndex(i);
		        Rect itemRect = this.GetRect(item, target);
		        if (p.X < itemRect.X + itemRect.Width/2)
                    return i;
		    }

		    return DocViewer.Document.Maps.Count;
		}

		public void OnDropCompleted(UIElement ui, System.Windows.Point dropPoint, IDataObject obj, System.Windows.DragDropEffects effect)
		{
			NMMap map = obj.GetData(MemoryMapFormat.Name) as NMMap;
		    if (map == null)
		        return;
            // The map's position in its own document; this value is used only in the same-document
            // branch, which requires a document.
            int mapIndex = map.Document == null ? 0 : map.Document.Maps.IndexOf(map);

            int dropIndex = this.GetDropIndex(ui, dropPoint);

		    // Copying goes through an XML round trip, so the source map stays in its document
		    // unchanged. A map without a document, or a drop on an empty viewer, is always copied.
		    if (effect == DragDropEffects.Copy || map.Document == null || DocViewer.Document == null)
		    {
		        NMMap copy = NMMap.FromXmlCopy(map.XmlCopy());
		        if (DocViewer.Document == null)
                {
                    // A document created by a drop starts unmodified and with an empty undo
                    // history.
                    NMMapsDoc doc = new NMMapsDoc();
                    doc.Maps.Add(copy);
                    doc.IsDirty = false;
                    doc.UndoManager.Clear();
                    DocViewer.Document = doc;
                    return;
                }
                DocViewer.Document.Maps.Insert(dropIndex, copy);
                return;
		    }

		    if (map.Document == DocViewer.Document)
		    {
		        // dropIndex was counted with the dragged map still in place. Example: dragging the
		        // first of three maps past the last gives 3, and this becomes 2 once the map's old
		        // slot is discounted.
		        if (dropIndex > mapIndex)
		            dropIndex--;

		        // Reordering within the same document
		        DocViewer.Document.Maps.MoveElement(mapIndex, dropIndex);
                return;
		    }
            
		    // The map comes from a completely different doc:
            DocViewer.Document.Maps.Insert(dropIndex, NMMap.FromXmlCopy(map.XmlCopy()));
            map.Document.Maps.Remove(map);
		}

		/// <summary>
		/// The feedback is a small bordered label with the map's UserName; a map without a document
		/// shows none.
		/// </summary>
		public System.Windows.UIElement GetVisualFeedback(IDataObject obj)
		{
			NMMap map = obj.GetData(MemoryMapFormat.Name) as NMMap;
			if (map == null)
				return null; 
			
			if (map.Document == null)
				return null;

			return new Border
			{
				CornerRadius = new CornerRadius(3),
				BorderThickness = new Thickness(2),
				Padding = new Thickness(2),
				BorderBrush = Brushes.Black,
				Background = Brushes.White,
				Opacity = .9,
				Child = new TextBlock { Text = map.UserName }
			};
		}
		#endregion
	}
}
