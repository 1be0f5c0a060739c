/*
 * A WPF panel that lists the shared image directories and lets the user add or remove them.
 * Neither button edits the shared array in place: each copies it into a list, changes the list,
 * and assigns a new array back to WindowSettings.Shared. The change event that follows rebinds the
 * list box, which is how the display stays current.
 */
using System;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows;
using System.Collections.Generic;
using MineTro.GUI;

namespace MineTro.ImageLibrary
{
    /// <summary>
    /// Interaction logic for ImageLibraryConfigurationPanel.xaml
    /// </summary>
    public partial class ImageLibraryConfigurationPanel : System.Windows.Controls.UserControl
    {
        public ImageLibraryConfigurationPanel()
        {
            InitializeComponent();

            listBoxDirectories.ItemsSource = WindowSettings.Shared.ImageDirectories;
            WindowSettings.Shared.ImageDirectoriesChanged += new EventHandler(Shared_ImageDirectoriesChanged);
        }

        void Shared_ImageDirectoriesChanged(object sender, EventArgs e)
        {
            // ItemsSource is reassigned because each edit replaces the whole array.
            listBoxDirectories.ItemsSource = WindowSettings.Shared.ImageDirectories;
        }

        private void buttonAdd(object sender, EventArgs e)
        {
            // This is the WinForms folder dialog, disposed after use. The chosen path is appended
            // and the list sorted before it is stored.
            using (FolderBrowserDialog dialog = new FolderBrowserDialog())
            {
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    List<string> directories = new List<string>(WindowSettings.Shared.ImageDirectories);
                    directories.Add(dialog.SelectedPath);
                    directories.Sort();
                    WindowSettings.Shared.ImageDirectories = directories.ToArray();
                }
            }
        }

        private void buttonRemove(object sender, EventArgs e)
        {
            List<string> directories = new List<string>(WindowSettings.Shared.ImageDirectories);
            // Every entry equal to a selected item is removed. A path listed twice disappears
            // entirely if either copy is selected.
            directories.RemoveAll((string s) => { return listBoxDirectories.SelectedItems.Contains(s); });
            WindowSettings.Shared.ImageDirectories = directories.ToArray();
        
        }
    }
}
