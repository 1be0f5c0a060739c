using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MineTro.GUI;
using MineTro.Wpf;
namespace MineTro.Ribbon
{
    public partial class MainMenu : DevComponents.WpfRibbon.ApplicationMenu
    {
        public MainMenu()
        {
            // Loads the XAML that creates mruPanel and buttonNew.
            InitializeComponent();
            buttonNew.Click += delegate { CommandTool.Execute(ApplicationCommands.New, null, this); };
            // Templates are offered where the Save As dialog offers them.
            buttonSaveAsTemplate.Visibility = App.EnableProFeatures ? Visibility.Visible : Visibility.Collapsed;
            // The recent files are listed afresh each time the menu opens.
            AddHandler(PopupOpenedEvent, new RoutedEventHandler(delegate { UpdateRecentFiles(); }));
            UpdateRecentFiles();
        }

        /// <summary>
        /// One button per recent file; a click opens it (ApplicationCommands.Open with its path).
        /// </summary>
        void UpdateRecentFiles()
        {
            mruPanel.Children.Clear();
            foreach (string file in DataProvider.RecentFiles)
            {
                mruPanel.Children.Add(new Button
                {
                    Content = System.IO.Path.GetFileName(file),
                    ToolTip = file,
                    Command = ApplicationCommands.Open,
                    CommandParameter = file,
                    HorizontalContentAlignment = HorizontalAlignment.Left
                });
            }
        }
    }
}
