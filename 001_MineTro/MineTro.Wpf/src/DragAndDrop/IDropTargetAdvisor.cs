using System;
using System.Windows;

namespace MineTro.Wpf.DragAndDrop
{
    /// <summary>
    /// Decides for a drop target (DragDropManager.DropTargetAdvisor) what it accepts, where a
    /// drop would land and what a drop does. Points are relative to the target element.
    /// </summary>
    public interface IDropTargetAdvisor
    {
        /// <summary>The effects a drop of the data at the point may have; None refuses it.</summary>
        DragDropEffects GetAllowedEffects(UIElement target, Point p, IDataObject data);

        /// <summary>Where the marker of the place the data would land is drawn.</summary>
        Point GetDropLocation(UIElement target, Point suggestedPoint, IDataObject data);

        /// <summary>Does the drop at the point with the chosen effect.</summary>
        void OnDropCompleted(UIElement target, Point dropPoint, IDataObject data, DragDropEffects effect);

        /// <summary>What is drawn at the marker while dragging over the target; null draws nothing.</summary>
        UIElement GetVisualFeedback(IDataObject data);
    }
}
