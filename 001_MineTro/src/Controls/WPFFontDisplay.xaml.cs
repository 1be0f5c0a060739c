/*
 * Hosts a Windows Forms font display inside WPF and exposes its font as the DisplayFont dependency
 * property, keeping the two in step in both directions. The changingFont flag breaks the loop: a
 * change from either side sets it before writing to the other, so the echo back is ignored. Every
 * property change raises the bubbling DisplayFontChanged routed event, whichever side started it.
 * The host's Height tracks the hosted control's Height.
 */
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using MineTro.GUI;
using MineTro.Utils.Logging;
using MineTro.Wpf;

namespace MineTro.Controls
{
    public partial class WPFFontDisplay : WindowsFormsHost
    {

        public static DependencyProperty DisplayFontProperty =
            DependencyProperty.Register("DisplayFont", typeof(Font), typeof(WPFFontDisplay), new PropertyMetadata(null, OnDisplayFontChanged));

        public static readonly RoutedEvent DisplayFontChangedEvent = EventManager.RegisterRoutedEvent("DisplayFontChangedEvent", RoutingStrategy.Bubble,
               typeof(RoutedPropertyChangedEventHandler<Font>), typeof(WPFFontDisplay));


        public WPFFontDisplay()
        {
            InitializeComponent();
            // Height is copied now and on every SizeChanged, so the host's height follows the
            // hosted control.
            swfFD.SizeChanged += new System.EventHandler(swfFD_SizeChanged);
            this.Height = swfFD.Height;
            swfFD.DisplayFontChanged += new EventHandler(swfFD_DisplayFontChanged);
        }

        void swfFD_SizeChanged(object sender, EventArgs e) {
            this.Height = swfFD.Height;
        }
        bool changingFont = false;
        void swfFD_DisplayFontChanged(object sender, EventArgs e) {
            if (!changingFont) {
                try {
                    changingFont = true;
                    DisplayFont = swfFD.DisplayFont;
                } finally {
                    changingFont = false;
                }
            }

        }



        public Font DisplayFont {
            get {
                return (Font)GetValue(DisplayFontProperty);
            }
            set {
                SetValue(DisplayFontProperty, value);
            }
        }

        static void OnDisplayFontChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            WPFFontDisplay control = (WPFFontDisplay)d;
            control.OnDisplayFontChanged((Font)e.OldValue, (Font)e.NewValue);
        }

        public event RoutedPropertyChangedEventHandler<Font> DisplayFontChanged {
            add { AddHandler(DisplayFontChangedEvent, value); }
            remove { RemoveHandler(DisplayFontChangedEvent, value); }
        }

        /// <summary>
        /// The routed event is raised before the guard check, so it also fires for changes that
        /// come from the hosted control. Trace: the hosted font changes, swfFD_DisplayFontChanged
        /// sets the flag and then DisplayFont, and this method raises the event but skips writing
        /// back.
        /// </summary>
        protected virtual void OnDisplayFontChanged(Font oldValue, Font newValue) {
            RoutedPropertyChangedEventArgs<Font> arguments = new RoutedPropertyChangedEventArgs<Font>(oldValue, newValue);
            arguments.RoutedEvent = DisplayFontChangedEvent;
            RaiseEvent(arguments);
            if (!changingFont) {
                changingFont = true;
                try {
                    swfFD.DisplayFont = newValue;
                } finally {
                    changingFont = false;
                }
            }
        }
    }



}
