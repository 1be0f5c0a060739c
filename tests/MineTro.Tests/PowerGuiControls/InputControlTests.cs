/*
 * Tests typed input on the time and number editors by calling their protected key handlers through
 * small subclasses.
 */
using System;
using System.Windows.Forms;
using PowerGui.Controls;
using Xunit;

namespace MineTro.Tests.PowerGuiControls
{
    [Collection("WinForms")]
    public class InputControlTests
    {
        class Time : TimeEditor
        {
            public void Key(Keys k) { ProcessDialogKey(k); }
            public void Type(char c) { OnKeyPress(new KeyPressEventArgs(c)); }
        }

        class Num : NumTextBox
        {
            /// <summary>
            /// Returns Handled, which is true when the box refused the character.
            /// </summary>
            public bool Type(char c) { var e = new KeyPressEventArgs(c); OnKeyPress(e); return e.Handled; }
        }

        [Fact]
        public void TimeEditorTakesTypedMinutes()
        {
            var editor = new Time { Value = new DateTime(2020, 5, 6, 10, 20, 30) };
            // Two Right presses move the typing point so that the digits 4 and 5 replace the
            // minutes, as the asserted 10:45:30 shows.
            editor.Key(Keys.Right);
            editor.Key(Keys.Right);
            editor.Type('4');
            editor.Type('5');
            Assert.Equal(new DateTime(2020, 5, 6, 10, 45, 30), editor.NullableValue);
            // Delete clears the value, leaving NullableValue null.
            editor.Key(Keys.Delete);
            Assert.Null(editor.NullableValue);
        }

        [Fact]
        public void NumTextBoxParsesTheTextOnValidation()
        {
            var box = new Num { Precision = 1, Maximum = 100 };
            using (var f = new Form())
            {
                f.Controls.Add(box);
                box.Text = "12.5";
                // Validation parses "12.5" into Value.
                Assert.True(f.ValidateChildren());
                Assert.Equal(12.5m, box.Value);
                box.Value = 7m;
                // Precision 1 formats 7 with one decimal place.
                Assert.Equal("7.0", box.Text);
                // a lower maximum brings the value down to it
                box.Maximum = 5;
                Assert.Equal(5m, box.Value);
                // a digit that would take the number past decimal's range is refused
                box.Text = new string('9', 28);
                // The caret sits after 28 nines. One more digit would give 29 nines, beyond
                // decimal's maximum, so Handled is true.
                box.SelectionStart = 28;
                Assert.True(box.Type('9'));
            }
        }
    }
}
