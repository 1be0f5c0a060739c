/*
 * Fills a font picker asynchronously. The constructor creates a grouped Fonts collection, then
 * starts a background thread that lists the installed font names and posts each one back to the UI
 * dispatcher, where it is measured and appended. A private group description on the collection's
 * default view puts every entry under MsgStr.AllFonts. Selecting a font moves it to the front of
 * RecentlyUsedFonts, and closing the drop-down runs the shared FocusTarget command.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Threading;
using MineTro.GUI;
using MineTro.Resources;
using MineTro.Utils.Logging;
using MineTro.Wpf;

namespace MineTro.Controls {
    /// <summary>
    /// Interaction logic for FontComboBox.xaml
    /// </summary>
    public partial class FontComboBox : UserControl {
        public FontComboBox() {
            Fonts = new ObservableCollection<string>();
            RecentlyUsedFonts = new ObservableCollection<string>();
            InitializeComponent();
            // SetupFonts replaces the collection assigned above with a fresh one and attaches the
            // grouping to its default view, so it must run before the loader posts any names.
            SetupFonts();
            ThreadLoadFonts();
        }

		/// <summary>
		/// Enumeration runs on a separate thread so the constructor returns at once; IsBackground
		/// keeps the thread from holding the process open on exit.
		/// </summary>
		void ThreadLoadFonts() {

			new System.Threading.Thread(() => {
				List<string> lfonts = new List<string>();
				foreach (System.Drawing.Font font in MineTro.Utils.Drawing.Font.GetFontSamples(12)) {
					System.Diagnostics.Debug.WriteLine("Found font: " + font.Name);
					lfonts.Add(font.Name);
				}
				// Each name is posted separately at Background priority, so the UI thread adds
				// fonts between other work, and Fonts, which the view binds to, is only modified
				// on the dispatcher thread.
				foreach (string s in lfonts) Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action<string>((family) => {
					AddFont(family);
				}), s);
			}) { Name = "FontLoader", IsBackground = true }.Start();
		}
		void AddFonts(IEnumerable<string> families) {
			foreach (string family in families) AddFont(family);
		}

		/// <summary>
		/// Builds and measures a throwaway TextBlock in the family before adding it; if that
		/// throws, the family is logged and left out of Fonts.
		/// </summary>
		void AddFont(string family) {
			try {
				TextBlock test = new TextBlock { FontFamily = new FontFamily(family), Text = family, FontSize = 12 };
				test.Measure(new Size(1000, 1000));
				Fonts.Add(family);
			} catch (Exception ex) {
				MineTro.Utils.Logging.Logger.Shared.Log(LogSeverity.Error, "could not add font", family, ex);
			}
		}
		
        void SetupFonts(List<string> fonts) {
            SetupFonts();
			AddFonts(fonts);
        }

        /// <summary>
        /// Every item maps to the same group name, so the drop-down shows a single group.
        /// </summary>
        void SetupFonts() {
            Fonts = new ObservableCollection<string>();
            ICollectionView view =
                CollectionViewSource.GetDefaultView(Fonts); 
            view.GroupDescriptions.Clear();
            CustomGroupDescription description = new CustomGroupDescription();
            description.getCategory = (obj) => MsgStr.AllFonts;
            view.GroupDescriptions.Add(description);
        }

        public ObservableCollection<string> RecentlyUsedFonts { get; set; }


        public ObservableCollection<string> Fonts {
            get { return (ObservableCollection<string>)GetValue(FontsProperty); }
            set { SetValue(FontsProperty, value); }
        }

        // Using a DependencyProperty as the backing store for Fonts. 
        // This enables animation, styling, binding, etc... 
        public static readonly DependencyProperty FontsProperty =
            DependencyProperty.Register("Fonts", typeof(ObservableCollection<string>),
            typeof(FontComboBox), new UIPropertyMetadata(null));

        private class CustomGroupDescription : System.ComponentModel.GroupDescription {
            internal delegate string GroupNameForItem(object item);

            internal GroupNameForItem getCategory;

            public override object GroupNameFromItem(object item,
                int level, System.Globalization.CultureInfo culture) {
                  if (getCategory != null) {
                      return getCategory(item);
                  } else {
                      return null;
                  }
            }
        } 


        /// <summary>
        /// Keeps RecentlyUsedFonts most-recent-first, with no duplicates and at most six entries.
        /// With 6 entries, Count &gt; 5 drops the last one and the insert brings the count back to
        /// 6; with 5 entries nothing is removed and the insert makes 6.
        /// </summary>
        private void comboBoxFonts_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            string fontFamily = comboBoxFonts.SelectedValue as string;
            if(!RecentlyUsedFonts.Contains(fontFamily)) {
                if(RecentlyUsedFonts.Count > 5) {
                    RecentlyUsedFonts.RemoveAt(RecentlyUsedFonts.Count - 1);
                }
                RecentlyUsedFonts.Insert(0, fontFamily);
                ICollectionView view =
                    CollectionViewSource.GetDefaultView(Fonts);
                view.Refresh();
            }
        }

        private void comboBox_DropDownClosed(object sender, EventArgs e) {
            CommandTool.Execute(Commands.FocusTarget, null, null);
        }


    }


}
