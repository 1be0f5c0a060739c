using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using MineTro.Wpf;
using MineTro.GUI;
using MineTro.Data;

namespace MineTro
{
    /// <summary>
    /// Interaction logic for NewDocumentWindow.xaml
    /// </summary>
    public partial class NewDocumentWindow : Window
    {
        /// <summary>
        /// Set only when Create is pressed with a template map selected. Otherwise it stays null.
        /// </summary>
        public NMMap SelectedTemplate
        {
            get;
            private set;
        }

        public NewDocumentWindow()
        {
            InitializeComponent();

            //Grouping by document categories
            var cv = System.Windows.Data.CollectionViewSource.GetDefaultView(DataProvider.TemplateMaps);
            listBoxDocuments.SelectedValue = null;
            buttonAllCategories.IsChecked = true;

            // The default view is shared by every binding to TemplateMaps. Clearing first keeps
            // repeated dialog openings from stacking duplicate groupings.
            cv.GroupDescriptions.Clear();
            cv.GroupDescriptions.Add(new System.Windows.Data.PropertyGroupDescription("Document"));
            // With no category selected, every item passes. Otherwise only NMMap items whose
            // Document is among the selected categories pass.
            cv.Filter = delegate(object obj)
                {
                    if (listBoxDocuments.SelectedValue != null)
                    {
                        if (obj is NMMap && listBoxDocuments.SelectedItems.Contains((obj as NMMap).Document))
                            return true;
                        else
                            return false;
                    }
                    else
                        return true;
                };

            CommandBindings.Add(new CommandBinding(
                Commands.ApplyStyle,
                command_ApplyStyle_exec,
                command_ApplyStyle_can));

            UpdateTemplatesLoadingVisibility();
            DataProvider.TemplatesLoadingChanged += (sender, e) =>
            {
                // The loading flag can change off the UI thread, so the status bar update is
                // marshalled to this window's dispatcher.
                Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Utils.SimpleAction(UpdateTemplatesLoadingVisibility));
            };
        }

        private void UpdateTemplatesLoadingVisibility()
        {
            statusBarItemTemplatesLoading.Visibility = DataProvider.TemplatesLoading ? Visibility.Visible : Visibility.Collapsed;
        }

        private void listBoxDocumentsSelectionChanged(object sender, System.EventArgs e)
        {
            var cv = CollectionViewSource.GetDefaultView(DataProvider.TemplateMaps);
            // The filter is only re-evaluated on Refresh, so each category change must call it.
            cv.Refresh();

            if (listBoxDocuments.SelectedIndex != -1)
            {
                buttonAllCategories.IsChecked = false;
            }
        }

        private void command_ApplyStyle_exec(object sender, ExecutedRoutedEventArgs e)
        {
            object param = CommandTool.GetParameter(e);

            if (param is Data.Styles.IApplyable)
            {
                Data.Styles.IApplyable style = param as Data.Styles.IApplyable;
                // Each selected map is rolled back to its template state first, so previewed
                // styles replace each other instead of stacking.
                foreach (object map in listBoxMaps.SelectedItems)
                {
                    if (map is MineTro.Utils.IUndoSource)
                    {
                        MineTro.Utils.IUndoSource us = map as MineTro.Utils.IUndoSource;
                        if (us.UndoManager != null)
                            while (us.UndoManager.CanUndo)
                                us.UndoManager.Undo();
                    }
                }
                style.ApplyStyle(listBoxMaps.SelectedItems as System.Collections.IEnumerable);
            }
        }

        private void notheme_Click(object sender, RoutedEventArgs e)
        {
            // No Theme previews the plain template by undoing every change made on the selected
            // maps.
            foreach (object map in listBoxMaps.SelectedItems)
            {
                if (map is MineTro.Utils.IUndoSource)
                {
                    MineTro.Utils.IUndoSource us = map as MineTro.Utils.IUndoSource;
                    if (us.UndoManager != null)
                        while (us.UndoManager.CanUndo)
                            us.UndoManager.Undo();
                }
            }
        }

        private void command_ApplyStyle_can(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = listBoxMaps.SelectedIndex != -1;
        }

        private void listBoxMapsSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Maps that leave the selection are rolled back, so a previewed style never stays on a
            // template that is no longer shown.
            foreach (object map in e.RemovedItems)
            {
                NMMap m = map as NMMap;
                if (m != null)
                {
                    while (m.UndoManager.CanUndo)
                        m.UndoManager.Undo();
                }
            }
        }

        private void buttonAllCategoriesChecked(object sender, System.EventArgs e)
        {
            // Clearing the category selection fires listBoxDocumentsSelectionChanged, which
            // refreshes the filter to show every template.
            if (buttonAllCategories.IsChecked)
            {
                listBoxDocuments.SelectedItem = null;
            }
        }

        private void buttonCreateDocumentClick(object sender, System.EventArgs e)
        {
            NMMap template = listBoxMaps.SelectedValue as NMMap;
            if(template != null)
            {
                SelectedTemplate = template;
                this.DialogResult = true;
            }

            // The window closes even with nothing selected. DialogResult then stays unset and
            // ShowDialog returns false.
            Close();
        }
    }
}
