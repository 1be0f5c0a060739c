/*
 * Shows and edits a colour through six sliders, three for red, green and blue and three for hue,
 * saturation and brightness, each paired with a numeric box. A tab switch shows one group and
 * hides the other. Moving a slider copies its value into the matching box. Setting SelectedColor
 * pushes the colour back into all sliders, with their handlers detached during the push so it does
 * not echo into the boxes.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Windows.Forms;
using PowerGui.Utils;
using DevComponents.DotNetBar;
using MineTro.Utils.Drawing;
using Color = System.Drawing.Color;

namespace PowerGui.Controls {
    public partial class ColorSliders : NumericColorEditor {
        #region Constructors

        /// <summary>
        /// The control starts with the RGB group shown. Slider handlers are attached only at the
        /// end of RefreshColorInformation, so slider moves reach the boxes only after SelectedColor
        /// has been set once.
        /// </summary>
        public ColorSliders() {
            InitializeComponent();
            ShowRgbControls();
        }

        #endregion

        #region Trackbar event handlers

        /// <summary>
        /// This must stay the exact mirror of UnHookTrackbarEvents. Otherwise a handler could be
        /// attached twice, or stay attached while RefreshColorInformation writes slider values.
        /// </summary>
        private void HookUpTrackbarEvents() {
            thinTrackBarRed.ValueChanged += thinTrackBarRed_ValueChanged;
            thinTrackBarGreen.ValueChanged += thinTrackBarGreen_ValueChanged;
            thinTrackBarBlue.ValueChanged += thinTrackBarBlue_ValueChanged;
            thinTrackBarHue.ValueChanged += thinTrackBarHue_ValueChanged;
            thinTrackBarSaturation.ValueChanged += thinTrackBarSaturation_ValueChanged;
            thinTrackBarBrightness.ValueChanged += thinTrackBarBrightness_ValueChanged;
        }

        /// <summary>
        /// Each slider handler copies the slider's integer value into its numeric box and nothing
        /// else.
        /// </summary>
        private void thinTrackBarBrightness_ValueChanged(object sender, EventArgs e) {
            numTextBoxV.Value = thinTrackBarBrightness.Value;
        }

        private void thinTrackBarSaturation_ValueChanged(object sender, EventArgs e) {
            numTextBoxS.Value = thinTrackBarSaturation.Value;
        }

        private void thinTrackBarHue_ValueChanged(object sender, EventArgs e) {
            numTextBoxH.Value = thinTrackBarHue.Value;
        }

        private void thinTrackBarBlue_ValueChanged(object sender, EventArgs e) {
            numTextBoxB.Value = thinTrackBarBlue.Value;
        }

        private void thinTrackBarGreen_ValueChanged(object sender, EventArgs e) {
            numTextBoxG.Value = thinTrackBarGreen.Value;
        }

        private void thinTrackBarRed_ValueChanged(object sender, EventArgs e) {
            numTextBoxR.Value = thinTrackBarRed.Value;
        }

        private void UnHookTrackbarEvents() {
            thinTrackBarRed.ValueChanged -= thinTrackBarRed_ValueChanged;
            thinTrackBarGreen.ValueChanged -= thinTrackBarGreen_ValueChanged;
            thinTrackBarBlue.ValueChanged -= thinTrackBarBlue_ValueChanged;
            thinTrackBarHue.ValueChanged -= thinTrackBarHue_ValueChanged;
            thinTrackBarSaturation.ValueChanged -= thinTrackBarSaturation_ValueChanged;
            thinTrackBarBrightness.ValueChanged -= thinTrackBarBrightness_ValueChanged;
        }

        #endregion

        /// <summary>
        /// The HSV group is shown first and the RGB group hidden afterwards, then the control
        /// repaints.
        /// </summary>
        private void ShowHsvControls() {
            ChangeVisibleHsvControls(true);
            ChangeVisibleShowRgbControls(false);
            Invalidate();
        }

        private void ShowRgbControls() {
            ChangeVisibleShowRgbControls(true);
            ChangeVisibleHsvControls(false);
            Invalidate();
        }

        /// <summary>
        /// Hiding only toggles Visible. Raising to the top of the z-order happens only for the
        /// group being shown, so it sits above the other children.
        /// </summary>
        private void ChangeVisibleHsvControls(Boolean visible) {
            labelHue.Visible =
                labelSaturation.Visible =
                labelBrightness.Visible =
                thinTrackBarHue.Visible =
                thinTrackBarSaturation.Visible =
                thinTrackBarBrightness.Visible =
                numTextBoxH.Visible =
                numTextBoxS.Visible =
                numTextBoxV.Visible =
                colorPresentationPanelHue.Visible =
                visible;
            if (visible) {
                labelHue.BringToFront();
                labelSaturation.BringToFront();
                labelBrightness.BringToFront();
                thinTrackBarHue.BringToFront();
                thinTrackBarSaturation.BringToFront();
                thinTrackBarBrightness.BringToFront();
                numTextBoxH.BringToFront();
                numTextBoxS.BringToFront();
                numTextBoxV.BringToFront();
                colorPresentationPanelHue.BringToFront();
            }
        }

        /// <summary>
        /// This includes textBoxHex and label6, so the hex entry appears only alongside the RGB
        /// sliders.
        /// </summary>
        private void ChangeVisibleShowRgbControls(Boolean visible) {
            labelRed.Visible =
                labelGreen.Visible =
                labelBlue.Visible =
                thinTrackBarRed.Visible =
                thinTrackBarGreen.Visible =
                thinTrackBarBlue.Visible =
                numTextBoxR.Visible =
                numTextBoxG.Visible =
                numTextBoxB.Visible =
                textBoxHex.Visible =
                label6.Visible =
                visible;
            if (visible) {
                labelRed.BringToFront();
                labelGreen.BringToFront();
                labelBlue.BringToFront();
                thinTrackBarRed.BringToFront();
                thinTrackBarGreen.BringToFront();
                thinTrackBarBlue.BringToFront();
                numTextBoxR.BringToFront();
                numTextBoxG.BringToFront();
                numTextBoxB.BringToFront();
                textBoxHex.BringToFront();
                label6.BringToFront();
            }
        }

        /// <summary>
        /// Tabs other than the two known ones leave the visible group unchanged.
        /// </summary>
        private void tabControl1_SelectedTabChanged(object sender, TabStripTabChangedEventArgs e) {
            if (e.NewTab == tabItemHsb) {
                ShowHsvControls();
            } else if (e.NewTab == tabItemRgb) {
                ShowRgbControls();
            }
        }

        /// <summary>
        /// The base setter runs first because RefreshColorInformation reads _selectedRgbColor and
        /// _selectedColor from the base class.
        /// </summary>
        public override MineTro.Utils.Drawing.HsvaColor SelectedColor {
            get { return base.SelectedColor; }
            set {
                base.SelectedColor = value;
                RefreshColorInformation();
            }
        }

        /// <summary>
        /// Each slider is written only when its value differs from the colour. The unhook and
        /// rehook around the writes stop slider changes from flowing back into the numeric boxes.
        /// </summary>
        private void RefreshColorInformation() {
            UnHookTrackbarEvents();
            if (thinTrackBarRed.Value != _selectedRgbColor.R) {
                thinTrackBarRed.Value = _selectedRgbColor.R;
            }
            if (thinTrackBarBlue.Value != _selectedRgbColor.B) {
                thinTrackBarBlue.Value = _selectedRgbColor.B;
            }
            if (thinTrackBarGreen.Value != _selectedRgbColor.G) {
                thinTrackBarGreen.Value = _selectedRgbColor.G;
            }
            // Hue, saturation and value go through an int cast, which drops any fractional part,
            // so a hue of 348.7 puts the slider at 348.
            if (thinTrackBarHue.Value != _selectedColor.Hue) {
                thinTrackBarHue.Value = (int) _selectedColor.Hue;
            }
            if (thinTrackBarSaturation.Value != _selectedColor.Saturation) {
                thinTrackBarSaturation.Value = (int) _selectedColor.Saturation;
            }
            if (thinTrackBarBrightness.Value != _selectedColor.Value) {
                thinTrackBarBrightness.Value = (int) _selectedColor.Value;
            }
            // The swatch shows the current hue at saturation and value 100, the top of the 0 to
            // 100 range the other two sliders use.
            colorPresentationPanelHue.Color = (Color) new HsvaColor(_selectedColor.Hue, 100, 100);
            HookUpTrackbarEvents();
        }
    }
}
