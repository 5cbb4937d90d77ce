using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Collections;

namespace Microsoft.Office.Interop.Excel
{
	/// <summary>
	/// A collection of all the [Border] objects in a [Range] or a [FormatCondition].
	/// Used by [FormatCondition].
	/// </summary>
	[ComImport]
	[Guid("00020855-0000-0000-C000-000000000046")]
	[InterfaceType(2)]
	public interface Borders : IEnumerable
	{
		/// <summary>
		/// Indexed by XlBordersIndex, and each call returns a live COM object for that edge.
		/// </summary>
		[IndexerName("_Default")]
		[DispId(0)]
		Border this[[In] XlBordersIndex Index] { [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)] [DispId(0)] [return: MarshalAs(UnmanagedType.Interface)] get; }
	}
}
