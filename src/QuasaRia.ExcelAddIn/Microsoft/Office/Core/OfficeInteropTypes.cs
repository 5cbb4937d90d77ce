/*
 * Declares COM interfaces for the Office ribbon and the task pane dock positions under
 * Microsoft.Office.Core, plus delegates for Excel application events under
 * Microsoft.Office.Interop.Excel. Calls through these interfaces go straight to the COM object:
 * the methods have no managed body, and strings cross as BSTRs.
 */
using Microsoft.Office.Interop.Excel;
using Microsoft.Office.Core;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Core {
    #region IRibbonControl

    /// <summary>
    /// Copies of Office interop types, matching the real Office types by GUID and name. The Excel
    /// stand-in compiles them (without TypeIdentifier, so that every assembly can use them).
    /// </summary>
    [ComImport]
    [Guid("000C0395-0000-0000-C000-000000000046")]
    public interface IRibbonControl {
      /// <summary>
      /// The dispatch ID on both the property and its getter must match the COM interface's layout.
      /// </summary>
      [DispId(1)]
      string Id {
         [DispId(1)]
         [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
         [return: MarshalAs(UnmanagedType.BStr)]
         get;
      }
    }

    #endregion

    #region IRibbonExtensibility

    [ComImport]
    [Guid("000C0396-0000-0000-C000-000000000046")]
    public interface IRibbonExtensibility {
      /// <summary>
      /// Returns the ribbon XML for the ribbon ID passed in.
      /// </summary>
      [DispId(1)]
      [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
      [return: MarshalAs(UnmanagedType.BStr)]
      string GetCustomUI([In, MarshalAs(UnmanagedType.BStr)] string RibbonID);
    }

    #endregion

    #region IRibbonUI

    [ComImport]
    [Guid("000C03A7-0000-0000-C000-000000000046")]
    public interface IRibbonUI {
      [DispId(1)]
      [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
      void Invalidate();

      [DispId(2)]
      [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
      void InvalidateControl([In, MarshalAs(UnmanagedType.BStr)] string ControlID);
    }

    #endregion

    #region MsoCTPDockPosition

    /// <summary>
    /// The numeric values are explicit because they cross COM and must equal Office's own values.
    /// </summary>
    public enum MsoCTPDockPosition {
      msoCTPDockPositionLeft = 0,
      msoCTPDockPositionTop = 1,
      msoCTPDockPositionRight = 2,
      msoCTPDockPositionBottom = 3,
      msoCTPDockPositionFloating = 4
    }

    #endregion
}

namespace Microsoft.Office.Interop.Excel
{
    public delegate void AppEvents_WorkbookActivateEventHandler([In][MarshalAs(UnmanagedType.Interface)] Workbook Wb);
    /// <summary>
    /// Cancel is passed by reference in both directions, so a handler can set it to stop the close.
    /// </summary>
    public delegate void AppEvents_WorkbookBeforeCloseEventHandler([In][MarshalAs(UnmanagedType.Interface)] Workbook Wb, [In][Out] ref bool Cancel);
    public delegate void AppEvents_WorkbookAfterSaveEventHandler([In][MarshalAs(UnmanagedType.Interface)] Workbook Wb, [In] bool Success);
    /// <summary>
    /// The sheet arrives as an IDispatch object, not as a typed Worksheet.
    /// </summary>
    public delegate void AppEvents_SheetActivateEventHandler([In][MarshalAs(UnmanagedType.IDispatch)] object Sh);

    public delegate void AppEvents_SheetSelectionChangeEventHandler([In][MarshalAs(UnmanagedType.IDispatch)] object Sh, [In][MarshalAs(UnmanagedType.Interface)] Range Target);


}
