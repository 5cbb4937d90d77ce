using System;
using QuasaRia.Core.Contracts;
using Microsoft.Office.Interop.Excel;
using Newtonsoft.Json;
using VSTOContrib.Core.Extensions;

namespace QuasaRia.Excel.AddIn.Models.LinkedFilters
{
	/// <summary>
	/// This class is used to link a filter to a specific Excel report and Dimension. This makes it possible to link
	/// filters in duplicate reports.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class LinkedFilterIdentifier : ICloneable
	{
		/// <summary>
		/// Only the name and dimension are serialized; the live worksheet reference is rebuilt
		/// after loading.
		/// </summary>
		[JsonProperty]
		private string worksheetName;

		[JsonProperty]
		private string dimensionUniqueName;

		private VSTOContrib.Core.Extensions.ComObjectWrapper<Worksheet> worksheet;

		/// <summary>
		/// Gets the name of the worksheet for the linked filter identifier, possibly from the live worksheet.
		/// </summary>
		public string WorksheetName
		{
			// The live sheet's name wins, so a renamed sheet reports its current name rather than
			// the saved one.
			get
			{
				if (worksheet != null && worksheet.Resource != null)
				{
					return worksheet.Resource.Name;
				}
				return worksheetName;
			}
			set { worksheetName = value; }
		}

		/// <summary>
		/// Gets the Dimension's UniqueKey this identifier refers to.
		/// </summary>
		public string DimensionUniqueName
		{
			get { return dimensionUniqueName; }
			set { dimensionUniqueName = value; }
		}

		/// <summary>
		/// Gets the live Excel worksheet for the Linked Filter Identifier.
		/// </summary>
		public Worksheet Worksheet
		{
			// Throws if no worksheet has been assigned yet, for example straight after
			// deserialization.
			get { return worksheet.Resource; }
			set
			{
				Contract.RequiresNotNull(value, "Worksheet cannot be set to null.");
				worksheet = value.WithComCleanup();
				// Keeps the saved name in step so it serializes the current sheet name.
				worksheetName = worksheet.Resource.Name;
			}
		}

		#region ICloneable Members

		public object Clone()
		{
			// Shallow copy: the clone shares the same COM wrapper and live worksheet.
			return MemberwiseClone();
		}

		#endregion
	}
}
