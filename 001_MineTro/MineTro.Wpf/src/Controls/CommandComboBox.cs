using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MineTro.Wpf.Controls
{
    /// <summary>
    /// A combo box that executes its command with the item the user selects. Whenever the
    /// command's state may have changed it is enabled as the command allows, and shows the current
    /// value the CanExecute handler reports (CommandTool.SetValue): that item is selected, or, when
    /// no item equals it, an editable box shows its text. Showing the value executes nothing.
    /// </summary>
    public class CommandComboBox : ComboBox, ICommandSource
    {
        bool updating;
        EventHandler canExecuteChangedHandler;

        public CommandComboBox()
        {
            Loaded += delegate { UpdateCanExecute(); };
        }

        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register("Command", typeof(ICommand), typeof(CommandComboBox),
                new PropertyMetadata(null, OnCommandChanged));

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public static readonly DependencyProperty CommandParameterProperty =
            DependencyProperty.Register("CommandParameter", typeof(object), typeof(CommandComboBox),
                new PropertyMetadata(null, OnCommandStateChanged));

        /// <summary>
        /// The parameter the command's state is asked with; it executes with the selected item.
        /// </summary>
        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        public static readonly DependencyProperty CommandTargetProperty =
            DependencyProperty.Register("CommandTarget", typeof(IInputElement), typeof(CommandComboBox),
                new PropertyMetadata(null, OnCommandStateChanged));

        public IInputElement CommandTarget
        {
            get { return (IInputElement)GetValue(CommandTargetProperty); }
            set { SetValue(CommandTargetProperty, value); }
        }

        static void OnCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CommandComboBox box = (CommandComboBox)d;
            // A routed command keeps its handlers weakly, so the delegate lives in a field.
            if (box.canExecuteChangedHandler == null)
                box.canExecuteChangedHandler = delegate { box.UpdateCanExecute(); };
            if (e.OldValue != null)
                ((ICommand)e.OldValue).CanExecuteChanged -= box.canExecuteChangedHandler;
            if (e.NewValue != null)
                ((ICommand)e.NewValue).CanExecuteChanged += box.canExecuteChangedHandler;
            box.UpdateCanExecute();
        }

        static void OnCommandStateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((CommandComboBox)d).UpdateCanExecute();
        }

        /// <summary>
        /// Enables the box as the command allows and shows the value the command reports.
        /// </summary>
        protected virtual void UpdateCanExecute()
        {
            if (updating)
                return;
            if (Command == null)
            {
                IsEnabled = true;
                return;
            }
            CommandCanExecuteParameter p = new CommandCanExecuteParameter(CommandParameter);
            IsEnabled = CommandTool.CanExecute(this, p);
            if (!IsEnabled || p.ReturnValue == null || IsDropDownOpen)
                return;
            try
            {
                updating = true;
                if (Items.Contains(p.ReturnValue))
                {
                    SelectedItem = p.ReturnValue;
                }
                else
                {
                    SelectedItem = null;
                    if (IsEditable)
                        Text = Convert.ToString(p.ReturnValue);
                }
            }
            finally
            {
                updating = false;
            }
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            if (updating || SelectedItem == null)
                return;
            CommandTool.Execute(this, SelectedItem);
        }
    }
}
