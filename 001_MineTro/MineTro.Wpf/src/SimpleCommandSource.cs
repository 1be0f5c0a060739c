using System;
using System.Windows;
using System.Windows.Input;

namespace MineTro.Wpf
{
    /// <summary>
    /// A command with its parameter and target, kept to be executed later through
    /// CommandTool.Execute (a dialog hands one back as the action the user chose).
    /// </summary>
    public class SimpleCommandSource : ICommandSource
    {
        public SimpleCommandSource()
        {
        }

        public SimpleCommandSource(ICommand command, object commandParameter)
        {
            Command = command;
            CommandParameter = commandParameter;
        }

        public ICommand Command { get; set; }

        public object CommandParameter { get; set; }

        /// <summary>
        /// Null executes on the element that has keyboard focus.
        /// </summary>
        public IInputElement CommandTarget { get; set; }
    }
}
