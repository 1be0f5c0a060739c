using MineTro.Utils.Drawing;

namespace PowerGui.Controls
{
    partial class NumericColorEditor
    {
        protected System.Drawing.Color _selectedRgbColor;

        protected HsvaColor _selectedColor;

        #region Component Designer generated code

        private event System.EventHandler<SelectedColorChangedEventArgs> SelectedColorChangedEvent;

        private System.ComponentModel.IContainer components = null;
        protected System.Windows.Forms.Label labelBrightness;
        protected System.Windows.Forms.Label labelSaturation;
        protected System.Windows.Forms.Label labelBlue;
        protected System.Windows.Forms.Label labelGreen;
        protected System.Windows.Forms.Label labelHue;
        protected System.Windows.Forms.Label labelRed;
        protected System.Windows.Forms.TextBox textBoxHex;
        protected NumTextBox numTextBoxH;
        protected NumTextBox numTextBoxS;
        protected NumTextBox numTextBoxV;
        protected NumTextBox numTextBoxR;
        protected NumTextBox numTextBoxG;
        protected NumTextBox numTextBoxB;
        protected NumTextBox numTextBoxA;
        protected System.Windows.Forms.Label labelOpacity;
        protected System.Windows.Forms.Label labelPercentage;
        protected System.Windows.Forms.Label label1;
        #endregion

        public NumericColorEditor()
        {
            InitializeComponent();
            HookUpTextBoxValueChangedEvents();
        }

        void HookUpTextBoxValueChangedEvents()
        {
            this.numTextBoxH.ValueChanged += new System.EventHandler(this.hsvNumTextBoxValueChanged);
            this.numTextBoxS.ValueChanged += new System.EventHandler(this.hsvNumTextBoxValueChanged);
            this.numTextBoxV.ValueChanged += new System.EventHandler(this.hsvNumTextBoxValueChanged);
            this.numTextBoxR.ValueChanged += new System.EventHandler(this.rgbNumTextBoxValueChanged);
            this.numTextBoxG.ValueChanged += new System.EventHandler(this.rgbNumTextBoxValueChanged);
            this.numTextBoxB.ValueChanged += new System.EventHandler(this.rgbNumTextBoxValueChanged);
            this.numTextBoxA.ValueChanged += new System.EventHandler(this.alphaNumTextBoxValueChanged);
            this.textBoxHex.Validating += new System.ComponentModel.CancelEventHandler(this.textBoxHex_Validating);
            this.textBoxHex.Validated += new System.EventHandler(this.textBoxHex_Validated);
        }

        void UnhookTextBoxValueChangedEvents()
        {
            this.numTextBoxH.ValueChanged -= new System.EventHandler(this.hsvNumTextBoxValueChanged);
            this.numTextBoxS.ValueChanged -= new System.EventHandler(this.hsvNumTextBoxValueChanged);
            this.numTextBoxV.ValueChanged -= new System.EventHandler(this.hsvNumTextBoxValueChanged);
            this.numTextBoxR.ValueChanged -= new System.EventHandler(this.rgbNumTextBoxValueChanged);
            this.numTextBoxG.ValueChanged -= new System.EventHandler(this.rgbNumTextBoxValueChanged);
            this.numTextBoxB.ValueChanged -= new System.EventHandler(this.rgbNumTextBoxValueChanged);
            this.numTextBoxA.ValueChanged -= new System.EventHandler(this.alphaNumTextBoxValueChanged);
            this.textBoxHex.Validating -= new System.ComponentModel.CancelEventHandler(this.textBoxHex_Validating);
            this.textBoxHex.Validated -= new System.EventHandler(this.textBoxHex_Validated);

        }

        void textBoxHex_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!e.Cancel)
            {
                try
                {
                    var colorString= textBoxHex.Text;
                    if (!colorString.StartsWith("#"))
                        colorString = string.Format("#{0}", colorString);
                    System.Drawing.ColorTranslator.FromHtml(colorString);
                }
                catch
                {
                    e.Cancel = true;
                }
            }
        }


        void textBoxHex_Validated(object sender, System.EventArgs e)
        {
            var colorString = textBoxHex.Text;
            if (!colorString.StartsWith("#"))
                colorString = string.Format("#{0}", colorString);

            System.Drawing.Color c;
            //This method can take an ARGB string (in that order!!)
            if (colorString.Length == "#RRGGBBAA".Length) 
                c = System.Drawing.ColorTranslator.FromHtml(colorString);
            else //or a rgb string, in which case it doesn't change the alpha channel.
                c = System.Drawing.Color.FromArgb(_selectedRgbColor.A, System.Drawing.ColorTranslator.FromHtml(colorString));
            
            if (c!=_selectedRgbColor)
            {
                _selectedRgbColor = c;
                _selectedColor = (HsvaColor)c;
                FireSelectedColorChangedEvent();
                RefreshColorInformation();
            }
        }

        void alphaNumTextBoxValueChanged(object sender, System.EventArgs e)
        {

            var translatedAlphaInNormalRange = (float)(numTextBoxA.Value / 100).Value;
            float alphaInRGBRange = translatedAlphaInNormalRange * 255;

            if ((int)_selectedColor.Alpha != (int)alphaInRGBRange)
            {
                _selectedRgbColor = System.Drawing.Color.FromArgb((int)alphaInRGBRange, _selectedRgbColor);
                _selectedColor.Alpha = alphaInRGBRange;
                FireSelectedColorChangedEvent();
            }
        }


        void rgbNumTextBoxValueChanged(object sender, System.EventArgs e)
        {
            RefreshColorFromRgbTextBox();
        }

        void hsvNumTextBoxValueChanged(object sender, System.EventArgs e)
        {
            RefreshColorFromHsvTextbox();
        }


        void RefreshColorInformation()
        {


            UnhookTextBoxValueChangedEvents();

            try
            {
                numTextBoxR.Value = _selectedRgbColor.R;
                numTextBoxG.Value = _selectedRgbColor.G;
                numTextBoxB.Value = _selectedRgbColor.B;

                numTextBoxH.Value = (decimal)_selectedColor.Hue;
                numTextBoxS.Value = (decimal)_selectedColor.Saturation;
                numTextBoxV.Value = (decimal)_selectedColor.Value;

                numTextBoxA.Value = ((decimal)(_selectedColor.Alpha / 255f) * 100m);

                textBoxHex.Text = MineTro.Utils.Drawing.Color.ColorToHtmlString(_selectedRgbColor).Trim('#');
            }
            finally
            {
                HookUpTextBoxValueChangedEvents();
            }



            Invalidate();
        }


        /// <summary>
        /// Gets or sets the color selected in the editor.
        /// </summary>
        public virtual HsvaColor SelectedColor
        {
            get { return _selectedColor; }
            set
            {
                if (_selectedColor != value)
                {
                    _selectedColor = value;
                    _selectedRgbColor = (System.Drawing.Color)value;
                    RefreshColorInformation();
                    FireSelectedColorChangedEvent();
                }
            }
        }


        void RefreshColorFromHsvTextbox()
        {
            var selectedHsvColor = GetColorFromHsvTextControls();
            if ((int)_selectedColor.Hue != (int)selectedHsvColor.Hue ||
                (int)_selectedColor.Saturation != (int)selectedHsvColor.Saturation ||
                (int)_selectedColor.Value != (int)selectedHsvColor.Value)
            {
                SelectedColor = selectedHsvColor;
                FireSelectedColorChangedEvent();
            }
        }

        void RefreshColorFromRgbTextBox()
        {
            var selectedColor = GetColorFromRgbTextControls();
            if (_selectedRgbColor != selectedColor)
            {
                _selectedColor = (HsvaColor)(selectedColor);
                _selectedRgbColor = selectedColor;
                FireSelectedColorChangedEvent();
                RefreshColorInformation();
            }
        }


        #region Events


        /// <summary>
        /// Occurs when selected color changes.
        /// </summary>
        /// <remarks>
        /// This event is fired when resulting color or its opacity changes.
        /// </remarks>
        public event System.EventHandler<SelectedColorChangedEventArgs> SelectedColorChanged
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add { this.SelectedColorChangedEvent += value; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove { this.SelectedColorChangedEvent -= value; }
        }

        #endregion
        void FireSelectedColorChangedEvent()
        {
            if (this.SelectedColorChangedEvent != null)
                SelectedColorChangedEvent(this, new SelectedColorChangedEventArgs(SelectedColor));
        }

        System.Drawing.Color GetColorFromRgbTextControls()
        {
            var r = (int)numTextBoxR.Value;
            var g = (int)numTextBoxG.Value;
            var b = (int)numTextBoxB.Value;
            System.Drawing.Color result;
            try
            {
                result = System.Drawing.Color.FromArgb((int)_selectedColor.Alpha, r, g, b);
            }
            catch (System.ArgumentException)
            {
                return (System.Drawing.Color)_selectedColor;
            }
            return result;
        }

        HsvaColor GetColorFromHsvTextControls()
        {
            var h = (int)numTextBoxH.Value;
            var s = (int)numTextBoxS.Value;
            var v = (int)numTextBoxV.Value;
            var a = (int)_selectedColor.Alpha;
            HsvaColor result;
            try
            {
                result = new HsvaColor(h, s, v, a);
            }
            catch
            {
                return _selectedColor;
            }
            return result;
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.labelBrightness = new System.Windows.Forms.Label();
            this.labelSaturation = new System.Windows.Forms.Label();
            this.labelBlue = new System.Windows.Forms.Label();
            this.labelGreen = new System.Windows.Forms.Label();
            this.labelHue = new System.Windows.Forms.Label();
            this.labelRed = new System.Windows.Forms.Label();
            this.textBoxHex = new System.Windows.Forms.TextBox();
            this.numTextBoxH = new NumTextBox();
            this.numTextBoxS = new NumTextBox();
            this.numTextBoxV = new NumTextBox();
            this.numTextBoxR = new NumTextBox();
            this.numTextBoxG = new NumTextBox();
            this.numTextBoxB = new NumTextBox();
            this.numTextBoxA = new NumTextBox();
            this.labelOpacity = new System.Windows.Forms.Label();
            this.labelPercentage = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // labelBrightness
            // 
            this.labelBrightness.AutoSize = true;
            this.labelBrightness.BackColor = System.Drawing.Color.Transparent;
            this.labelBrightness.Location = new System.Drawing.Point(81, 28);
            this.labelBrightness.Name = "labelBrightness";
            this.labelBrightness.Size = new System.Drawing.Size(14, 13);
            this.labelBrightness.TabIndex = 26;
            this.labelBrightness.Text = "B";
            // 
            // labelSaturation
            // 
            this.labelSaturation.AutoSize = true;
            this.labelSaturation.BackColor = System.Drawing.Color.Transparent;
            this.labelSaturation.Location = new System.Drawing.Point(42, 28);
            this.labelSaturation.Name = "labelSaturation";
            this.labelSaturation.Size = new System.Drawing.Size(14, 13);
            this.labelSaturation.TabIndex = 24;
            this.labelSaturation.Text = "S";
            // 
            // labelBlue
            // 
            this.labelBlue.AutoSize = true;
            this.labelBlue.BackColor = System.Drawing.Color.Transparent;
            this.labelBlue.Location = new System.Drawing.Point(81, 6);
            this.labelBlue.Name = "labelBlue";
            this.labelBlue.Size = new System.Drawing.Size(14, 13);
            this.labelBlue.TabIndex = 22;
            this.labelBlue.Text = "B";
            // 
            // labelGreen
            // 
            this.labelGreen.AutoSize = true;
            this.labelGreen.BackColor = System.Drawing.Color.Transparent;
            this.labelGreen.Location = new System.Drawing.Point(42, 6);
            this.labelGreen.Name = "labelGreen";
            this.labelGreen.Size = new System.Drawing.Size(15, 13);
            this.labelGreen.TabIndex = 20;
            this.labelGreen.Text = "G";
            // 
            // labelHue
            // 
            this.labelHue.AutoSize = true;
            this.labelHue.BackColor = System.Drawing.Color.Transparent;
            this.labelHue.Location = new System.Drawing.Point(-1, 28);
            this.labelHue.Name = "labelHue";
            this.labelHue.Size = new System.Drawing.Size(15, 13);
            this.labelHue.TabIndex = 18;
            this.labelHue.Text = "H";
            // 
            // labelRed
            // 
            this.labelRed.AutoSize = true;
            this.labelRed.BackColor = System.Drawing.Color.Transparent;
            this.labelRed.Location = new System.Drawing.Point(-1, 6);
            this.labelRed.Name = "labelRed";
            this.labelRed.Size = new System.Drawing.Size(15, 13);
            this.labelRed.TabIndex = 16;
            this.labelRed.Text = "R";
            // 
            // textBoxHex
            // 
            this.textBoxHex.BackColor = System.Drawing.SystemColors.Window;
            this.textBoxHex.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.textBoxHex.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.textBoxHex.Location = new System.Drawing.Point(139, 24);
            this.textBoxHex.Name = "textBoxHex";
            this.textBoxHex.Size = new System.Drawing.Size(50, 20);
            this.textBoxHex.TabIndex = 15;
            this.textBoxHex.Text = "FFAABB";
            this.textBoxHex.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // numTextBoxH
            // 
            this.numTextBoxH.AcceptNull = false;
            this.numTextBoxH.BackColor = System.Drawing.SystemColors.Window;
            this.numTextBoxH.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.numTextBoxH.DefaultValue = new decimal(new int[] { 0, 0, 0, 0 });
            this.numTextBoxH.Location = new System.Drawing.Point(14, 24);
            this.numTextBoxH.Maximum = new decimal(new int[] { 360, 0, 0, 0 });
            this.numTextBoxH.Minimum = new decimal(new int[] { 0, 0, 0, 0 });
            this.numTextBoxH.Name = "numTextBoxH";
            this.numTextBoxH.Precision = 0;
            this.numTextBoxH.Size = new System.Drawing.Size(22, 20);
            this.numTextBoxH.TabIndex = 37;
            this.numTextBoxH.Text = "0";
            this.numTextBoxH.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.numTextBoxH.Value = new decimal(new int[] { 0, 0, 0, 0 });
            // 
            // numTextBoxS
            // 
            this.numTextBoxS.AcceptNull = false;
            this.numTextBoxS.BackColor = System.Drawing.SystemColors.Window;
            this.numTextBoxS.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.numTextBoxS.DefaultValue = new decimal(new int[] { 0, 0, 0, 0 });
            this.numTextBoxS.Location = new System.Drawing.Point(57, 24);
            this.numTextBoxS.Maximum = new decimal(new int[] { 100, 0, 0, 0 });
            this.numTextBoxS.Minimum = new decimal(new int[] { 0, 0, 0, 0 });
            this.numTextBoxS.Name = "numTextBoxS";
            this.numTextBoxS.Precision = 0;
            this.numTextBoxS.Size = new System.Drawing.Size(22, 20);
            this.numTextBoxS.TabIndex = 38;
            this.numTextBoxS.Text = "0";
            this.numTextBoxS.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.numTextBoxS.Value = new decimal(new int[] { 0, 0, 0, 0 });
            // 
            // numTextBoxV
            // 
            this.numTextBoxV.AcceptNull = false;
            this.numTextBoxV.BackColor = System.Drawing.SystemColors.Window;
            this.numTextBoxV.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.numTextBoxV.DefaultValue = new decimal(new int[] { 0, 0, 0, 0 });
            this.numTextBoxV.Location = new System.Drawing.Point(96, 24);
            this.numTextBoxV.Maximum = new decimal(new int[] { 100, 0, 0, 0 });
            this.numTextBoxV.Minimum = new decimal(new int[] { 0, 0, 0, 0 });
            this.numTextBoxV.Name = "numTextBoxV";
            this.numTextBoxV.Precision = 0;
            this.numTextBoxV.Size = new System.Drawing.Size(22, 20);
            this.numTextBoxV.TabIndex = 39;
            this.numTextBoxV.Text = "0";
            this.numTextBoxV.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.numTextBoxV.Value = new decimal(new int[] { 0, 0, 0, 0 });
            // 
            // numTextBoxR
            // 
            this.numTextBoxR.AcceptNull = false;
            this.numTextBoxR.BackColor = System.Drawing.SystemColors.Window;
            this.numTextBoxR.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.numTextBoxR.DefaultValue = new decimal(new int[] { 0, 0, 0, 0 });
            this.numTextBoxR.Location = new System.Drawing.Point(14, 2);
            this.numTextBoxR.Maximum = new decimal(new int[] { 255, 0, 0, 0 });
            this.numTextBoxR.Minimum = new decimal(new int[] { 0, 0, 0, 0 });
            this.numTextBoxR.Name = "numTextBoxR";
            this.numTextBoxR.Precision = 0;
            this.numTextBoxR.Size = new System.Drawing.Size(22, 20);
            this.numTextBoxR.TabIndex = 40;
            this.numTextBoxR.Text = "0";
            this.numTextBoxR.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.numTextBoxR.Value = new decimal(new int[] { 0, 0, 0, 0 });
            // 
            // numTextBoxG
            // 
            this.numTextBoxG.AcceptNull = false;
            this.numTextBoxG.BackColor = System.Drawing.SystemColors.Window;
            this.numTextBoxG.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.numTextBoxG.DefaultValue = new decimal(new int[] { 0, 0, 0, 0 });
            this.numTextBoxG.Location = new System.Drawing.Point(57, 2);
            this.numTextBoxG.Maximum = new decimal(new int[] { 255, 0, 0, 0 });
            this.numTextBoxG.Minimum = new decimal(new int[] { 0, 0, 0, 0 });
            this.numTextBoxG.Name = "numTextBoxG";
            this.numTextBoxG.Precision = 0;
            this.numTextBoxG.Size = new System.Drawing.Size(22, 20);
            this.numTextBoxG.TabIndex = 41;
            this.numTextBoxG.Text = "0";
            this.numTextBoxG.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.numTextBoxG.Value = new decimal(new int[] { 0, 0, 0, 0 });
            // 
            // numTextBoxB
            // 
            this.numTextBoxB.AcceptNull = false;
            this.numTextBoxB.BackColor = System.Drawing.SystemColors.Window;
            this.numTextBoxB.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.numTextBoxB.DefaultValue = new decimal(new int[] { 0, 0, 0, 0 });
            this.numTextBoxB.Location = new System.Drawing.Point(96, 2);
            this.numTextBoxB.Maximum = new decimal(new int[] { 255, 0, 0, 0 });
            this.numTextBoxB.Minimum = new decimal(new int[] { 0, 0, 0, 0 });
            this.numTextBoxB.Name = "numTextBoxB";
            this.numTextBoxB.Precision = 0;
            this.numTextBoxB.Size = new System.Drawing.Size(22, 20);
            this.numTextBoxB.TabIndex = 42;
            this.numTextBoxB.Text = "0";
            this.numTextBoxB.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.numTextBoxB.Value = new decimal(new int[] { 0, 0, 0, 0 });
            // 
            // numTextBoxA
            // 
            this.numTextBoxA.AcceptNull = false;
            this.numTextBoxA.BackColor = System.Drawing.SystemColors.Window;
            this.numTextBoxA.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.numTextBoxA.DefaultValue = new decimal(new int[] { 0, 0, 0, 0 });
            this.numTextBoxA.Location = new System.Drawing.Point(139, 2);
            this.numTextBoxA.Maximum = new decimal(new int[] { 100, 0, 0, 0 });
            this.numTextBoxA.Minimum = new decimal(new int[] { 0, 0, 0, 0 });
            this.numTextBoxA.Name = "numTextBoxA";
            this.numTextBoxA.Precision = 0;
            this.numTextBoxA.Size = new System.Drawing.Size(22, 20);
            this.numTextBoxA.TabIndex = 44;
            this.numTextBoxA.Text = "0";
            this.numTextBoxA.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.numTextBoxA.Value = new decimal(new int[] { 0, 0, 0, 0 });
            // 
            // labelOpacity
            // 
            this.labelOpacity.AutoSize = true;
            this.labelOpacity.BackColor = System.Drawing.Color.Transparent;
            this.labelOpacity.Location = new System.Drawing.Point(124, 6);
            this.labelOpacity.Name = "labelOpacity";
            this.labelOpacity.Size = new System.Drawing.Size(14, 13);
            this.labelOpacity.TabIndex = 43;
            this.labelOpacity.Text = "A";
            // 
            // labelPercentage
            // 
            this.labelPercentage.AutoSize = true;
            this.labelPercentage.BackColor = System.Drawing.Color.Transparent;
            this.labelPercentage.Location = new System.Drawing.Point(159, 6);
            this.labelPercentage.Name = "labelPercentage";
            this.labelPercentage.Size = new System.Drawing.Size(15, 13);
            this.labelPercentage.TabIndex = 45;
            this.labelPercentage.Text = "%";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.BackColor = System.Drawing.Color.Transparent;
            this.label1.Location = new System.Drawing.Point(124, 28);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(14, 13);
            this.label1.TabIndex = 46;
            this.label1.Text = "#";
            // 
            // NumericColorEditor
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.Controls.Add(this.label1);
            this.Controls.Add(this.textBoxHex);
            this.Controls.Add(this.numTextBoxA);
            this.Controls.Add(this.labelOpacity);
            this.Controls.Add(this.numTextBoxB);
            this.Controls.Add(this.numTextBoxG);
            this.Controls.Add(this.numTextBoxR);
            this.Controls.Add(this.numTextBoxV);
            this.Controls.Add(this.numTextBoxS);
            this.Controls.Add(this.numTextBoxH);
            this.Controls.Add(this.labelBrightness);
            this.Controls.Add(this.labelSaturation);
            this.Controls.Add(this.labelBlue);
            this.Controls.Add(this.labelGreen);
            this.Controls.Add(this.labelHue);
            this.Controls.Add(this.labelRed);
            this.Controls.Add(this.labelPercentage);
            this.Margin = new System.Windows.Forms.Padding(0);
            this.MinimumSize = new System.Drawing.Size(185, 25);
            this.Name = "NumericColorEditor";
            this.Size = new System.Drawing.Size(194, 49);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
