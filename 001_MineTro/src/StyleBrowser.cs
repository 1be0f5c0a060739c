/*
 * Shows styles from the "cvs" collection view resource in a window, grouped as built-in or custom
 * by whether ThemeStyleProvider reports the style ID as read-only. The view filter keeps a style
 * only when its Type matches StyleType and, when set, the Filter predicate built from the selected
 * themes accepts it. StyleType and the two radio buttons set each other, while the theme list and
 * the no-filter button set or clear Filter. Each of these changes refreshes the view.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.ComponentModel;
using System.Windows.Controls;
using System.Collections.Generic;
using DevComponents.WpfRibbon;
using MineTro.Data.Styles;
using MineTro.Utils;
using MineTro.Data;
using MineTro.GUI;
using MineTro.Wpf.Controls;
using Style = MineTro.Data.Styles.Style;

namespace MineTro
{
	public partial class StyleBrowser : Window
	{
		private StyleType _styleType;
		private Predicate<Style> Filter { get; set; }

		private void buttonClose_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		private ICollectionView StylesView
		{
			// Yields null when the "cvs" resource is absent or is not a CollectionViewSource.
			get { return (Resources["cvs"] as CollectionViewSource)?.View; }
		}

		public StyleBrowser()
		{
			InitializeComponent();
			this.StylesView.GroupDescriptions.Add(new GenericGroupDescriptor<Style>(
				(s, level, info) => { return ThemeStyleProvider.IsStyleReadonly(s.ID) ? MsgStr.BuiltInStyles : MsgStr.CustomStyles; }
			));


			// Items that are not Style are hidden; Filter is checked first, and the StyleType
			// match is only tested when Filter is null or passes.
			this.StylesView.Filter = obj =>
			{
				if (obj is Style)
				{
					var style = obj as Style;
					if (Filter != null && !Filter(style))
						return false;
					else
						return (obj as Style).Type == this.StyleType;
				}

				return false;
			};
		}

		public virtual StyleType StyleType
		{
			get { return _styleType; }
			set
			{
				// Setting a radio button re-enters this setter through its Checked handler;
				// assigning the field first makes that call return here. The first setting checks
				// a radio button even for the default value.
				if (Equals(_styleType, value) && (radioButtonBackground.IsChecked == true || radioButtonGraphic.IsChecked == true))
					return;
				_styleType = value;
				switch (value)
				{
					case StyleType.Shape:
						this.radioButtonGraphic.IsChecked = true;
						break;
					default:
						this.radioButtonBackground.IsChecked = true;
						break;
				}
				this.StylesView.Refresh();
				OnStyleTypeChanged(new GenericEventArgs<StyleType>(value));
			}
		}

		protected virtual void OnStyleTypeChanged(GenericEventArgs<StyleType> e)
		{
			StyleTypeChanged?.Invoke(this, e);
		}

		public event EventHandler<GenericEventArgs<StyleType>> StyleTypeChanged;

		private void listBoxThemes_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			((ButtonDropDown)this.buttonNoFilter).IsChecked = this.listBoxThemes.SelectedIndex == -1;
			// An empty selection (index -1) drops the theme filter and checks the no-filter
			// button; any selection builds a new predicate.
			if (this.listBoxThemes.SelectedIndex == -1)
				this.Filter = null;
			else
			this.Filter = style =>
			{
				// The selected theme IDs are re-read on every call, so the predicate follows the
				// list's selection at each Refresh. A style passes only if it is a theme style
				// whose ThemeID is one of those IDs.
				List<string> sList = new List<string>();
				foreach (Theme selectedItem in this.listBoxThemes.SelectedItems)
				{
					sList.Add(selectedItem.NMThemeID);
				}
				return style.IsThemeStyle && sList.Contains(style.ThemeID);
			};
			this.StylesView.Refresh();
		}

		private void radioButtonBackground_Checked(object sender, RoutedEventArgs e)
		{
			// Both radio buttons share this handler; whichever is checked picks the StyleType.
			if (this.radioButtonBackground.IsChecked == true)
				StyleType = StyleType.Background;
			else if (this.radioButtonGraphic.IsChecked == true)
				StyleType = StyleType.Shape;
		}

		private void NMButtonDropDown_Checked(object sender, RoutedEventArgs e)
		{
			// Acts only while the button is checked, so unchecking it leaves Filter unchanged.
			if (((ButtonDropDown)this.buttonNoFilter).IsChecked)
			{
				if (listBoxThemes != null)
				{
					// Clearing the selection raises SelectionChanged; resetting Filter
					// afterwards makes the unfiltered view win.
					if (this.listBoxThemes.SelectedIndex != -1)
						this.listBoxThemes.SelectedIndex = -1;
					this.Filter = null;
					this.StylesView.Refresh();
				}
			}
		}

		private void buttonDelete_Click(object sender, RoutedEventArgs e)
		{
			var item = listBoxStyles.SelectedItem;
			// Read-only styles, grouped as built-in, are skipped without a prompt.
			if (item is Style && !ThemeStyleProvider.IsStyleReadonly((item as Style).ID))
			{
				var style = item as Style;
				if (MessageBox.Show(MsgStr.ConfirmDeleteStyle, MsgStr.Confirmation, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
					ThemeStyleProvider.DeleteStyle(style);
			}
		}
	}
}
