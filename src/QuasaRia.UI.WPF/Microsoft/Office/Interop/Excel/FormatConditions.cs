using System.Reflection;
using System.Runtime.CompilerServices;
using System.Collections;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
	/// <summary>
	/// Represents the conditional formatting of a range. This is the interface for a [FormatConditions] class.
	/// </summary>
	[ComImport]
	[DefaultMember("_Default")]
	[Guid("00024424-0000-0000-C000-000000000046")]
	[InterfaceType(2)]
	public interface FormatConditions : IEnumerable
	{
		/// <summary>
		/// Adds a new conditional format to the collection of conditional formatting rules.
		/// </summary>
		/// <param name="Type">Required. Specifies the condition type.</param><param name="Operator">Optional. Used only when [Type] is xlCellValue. Specifies the operator used to compare the value.</param><param name="Formula1">Optional. Required when [Type] is xlCellValue or xlExpression. The first value or expression for the condition.</param><param name="Formula2">Optional. Required when [Type] is xlCellValue and [Operator] is xlBetween or xlNotBetween. The second value for the condition.</param><param name="String">Optional. This string is used for a text operator.</param><param name="TextOperator">Optional. Text operator.</param><param name="DateOperator">Optional. Date operator.</param><param name="ScopeType">Optional. Object type.</param>
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		[DispId(181)]
		[return: MarshalAs(UnmanagedType.IDispatch)]
		object Add([In] XlFormatConditionType Type, [In][Optional][MarshalAs(UnmanagedType.Struct)] object Operator, [In][Optional][MarshalAs(UnmanagedType.Struct)] object Formula1, [In][Optional][MarshalAs(UnmanagedType.Struct)] object Formula2, [In][Optional][MarshalAs(UnmanagedType.Struct)] object String, [In][Optional][MarshalAs(UnmanagedType.Struct)] object TextOperator, [In][Optional][MarshalAs(UnmanagedType.Struct)] object DateOperator, [In][Optional][MarshalAs(UnmanagedType.Struct)] object ScopeType);
	}
}
