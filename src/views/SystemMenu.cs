using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace cer_dialog.views
{
    /// <summary>
    /// Greys or enables Close in the window's system menu. The handle is looked up at each call,
    /// since the window has none before it loads.
    /// </summary>
    public class SystemMenu
    {
        private const uint SC_CLOSE = 0xF060;
        private const uint MF_BYCOMMAND = 0x0;
        private const uint MF_GRAYED = 0x1;

        [DllImport("user32.dll")]
        private static extern IntPtr GetSystemMenu( IntPtr hWnd, bool bRevert );
        [DllImport("user32.dll")]
        private static extern int EnableMenuItem( IntPtr hMenu, uint uIDEnableItem, uint uEnable );

        private readonly Window m_window;

        public SystemMenu( Window window )
        {
            m_window = window;
        }

        public void ToggleClose( bool enable )
        {
            IntPtr menu = GetSystemMenu(new WindowInteropHelper(m_window).Handle, false);
            EnableMenuItem(menu, SC_CLOSE, MF_BYCOMMAND | (enable ? 0 : MF_GRAYED));
        }
    }
}
