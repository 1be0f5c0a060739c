using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MineTro.Wpf.Controls
{
    /// <summary>
    /// A check box whose command executes on click, as any button's does, and whose checked state
    /// is the one the command's CanExecute handler reports (CommandTool.SetIsChecked): it is asked
    /// again whenever the command's state may have changed and after each click.
    /// </summary>
    public class CommandCheckBox : CheckBox
    {
        EventHandler canExecuteChangedHandler;

        public CommandCheckBox()
        {
            Loaded += delegate { UpdateIsChecked(); };
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == CommandProperty)
            {
                // A routed command keeps its handlers weakly, so the delegate lives in a field.
                if (canExecuteChangedHandler == null)
                    canExecuteChangedHandler = delegate { UpdateIsChecked(); };
                if (e.OldValue != null)
                    ((ICommand)e.OldValue).CanExecuteChanged -= canExecuteChangedHandler;
                if (e.NewValue != null)
                    ((ICommand)e.NewValue).CanExecuteChanged += canExecuteChangedHandler;
                UpdateIsChecked();
            }
            else if (e.Property == CommandParameterProperty || e.Property == CommandTargetProperty)
            {
                UpdateIsChecked();
            }
        }

        protected override void OnClick()
        {
            base.OnClick();
            UpdateIsChecked();
        }

        void UpdateIsChecked()
        {
            if (Command == null)
                return;
            CommandCanExecuteParameter p = new CommandCanExecuteParameter(CommandParameter);
            if (CommandTool.CanExecute(this, p) && p.IsChecked.HasValue)
                IsChecked = p.IsChecked.Value;
        }
    }
}
