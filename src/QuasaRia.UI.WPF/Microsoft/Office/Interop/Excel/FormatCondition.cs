using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace Microsoft.Office.Interop.Excel
{
	/// <summary>
	/// Represents a conditional format for a range of cells.
	/// </summary>
	[ComImport]
	[InterfaceType(2)]
	[Guid("00024425-0000-0000-C000-000000000046")]
	public interface FormatCondition
	{
		/// <summary>
		/// Returns a Microsoft.Office.Interop.Excel.Interior object associated with the [FormatCondition]. Read-only.
		/// Used by [FormatCondition]
		/// </summary>
		[DispId(129)]
		Interior Interior { [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)] [DispId(129)] [return: MarshalAs(UnmanagedType.Interface)] get; }

		/// <summary>
		/// Returns a [Microsoft.Office.Interop.Excel.Borders] collection that represents all the borders of the [FormatCondition]. Read-only.
		/// Used by [FormatCondition]
		/// </summary>
		[DispId(435)]
		Borders Borders { [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)] [DispId(435)] [return: MarshalAs(UnmanagedType.Interface)] get; }

		/// <summary>
		/// Returns a [Font] object that represents the font of the [FormatCondition].
		/// Used by [FormatCondition]
		/// </summary>
		[DispId(146)]
		Font Font { [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)] [DispId(146)] [return: MarshalAs(UnmanagedType.Interface)] get; }

		/// <summary>
		/// Setting this applies an Excel number format string only while the condition matches.
		/// </summary>
		[DispId(193)]
		object NumberFormat { [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)] [DispId(193)] [return: MarshalAs(UnmanagedType.Struct)] get; [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)] [DispId(193)] [param: In] [param: MarshalAs(UnmanagedType.Struct)] set; }

		/// <summary>
		/// When true, Excel evaluates no lower-priority conditions for a cell once this one
		/// matches.
		/// </summary>
		[DispId(2625)]
		bool StopIfTrue { [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)] [DispId(2625)] get; [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)] [DispId(2625)] set; }
	}
}
