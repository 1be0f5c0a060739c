using System;

namespace MineTro.Wpf
{
    /// <summary>
    /// Carries a command source's parameter into a CanExecute query and the handler's answers back
    /// out: the handler reads the wrapped parameter with CommandTool.GetParameter and reports the
    /// current value, checked state, range and undo source with CommandTool's setters. A handler
    /// that reports nothing leaves every answer null.
    /// </summary>
    public class CommandCanExecuteParameter
    {
        public CommandCanExecuteParameter(object parameter)
        {
            Parameter = parameter;
        }

        /// <summary>
        /// The command source's own parameter.
        /// </summary>
        public object Parameter { get; private set; }

        /// <summary>
        /// The current value the handler reports (CommandTool.SetValue).
        /// </summary>
        public object ReturnValue { get; set; }

        /// <summary>
        /// The object whose undo manager records what the command changes (CommandTool.SetUndoSource).
        /// </summary>
        public object UndoSource { get; set; }

        /// <summary>
        /// Whether the source should show as checked (CommandTool.SetIsChecked).
        /// </summary>
        public bool? IsChecked { get; set; }

        /// <summary>
        /// The range the value may take (CommandTool.SetMinMax).
        /// </summary>
        public double? Minimum { get; set; }
        public double? Maximum { get; set; }
    }
}
