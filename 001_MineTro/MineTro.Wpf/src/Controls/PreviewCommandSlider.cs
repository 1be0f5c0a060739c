using System;
using System.Windows.Controls.Primitives;
using MineTro.Utils;

namespace MineTro.Wpf.Controls
{
    /// <summary>
    /// A command slider that executes its command on every move of a thumb drag, so the change is
    /// seen while dragging. The whole drag is one undo step: at its start the slider asks the
    /// command for its undo source (CommandTool.SetUndoSource) and opens an undo group there,
    /// closed when the drag ends.
    /// </summary>
    public class PreviewCommandSlider : CommandSlider
    {
        IUndoSource undoSource;
        UndoManagerGroup dragGroup;

        internal override bool ExecutesWhileDragging
        {
            get { return true; }
        }

        protected override void OnThumbDragStarted(DragStartedEventArgs e)
        {
            CommandCanExecuteParameter p = new CommandCanExecuteParameter(Value);
            if (CommandTool.CanExecute(this, p))
            {
                undoSource = p.UndoSource as IUndoSource;
                dragGroup = UndoManager.BeginGroup(undoSource);
            }
            base.OnThumbDragStarted(e);
        }

        protected override void OnThumbDragCompleted(DragCompletedEventArgs e)
        {
            try
            {
                base.OnThumbDragCompleted(e);
            }
            finally
            {
                UndoManager.EndGroup(undoSource, dragGroup);
                undoSource = null;
                dragGroup = null;
            }
        }
    }
}
