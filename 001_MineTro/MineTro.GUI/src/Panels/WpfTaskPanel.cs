using System;
using System.Windows;
using System.Windows.Forms.Integration;
using MineTro.Data;
using MineTro.Utils;

namespace MineTro.GUI
{
    /// <summary>
    /// The task panel in WPF: a WindowsFormsHost over a TaskPanel showing the bound Document's
    /// tasks; the rows the user chooses come out as SelectedBranchesChanged.
    /// </summary>
    public class WpfTaskPanel : WindowsFormsHost
    {
        private readonly TaskPanel _panel = new TaskPanel();

        public WpfTaskPanel()
        {
            Child = _panel;
            _panel.SelectedBranchesChanged += (sender, e) =>
            {
                if (SelectedBranchesChanged != null)
                    SelectedBranchesChanged(this, e);
            };
        }

        public static readonly DependencyProperty DocumentProperty =
            DependencyProperty.Register("Document", typeof(NMMapsDoc), typeof(WpfTaskPanel),
            new PropertyMetadata(null, (d, e) => ((WpfTaskPanel)d)._panel.Document = (NMMapsDoc)e.NewValue));

        public NMMapsDoc Document
        {
            get { return (NMMapsDoc)GetValue(DocumentProperty); }
            set { SetValue(DocumentProperty, value); }
        }

        public event EventHandler<GenericEventArgs<NMMapBranch[]>> SelectedBranchesChanged;
    }
}
