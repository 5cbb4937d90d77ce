/*
 * Exception for a report when no usable catalog is available. It records the report id, the
 * schemas the report allows and all schemas that are available. ToString appends these below the
 * standard exception text so the two lists can be compared side by side.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;

using QuasaRia.Core.CommonInterfaces.Schema;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Extensions;

namespace QuasaRia.Core.Olap.Schema
{
	/// <summary>
	/// Thrown in the condition that a catalog does not exist to load a serialized report
	/// </summary>
	[Serializable]
	public class NoAvailableSchemaException : Exception
	{
		public Guid ReportId
		{
			get;
			private set;
		}
		public IEnumerable<ISchemaIdentifier> ReportSchemas
		{
			get;
			private set;
		}
		public IEnumerable<ISchemaIdentifier> AvailableSchemas
		{
			get;
			private set;
		}

		/// <summary>
		/// Rejects an empty report id and null lists. The sequences are stored by reference, so a
		/// lazy sequence is enumerated only when ToString runs.
		/// </summary>
		public NoAvailableSchemaException(Guid reportId, IEnumerable<ISchemaIdentifier> reportSchemas, IEnumerable<ISchemaIdentifier> availableSchemas)
			: base("No catalogs could be found for the given report.")
		{
			Contract.RequiresNotEmpty(reportId, "reportId cannot be empty.");
			Contract.RequiresNotNull(reportSchemas, "reportSchemas");
			Contract.RequiresNotNull(availableSchemas, "availableSchemas");

			this.ReportId = reportId;
			this.ReportSchemas = reportSchemas;
			this.AvailableSchemas = availableSchemas;
		}

		/// <summary>
		/// Restores only the base exception data, so the three properties are left at their
		/// defaults after deserialization.
		/// </summary>
		protected NoAvailableSchemaException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		public override string ToString()
		{
			// Acts as the separator that puts each schema on its own line, indented four spaces
			// under its heading.
			string newLineIndent = Environment.NewLine + "    ";

			// Two line breaks separate the base exception text from the report details.
			StringBuilder sb = new StringBuilder(base.ToString()); sb.AppendLine(); sb.AppendLine();
			sb.Append($"ReportId: {this.ReportId}"); sb.AppendLine();
			sb.AppendFormat($"Schemas allowed in the report: {newLineIndent}{this.ReportSchemas.JoinNonNullOrWhitespace(newLineIndent)}");
			sb.AppendLine();
			sb.AppendFormat($"All available schemas: {newLineIndent}{this.AvailableSchemas.JoinNonNullOrWhitespace(newLineIndent)}");

			return sb.ToString();
		}
	}
}
