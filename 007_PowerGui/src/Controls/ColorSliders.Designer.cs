using System.ComponentModel;
using DevComponents.DotNetBar;

namespace PowerGui.Controls {
    public partial class ColorSliders {
        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PowerGui.Controls.ColorSliders));
            this.thinTrackBarRed = new PowerGui.Controls.ThinTrackBar();
            this.thinTrackBarGreen = new PowerGui.Controls.ThinTrackBar();
            this.thinTrackBarBrightness = new PowerGui.Controls.ThinTrackBar();
            this.thinTrackBarSaturation = new PowerGui.Controls.ThinTrackBar();
            this.thinTrackBarHue = new PowerGui.Controls.ThinTrackBar();
            this.thinTrackBarBlue = new PowerGui.Controls.ThinTrackBar();
            this.tabControl1 = new DevComponents.DotNetBar.TabControl();
            this.tabControlPanel1 = new DevComponents.DotNetBar.TabControlPanel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.tabItemRgb = new DevComponents.DotNetBar.TabItem(this.components);
            this.tabControlPanel2 = new DevComponents.DotNetBar.TabControlPanel();
            this.panel2 = new System.Windows.Forms.Panel();
            this.tabItemHsb = new DevComponents.DotNetBar.TabItem(this.components);
            this.label6 = new System.Windows.Forms.Label();
            this.colorPresentationPanelHue = new PowerGui.Controls.ColorPresentationPanel();
            ((System.ComponentModel.ISupportInitialize)(this.tabControl1)).BeginInit();
            this.tabControl1.SuspendLayout();
            this.tabControlPanel1.SuspendLayout();
            this.panel1.SuspendLayout();
            this.tabControlPanel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // labelBrightness
            // 
            resources.ApplyResources(this.labelBrightness, "labelBrightness");
            // 
            // labelSaturation
            // 
            resources.ApplyResources(this.labelSaturation, "labelSaturation");
            // 
            // labelBlue
            // 
            resources.ApplyResources(this.labelBlue, "labelBlue");
            // 
            // labelGreen
            // 
            resources.ApplyResources(this.labelGreen, "labelGreen");
            // 
            // labelHue
            // 
            resources.ApplyResources(this.labelHue, "labelHue");
            // 
            // labelRed
            // 
            resources.ApplyResources(this.labelRed, "labelRed");
            // 
            // textBoxHex
            // 
            resources.ApplyResources(this.textBoxHex, "textBoxHex");
            // 
            // numTextBoxH
            // 
            resources.ApplyResources(this.numTextBoxH, "numTextBoxH");
            this.numTextBoxH.BackColor = System.Drawing.Color.White;
            this.numTextBoxH.Value = new decimal(new int[] {
            348,
            0,
            0,
            0});
            // 
            // numTextBoxS
            // 
            resources.ApplyResources(this.numTextBoxS, "numTextBoxS");
            this.numTextBoxS.BackColor = System.Drawing.Color.White;
            this.numTextBoxS.Value = new decimal(new int[] {
            33,
            0,
            0,
            0});
            // 
            // numTextBoxV
            // 
            resources.ApplyResources(this.numTextBoxV, "numTextBoxV");
            this.numTextBoxV.BackColor = System.Drawing.Color.White;
            this.numTextBoxV.Value = new decimal(new int[] {
            100,
            0,
            0,
            0});
            // 
            // numTextBoxR
            // 
            resources.ApplyResources(this.numTextBoxR, "numTextBoxR");
            this.numTextBoxR.Value = new decimal(new int[] {
            255,
            0,
            0,
            0});
            // 
            // numTextBoxG
            // 
            resources.ApplyResources(this.numTextBoxG, "numTextBoxG");
            this.numTextBoxG.Value = new decimal(new int[] {
            170,
            0,
            0,
            0});
            // 
            // numTextBoxB
            // 
            resources.ApplyResources(this.numTextBoxB, "numTextBoxB");
            this.numTextBoxB.Value = new decimal(new int[] {
            187,
            0,
            0,
            0});
            // 
            // numTextBoxA
            // 
            resources.ApplyResources(this.numTextBoxA, "numTextBoxA");
            // 
            // labelOpacity
            // 
            resources.ApplyResources(this.labelOpacity, "labelOpacity");
            // 
            // labelPercentage
            // 
            resources.ApplyResources(this.labelPercentage, "labelPercentage");
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            // 
            // thinTrackBarRed
            // 
            this.thinTrackBarRed.BackColor = System.Drawing.Color.Transparent;
            this.thinTrackBarRed.DecimalMaximum = new decimal(new int[] {
            255,
            0,
            0,
            0});
            this.thinTrackBarRed.DecimalMinimum = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.thinTrackBarRed.DecimalPrecision = 0;
            this.thinTrackBarRed.DecimalValue = new decimal(new int[] {
            0,
            0,
            0,
            0});
            resources.ApplyResources(this.thinTrackBarRed, "thinTrackBarRed");
            this.thinTrackBarRed.Maximum = 255;
            this.thinTrackBarRed.MaxMarkers = 11;
            this.thinTrackBarRed.Name = "thinTrackBarRed";
            this.thinTrackBarRed.Value = 0;
            this.thinTrackBarRed.Vertical = false;
            // 
            // thinTrackBarGreen
            // 
            this.thinTrackBarGreen.BackColor = System.Drawing.Color.Transparent;
            this.thinTrackBarGreen.DecimalMaximum = new decimal(new int[] {
            255,
            0,
            0,
            0});
            this.thinTrackBarGreen.DecimalMinimum = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.thinTrackBarGreen.DecimalPrecision = 0;
            this.thinTrackBarGreen.DecimalValue = new decimal(new int[] {
            0,
            0,
            0,
            0});
            resources.ApplyResources(this.thinTrackBarGreen, "thinTrackBarGreen");
            this.thinTrackBarGreen.Maximum = 255;
            this.thinTrackBarGreen.MaxMarkers = 11;
            this.thinTrackBarGreen.Name = "thinTrackBarGreen";
            this.thinTrackBarGreen.Value = 0;
            this.thinTrackBarGreen.Vertical = false;
            // 
            // thinTrackBarBrightness
            // 
            this.thinTrackBarBrightness.BackColor = System.Drawing.Color.Transparent;
            this.thinTrackBarBrightness.DecimalMaximum = new decimal(new int[] {
            100,
            0,
            0,
            0});
            this.thinTrackBarBrightness.DecimalMinimum = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.thinTrackBarBrightness.DecimalPrecision = 0;
            this.thinTrackBarBrightness.DecimalValue = new decimal(new int[] {
            0,
            0,
            0,
            0});
            resources.ApplyResources(this.thinTrackBarBrightness, "thinTrackBarBrightness");
            this.thinTrackBarBrightness.Maximum = 100;
            this.thinTrackBarBrightness.MaxMarkers = 11;
            this.thinTrackBarBrightness.Name = "thinTrackBarBrightness";
            this.thinTrackBarBrightness.Value = 0;
            this.thinTrackBarBrightness.Vertical = false;
            // 
            // thinTrackBarSaturation
            // 
            this.thinTrackBarSaturation.BackColor = System.Drawing.Color.Transparent;
            this.thinTrackBarSaturation.DecimalMaximum = new decimal(new int[] {
            100,
            0,
            0,
            0});
            this.thinTrackBarSaturation.DecimalMinimum = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.thinTrackBarSaturation.DecimalPrecision = 0;
            this.thinTrackBarSaturation.DecimalValue = new decimal(new int[] {
            0,
            0,
            0,
            0});
            resources.ApplyResources(this.thinTrackBarSaturation, "thinTrackBarSaturation");
            this.thinTrackBarSaturation.Maximum = 100;
            this.thinTrackBarSaturation.MaxMarkers = 11;
            this.thinTrackBarSaturation.Name = "thinTrackBarSaturation";
            this.thinTrackBarSaturation.Value = 0;
            this.thinTrackBarSaturation.Vertical = false;
            // 
            // thinTrackBarHue
            // 
            this.thinTrackBarHue.BackColor = System.Drawing.Color.Transparent;
            this.thinTrackBarHue.DecimalMaximum = new decimal(new int[] {
            360,
            0,
            0,
            0});
            this.thinTrackBarHue.DecimalMinimum = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.thinTrackBarHue.DecimalPrecision = 0;
            this.thinTrackBarHue.DecimalValue = new decimal(new int[] {
            0,
            0,
            0,
            0});
            resources.ApplyResources(this.thinTrackBarHue, "thinTrackBarHue");
            this.thinTrackBarHue.Maximum = 360;
            this.thinTrackBarHue.MaxMarkers = 11;
            this.thinTrackBarHue.Name = "thinTrackBarHue";
            this.thinTrackBarHue.Value = 0;
            this.thinTrackBarHue.Vertical = false;
            // 
            // thinTrackBarBlue
            // 
            this.thinTrackBarBlue.BackColor = System.Drawing.Color.Transparent;
            this.thinTrackBarBlue.DecimalMaximum = new decimal(new int[] {
            255,
            0,
            0,
            0});
            this.thinTrackBarBlue.DecimalMinimum = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.thinTrackBarBlue.DecimalPrecision = 0;
            this.thinTrackBarBlue.DecimalValue = new decimal(new int[] {
            0,
            0,
            0,
            0});
            resources.ApplyResources(this.thinTrackBarBlue, "thinTrackBarBlue");
            this.thinTrackBarBlue.Maximum = 255;
            this.thinTrackBarBlue.MaxMarkers = 11;
            this.thinTrackBarBlue.Name = "thinTrackBarBlue";
            this.thinTrackBarBlue.Value = 0;
            this.thinTrackBarBlue.Vertical = false;
            // 
            // tabControl1
            // 
            this.tabControl1.CanReorderTabs = true;
            this.tabControl1.Controls.Add(this.tabControlPanel1);
            this.tabControl1.Controls.Add(this.tabControlPanel2);
            resources.ApplyResources(this.tabControl1, "tabControl1");
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedTabFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
            this.tabControl1.SelectedTabIndex = 0;
            this.tabControl1.Style = eTabStripStyle.Office2007Dock;
            this.tabControl1.TabLayoutType = eTabLayoutType.FixedWithNavigationBox;
            this.tabControl1.Tabs.Add(this.tabItemRgb);
            this.tabControl1.Tabs.Add(this.tabItemHsb);
            this.tabControl1.SelectedTabChanged += new DevComponents.DotNetBar.TabStrip.SelectedTabChangedEventHandler(this.tabControl1_SelectedTabChanged);
            // 
            // tabControlPanel1
            // 
            this.tabControlPanel1.Controls.Add(this.panel1);
            resources.ApplyResources(this.tabControlPanel1, "tabControlPanel1");
            this.tabControlPanel1.Name = "tabControlPanel1";
            // 
            // 
            // 
            this.tabControlPanel1.Style.BackColor1.Color = System.Drawing.Color.FromArgb(((int)(((byte)(253)))), ((int)(((byte)(253)))), ((int)(((byte)(254)))));
            this.tabControlPanel1.Style.BackColor2.Color = System.Drawing.Color.FromArgb(((int)(((byte)(157)))), ((int)(((byte)(188)))), ((int)(((byte)(227)))));
            this.tabControlPanel1.Style.Border = DevComponents.DotNetBar.eBorderType.SingleLine;
            this.tabControlPanel1.Style.BorderColor.Color = System.Drawing.Color.FromArgb(((int)(((byte)(146)))), ((int)(((byte)(165)))), ((int)(((byte)(199)))));
            this.tabControlPanel1.Style.BorderSide = ((DevComponents.DotNetBar.eBorderSide)(((DevComponents.DotNetBar.eBorderSide.Bottom | DevComponents.DotNetBar.eBorderSide.Left) 
            | DevComponents.DotNetBar.eBorderSide.Right)));
            this.tabControlPanel1.Style.GradientAngle = 90;
            this.tabControlPanel1.TabItem = this.tabItemRgb;
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.Transparent;
            this.panel1.Controls.Add(this.thinTrackBarRed);
            this.panel1.Controls.Add(this.thinTrackBarGreen);
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Name = "panel1";
            // 
            // tabItemRgb
            // 
            this.tabItemRgb.AttachedControl = this.tabControlPanel1;
            this.tabItemRgb.Name = "tabItemRgb";
            resources.ApplyResources(this.tabItemRgb, "tabItemRgb");
            // 
            // tabControlPanel2
            // 
            this.tabControlPanel2.Controls.Add(this.panel2);
            resources.ApplyResources(this.tabControlPanel2, "tabControlPanel2");
            this.tabControlPanel2.Name = "tabControlPanel2";
            // 
            // 
            // 
            this.tabControlPanel2.Style.BackColor1.Color = System.Drawing.Color.FromArgb(((int)(((byte)(253)))), ((int)(((byte)(253)))), ((int)(((byte)(254)))));
            this.tabControlPanel2.Style.BackColor2.Color = System.Drawing.Color.FromArgb(((int)(((byte)(157)))), ((int)(((byte)(188)))), ((int)(((byte)(227)))));
            this.tabControlPanel2.Style.Border = DevComponents.DotNetBar.eBorderType.SingleLine;
            this.tabControlPanel2.Style.BorderColor.Color = System.Drawing.Color.FromArgb(((int)(((byte)(146)))), ((int)(((byte)(165)))), ((int)(((byte)(199)))));
            this.tabControlPanel2.Style.BorderSide = ((DevComponents.DotNetBar.eBorderSide)(((DevComponents.DotNetBar.eBorderSide.Bottom | DevComponents.DotNetBar.eBorderSide.Left) 
            | DevComponents.DotNetBar.eBorderSide.Right)));
            this.tabControlPanel2.Style.GradientAngle = 90;
            this.tabControlPanel2.TabItem = this.tabItemHsb;
            // 
            // panel2
            // 
            this.panel2.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.panel2, "panel2");
            this.panel2.Name = "panel2";
            // 
            // tabItemHsb
            // 
            this.tabItemHsb.AttachedControl = this.tabControlPanel2;
            this.tabItemHsb.Name = "tabItemHsb";
            resources.ApplyResources(this.tabItemHsb, "tabItemHsb");
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.BackColor = System.Drawing.Color.Transparent;
            this.label6.Name = "label6";
            // 
            // colorPresentationPanelHue
            // 
            this.colorPresentationPanelHue.AllowDrag = false;
            this.colorPresentationPanelHue.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.colorPresentationPanelHue.Color = System.Drawing.Color.Empty;
            resources.ApplyResources(this.colorPresentationPanelHue, "colorPresentationPanelHue");
            this.colorPresentationPanelHue.Name = "colorPresentationPanelHue";
            // 
            // $this
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.colorPresentationPanelHue);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.thinTrackBarBlue);
            this.Controls.Add(this.thinTrackBarSaturation);
            this.Controls.Add(this.thinTrackBarBrightness);
            this.Controls.Add(this.thinTrackBarHue);
            this.Controls.Add(this.tabControl1);
            this.Name = "ColorSliders";
            this.Controls.SetChildIndex(this.label1, 0);
            this.Controls.SetChildIndex(this.tabControl1, 0);
            this.Controls.SetChildIndex(this.labelHue, 0);
            this.Controls.SetChildIndex(this.labelSaturation, 0);
            this.Controls.SetChildIndex(this.labelBrightness, 0);
            this.Controls.SetChildIndex(this.numTextBoxH, 0);
            this.Controls.SetChildIndex(this.numTextBoxS, 0);
            this.Controls.SetChildIndex(this.numTextBoxV, 0);
            this.Controls.SetChildIndex(this.labelOpacity, 0);
            this.Controls.SetChildIndex(this.numTextBoxA, 0);
            this.Controls.SetChildIndex(this.thinTrackBarHue, 0);
            this.Controls.SetChildIndex(this.thinTrackBarBrightness, 0);
            this.Controls.SetChildIndex(this.thinTrackBarSaturation, 0);
            this.Controls.SetChildIndex(this.labelPercentage, 0);
            this.Controls.SetChildIndex(this.textBoxHex, 0);
            this.Controls.SetChildIndex(this.labelRed, 0);
            this.Controls.SetChildIndex(this.numTextBoxR, 0);
            this.Controls.SetChildIndex(this.labelBlue, 0);
            this.Controls.SetChildIndex(this.numTextBoxG, 0);
            this.Controls.SetChildIndex(this.labelGreen, 0);
            this.Controls.SetChildIndex(this.numTextBoxB, 0);
            this.Controls.SetChildIndex(this.thinTrackBarBlue, 0);
            this.Controls.SetChildIndex(this.label6, 0);
            this.Controls.SetChildIndex(this.colorPresentationPanelHue, 0);
            ((System.ComponentModel.ISupportInitialize)(this.tabControl1)).EndInit();
            this.tabControl1.ResumeLayout(false);
            this.tabControlPanel1.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.tabControlPanel2.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private IContainer components;
        private ThinTrackBar thinTrackBarRed;
        private ThinTrackBar thinTrackBarGreen;
        private ThinTrackBar thinTrackBarBrightness;
        private ThinTrackBar thinTrackBarSaturation;
        private ThinTrackBar thinTrackBarHue;
        private ThinTrackBar thinTrackBarBlue;
        private TabControl tabControl1;
        private TabControlPanel tabControlPanel1;
        private TabItem tabItemRgb;
        private TabControlPanel tabControlPanel2;
        private TabItem tabItemHsb;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Label label6;
        private ColorPresentationPanel colorPresentationPanelHue;

    }
}
