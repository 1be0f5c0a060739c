/*
 * Tests the colour controls by driving them directly. Small subclasses expose the protected mouse
 * handler, and named child track bars are found with Controls.Find and set in code. Each check
 * compares the colour or value raised by a change event with the control's own property.
 */
using System.Drawing;
using System.Windows.Forms;
using MineTro.Utils.Drawing;
using PowerGui.Controls;
using Xunit;
using Color = System.Drawing.Color;

namespace MineTro.Tests.PowerGuiControls
{
    [Collection("WinForms")]
    public class ColorControlTests
    {
        class Wheel : ColorWheel
        {
            public void Press(Point p) { OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, p.X, p.Y, 0)); }
        }

        class Track : ThinTrackBar
        {
            public void Press(Point p) { OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, p.X, p.Y, 0)); }
        }

        /// <summary>
        /// Searches all descendants and takes the first control of that name. If none is found this
        /// throws, and a control of the wrong type fails the cast.
        /// </summary>
        static T Find<T>(Control parent, string name) where T : Control
        {
            return (T)parent.Controls.Find(name, true)[0];
        }

        [Fact]
        public void ColorWheelReportsTheHueUnderTheMouse()
        {
            var wheel = new Wheel { Size = new Size(150, 150) };
            HsvaColor reported = default(HsvaColor);
            wheel.SelectedColorChanged += (s, e) => reported = e.Color;
            // A point directly below the centre of a 150-pixel wheel; the hue reported there must
            // lie between 85 and 95.
            wheel.Press(new Point(75, 149));
            Assert.InRange(reported.Hue, 85f, 95f);
            Assert.Equal(reported, wheel.SelectedColor);
        }

        [Fact]
        public void ColorSlidersReportTheColourOfASliderAndThePickerShowsItOnItsWheel()
        {
            var sliders = new ColorSliders();
            // Starting from black, moving the red bar to 200 gives (200, 0, 0).
            sliders.SelectedColor = (HsvaColor)Color.Black;
            Color reported = Color.Empty;
            sliders.SelectedColorChanged += (s, e) => reported = e.Color;
            Find<ThinTrackBar>(sliders, "thinTrackBarRed").Value = 200;
            Assert.Equal(Color.FromArgb(200, 0, 0).ToArgb(), reported.ToArgb());

            var picker = new ColorPicker();
            picker.SelectedColor = Color.Black;
            Find<ThinTrackBar>(picker, "thinTrackBarGreen").Value = 128;
            // The picker's first child control is its wheel, which follows a slider change.
            Color onWheel = ((ColorWheel)picker.Controls[0]).SelectedColor;
            Assert.Equal(Color.FromArgb(0, 128, 0).ToArgb(), onWheel.ToArgb());
        }

        [Fact]
        public void ThinTrackBarReportsTheValueClicked()
        {
            var bar = new Track { Size = new Size(109, 20) };
            int changes = 0;
            bar.ValueChanged += (s, e) => changes++;
            bar.Press(new Point(54, 10));
            Assert.Equal(50, bar.Value);
            // Lowering the range clamps 50 to the new maximum of 10. The press and the clamp are
            // the two ValueChanged events, so setting Minimum alone raised none.
            bar.Minimum = -10;
            bar.Maximum = 10;
            Assert.Equal(10, bar.Value);
            Assert.Equal(2, changes);
        }
    }
}
