using System;
using System.Drawing;
using System.Windows.Forms;
using PowerGui.Controls;
using Xunit;

namespace MineTro.Tests.PowerGuiControls
{
    [Collection("WinForms")]
    public class InputControlTests
    {
        [Fact]
        public void ComboFontListsFontsAndMovesThePickedOneToTheTop()
        {
            var combo = new ComboFont();
            var box = (ComboBox)combo.Controls[0];
            Assert.True(box.Items.Count > 2);
            string picked = null;
            combo.SelectedFontnameChanged += (s, e) => picked = e.Fontname;
            string name = ((Font)box.Items[2]).Name;
            box.SelectedIndex = 2;
            Assert.Equal(name, picked);
            Assert.Equal(name, combo.SelectedFontname);
            Assert.Equal(name, ((Font)box.Items[0]).Name);
        }

        [Fact]
        public void FontDisplayShowsTheFont()
        {
            var display = new FontDisplay { Width = 200 };
            int changes = 0;
            display.DisplayFontChanged += (s, e) => changes++;
            display.DisplayFont = new Font(FontFamily.GenericSansSerif, 24f);
            Assert.Equal(1, changes);
            Assert.True(display.Height > 30);
            Assert.True(GridTreeTests.Ink(display, new Rectangle(2, 2, 100, display.Height - 4)) > 0);
        }

        class Time : TimeEditor
        {
            public void Key(Keys k) { ProcessDialogKey(k); }
            public void Type(char c) { OnKeyPress(new KeyPressEventArgs(c)); }
        }

        [Fact]
        public void TimeEditorTakesTypedMinutes()
        {
            var editor = new Time { Value = new DateTime(2020, 5, 6, 10, 20, 30) };
            editor.Key(Keys.Right);
            editor.Key(Keys.Right);
            editor.Type('4');
            editor.Type('5');
            Assert.Equal(new DateTime(2020, 5, 6, 10, 45, 30), editor.NullableValue);
            editor.Key(Keys.Delete);
            Assert.Null(editor.NullableValue);
        }

        [Fact]
        public void NullableDateTimePickerShowsNullAsBlank()
        {
            var picker = new NullableDateTimePicker { Format = DateTimePickerFormat.Short };
            var date = new DateTime(2021, 3, 4);
            picker.Value = null;
            Assert.Null(picker.Value);
            Assert.Equal(" ", picker.CustomFormat);
            picker.Value = date;
            Assert.Equal(date, picker.Value);
            Assert.Equal(DateTimePickerFormat.Short, picker.Format);
        }

        [Fact]
        public void NumTextBoxParsesTheTextOnValidation()
        {
            var box = new NumTextBox { Precision = 1, Maximum = 100 };
            using (var f = new Form())
            {
                f.Controls.Add(box);
                box.Text = "12.5";
                Assert.True(f.ValidateChildren());
                Assert.Equal(12.5m, box.Value);
                box.Value = 7m;
                Assert.Equal("7.0", box.Text);
            }
        }

        class Shortcut : ShortcutText
        {
            public void Key(Keys k) { ProcessDialogKey(k); }
        }

        [Fact]
        public void ShortcutTextShowsTheKeysPressed()
        {
            var text = new Shortcut();
            text.Key(Keys.Control | Keys.K);
            Assert.Equal(Keys.Control | Keys.K, text.Shortcut);
            Assert.Equal(new KeysConverter().ConvertToString(Keys.Control | Keys.K), text.Text);
            text.Key(Keys.K);
            Assert.Equal(Keys.None, text.Shortcut);
        }
    }
}
