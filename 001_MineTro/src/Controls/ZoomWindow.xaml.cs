using System.Globalization;
using System.Windows;
using MineTro.GUI;
using MineTro.Wpf;

namespace MineTro.Controls
{
    /// <summary>
    /// Asks for a zoom in percent; the chosen zoom comes back from GetAction as Commands.Zoom with
    /// the typed value, to be executed on the view.
    /// </summary>
    public partial class ZoomWindow : Window
    {
        public ZoomWindow()
        {
            InitializeComponent();
            textBoxZoom.Focus();
        }

        /// <summary>
        /// The zoom the text box starts with.
        /// </summary>
        public float ZoomText
        {
            set
            {
                textBoxZoom.Text = value.ToString(CultureInfo.CurrentCulture);
                textBoxZoom.SelectAll();
            }
        }

        /// <summary>
        /// Commands.Zoom with the typed zoom, or null when the text is no number.
        /// </summary>
        public SimpleCommandSource GetAction()
        {
            float value;
            if (!float.TryParse(textBoxZoom.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out value))
                return null;
            return new SimpleCommandSource(Commands.Zoom, value);
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
