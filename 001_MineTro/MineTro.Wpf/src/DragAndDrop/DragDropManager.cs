/*
 * Static fields hold the state of one gesture at a time: a pending drag (source, element and start
 * points) armed on a left press and cleared on release or once the drag threshold is passed, and a
 * single feedback adorner shared by every drop target. The attached-property change callbacks wire
 * and unwire the handlers, and the handlers use preview (tunneling) events so they also see
 * presses and drags that begin on child controls. DragDrop.DoDragDrop blocks until the drag ends,
 * so the target handlers run while the source's mouse-move handler is still waiting.
 */
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace MineTro.Wpf.DragAndDrop
{
    /// <summary>
    /// Hooks drag sources and drop targets to their advisors through attached properties.
    /// On a source (DragSourceAdvisor), a left-button drag that starts on a draggable element
    /// (the innermost element under the mouse with DragData set, else the source itself) runs a
    /// drag with the advisor's data and effects and reports the outcome to FinishDrag. On a
    /// target (DropTargetAdvisor), dragging over it offers the effects the advisor allows (Copy
    /// with Ctrl held, else Move when allowed), shows the advisor's feedback at its drop location,
    /// and a drop hands the point and the chosen effect to OnDropCompleted.
    /// </summary>
    public static class DragDropManager
    {
        #region attached properties

        public static readonly DependencyProperty DragSourceAdvisorProperty =
            DependencyProperty.RegisterAttached("DragSourceAdvisor", typeof(IDragSourceAdvisor), typeof(DragDropManager),
                new FrameworkPropertyMetadata(null, OnDragSourceAdvisorChanged));

        public static IDragSourceAdvisor GetDragSourceAdvisor(DependencyObject obj)
        {
            return (IDragSourceAdvisor)obj.GetValue(DragSourceAdvisorProperty);
        }

        public static void SetDragSourceAdvisor(DependencyObject obj, IDragSourceAdvisor value)
        {
            obj.SetValue(DragSourceAdvisorProperty, value);
        }

        public static readonly DependencyProperty DropTargetAdvisorProperty =
            DependencyProperty.RegisterAttached("DropTargetAdvisor", typeof(IDropTargetAdvisor), typeof(DragDropManager),
                new FrameworkPropertyMetadata(null, OnDropTargetAdvisorChanged));

        public static IDropTargetAdvisor GetDropTargetAdvisor(DependencyObject obj)
        {
            return (IDropTargetAdvisor)obj.GetValue(DropTargetAdvisorProperty);
        }

        public static void SetDropTargetAdvisor(DependencyObject obj, IDropTargetAdvisor value)
        {
            obj.SetValue(DropTargetAdvisorProperty, value);
        }

        /// <summary>
        /// What an element inside a drag source stands for (a tab's map); set on an element, it
        /// also marks that element as the one dragged.
        /// </summary>
        public static readonly DependencyProperty DragDataProperty =
            DependencyProperty.RegisterAttached("DragData", typeof(object), typeof(DragDropManager),
                new FrameworkPropertyMetadata(null));

        public static object GetDragData(UIElement element)
        {
            return element.GetValue(DragDataProperty);
        }

        public static void SetDragData(UIElement element, object value)
        {
            element.SetValue(DragDataProperty, value);
        }

        #endregion

        #region drag source

        static UIElement dragSource;
        static UIElement draggedElt;
        static Point startPoint;
        static Point startPointInDragged;

        static void OnDragSourceAdvisorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UIElement source = d as UIElement;
            if (source == null)
                return;
            // Removing before adding keeps handlers from piling up when one advisor replaces
            // another; setting null leaves them removed.
            source.PreviewMouseLeftButtonDown -= source_PreviewMouseLeftButtonDown;
            source.PreviewMouseMove -= source_PreviewMouseMove;
            source.PreviewMouseLeftButtonUp -= source_PreviewMouseLeftButtonUp;
            if (e.NewValue != null)
            {
                source.PreviewMouseLeftButtonDown += source_PreviewMouseLeftButtonDown;
                source.PreviewMouseMove += source_PreviewMouseMove;
                source.PreviewMouseLeftButtonUp += source_PreviewMouseLeftButtonUp;
            }
        }

        static void source_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            UIElement source = (UIElement)sender;
            IDragSourceAdvisor advisor = GetDragSourceAdvisor(source);
            UIElement elt = FindDragged(source, e.OriginalSource as DependencyObject);
            // Clearing first means a press on an element the advisor refuses cancels any drag
            // still armed. With nested sources, the outer handler tunnels first and the inner one
            // runs last, so the inner source wins, and if it refuses, no drag starts at all.
            dragSource = null;
            // The press is not handled, so the element still selects or focuses as usual.
            if (advisor != null && advisor.IsDraggable(elt))
            {
                dragSource = source;
                draggedElt = elt;
                // startPoint, in source coordinates, is used for the drag threshold;
                // startPointInDragged is handed to GetDataObject.
                startPoint = e.GetPosition(source);
                startPointInDragged = e.GetPosition(elt);
            }
        }

        static void source_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // The sender check makes only the source that armed the drag start it.
            if (dragSource == null || sender != dragSource || e.LeftButton != MouseButtonState.Pressed)
                return;
            Vector moved = e.GetPosition(dragSource) - startPoint;
            // A drag starts when the move reaches the system distance on either axis: were both
            // distances 4, a move of (3, 2) waits, while (5, 0) starts the drag.
            if (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance
                && Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance)
                return;

            IDragSourceAdvisor advisor = GetDragSourceAdvisor(dragSource);
            UIElement elt = draggedElt;
            // Disarming before DoDragDrop keeps later mouse moves from starting a second drag.
            dragSource = null;
            draggedElt = null;
            if (advisor == null)
                return;
            DataObject data = advisor.GetDataObject(elt, startPointInDragged);
            // DoDragDrop returns the effect the drop target finally set, which is what FinishDrag
            // receives.
            DragDropEffects effects = DragDrop.DoDragDrop(elt, data, advisor.SupportedEffects);
            advisor.FinishDrag(elt, effects);
            e.Handled = true;
        }

        static void source_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // A release before the threshold is a plain click, so the armed drag is dropped.
            dragSource = null;
            draggedElt = null;
        }

        /// <summary>
        /// The innermost element from the one under the mouse up to the source that has DragData
        /// set; the source when none has.
        /// </summary>
        static UIElement FindDragged(UIElement source, DependencyObject hit)
        {
            // The walk stops at the source, so elements outside it are never chosen. A null hit
            // returns the source.
            for (DependencyObject d = hit; d != null && d != source; d = Parent(d))
            {
                UIElement u = d as UIElement;
                // Only a locally set value counts, even a local null; a styled or default DragData
                // does not mark an element.
                if (u != null && u.ReadLocalValue(DragDataProperty) != DependencyProperty.UnsetValue)
                    return u;
            }
            return source;
        }

        static DependencyObject Parent(DependencyObject d)
        {
            // Content elements such as text runs are not visuals and have only a logical parent. A
            // visual with no visual parent falls back to its logical one.
            if (d is Visual || d is System.Windows.Media.Media3D.Visual3D)
                return VisualTreeHelper.GetParent(d) ?? LogicalTreeHelper.GetParent(d);
            return LogicalTreeHelper.GetParent(d);
        }

        #endregion

        #region drop target

        /// <summary>
        /// The single adorner shown, whichever target it is on; a new one replaces it.
        /// </summary>
        static FeedbackAdorner feedback;

        static void OnDropTargetAdvisorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UIElement target = d as UIElement;
            if (target == null)
                return;
            // DragEnter shares the DragOver handler, so the effect and feedback are set from the
            // first moment over the target.
            target.PreviewDragEnter -= target_PreviewDragOver;
            target.PreviewDragOver -= target_PreviewDragOver;
            target.PreviewDragLeave -= target_PreviewDragLeave;
            target.PreviewDrop -= target_PreviewDrop;
            if (e.NewValue != null)
            {
                target.AllowDrop = true;
                target.PreviewDragEnter += target_PreviewDragOver;
                target.PreviewDragOver += target_PreviewDragOver;
                target.PreviewDragLeave += target_PreviewDragLeave;
                target.PreviewDrop += target_PreviewDrop;
            }
        }

        /// <summary>One effect out of those allowed: Copy with Ctrl held, else Move, else Copy, else the rest.</summary>
        static DragDropEffects ChooseEffect(DragDropEffects allowed, DragDropKeyStates keys)
        {
            // Examples: with Move and Copy allowed, Ctrl held gives Copy and no Ctrl gives Move;
            // with only Link allowed, Link is chosen; with nothing allowed, None.
            if ((keys & DragDropKeyStates.ControlKey) != 0 && (allowed & DragDropEffects.Copy) != 0)
                return DragDropEffects.Copy;
            if ((allowed & DragDropEffects.Move) != 0)
                return DragDropEffects.Move;
            if ((allowed & DragDropEffects.Copy) != 0)
                return DragDropEffects.Copy;
            return allowed & DragDropEffects.Link;
        }

        static DragDropEffects Effect(UIElement target, IDropTargetAdvisor advisor, DragEventArgs e)
        {
            // Intersecting with e.AllowedEffects means no effect is offered that the drag source
            // does not support.
            DragDropEffects allowed = advisor.GetAllowedEffects(target, e.GetPosition(target), e.Data) & e.AllowedEffects;
            return ChooseEffect(allowed, e.KeyStates);
        }

        static void target_PreviewDragOver(object sender, DragEventArgs e)
        {
            UIElement target = (UIElement)sender;
            IDropTargetAdvisor advisor = GetDropTargetAdvisor(target);
            if (advisor == null)
                return;
            e.Effects = Effect(target, advisor, e);
            if (e.Effects == DragDropEffects.None)
            {
                RemoveFeedback();
            }
            else
            {
                // A new adorner is built only when the drag reaches a different target; over the
                // same target it is just moved.
                if (feedback == null || feedback.AdornedElement != target)
                {
                    RemoveFeedback();
                    UIElement visual = advisor.GetVisualFeedback(e.Data);
                    AdornerLayer layer = AdornerLayer.GetAdornerLayer(target);
                    // Without a feedback visual or an adorner layer, no feedback is shown, but the
                    // effect is still offered.
                    if (visual != null && layer != null)
                    {
                        feedback = new FeedbackAdorner(target, visual);
                        layer.Add(feedback);
                    }
                }
                if (feedback != null)
                    feedback.Location = advisor.GetDropLocation(target, e.GetPosition(target), e.Data);
            }
            // Marking the preview event handled keeps the bubbling DragOver from reaching ordinary
            // handlers inside the target, which could otherwise change the effect.
            e.Handled = true;
        }

        static void target_PreviewDragLeave(object sender, DragEventArgs e)
        {
            UIElement target = (UIElement)sender;
            // Leaving a child for another part of the target is no leave.
            Point p = e.GetPosition(target);
            // RenderSize gives the target's own bounds in its coordinates: a point at (-1, 10)
            // lies outside and removes the feedback, one at (5, 10) stays.
            if (new Rect(target.RenderSize).Contains(p))
                return;
            RemoveFeedback();
            e.Handled = true;
        }

        static void target_PreviewDrop(object sender, DragEventArgs e)
        {
            UIElement target = (UIElement)sender;
            IDropTargetAdvisor advisor = GetDropTargetAdvisor(target);
            // Feedback goes before the advisor check, so it is removed even when no advisor
            // remains.
            RemoveFeedback();
            if (advisor == null)
                return;
            DragDropEffects effect = Effect(target, advisor, e);
            if (effect != DragDropEffects.None)
                advisor.OnDropCompleted(target, e.GetPosition(target), e.Data, effect);
            // The effect set here becomes the value DoDragDrop returns to the source, None when
            // the drop is refused.
            e.Effects = effect;
            e.Handled = true;
        }

        static void RemoveFeedback()
        {
            if (feedback == null)
                return;
            // The layer is found again from the adorned element, since the adorner keeps no
            // reference to the layer it was added to.
            AdornerLayer layer = AdornerLayer.GetAdornerLayer(feedback.AdornedElement);
            if (layer != null)
                layer.Remove(feedback);
            feedback = null;
        }

        /// <summary>Draws the advisor's feedback element at the drop location over the target.</summary>
        sealed class FeedbackAdorner : Adorner
        {
            readonly UIElement child;
            Point location;

            public FeedbackAdorner(UIElement target, UIElement child)
                : base(target)
            {
                this.child = child;
                // Adding the child to the visual tree requires VisualChildrenCount and
                // GetVisualChild to report it, as they do below.
                AddVisualChild(child);
                // A hit-test-invisible adorner cannot catch the drag events or the drop meant for
                // the target beneath it.
                IsHitTestVisible = false;
            }

            public Point Location
            {
                set
                {
                    location = value;
                    // Moving the location leaves the child's size unchanged, so only a new arrange
                    // is needed.
                    InvalidateArrange();
                }
            }

            protected override int VisualChildrenCount
            {
                get { return 1; }
            }

            protected override Visual GetVisualChild(int index)
            {
                return child;
            }

            protected override Size MeasureOverride(Size constraint)
            {
                // An unbounded measure lets the child take its natural size, which ArrangeOverride
                // then uses.
                child.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                return base.MeasureOverride(constraint);
            }

            protected override Size ArrangeOverride(Size finalSize)
            {
                // The child is placed at the drop location, in the target's coordinates, at its
                // natural size.
                child.Arrange(new Rect(location, child.DesiredSize));
                return finalSize;
            }
        }

        #endregion
    }
}
