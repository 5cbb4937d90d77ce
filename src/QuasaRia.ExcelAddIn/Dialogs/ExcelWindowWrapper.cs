/*
 * Wraps a raw window handle as an IWin32Window so WinForms can use it as a dialog owner.
 */
using System;
using System.Windows.Forms;

namespace QuasaRia.Excel.AddIn.Dialogs
{
    public class ExcelWindowWrapper : IWin32Window
    {
        private readonly IntPtr _hWnd;
        public ExcelWindowWrapper(IntPtr handle)
        {
            _hWnd = handle;
        }
        public IntPtr Handle => _hWnd;
    }
}
