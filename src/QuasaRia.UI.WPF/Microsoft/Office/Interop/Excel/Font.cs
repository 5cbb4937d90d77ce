/*
 * Declares an Excel font, as reached from FormatCondition, as a dispatch-only COM interface bound
 * by its GUID. Each property is read and written late-bound through its DispId, and every value
 * crosses as a VARIANT typed as object.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
	/// <summary>
	/// Represents a format font.
	/// Used by [FormatCondition]
	/// </summary>
	[ComImport]
	[Guid("0002084D-0000-0000-C000-000000000046")]
	[InterfaceType(2)]
	public interface Font
	{
		/// <summary>
		/// The setter accepts any object, so the compiler cannot catch a value of the wrong type;
		/// any mismatch surfaces only from the COM call at run time.
		/// </summary>
		[DispId(96)]
		object Bold { [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)] [DispId(96)] [return: MarshalAs(UnmanagedType.Struct)] get; [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)] [DispId(96)] [param: In] [param: MarshalAs(UnmanagedType.Struct)] set; }

		/// <summary>
		/// DispId 99 is also used by Border.Color and Interior.Color. Dispatch ids are resolved per
		/// interface, so each resolves separately.
		/// </summary>
		[DispId(99)]
		object Color { [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)] [DispId(99)] [return: MarshalAs(UnmanagedType.Struct)] get; [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)] [DispId(99)] [param: In] [param: MarshalAs(UnmanagedType.Struct)] set; }

		[DispId(101)]
		object Italic { [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)] [DispId(101)] [return: MarshalAs(UnmanagedType.Struct)] get; [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)] [DispId(101)] [param: In] [param: MarshalAs(UnmanagedType.Struct)] set; }

		/// <summary>
		/// Name is a VARIANT, not a string, so a read yields an object that the caller must cast.
		/// </summary>
		[DispId(110)]
		object Name { [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)] [DispId(110)] [return: MarshalAs(UnmanagedType.Struct)] get; [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)] [DispId(110)] [param: In] [param: MarshalAs(UnmanagedType.Struct)] set; }

		/// <summary>
		/// Size is likewise untyped, so a numeric point size is boxed on set.
		/// </summary>
		[DispId(104)]
		object Size { [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)] [DispId(104)] [return: MarshalAs(UnmanagedType.Struct)] get; [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)] [DispId(104)] [param: In] [param: MarshalAs(UnmanagedType.Struct)] set; }

		/// <summary>
		/// The DispIds are not in ascending order. Calls go by DispId, not by declaration order, so
		/// each id must keep matching Excel's own id.
		/// </summary>
		[DispId(106)]
		object Underline { [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)] [DispId(106)] [return: MarshalAs(UnmanagedType.Struct)] get; [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)] [DispId(106)] [param: In] [param: MarshalAs(UnmanagedType.Struct)] set; }
	}
}
