using System;
using System.Windows;
using System.Windows.Input;

namespace MineTro.Wpf
{
    /// <summary>
    /// Executes and queries commands for command sources, and is the back channel through which a
    /// command's handlers tell the source their state. A source asks CanExecute with a
    /// CommandCanExecuteParameter wrapping its parameter; the CanExecute handler reads the plain
    /// parameter with GetParameter and answers with SetValue, SetIsChecked, SetMinMax and
    /// SetUndoSource. Asked with a plain parameter, the setters do nothing.
    /// </summary>
    public static class CommandTool
    {
        /// <summary>
        /// The parameter the command was executed with.
        /// </summary>
        public static object GetParameter(ExecutedRoutedEventArgs e)
        {
            return Unwrap(e.Parameter);
        }

        /// <summary>
        /// The parameter the source asks with, taken out of its CommandCanExecuteParameter.
        /// </summary>
        public static object GetParameter(CanExecuteRoutedEventArgs e)
        {
            return Unwrap(e.Parameter);
        }

        static object Unwrap(object parameter)
        {
            CommandCanExecuteParameter p = parameter as CommandCanExecuteParameter;
            return p != null ? p.Parameter : parameter;
        }

        public static void SetValue(CanExecuteRoutedEventArgs e, object value)
        {
            CommandCanExecuteParameter p = e.Parameter as CommandCanExecuteParameter;
            if (p != null)
                p.ReturnValue = value;
        }

        public static void SetIsChecked(CanExecuteRoutedEventArgs e, bool isChecked)
        {
            CommandCanExecuteParameter p = e.Parameter as CommandCanExecuteParameter;
            if (p != null)
                p.IsChecked = isChecked;
        }

        public static void SetMinMax(CanExecuteRoutedEventArgs e, double minimum, double maximum)
        {
            CommandCanExecuteParameter p = e.Parameter as CommandCanExecuteParameter;
            if (p != null)
            {
                p.Minimum = minimum;
                p.Maximum = maximum;
            }
        }

        public static void SetUndoSource(CanExecuteRoutedEventArgs e, object undoSource)
        {
            CommandCanExecuteParameter p = e.Parameter as CommandCanExecuteParameter;
            if (p != null)
                p.UndoSource = undoSource;
        }

        /// <summary>
        /// Executes the command without parameter on the focused element.
        /// </summary>
        public static void Execute(ICommand command)
        {
            Execute(command, null, null);
        }

        /// <summary>
        /// Executes a routed command on target (null: the focused element), any other command
        /// directly; in both cases only when it can execute.
        /// </summary>
        public static void Execute(ICommand command, object parameter, IInputElement target)
        {
            if (command == null)
                return;
            RoutedCommand routed = command as RoutedCommand;
            if (routed != null)
            {
                if (routed.CanExecute(parameter, target))
                    routed.Execute(parameter, target);
            }
            else if (command.CanExecute(parameter))
            {
                command.Execute(parameter);
            }
        }

        public static void Execute(ICommandSource source)
        {
            Execute(source.Command, source.CommandParameter, source.CommandTarget);
        }

        /// <summary>
        /// Executes the source's command with another parameter (the value the source now shows).
        /// </summary>
        public static void Execute(ICommandSource source, object parameter)
        {
            Execute(source.Command, parameter, source.CommandTarget);
        }

        public static bool CanExecute(ICommandSource source)
        {
            return CanExecute(source.Command, source.CommandParameter, source.CommandTarget);
        }

        /// <summary>
        /// Asks with the wrapped parameter, so the handler's answers land in it.
        /// </summary>
        public static bool CanExecute(ICommandSource source, CommandCanExecuteParameter parameter)
        {
            return CanExecute(source.Command, parameter, source.CommandTarget);
        }

        public static bool CanExecute(ICommand command, object parameter, IInputElement target)
        {
            if (command == null)
                return false;
            RoutedCommand routed = command as RoutedCommand;
            if (routed != null)
                return routed.CanExecute(parameter, target);
            return command.CanExecute(parameter);
        }
    }
}
