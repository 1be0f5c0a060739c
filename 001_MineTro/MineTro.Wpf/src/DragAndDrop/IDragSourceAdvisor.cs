using System;
using System.Windows;

namespace MineTro.Wpf.DragAndDrop
{
    /// <summary>
    /// Decides for a drag source (DragDropManager.DragSourceAdvisor) what may be dragged and what
    /// travels with it.
    /// </summary>
    public interface IDragSourceAdvisor
    {
        /// <summary>The effects the source allows.</summary>
        DragDropEffects SupportedEffects { get; }

        /// <summary>Whether a drag may start on the element.</summary>
        bool IsDraggable(UIElement dragElt);

        /// <summary>The data of a drag started on the element at the given point.</summary>
        DataObject GetDataObject(UIElement draggedElt, Point loc);

        /// <summary>Called when the drag has ended with the effect the target chose.</summary>
        void FinishDrag(UIElement draggedElt, DragDropEffects finalEffects);
    }
}
