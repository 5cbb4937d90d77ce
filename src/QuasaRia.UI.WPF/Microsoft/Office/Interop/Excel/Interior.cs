using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace Microsoft.Office.Interop.Excel
{
	/// <summary>
	/// Represents the interior of an object. This is the interface for the [Interior] class.
	/// </summary>
	[ComImport]
	[Guid("00020870-0000-0000-C000-000000000046")]
	[InterfaceType(2)]
	public interface Interior
	{
		/// <summary>
		/// Gets or sets the color of the object as a number. Use the [RGB] function to create the color value.
		/// </summary>
		[DispId(99)]
		object Color { [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)] [DispId(99)] [return: MarshalAs(UnmanagedType.Struct)] get; [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)] [DispId(99)] [param: In] [param: MarshalAs(UnmanagedType.Struct)] set; }
	}
}
