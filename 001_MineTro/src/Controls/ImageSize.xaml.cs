/*
 * A WPF user control that edits a background image's width and height and reports each change
 * through a command. The constructor aims the control's Command at SetBackgroundImageSize and
 * points both sliders at a local placeholder command. That placeholder's CanExecute handler always
 * enables the sliders and passes on the undo source and range that the real command reports. When
 * either size property changes, the other is scaled if KeepRatio is set, and then
 * CommandTool.Execute is called. The isUpdating flag keeps the two property callbacks, and the
 * size write-back in UpdateCanExecute, from setting each other off again.
 */
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MineTro.GUI;
using MineTro.Wpf;

namespace MineTro.Controls
{
    /// <summary>
    /// Interaction logic for ImageSize.xaml
    /// </summary>
    public partial class ImageSize : UserControl, ICommandSource
    {
        public ImageSize()
        {
            InitializeComponent();
            // The Command setter runs OnCommandChanged, which subscribes to CanExecuteChanged; its
            // UpdateCanExecute call returns at once because isUpdating is still true from its
            // initializer.
            Command = Commands.SetBackgroundImageSize;
            resetImageSize.Command = Commands.ResetBackgroundImageSize;

            // The sliders get NotACommand so their CanExecute queries route to this control, whose
            // binding below answers them with the real command's undo source and range.
            widthSlider.Command = ApplicationCommands.NotACommand;
            widthSlider.CommandTarget = this;

            heightSlider.Command = ApplicationCommands.NotACommand;
            heightSlider.CommandTarget = this;

            // One method name serves as both the Executed and the CanExecute handler; overload
            // resolution picks the matching delegate type for each.
            CommandBindings.Add(new CommandBinding(ApplicationCommands.NotACommand, cmdNotACommand, cmdNotACommand));

            // Until here, property callbacks and UpdateCanExecute do nothing, so values set during
            // InitializeComponent neither scale each other nor execute the command.
            isUpdating = false;
        }

        /// <summary>
        /// Executing the placeholder does nothing; size changes reach the real command only through
        /// the ImageWidth and ImageHeight callbacks.
        /// </summary>
        void cmdNotACommand(object sender, ExecutedRoutedEventArgs e)
        {

        }

        /// <summary>
        /// Always enabled. The real command is queried with the current size only so its undo
        /// source and range can be passed on.
        /// </summary>
        void cmdNotACommand(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            // The parameter wraps the current size as a SizeF, so the command answers for the size
            // now shown.
            CommandCanExecuteParameter parameter = new CommandCanExecuteParameter(CommandParameter);
            CommandTool.CanExecute(this, parameter);
            CommandTool.SetUndoSource(e, parameter.UndoSource);
            // A range is forwarded only when the command supplied both bounds.
            if (parameter.Minimum.HasValue && parameter.Maximum.HasValue)
                CommandTool.SetMinMax(e, parameter.Minimum.Value, parameter.Maximum.Value);
        }

        public bool KeepRatio
        {
            get { return (bool)GetValue(KeepRatioProperty); }
            set { SetValue(KeepRatioProperty, value); }
        }

        /// <summary>
        /// Defaults to true and binds two-way; its change callback does nothing, so toggling it
        /// rescales nothing until the next size change.
        /// </summary>
        public static readonly DependencyProperty KeepRatioProperty =
            DependencyProperty.Register("KeepRatio", typeof(bool), typeof(ImageSize),
                new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnKeepRatioChanged));

        private static void OnKeepRatioChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
        }

        public double ImageWidth
        {
            get { return (double)GetValue(ImageWidthProperty); }
            set { SetValue(ImageWidthProperty, value); }
        }

        public static readonly DependencyProperty ImageWidthProperty =
            DependencyProperty.Register("ImageWidth", typeof(double), typeof(ImageSize),
                new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnImageWidthChanged));

        /// <summary>
        /// Example: with KeepRatio on, a width change from 200 to 300 multiplies the height by 1.5,
        /// so 100 becomes 150. The nested height callback sees isUpdating and returns, so the width
        /// is not rescaled and the command runs once.
        /// </summary>
        private static void OnImageWidthChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ImageSize input = (ImageSize)sender;
            double oldSize = (double)e.OldValue;
            double newSize = (double)e.NewValue;
            if (!input.isUpdating)
            {
                try
                {
                    // Set before ImageHeight is changed, so the height callback triggered by that
                    // change exits without acting.
                    input.isUpdating = true;
                    // From a size of 0 there is no ratio to keep.
                    if (input.KeepRatio && oldSize != 0)
                        input.ImageHeight *= newSize / oldSize;
                    // Runs after the ratio adjustment, so the command reads both new values
                    // through CommandParameter.
                    CommandTool.Execute(input);
                }
                finally
                {
                    // Cleared in finally so a throwing command does not leave the control deaf to
                    // later changes.
                    input.isUpdating = false;
                }
            }
        }

        public double ImageHeight
        {
            get { return (double)GetValue(ImageHeightProperty); }
            set { SetValue(ImageHeightProperty, value); }
        }

        public static readonly DependencyProperty ImageHeightProperty =
            DependencyProperty.Register("ImageHeight", typeof(double), typeof(ImageSize),
                new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnImageHeightChanged));

        /// <summary>
        /// Mirrors the width callback, scaling the width by the height's ratio; an old height of 0
        /// leaves the width as it is.
        /// </summary>
        private static void OnImageHeightChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ImageSize input = (ImageSize)sender;
            if (!input.isUpdating)
            {
                try
                {
                    double oldSize = (double)e.OldValue;
                    double newSize = (double)e.NewValue;
                    input.isUpdating = true;
                    if (input.KeepRatio && oldSize != 0)
                        input.ImageWidth *= newSize / oldSize;

                    CommandTool.Execute(input);
                }
                finally
                {
                    input.isUpdating = false;
                }
            }
        }

        #region ICommandSource

        /// <summary>
        /// The command to execute when the size changes
        /// </summary>
        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register("Command", typeof(ICommand), typeof(ImageSize),
                                        new PropertyMetadata((ICommand)null,
                                            new PropertyChangedCallback(OnCommandChanged)));

        /// <summary>
        /// The target of the command
        /// </summary>
        public IInputElement CommandTarget
        {
            get { return (IInputElement)GetValue(CommandTargetProperty); }
            set { SetValue(CommandTargetProperty, value); }
        }
        public static readonly DependencyProperty CommandTargetProperty =
            DependencyProperty.Register("CommandTarget", typeof(IInputElement), typeof(ImageSize),
                                        new PropertyMetadata((IInputElement)null,
                                            new PropertyChangedCallback(OnCommandTargetChanged)));

        /// <summary>
        /// Also hands the new target to the reset button, so both commands route to the same
        /// element.
        /// </summary>
        private static void OnCommandTargetChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            ImageSize mw = (ImageSize)d;

            mw.UpdateCanExecute();
            mw.resetImageSize.CommandTarget = (IInputElement)e.NewValue;
        }

        private static void OnCommandChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            ImageSize mi = (ImageSize)d;
            mi.OnCommandChanged((ICommand)e.OldValue, (ICommand)e.NewValue);
        }

        /// <summary>
        /// The handler delegate is created once and kept in a field, because unsubscribing with -=
        /// needs the same delegate instance that was added.
        /// </summary>
        private void OnCommandChanged(ICommand oldValue, ICommand newValue)
        {
            // Remove handler for oldcommand
            if (oldValue != null)
            {
                oldValue.CanExecuteChanged -= cmd_CanExecuteChangedHandler;
            }
            // Add handler for newcommand
            if (newValue != null)
            {
                if (cmd_CanExecuteChangedHandler == null)
                    cmd_CanExecuteChangedHandler = (sender, e) => UpdateCanExecute();
                newValue.CanExecuteChanged += cmd_CanExecuteChangedHandler;
            }
            else
            {
                // With no command left, the handler is dropped; the next non-null command gets a
                // fresh one.
                cmd_CanExecuteChangedHandler = null;
            }

            UpdateCanExecute();
        }


        /// <summary>
        /// The current image size, passed to the given command.
        /// </summary>
        public object CommandParameter
        {
            // Each read builds a new SizeF from the two doubles, narrowed to float.
            get
            {
                return new SizeF((float)ImageWidth, (float)ImageHeight);
            }
        }
        #endregion

        private EventHandler cmd_CanExecuteChangedHandler;
        /// <summary>
        /// Starts true so that callbacks fired during construction are ignored; the constructor
        /// clears it.
        /// </summary>
        private bool isUpdating = true;

        /// <summary>
        /// Update the IsEnabled based on CanExecute
        /// </summary>
        private void UpdateCanExecute()
        {
            // Returning while a change is being applied keeps the write-back below from
            // re-querying the command in a loop.
            if (isUpdating)
                return;
            ICommand command = Command;
            if (command == null)
            {
                // Without a command the control stays usable as a plain size editor.
                IsEnabled = true;
                return;
            }

            IsEnabled = CommandTool.CanExecute(this);

            if (IsEnabled)
            {
                // A second query with the current size lets the command hand back a size in
                // ReturnValue, which replaces the shown values.
                CommandCanExecuteParameter parameter = new CommandCanExecuteParameter(CommandParameter);
                CommandTool.CanExecute(this, parameter);
                if (parameter.ReturnValue != null && parameter.ReturnValue is SizeF)
                {
                    try
                    {
                        // Guarded so that these two assignments neither rescale each other by the
                        // ratio nor execute the command.
                        this.isUpdating = true;
                        SizeF size = (SizeF)parameter.ReturnValue;
                        ImageWidth = size.Width;
                        ImageHeight = size.Height;
                    }
                    finally
                    {
                        this.isUpdating = false;
                    }
                }
            }
        }
    }
}
