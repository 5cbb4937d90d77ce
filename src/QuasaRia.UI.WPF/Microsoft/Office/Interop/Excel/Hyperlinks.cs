using System.Reflection;
using System.Runtime.CompilerServices;
using System.Collections;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
	/// <summary>
	/// A collection of all the [Hyperlink] objects on the specified worksheet or range.
	/// </summary>
	[ComImport]
	[DefaultMember("_Default")]
	[Guid("00024430-0000-0000-C000-000000000046")]
	[InterfaceType(2)]
	public interface Hyperlinks : IEnumerable
	{
		/// <summary>
		/// Adds a [Hyperlink] to ranges or shapes and returns a [Hyperlink] object that represents the new hyperlink.
		/// </summary>
		/// <param name="Anchor">Required Object. The range or shape to be used as the hyperlink.</param><param name="Address">Required String. The hyperlink address.</param><param name="SubAddress">Optional Object. Location within the hyperlink.</param><param name="ScreenTip">Optional Object. ScreenTip text to appear when the mouse pointer is paused over the hyperlink.</param><param name="TextToDisplay">Optional Object. The text that is displayed for the hyperlink.</param>
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		[DispId(181)]
		[return: MarshalAs(UnmanagedType.IDispatch)]
		object Add([In][MarshalAs(UnmanagedType.IDispatch)] object Anchor, [In][MarshalAs(UnmanagedType.BStr)] string Address, [In][Optional][MarshalAs(UnmanagedType.Struct)] object SubAddress, [In][Optional][MarshalAs(UnmanagedType.Struct)] object ScreenTip, [In][Optional][MarshalAs(UnmanagedType.Struct)] object TextToDisplay);
	}
}
