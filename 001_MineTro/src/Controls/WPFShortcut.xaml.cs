/*
 * Keeps a WPF dependency property, Shortcut, of the WinForms Keys type in step with the swfST
 * control's own Shortcut, in both directions. A change on either side writes to the other, and the
 * changingShortcut flag stops that write from echoing back. Every change of the dependency
 * property raises the bubbling ShortcutChanged routed event, whichever side started it.
 */
using System;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Controls;
using MineTro.Wpf;
using MineTro.Data;
using MineTro.Wpf.Controls;
using MineTro.GUI;

namespace MineTro.Controls
{
    public partial class WPFShortcut
    {
        /// <summary>
        /// The default is Keys.None, and WPF calls the change callback only when the value actually
        /// differs, so setting the same key again raises no event.
        /// </summary>
        public static DependencyProperty ShortcutProperty =
            DependencyProperty.Register(
                "Shortcut",
                typeof(Keys),
                typeof(WPFShortcut),
                new PropertyMetadata(Keys.None, OnShortcutChanged));

        private static void OnShortcutChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            WPFShortcut f = (WPFShortcut)d;
            f.OnShortcutChanged((Keys)e.OldValue, (Keys)e.NewValue);
        }

        public Keys Shortcut
        {
            get { return (Keys)GetValue(ShortcutProperty); }
            set { SetValue(ShortcutProperty, value); }
        }

        /// <summary>
        /// True only while one side is being written from the other. Both change paths check it,
        /// which breaks the loop from Shortcut to swfST.Shortcut and back again.
        /// </summary>
        bool changingShortcut;

        public static readonly RoutedEvent ShortcutChangedEvent =
            EventManager.RegisterRoutedEvent(
            "ShortcutChangedEvent",
            RoutingStrategy.Bubble,
            typeof(RoutedPropertyChangedEventHandler<Keys>),
            typeof(WPFShortcut));

        public event RoutedPropertyChangedEventHandler<Keys> ShortcutChanged
        {
            add { AddHandler(ShortcutChangedEvent, value); }
            remove { RemoveHandler(ShortcutChangedEvent, value); }
        }

        protected virtual void OnShortcutChanged(Keys oldValue, Keys newValue)
        {
            RoutedPropertyChangedEventArgs<Keys> args =
            new RoutedPropertyChangedEventArgs<Keys>(oldValue, newValue);
            args.RoutedEvent = WPFShortcut.ShortcutChangedEvent;
            // The event is raised before the guard check, so listeners also hear about changes
            // that came from swfST.
            RaiseEvent(args);

            if (!changingShortcut)
            {
                try
                {
                    changingShortcut = true;
                    swfST.Shortcut = newValue;
                }
                finally
                {
                    // Cleared in finally, so an exception thrown while writing swfST cannot leave
                    // syncing switched off for good.
                    changingShortcut = false;
                }
            }
        }

        public WPFShortcut()
        {
            InitializeComponent();

            swfST.ShortcutChanged += new EventHandler(swfST_ShortcutChanged);
        }

        void swfST_ShortcutChanged(object sender, EventArgs e)
        {
            if (!changingShortcut)
            {
                try
                {
                    changingShortcut = true;
                    Shortcut = swfST.Shortcut;
                }
                finally
                {
                    changingShortcut = false;
                }
            }
        }
    }
}
