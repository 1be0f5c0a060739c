using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace MineTro.Wpf.Controls
{
    /// <summary>
    /// A slider that executes its command with its value (a double) once the user has chosen it:
    /// on each step, click or key, and at the end of a thumb drag. Whenever the command's state
    /// may have changed it asks CanExecute with a CommandCanExecuteParameter and takes back the
    /// range (CommandTool.SetMinMax) and the current value (CommandTool.SetValue), which it shows
    /// without executing the command again.
    /// </summary>
    public class CommandSlider : Slider, ICommandSource
    {
        bool updating;
        bool dragging;
        EventHandler canExecuteChangedHandler;

        public CommandSlider()
        {
            Loaded += delegate { UpdateCanExecute(); };
        }

        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register("Command", typeof(ICommand), typeof(CommandSlider),
                new PropertyMetadata(null, OnCommandChanged));

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public static readonly DependencyProperty CommandTargetProperty =
            DependencyProperty.Register("CommandTarget", typeof(IInputElement), typeof(CommandSlider),
                new PropertyMetadata(null, OnCommandTargetChanged));

        public IInputElement CommandTarget
        {
            get { return (IInputElement)GetValue(CommandTargetProperty); }
            set { SetValue(CommandTargetProperty, value); }
        }

        /// <summary>
        /// The slider's value, the parameter the command is asked and executed with.
        /// </summary>
        public object CommandParameter
        {
            get { return Value; }
        }

        static void OnCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CommandSlider slider = (CommandSlider)d;
            ICommand oldCommand = (ICommand)e.OldValue;
            ICommand newCommand = (ICommand)e.NewValue;
            // A routed command keeps its handlers weakly, so the delegate lives in a field.
            if (slider.canExecuteChangedHandler == null)
                slider.canExecuteChangedHandler = delegate { slider.UpdateCanExecute(); };
            if (oldCommand != null)
                oldCommand.CanExecuteChanged -= slider.canExecuteChangedHandler;
            if (newCommand != null)
                newCommand.CanExecuteChanged += slider.canExecuteChangedHandler;
            slider.UpdateCanExecute();
        }

        static void OnCommandTargetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((CommandSlider)d).UpdateCanExecute();
        }

        /// <summary>
        /// Enables the slider as the command allows and shows the range and value it reports.
        /// </summary>
        void UpdateCanExecute()
        {
            if (updating || dragging)
                return;
            if (Command == null)
            {
                IsEnabled = true;
                return;
            }
            CommandCanExecuteParameter p = new CommandCanExecuteParameter(Value);
            IsEnabled = CommandTool.CanExecute(this, p);
            if (!IsEnabled)
                return;
            try
            {
                updating = true;
                if (p.Minimum.HasValue)
                    Minimum = p.Minimum.Value;
                if (p.Maximum.HasValue)
                    Maximum = p.Maximum.Value;
                if (p.ReturnValue is double || p.ReturnValue is float || p.ReturnValue is int)
                    Value = Convert.ToDouble(p.ReturnValue);
            }
            finally
            {
                updating = false;
            }
        }

        /// <summary>
        /// True executes the command on every value change of a thumb drag too (a live preview).
        /// </summary>
        internal virtual bool ExecutesWhileDragging
        {
            get { return false; }
        }

        protected override void OnValueChanged(double oldValue, double newValue)
        {
            base.OnValueChanged(oldValue, newValue);
            if (updating || (dragging && !ExecutesWhileDragging))
                return;
            CommandTool.Execute(this, newValue);
        }

        protected override void OnThumbDragStarted(DragStartedEventArgs e)
        {
            base.OnThumbDragStarted(e);
            dragging = true;
        }

        protected override void OnThumbDragCompleted(DragCompletedEventArgs e)
        {
            base.OnThumbDragCompleted(e);
            dragging = false;
            if (!ExecutesWhileDragging)
                CommandTool.Execute(this, Value);
            UpdateCanExecute();
        }
    }
}
