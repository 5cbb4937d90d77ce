using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace Microsoft.Office.Interop.Excel
{
	/// <summary>
	/// Represents an outline for a worksheet. The Outline object is a property of the Worksheet object.
	/// </summary>
	[ComImport]
	[InterfaceType(2)]
	[Guid("000208AB-0000-0000-C000-000000000046")]
	public interface Outline
	{
		/// <summary>
		/// Gets or sets the location of the outline summary rows relative to the detail rows.
		/// </summary>
		[DispId(902)]
		XlSummaryRow SummaryRow { [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)] [DispId(902)] get; [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)] [DispId(902)] set; }
	}
}
