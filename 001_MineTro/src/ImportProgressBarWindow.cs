/*
 * A window whose Close command is disabled. Once the native window exists, its system menu is
 * fetched and the Close item is greyed, which also greys the caption's close button.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Runtime.InteropServices;

namespace MineTro
{
    public partial class ImportProgressBarWindow : Window
    {
        [DllImport("user32.dll")]
        private static extern IntPtr GetSystemMenu(IntPtr hwnd, int revert);
        [DllImport("user32.dll")]
        private static extern bool EnableMenuItem(IntPtr hMenu, uint uIDEnableItem, uint uEnable);
        /// <summary>
        /// MF_BYCOMMAND is zero, so passing only MF_GRAYED still makes EnableMenuItem find SC_CLOSE
        /// by command ID.
        /// </summary>
        const uint MF_BYCOMMAND = 0x00000000;
        const uint MF_GRAYED = 0x00000001;
        const uint SC_CLOSE = 0xF060;

        public ImportProgressBarWindow()
        {
            InitializeComponent();
            // SourceInitialized is the first point at which the window handle needed by the Win32
            // calls exists.
            SourceInitialized += delegate { 
                WindowInteropHelper wih = new WindowInteropHelper(this); 
                IntPtr hMenu = wih.Handle; 
                IntPtr sysMenu = GetSystemMenu(hMenu, 0); 
                EnableMenuItem(sysMenu, SC_CLOSE, MF_GRAYED); 
            };

        }
    }
}
