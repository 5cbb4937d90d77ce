/*
 * A Window base class whose title bar has no minimize button. It clears the minimize-box style bit
 * on the native window once that window exists.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace QuasaRia.UI.WPF.Dialogs
{
    public class UnminimisableWindow : Window
    {
        public UnminimisableWindow()
        {
            HideMinimizeButton();
        }

        /// <summary>
        /// Hide the minimize button in the title bar once the window handle has been created.
        /// </summary>
        protected void HideMinimizeButton()
        {
            // The native handle exists only from SourceInitialized on. Calling from the
            // constructor, the style change is deferred until that event fires.
            SourceInitialized += (s, e) =>
            {
                IntPtr hwnd = new WindowInteropHelper(this).Handle;
                int value = GetWindowLong(hwnd, GWL_STYLE);
                // Only the WS_MINIMIZEBOX bit is cleared; every other style bit is written back
                // unchanged.
                SetWindowLong(hwnd, GWL_STYLE, value & ~WS_MINIMIZEBOX);
            };
        }

        #region Win32 API functions and constants (user32.dll)
        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hwnd, int index);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hwnd, int index, int value);

        private const int GWL_STYLE = -16;
        private const int WS_MAXIMIZEBOX = 0x00010000;
        private const int WS_MINIMIZEBOX = 0x00020000;
        private const int WS_SYSMENU = 0x00080000;
        #endregion
    }
}
