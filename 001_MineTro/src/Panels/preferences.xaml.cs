/*
 * A WPF preferences window that copies the shared NMPreferences.Instance settings into its own
 * dependency properties once the window has loaded. Change callbacks then write each edited value
 * back to NMPreferences.Instance, and the auto-save values also go to AutoSaveManager. The
 * DataPref and KeyController properties expose shared objects without any callback. The language
 * combo box runs Commands.SetUILanguage, and the update-check radio buttons write their flag
 * straight to the preferences.
 */
using System.Windows;
using MineTro.Data;
using MineTro.GUI;

namespace MineTro.Panels
{
    public partial class Preferences : Window
    {
        /// <summary>
        /// Defaults to false, and every change is written to NMPreferences.Instance.SaveBackup.
        /// </summary>
        public static readonly DependencyProperty SaveBackupProperty =
            DependencyProperty.Register("SaveBackup", typeof (bool),
                                        typeof (Preferences),
                                        new UIPropertyMetadata(false, OnSaveBackupChanged));

        /// <summary>
        /// Each change goes to both the stored preferences and AutoSaveManager, so the running
        /// auto-save follows the window at once.
        /// </summary>
        public static DependencyProperty AutoSaveProperty =
            DependencyProperty.Register("AutoSave", typeof (bool), typeof (Preferences),
                                        new PropertyMetadata(false, OnAutoSaveChanged));

        /// <summary>
        /// Defaults to 0, and each change is copied to the preferences and to
        /// AutoSaveManager.Delay.
        /// </summary>
        public static DependencyProperty AutoSaveTimeProperty =
            DependencyProperty.Register("AutoSaveTime", typeof (int), typeof (Preferences),
                                        new PropertyMetadata(0, OnAutoSaveTimeChanged));

        /// <summary>
        /// Has no change callback, so reassigning it writes nothing back.
        /// </summary>
        public static readonly DependencyProperty DataPrefProperty =
            DependencyProperty.Register("DataPref", typeof (NMPreferences),
                                        typeof (Preferences));

        public static readonly DependencyProperty KeyControllerProperty =
            DependencyProperty.Register("KeyController", typeof(KeyController),
                                        typeof(Preferences));

        public Preferences()
        {
            InitializeComponent();

            // Filling runs after InitializeComponent has created the named controls it uses.
            this.Loaded += InitializeProperties;
        }

        private void InitializeProperties(object sender, RoutedEventArgs e)
        {
            // WPF calls a change callback only when the value differs from the current one. If
            // AutoSave is stored as true, it moves from its default of false and OnAutoSaveChanged
            // writes true back to the preferences and to AutoSaveManager. A stored false leaves
            // the default unchanged and runs no callback.
            AutoSave = NMPreferences.Instance.AutoSave;
            AutoSaveTime = NMPreferences.Instance.AutoSaveTime;
            SaveBackup = NMPreferences.Instance.SaveBackup;
            DataPref = NMPreferences.Instance;
            KeyController = KeyController.Shared;
            App.BindAppCommmands(this);
            // This selection matches the current culture, so the equality test in
            // comboBoxLanguage_SelectionChanged stops the language command from running.
            comboBoxLanguage.SelectedItem = WindowSettings.Shared.PreferedCulture;

            radioButtonCheckForUpdatesOnStartup.IsChecked = NMPreferences.Instance.CheckForUpdatesOnStartup;

            radioButtonCheckForUpdatesManually.IsChecked = !NMPreferences.Instance.CheckForUpdatesOnStartup;
        }

        #region Save Backup

        public bool SaveBackup
        {
            get { return (bool) GetValue(SaveBackupProperty); }
            set { SetValue(SaveBackupProperty, value); }
        }

        private static void OnSaveBackupChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            NMPreferences.Instance.SaveBackup = (bool) e.NewValue;
        }

        #endregion

        #region Auto Save

        public bool AutoSave
        {
            get { return (bool) GetValue(AutoSaveProperty); }
            set { SetValue(AutoSaveProperty, value); }
        }

        private static void OnAutoSaveChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            NMPreferences.Instance.AutoSave = (bool) e.NewValue;
            AutoSaveManager.AutoSave = (bool) e.NewValue;
        }

        public int AutoSaveTime
        {
            get { return (int) GetValue(AutoSaveTimeProperty); }
            set { SetValue(AutoSaveTimeProperty, value); }
        }

        private static void OnAutoSaveTimeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            NMPreferences.Instance.AutoSaveTime = (int) e.NewValue;
            AutoSaveManager.Delay = (int) e.NewValue;
        }

        #endregion

        public NMPreferences DataPref
        {
            get { return (NMPreferences) GetValue(DataPrefProperty); }
            set { SetValue(DataPrefProperty, value); }
        }

        public KeyController KeyController
        {
            get { return (KeyController) GetValue(KeyControllerProperty); }
            set  { SetValue(KeyControllerProperty, value); }
        }

        /// <summary>
        /// Choosing another language sets it through Commands.SetUILanguage (bound above).
        /// </summary>
        private void comboBoxLanguage_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // A null selection or the current culture runs nothing, so only a real change of
            // language executes the command.
            if (comboBoxLanguage.SelectedItem != null && !comboBoxLanguage.SelectedItem.Equals(WindowSettings.Shared.PreferedCulture))
                Wpf.CommandTool.Execute(Commands.SetUILanguage, comboBoxLanguage.SelectedItem, this);
        }

        #region Accessors

        private void radioButtonCheckForUpdatesOnStartup_Checked(object sender, RoutedEventArgs e)
        {
            NMPreferences.Instance.CheckForUpdatesOnStartup = true;
        }

        /// <summary>
        /// Clearing the startup option stores false, which is how choosing manual checks gets
        /// recorded.
        /// </summary>
        private void radioButtonCheckForUpdatesOnStartup_Unchecked(object sender, RoutedEventArgs e)
        {
            NMPreferences.Instance.CheckForUpdatesOnStartup = false;

        }

        #endregion

    }
}
