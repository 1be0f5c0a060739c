/*
 * Offers an editable font-size drop-down whose picked and typed values both feed
 * Commands.FontSize. Any key press in the template's text box starts an editing phase that
 * suspends base selection and can-execute handling. Pressing Return or losing focus commits the
 * text through UpdateFromEdit and ends that phase.
 */
using System;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;
using MineTro.Wpf;
using MineTro.Wpf.Controls;
using MineTro.GUI;


namespace MineTro.Controls
{
    public class FontSizeComboBox : CommandComboBox
    {
        /// <summary>
        /// While true, UpdateCanExecute and OnSelectionChanged return without calling their base
        /// handling.
        /// </summary>
        bool _isEditing;
        /// <summary>
        /// Text of the box when it gained focus. UpdateFromEdit compares against it, and it is
        /// cleared after a successful execute.
        /// </summary>
        string _textBeforeEditing;

        public FontSizeComboBox()
        {
            //initialize items
            ItemsSource = new float[] { 8, 9, 10, 11, 12, 14, 16, 18, 20, 22, 24, 28, 32, 36, 40, 48, 56, 64, 72 };
            Command = Commands.FontSize;
            IsEditable = true;
            IsReadOnly = false;

            //default on IsTextSearchEnabled is true, in which case user
            //won't be able to set arbitrary value ...
            IsTextSearchEnabled = false;
        }

        protected override void UpdateCanExecute()
        {
            if (_isEditing)
                return;
            
            base.UpdateCanExecute();
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            if (_isEditing)
                return;

            base.OnSelectionChanged(e);
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            //bind edit mode on...
            ApplyTemplate();
            // PART_EditableTextBox can be fetched here only because ApplyTemplate has just been
            // called, and the three handlers are attached once, at initialization.
            TextBox edit = GetTemplateChild("PART_EditableTextBox") as TextBox;
            edit.GotFocus += new RoutedEventHandler(edit_GotFocus);
            edit.LostFocus += new RoutedEventHandler(edit_LostFocus);
            edit.KeyDown += new KeyEventHandler(edit_KeyDown);
        }

        void edit_GotFocus(object sender, RoutedEventArgs e)
        {
            _textBeforeEditing = (sender as TextBox).Text;
        }

        void edit_KeyDown(object sender, KeyEventArgs e)
        {
            if (!_isEditing)
                _isEditing = true;

            if (e.Key == Key.Return)
            {
                UpdateFromEdit((sender as TextBox).Text);
                _isEditing = false;
            }
        }

        void edit_LostFocus(object sender, RoutedEventArgs e)
        {
            UpdateFromEdit((sender as TextBox).Text);
            _isEditing = false;
        }

        void UpdateFromEdit(string text)
        {
            float fsize;
            // Nothing runs when the text matches what it was on focus, for example focusing on
            // "12" and leaving without an edit. Typing "12.5" parses to 12.5, which is sent as the
            // command parameter, while "abc" fails to parse and is dropped.
            if (_textBeforeEditing != text)
            {
                if (float.TryParse(text, out fsize))
                {
                    CommandTool.Execute(this, fsize);
                    _textBeforeEditing = null;
                }
            }
        }
    }
}
