using System;
using System.Windows;
using MineTro.Data;

namespace MineTro.Panels
{
    /// <summary>
    /// The layout of a map: its layout mode and spacings. OK takes the typed values; a text that is
    /// no whole number keeps the value the dialog was given.
    /// </summary>
    public partial class LayoutSettings : Window
    {
        public LayoutSettings()
        {
            InitializeComponent();
            comboBoxLayoutMode.ItemsSource = Enum.GetValues(typeof(LayoutAssistanceMode));
        }

        private int _firstLevelSpacing;
        public int FirstLevelSpacing
        {
            get { return _firstLevelSpacing; }
            set { _firstLevelSpacing = value; textBoxFirstLevelSpacing.Text = value.ToString(); }
        }

        private int _interChildSpacing;
        public int InterChildSpacing
        {
            get { return _interChildSpacing; }
            set { _interChildSpacing = value; textBoxInterChildSpacing.Text = value.ToString(); }
        }

        private int _repelDistance;
        public int RepelDistance
        {
            get { return _repelDistance; }
            set { _repelDistance = value; textBoxRepelDistance.Text = value.ToString(); }
        }

        private LayoutAssistanceMode _layoutMode;
        public LayoutAssistanceMode LayoutMode
        {
            // With nothing chosen (a mode that is not listed) the given mode stays.
            get { return comboBoxLayoutMode.SelectedItem is LayoutAssistanceMode ? (LayoutAssistanceMode)comboBoxLayoutMode.SelectedItem : _layoutMode; }
            set { _layoutMode = value; comboBoxLayoutMode.SelectedItem = value; }
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            int value;
            if (int.TryParse(textBoxFirstLevelSpacing.Text, out value)) _firstLevelSpacing = value;
            if (int.TryParse(textBoxInterChildSpacing.Text, out value)) _interChildSpacing = value;
            if (int.TryParse(textBoxRepelDistance.Text, out value)) _repelDistance = value;
            DialogResult = true;
        }
    }
}
