/*
 * Lets the user edit a list of OutlineFormat values, one drop-down button per entry, and keeps
 * that list in step with an attached command. Reading goes through RefreshCanExecute, which
 * enables the panel from the command's CanExecute and, when it is enabled, takes the list the
 * command hands back through a CommandCanExecuteParameter. Writing goes through the OutlineFormats
 * setter or Set, which run the command with the current list as its parameter. The shared
 * isCommandExecuting flag keeps a list loaded from the command from being executed straight back
 * into it.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MineTro.Data;
using MineTro.Wpf;
using MineTro.Wpf.Controls;

namespace MineTro.Controls
{
    public partial class OutlineFormatPanel : UserControl, ICommandSource
    {
        public OutlineFormatPanel()
        {
            InitializeComponent();
            RefreshCanExecute();
        }

        /// <summary>
        /// Reentrancy guard shared by RefreshCanExecute and Set; while it is true, both return
        /// without calling the command.
        /// </summary>
        private bool isCommandExecuting = false;

        private OutlineFormat[] _formats = new OutlineFormat[0];
        private ICommand _command;
        /// <summary>
        /// Cached so that the same delegate instance that was attached is the one detached when
        /// Command changes.
        /// </summary>
        private EventHandler cmd_CanExecuteChangedHandler;

        private void RefreshCanExecute()
        {
            if (isCommandExecuting)
                return;
            isCommandExecuting = true;
            try
            {
                bool value = CommandTool.CanExecute(this);
                this.formatPanel.IsEnabled = value;
                if (value)
                {
                    // The second CanExecute call passes the current list wrapped in a parameter
                    // object. A non-null ReturnValue replaces the list, and a ReturnValue that is
                    // not an OutlineFormat[] becomes null through the cast, so the setter turns it
                    // into an empty list.
                    CommandCanExecuteParameter p = new CommandCanExecuteParameter(CommandParameter);
                    CommandTool.CanExecute(this, p);
                    if (p.ReturnValue != null)
                    {
                        OutlineFormat[] formats = p.ReturnValue as OutlineFormat[];
                        OutlineFormats = formats;
                    }
                }
            }
            finally
            {
                isCommandExecuting = false;
            }
        }

        public ICommand Command
        {
            get { return _command; }
            set
            {
                if (_command == value)
                    return;
                if (cmd_CanExecuteChangedHandler == null)
                    cmd_CanExecuteChangedHandler = cmd_CanExecuteChanged;
                if (_command != null)
                    _command.CanExecuteChanged -= cmd_CanExecuteChangedHandler;
                if (value != null)
                    value.CanExecuteChanged += cmd_CanExecuteChangedHandler;
                _command = value;
                RefreshCanExecute();
            }
        }

        private void cmd_CanExecuteChanged(object sender, EventArgs e)
        {
            RefreshCanExecute();
        }

        public object CommandParameter
        {
            get { return OutlineFormats; }
        }

        public IInputElement CommandTarget { get; set; }

        private OutlineFormat[] OutlineFormats
        {
            get { return _formats; }
            set
            {
                if (value == null)
                    value = new OutlineFormat[0];
                // If the new list has the same length and equal elements, nothing changed. For
                // example, assigning [Numeric, UpperCaseAlpha] again skips both the rebuild and
                // the command.
                if (value.Length == _formats.Length)
                {
                    bool eq = true;
                    for (int i = 0; i < value.Length; i++)
                    {
                        if (value[i] != _formats[i])
                        {
                            eq = false;
                            break;
                        }
                    }
                    if (eq)
                        return;
                }
                _formats = value;
                formatPanel.Children.Clear();
                for (int i = 0; i < value.Length; i++)
                {
                    // Buttons are rebuilt from scratch. Each Tag holds the button's index so the
                    // click handlers can find their entry.
                    NMButtonDropDownEx b = (NMButtonDropDownEx)FindResource("formatButton");
                    b.Tag = i;
                    b.Header = GetString(value[i]);
                    formatPanel.Children.Add(b);
                }
                // Set returns early while RefreshCanExecute holds the guard, so a list loaded from
                // the command is not executed back into it.
                Set();
            }
        }

        private void Set()
        {
            if (isCommandExecuting)
                return;
            try
            {
                isCommandExecuting = true;
                CommandTool.Execute(this);
            }
            finally
            {
                isCommandExecuting = false;
            }
        }

        private void SetThisFormat(object sender, RoutedEventArgs e)
        {
            NMButtonDropDown b = (NMButtonDropDown)sender;
            NMButtonDropDownEx ex = (NMButtonDropDownEx)b.Parent;
            int i = (int)ex.Tag;
            OutlineFormat format = (OutlineFormat)b.Tag;

            // The array is changed in place, which the setter's equality check would not detect.
            // The header is therefore updated here and Set is called directly.
            ex.Header = GetString(format);
            OutlineFormats[i] = format;
            Set();
        }

        private string GetString(OutlineFormat format)
        {
            switch (format)
            {
                case OutlineFormat.UpperCaseAlpha:
                    return "B";
                case OutlineFormat.LowerCaseAlpha:
                    return "b";
                case OutlineFormat.UpperCaseRoman:
                    return "I";
                case OutlineFormat.LowerCaseRoman:
                    return "i";
                // Numeric and any other value fall through to this label.
                default:
                    return "2";
            }
        }

        private void DeleteThisFormat(object sender, RoutedEventArgs e)
        {
            NMButtonDropDown b = (NMButtonDropDown)sender;
            NMButtonDropDownEx ex = (NMButtonDropDownEx)b.Parent;
            int i = (int)ex.Tag;
            List<OutlineFormat> f = new List<OutlineFormat>(OutlineFormats);
            // Removing index 1 from [Numeric, UpperCaseAlpha, LowerCaseRoman] leaves two entries,
            // which are rebuilt with Tags 0 and 1.
            f.RemoveAt(i);
            OutlineFormats = f.ToArray();
        }

        private void DeleteAllFormat(object sender, RoutedEventArgs e)
        {
            OutlineFormats = null;
        }

        private void AddTopFormat(object sender, RoutedEventArgs e)
        {
            List<OutlineFormat> f = new List<OutlineFormat>(OutlineFormats);
            // A new level is always appended at the end as Numeric.
            f.Add(OutlineFormat.Numeric);
            OutlineFormats = f.ToArray();
        }
    }
}
