// Stand-in for the DevComponents WPF ribbon, written for this project from its callers (MineTro's WPF application).
// ButtonDropDown: a ribbon button that raises Click and drops its items down in a popup; it can also show a checked state.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace DevComponents.WpfRibbon
{
	/// <summary>
	/// A button showing its Header. A click (template part PART_Button) raises Click and, when the
	/// button has items, opens or closes the popup that shows them; PopupOpened and PopupClosed
	/// bubble from the button as the popup opens and closes, and a click on any button among the
	/// items closes it. A button without items whose Checked event is handled checks itself when clicked (a
	/// "show all" choice that other choices clear through IsChecked); Checked is raised whenever
	/// IsChecked turns true.
	/// </summary>
	[TemplatePart(Name = "PART_Button", Type = typeof(ButtonBase))]
	public class ButtonDropDown : HeaderedItemsControl
	{
		static ButtonDropDown()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(ButtonDropDown), new FrameworkPropertyMetadata(typeof(ButtonDropDown)));
		}

		public ButtonDropDown()
		{
			AddHandler(ClickEvent, new RoutedEventHandler(item_Click));
			AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(item_Click));
		}

		public static readonly RoutedEvent ClickEvent =
			EventManager.RegisterRoutedEvent("Click", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ButtonDropDown));

		public event RoutedEventHandler Click
		{
			add { AddHandler(ClickEvent, value); }
			remove { RemoveHandler(ClickEvent, value); }
		}

		public static readonly RoutedEvent CheckedEvent =
			EventManager.RegisterRoutedEvent("Checked", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ButtonDropDown));

		bool checkOnClick;

		public event RoutedEventHandler Checked
		{
			add
			{
				AddHandler(CheckedEvent, value);
				checkOnClick = true;
			}
			remove { RemoveHandler(CheckedEvent, value); }
		}

		public static readonly RoutedEvent PopupOpenedEvent =
			EventManager.RegisterRoutedEvent("PopupOpened", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ButtonDropDown));

		public static readonly RoutedEvent PopupClosedEvent =
			EventManager.RegisterRoutedEvent("PopupClosed", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ButtonDropDown));

		public static readonly DependencyProperty IsCheckedProperty =
			DependencyProperty.Register("IsChecked", typeof(bool), typeof(ButtonDropDown),
				new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIsCheckedChanged));

		public bool IsChecked
		{
			get { return (bool)GetValue(IsCheckedProperty); }
			set { SetValue(IsCheckedProperty, value); }
		}

		static void OnIsCheckedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if ((bool)e.NewValue)
				((ButtonDropDown)d).RaiseEvent(new RoutedEventArgs(CheckedEvent, d));
		}

		/// <summary>Whether the popup with the items is open (bound to the template's Popup).</summary>
		public static readonly DependencyProperty IsDropDownOpenProperty =
			DependencyProperty.Register("IsDropDownOpen", typeof(bool), typeof(ButtonDropDown),
				new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIsDropDownOpenChanged));

		public bool IsDropDownOpen
		{
			get { return (bool)GetValue(IsDropDownOpenProperty); }
			set { SetValue(IsDropDownOpenProperty, value); }
		}

		static void OnIsDropDownOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			ButtonDropDown b = (ButtonDropDown)d;
			b.RaiseEvent(new RoutedEventArgs((bool)e.NewValue ? PopupOpenedEvent : PopupClosedEvent, b));
		}

		ButtonBase button;

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			if (button != null)
				button.Click -= button_Click;
			button = GetTemplateChild("PART_Button") as ButtonBase;
			if (button != null)
				button.Click += button_Click;
		}

		void button_Click(object sender, RoutedEventArgs e)
		{
			e.Handled = true;
			OnClick();
		}

		/// <summary>Raises Click, then drops the items down or checks the button.</summary>
		protected virtual void OnClick()
		{
			RaiseEvent(new RoutedEventArgs(ClickEvent, this));
			if (HasItems)
				IsDropDownOpen = !IsDropDownOpen;
			else if (checkOnClick)
				IsChecked = true;
		}

		void item_Click(object sender, RoutedEventArgs e)
		{
			// A click on one of the items, a drop-down or a plain button (bubbling up from the
			// popup), ends the drop-down. The button's own part marks its click handled.
			if (e.Source != this && IsDropDownOpen)
				IsDropDownOpen = false;
		}
	}
}
