/*
 * Declares an Excel border as a dispatch-only COM interface bound by its GUID. InterfaceType(2)
 * means InterfaceIsIDispatch, so each property access is resolved late through its DispId rather
 * than through a vtable slot.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
	/// <summary>
	/// Represents the border of an object.
	/// Used by [FormatCondition]
	/// </summary>
	[ComImport]
	[InterfaceType(2)]
	[Guid("00020854-0000-0000-C000-000000000046")]
	public interface Border
	{
		/// <summary>
		/// Values cross as VARIANTs (UnmanagedType.Struct) typed as object, so callers box numbers
		/// on set and cast results on get.
		/// </summary>
		[DispId(99)]
		object Color { [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)] [DispId(99)] [return: MarshalAs(UnmanagedType.Struct)] get; [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)] [DispId(99)] [param: In] [param: MarshalAs(UnmanagedType.Struct)] set; }

		/// <summary>
		/// LineStyle is untyped in the same way; a wrong value is caught only by the COM call at
		/// run time.
		/// </summary>
		[DispId(119)]
		object LineStyle { [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)] [DispId(119)] [return: MarshalAs(UnmanagedType.Struct)] get; [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)] [DispId(119)] [param: In] [param: MarshalAs(UnmanagedType.Struct)] set; }

		/// <summary>
		/// Weight follows the same VARIANT pattern as Color and LineStyle.
		/// </summary>
		[DispId(120)]
		object Weight { [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)] [DispId(120)] [return: MarshalAs(UnmanagedType.Struct)] get; [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)] [DispId(120)] [param: In] [param: MarshalAs(UnmanagedType.Struct)] set; }
	}
}
